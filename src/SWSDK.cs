/*
 * Runs the SDK as one persistent MonoBehaviour. At Start it looks up each enabled third-party SDK
 * by reflection and initializes its wrapper only if the type is found. While the user is logged
 * in, Update sends a heartbeat and advances the stored level durations every heartbeatInterval
 * seconds. The static Log methods send each event to the REST helper first and then to each
 * enabled wrapper. Purchase verification posts the receipt and signature to the payment server and
 * hands the parsed result to a callback or a VerifyResult holder.
 */
using UnityEngine;
using System.Collections;
using DalneRio;

public sealed class SWSDK : MonoBehaviour {
	private const string paymentAuthenticationServerURL = "https://payment-verify.example";

	[System.NonSerialized]
	public static string sdkVersion = "1.0.11";

	private const string sdkManagerClass = "com.dranonex.sdk.SDKManager";

	// Singleton
	private static SWSDK _instance = null;
	public static SWSDK Instance { 
		get { 
			return _instance; 
		} 
	}

	#region Unity Methods
	// Unity Awake
	void Awake() {
		// Kept across scene loads. A duplicate is destroyed at once, so two instances never both
		// add to the shared static heartbeat timer and double its speed.
		if(_instance == null) {
			_instance = this;
			DontDestroyOnLoad(gameObject);
		} else if(_instance != this) {
			Debug.LogError("ERROR: Multiple SWSDK Instance Found");
			DestroyImmediate(gameObject);
		}
	}

	// Unity Start
	void Start(){
		SWSDKDebug.Log ("SWSDK Init Version: " + sdkVersion);
		
		if (SWSDKData.Instance.enableHelpshift) {
			// Type.GetType with a name that lacks an assembly looks only in the calling assembly
			// and mscorlib. Helpshift, Adjust, Fox and the first PartyTrack lookup are found only
			// when those types sit in that scope; Facebook's name carries its assembly.
			SWHelpshiftWrapper.helpshiftType = System.Type.GetType ("Helpshift.HelpshiftSdk");
			if (SWHelpshiftWrapper.helpshiftType != null) {
				SWHelpshiftWrapper.Init ();
			} else {
				SWSDKDebug.LogError ("Helpshift is enabled but no sdk can be found.");
			}
		}

		if (SWSDKData.Instance.enableAdjust) {
			SWAdjustWrapper.adjustType = System.Type.GetType ("com.adjust.sdk.Adjust");
			if (SWAdjustWrapper.adjustType != null) {
				SWAdjustWrapper.Init ();
			} else {
				SWSDKDebug.LogError ("Adjust is enabled but no sdk can be found.");
			}
		}

		if (SWSDKData.Instance.enableAppsFlyer) {
			// AppsFlyer is matched by simple class name among all MonoBehaviour subclasses in all
			// loaded assemblies; the first match wins, whatever its namespace.
			System.Type[] types = SWSDKCore.GetAllSubTypes(typeof(MonoBehaviour));
			foreach (System.Type type in types) {
				if (type.Name == "AppsFlyer") {
					SWAppsFlyerWrapper.appsFlyerType = type;
					break;
				}
			}

			if (SWAppsFlyerWrapper.appsFlyerType != null) {
				SWAppsFlyerWrapper.Init ();
			} else {
				SWSDKDebug.LogError ("AppsFlyer is enabled but no sdk can be found.");
			}
		}

		if (SWSDKData.Instance.enableFacebook) {
			SWFacebookWrapper.fbType = System.Type.GetType ("Facebook.Unity.FB,Facebook.Unity");
			if (SWFacebookWrapper.fbType != null) {
				SWFacebookWrapper.Init ();
			} else {
				SWSDKDebug.LogError ("Facebook is enabled but no sdk can be found.");
			}
		}

		if (SWSDKData.Instance.enableFox) {
			SWFoxWrapper.foxType = System.Type.GetType ("Cyz.Fox");
			if (SWFoxWrapper.foxType != null) {
				SWFoxWrapper.Init ();
			} else {
				SWSDKDebug.LogError ("FOX is enabled but no sdk can be found.");
			}
		}

		if (SWSDKData.Instance.enablePartyTrack) {
			SWPartyTrackWrapper.partytrackType = System.Type.GetType ("Partytrack");
			
			// Falls back to scanning every loaded type by simple name when the direct lookup
			// fails.
			if (SWPartyTrackWrapper.partytrackType == null) {
				System.Type[] types = SWSDKCore.GetAllSubTypes (null);
				foreach (System.Type type in types) {
					if (type.Name == "Partytrack") {
						SWPartyTrackWrapper.partytrackType = type;
						break;
					}
				}
			}

			if (SWPartyTrackWrapper.partytrackType != null) {
				SWPartyTrackWrapper.Init ();
			} else {
				SWSDKDebug.LogError ("PartyTrack is enabled but no sdk can be found.");
			}
		}
	}

