/*
 * Gets a push notification token through an Android Java NotificationManager, receives the token
 * back through message methods, and registers it with the notification server by HTTP GET. It also
 * passes the token to the Adjust, AppsFlyer and Helpshift wrappers when those are enabled. A
 * PlayerPrefs flag records that a token was ever requested, so a token refresh asks again only in
 * that case. The last registered token and user id are saved so a repeat of the same pair sends
 * nothing. Badge clearing sends a separate GET with the same identifiers.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;
using System;

namespace DalneRio
{
	public sealed class SWNotificationManager : MonoBehaviour {
		[SerializeField]
		private string notificationServerURL = "https://notification.example";

		private const string swHasRequestedNotificationToken = "6wHasRequestedNotificationToken";
		private const string swNotificationRegisteredUserId = "6wNotificationRegisteredUserId";
		private const string swNotificationDeviceToken = "6wNotificationDeviceToken";

		private const string notificationManagerClass = "com.dranonex.sdk.NotificationManager";

		// Singleton
		private static SWNotificationManager _instance = null;
		public static SWNotificationManager Instance { 
			get { 
				return _instance; 
			} 
		}

		/// <summary>
		/// The first instance becomes Instance; any later one logs an error and destroys its
		/// GameObject.
		/// </summary>
		void Awake() {
			if(_instance == null) {
				_instance = this;
			} else if(_instance != this) {
				Debug.LogError("ERROR: Multiple SWNotificationManager Found");
				Destroy(gameObject);
			}
		}

		[Serializable]
		public class UnityStringEvent : UnityEvent<string>{}
		/// <summary>
		/// Invoked with each received token before registration starts.
		/// </summary>
		public UnityStringEvent onReceiveNotificationToken;

		#region Android Impl Methods
		private static AndroidJavaObject _notificationManager = null;
		/// <summary>
		/// Java object created on first use; RequestNotification calls a static method through it.
		/// </summary>
		private static AndroidJavaObject notificationManager {
			get {
				if (_notificationManager == null) {
					_notificationManager = new AndroidJavaObject(notificationManagerClass);
				}
				return _notificationManager;
			}
		}

		public void RequestNotification(){
			// Set before the Java call, so later token refreshes re-request even if this request
			// never returns a token.
			PlayerPrefs.SetInt(swHasRequestedNotificationToken,1);
			object[] args = new object[1];
			args [0] = SWSDKCore.androidGCMProjectNumber;
			// The Java call is posted to the Android UI thread and runs later, after this method
			// has returned.
			SWSDKCore.currentActivity.Call ( "runOnUiThread", new AndroidJavaRunnable(() => {
				notificationManager.CallStatic ("RequestNotification",args);
			}));
		}

		public void UpdateNotificationToken(){
			// Goes through OnTokenRefresh, so nothing happens unless RequestNotification has run
			// before and its flag is still saved.
			OnTokenRefresh (String.Empty);
		}

		// Message gets sent from the AndroidNotificationService.java 
		private void OnTokenRefresh(string s) {
			// The argument is ignored; only the saved flag decides.
			int hasRequestedNotification = PlayerPrefs.GetInt (swHasRequestedNotificationToken);
			if (hasRequestedNotification == 1) {
				RequestNotification ();
			}
		}

		// Message gets sent from the AndroidNotificationService.java 
		private void OnReceiveNotificationToken(string token) {
			SWSDKDebug.Log ("SWNotificationManager OnReceiveNotificationToken: " + token);
			onReceiveNotificationToken.Invoke (token);
			RegisterNotificationToken (token);
		}
		#endregion

		#region Notification Register
		// registrationId makes targeted notification possible
		public void RegisterNotificationToken(string token){
			string prevToken = PlayerPrefs.GetString (swNotificationDeviceToken);

			string prevUserId = null;
			if (PlayerPrefs.HasKey (swNotificationRegisteredUserId)) {
				prevUserId = PlayerPrefs.GetString (swNotificationRegisteredUserId);
			}

			// Only request registration when token/userId changes
			if (!string.Equals (prevToken, token) || !string.Equals (prevUserId, SWAccessManager.userInfo.userId)) {

				if (!string.IsNullOrEmpty (token)) {
					// Both values are saved before the request finishes. A failed server call
					// clears the saved token, so the next token received registers again.
					PlayerPrefs.SetString (swNotificationDeviceToken, token);

					PlayerPrefs.SetString (swNotificationRegisteredUserId, SWAccessManager.userInfo.userId);

					SWSDKDebug.Log ("SWNotificationManager RegisterNotificationToken: " + token);

					StartCoroutine (RegisterNotificationTokenCoroutine (token));

					if (SWSDKData.Instance.enableAdjust) {
						SWAdjustWrapper.SetDeviceToken (token);
					}

					if (SWSDKData.Instance.enableAppsFlyer) {
						SWAppsFlyerWrapper.RegisterDeviceToken (token);
					}

					if (SWSDKData.Instance.enableHelpshift) {
						SWHelpshiftWrapper.RegisterDeviceToken (token);
					}
				} else {
					SWSDKDebug.LogError ("SWNotificationManager RegisterNotificationToken: empty token (ignored)");
				}
			}
		}

		/// <summary>
		/// One fire-and-forget GET. A failure is logged, and the stored token is cleared.
		/// </summary>
		private IEnumerator RegisterNotificationTokenCoroutine(string token){
			string appId = "000";
			string url = string.Empty;

			// Set Android/iOS appId
			// Upper Case
			appId = SWSDKData.Instance.swAndroidAppId;

			// Each value is escaped on its own so that '&' or '=' in an id cannot split the query.
			url = string.Format ("{0}/android_device_token.php?appid={1}&gudid={2}&udid={3}&vid={4}&token={5}", notificationServerURL,
				Uri.EscapeDataString(appId),
				Uri.EscapeDataString(SWAccessManager.userInfo.userId),
				Uri.EscapeDataString(SWSDKCore.GetUDID()),
				Uri.EscapeDataString(SWSDKCore.GetVID()),
				Uri.EscapeDataString(token)			
			);
			SWSDKDebug.Log ("SWNotificationManager RegisterNotificationToken Target Url: " + url);

			// Yielding a WWW resumes the coroutine once the request finishes, whether it succeeded
			// or not.
			WWW www = new WWW (url);
			yield return www;
			if (!string.IsNullOrEmpty (www.error)) {
				SWSDKDebug.LogError ("SWNotificationManager RegisterNotificationToken Error: " + www.error);
				// Only the token is cleared and the saved user id stays, which is enough because a
				// change in either value forces a new registration.
				PlayerPrefs.DeleteKey (swNotificationDeviceToken);
				yield break;
			} else {
				SWSDKDebug.Log ("SWNotificationManager RegisterNotificationToken Response: " + www.text);
			}
		}
		#endregion

		#region Notification Clear
		/// <summary>
		/// Does not check whether a token was ever registered before sending.
		/// </summary>
		public void ClearNotificationBadge(){
			SWSDKDebug.Log ("SWNotificationManager ClearNotificationBadge");
			StartCoroutine(ClearNotificationBadgeCoroutine());
		}

		private IEnumerator ClearNotificationBadgeCoroutine(){
			string appId = "000";
			string url = string.Empty;

			// Set Android/iOS appId
			// Upper Case
			appId = SWSDKData.Instance.swAndroidAppId;

			// Same identifiers as registration, without the token.
			url = string.Format ("{0}/reset_badge.php?appid={1}&gudid={2}&udid={3}&vid={4}", notificationServerURL,
				Uri.EscapeDataString(appId),
				Uri.EscapeDataString(SWAccessManager.userInfo.userId),
				Uri.EscapeDataString(SWSDKCore.GetUDID()),
				Uri.EscapeDataString(SWSDKCore.GetVID())
			);
			SWSDKDebug.Log ("SWNotificationManager ClearNotificationBadge Target Url: " + url);

			WWW www = new WWW (url);
			yield return www;
			// An error is only logged; no saved state changes.
			if (!string.IsNullOrEmpty (www.error)) {
				SWSDKDebug.LogError ("SWNotificationManager ClearNotificationBadge Error: " + www.error);
				yield break;
			} else {
				SWSDKDebug.Log ("SWNotificationManager ClearNotificationBadge Response: " + www.text);
			}
		}
		#endregion
	}
}