	// Unity Update
	void Update(){
		// The timer advances only while logged in, so logged-out time never counts toward a
		// heartbeat or a level duration.
		if (SWAccessManager.userInfo.isLoggedIn ()) {
			SWSDKCore.heartbeatTimer += Time.deltaTime;
			if (SWSDKCore.heartbeatTimer >= SWSDKCore.heartbeatInterval) {
				// Reset to zero rather than reduced by the interval, so the last frame's overshoot
				// is dropped: reaching 120.02 starts the next period at 0.
				SWSDKCore.heartbeatTimer = 0.0f;

				SWRestApiHelper.Heartbeat ();

				// LogLevel adds the current timer value on top of these whole 120-second steps.
				SWSDKCore.LevelDurationsHeartbeat ();
			}
		}
	}
	#endregion

	#region Android Impl Methods
	private static AndroidJavaObject _sdkManager = null;
	/// <summary>
	/// Created on first access and reused afterwards.
	/// </summary>
	public static AndroidJavaObject sdkManager {
		get {
			if (_sdkManager == null) {
				_sdkManager = new AndroidJavaObject(sdkManagerClass);
			}
			return _sdkManager;
		}
	}
	#endregion

	#region App Wake Method
	void OnApplicationPause(bool paused) {
		if (paused) {
			SWSDKDebug.Log ("Entered background");

		} else {
			SWSDKDebug.Log ("Resumed from background");
			
			// On every resume, session tracking goes to the cross-sell manager and, when Fox is
			// enabled and its type was found, to Fox; nothing is sent on entering background.
			SWXSellManager.Instance.TrackSession ();

			if (SWSDKData.Instance.enableFox && SWFoxWrapper.foxType != null) {
				SWFoxWrapper.TrackSession();
			}
		}
	}
	#endregion

	#region Unity Request Method
	public static void SendUrlRequest(string url, string tag = ""){
		// Coroutines need a live MonoBehaviour, so without an instance the request is dropped
		// silently.
		if (_instance) {
			_instance.StartCoroutine (DoSendRequest (url, tag));
		}
	}

	private static IEnumerator DoSendRequest(string url, string tag){
#pragma warning disable
        WWW www = new WWW (url);
        yield return www;
        if (!string.IsNullOrEmpty (www.error)) {
			// A non-empty tag is followed by a space, so tag "Login" logs "Login Error: ..." and
			// an empty tag logs "Error: ...".
			SWSDKDebug.LogError(tag + (string.IsNullOrEmpty(tag) ? string.Empty : " " ) + "Error: " + www.error);
		} else {
			SWSDKDebug.Log(tag + (string.IsNullOrEmpty(tag) ? string.Empty : " " ) + "Response: " + www.text);
		}
#pragma warning restore
    }
	#endregion

	#region Analytics Methods
	public static void LogFtue(int step){
		SWSDKDebug.Log ("SWSDK Log Ftue: " + step);

		// The REST helper is always called; each wrapper is called only when its flag is on.
		SWRestApiHelper.LogFtue (step);

		// Appsflyer
		if (SWSDKData.Instance.enableAppsFlyer) {
			SWAppsFlyerWrapper.LogFtue (step);
		}

		// Facebook
		if (SWSDKData.Instance.enableFacebook) {
			SWFacebookWrapper.LogFtue (step);
		}
			
		// Fox/CYZ
		if (SWSDKData.Instance.enableFox) {
			SWFoxWrapper.LogFtue (step);
		}
	}

	public static void LogTutorialComplete(){
		SWSDKDebug.Log ("SWSDK Log Tutorial Complete");

		SWRestApiHelper.LogTutorialComplete ();

		//AppsFlyer
		if (SWSDKData.Instance.enableAppsFlyer) {
			SWAppsFlyerWrapper.LogTutorialComplete ();
		}

		// Facebook
		if (SWSDKData.Instance.enableFacebook) {
			SWFacebookWrapper.LogTutorialComplete ();
		}

		// Fox/CYZ
		if (SWSDKData.Instance.enableFox) {
			SWFoxWrapper.LogTutorialComplete ();
		}
	}

	public static void LogLevel (int level, string levelType){
		// Read before ResetLevelDuration clears the entry. -1 (no readable entry) reports 0;
		// otherwise the partial heartbeat timer is added, so a stored 240 with the timer at 37.8
		// reports 277.
		int duration = SWSDKCore.GetLevelDuration (levelType);
		if (duration < 0) {
			duration = 0;
		} else {
			duration += (int) SWSDKCore.heartbeatTimer;
		}

		SWSDKDebug.Log ("SWSDK Log Level: " + level + ", " + levelType + ", " + duration);

		// Restarts this type's count at 0, which also creates the entry on the first call so later
		// heartbeats add to it.
		SWSDKCore.ResetLevelDuration (levelType);

		SWRestApiHelper.LogLevel (level, levelType, duration);

		// Appsflyer
		if (SWSDKData.Instance.enableAppsFlyer) {
			SWAppsFlyerWrapper.LogLevel (level, levelType);
		}

		// Facebook
		if (SWSDKData.Instance.enableFacebook) {
			SWFacebookWrapper.LogLevel (level, levelType);
		}

		// Fox/CYZ
		if (SWSDKData.Instance.enableFox) {
			SWFoxWrapper.LogLevel (level, levelType);
		}
	}

	public static void LogIapPurchase(string sku, float val, string currency, string receipt){
		SWSDKDebug.Log ("SWSDK Log Iap Purchase: " + sku + ", " + val + ", " + currency + ", " + receipt);

		// The receipt reaches only the REST helper; the wrappers get sku, value and currency.
		SWRestApiHelper.LogIapPurchase (sku, val, currency, receipt);

		// Appsflyer
		if (SWSDKData.Instance.enableAppsFlyer) {
			SWAppsFlyerWrapper.LogIapPurchase (sku, val, currency);
		}

		// Facebook
		if (SWSDKData.Instance.enableFacebook) {
			SWFacebookWrapper.LogIapPurchase (sku, val, currency);
		}

		// Fox/CYZ
		if (SWSDKData.Instance.enableFox) {
			SWFoxWrapper.LogIapPurchase (sku, val, currency);
		}

		// Partytrack
		if (SWSDKData.Instance.enablePartyTrack) {
			SWPartyTrackWrapper.LogIapPurchase (sku, val, currency);
		}
	}

	public static void LogViPurchase(string sku, float val, string currency, int qty, string tag){
		SWSDKDebug.Log ("SWSDK Log Vi Purchase: " + sku + ", " + val + ", " + currency + ", " + qty + ", " + tag);

		// Sent to the REST helper only, with no wrapper calls.
		SWRestApiHelper.LogViPurchase (sku, val, currency, qty, tag);
	}

	public static void LogFacebookId(string fbId){
		SWSDKDebug.Log ("SWSDK Log Facebook Id: " + fbId);

		SWRestApiHelper.LogFacebookId (fbId);
	}
	#endregion

    #region Payment Related Methods
	/// <summary>
	/// Mutable holder for the coroutine overload that has no callback; it reads false until that
	/// coroutine finishes and sets val.
	/// </summary>
	public class VerifyResult {
		public bool val;

		public VerifyResult() {
			val = false;
		}
	}

	/// <summary>
	/// Runs only when iterated as a coroutine, for example through StartCoroutine. The form is
	/// POSTed to gp_verify.php, the coroutine polls isDone once per frame, and callback receives
	/// true only when VerifyPurchaseParseResult accepts the reply.
	/// </summary>
	public static IEnumerator VerifyPurchase(string productId, string receiptData, string dataSignature, System.Action<bool> callback){
		string appId = SWSDKData.Instance.swAndroidAppId;
		string targetUrl = paymentAuthenticationServerURL + "/gp_verify.php";

		SWSDKDebug.Log ("SWSDK Verify Purchase");

		WWWForm wf = new WWWForm ();
		wf.AddField ("receipt", receiptData);
		wf.AddField ("appid", appId);
		wf.AddField ("signature", dataSignature);

        #pragma warning disable
        WWW www = new WWW (targetUrl, wf);
		while(!www.isDone){
			yield return null;
		}
        #pragma warning restore

        callback.Invoke(SWSDKCore.VerifyPurchaseParseResult(productId, www));
	}

	/// <summary>
	/// Same request as the callback overload. The result is written into ret after the request
	/// completes, so ret must not be null.
	/// </summary>
	public static IEnumerator VerifyPurchase(string productId, string receiptData, string dataSignature, VerifyResult ret){
		string appId = SWSDKData.Instance.swAndroidAppId;
		string targetUrl = paymentAuthenticationServerURL + "/gp_verify.php";

		SWSDKDebug.Log ("SWSDK Verify Purchase");

		WWWForm wf = new WWWForm ();
		wf.AddField ("receipt", receiptData);
		wf.AddField ("appid", appId);
		wf.AddField ("signature", dataSignature);

        #pragma warning disable
        WWW www = new WWW (targetUrl, wf);
		while(!www.isDone){
			yield return null;
		}
        #pragma warning restore

        ret.val = SWSDKCore.VerifyPurchaseParseResult(productId, www);
	}
	#endregion
}
