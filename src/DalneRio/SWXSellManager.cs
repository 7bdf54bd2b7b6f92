using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace DalneRio
{
	sealed public class SWXSellManager : MonoBehaviour
	{
		const string swXSellTimeStamp = "6wXSellTimestamp";
		
		const string xsellManagerClass = "com.dranonex.sdk.XSellManager";
		static AndroidJavaObject _xsellManager;

		[SerializeField] 
		string xsellServerURL = "https://mobile-xsell.example/prompt.php";

		static SWXSellManager _instance = null;
		public static SWXSellManager Instance
		{
			get
			{
				return _instance;
			}
		}
		
		void Awake()
		{
			if(_instance == null)
			{
				_instance = this;
			}
			else if(_instance != this)
			{
				Debug.LogError("ERROR: Multiple SWXSellManager Found");
				Destroy(gameObject);
			}
		}

		public void TrackSession()
		{
			string lastXSellTimeString = PlayerPrefs.GetString(swXSellTimeStamp);

			long currentTimeStamp = SWSDKCore.GetCurrentTimeStamp();
			
			if(lastXSellTimeString == string.Empty)
			{
				PlayerPrefs.SetString(swXSellTimeStamp, currentTimeStamp + string.Empty);
			}		
			else
			{
				long lastXSellTime;
				if(long.TryParse(lastXSellTimeString, out lastXSellTime))
				{
					SWSDKDebug.Log("SWXSellManager TrackSession currentTimeStamp: " + currentTimeStamp + ", lastXSellTime: " + lastXSellTime);
					double timeDifference = currentTimeStamp - lastXSellTime;
					
					if(timeDifference > SWSDKCore.xsellCooldown)
					{
						PlayerPrefs.SetString(swXSellTimeStamp, currentTimeStamp + string.Empty);
						
						XSellRequest();
					}
				}
				else
				{
					PlayerPrefs.SetString(swXSellTimeStamp, currentTimeStamp + string.Empty);
				}
			}
		}

		static AndroidJavaObject xsellManager
		{
			get
			{
				if(_xsellManager == null)
				{
					_xsellManager = new AndroidJavaObject(xsellManagerClass);
				}
				return _xsellManager;
			}
		}

		public void XSellRequest()
		{
			StartCoroutine("SendXSellRequest");
		}
		
		IEnumerator SendXSellRequest()
		{
			string appId = "000";
			
			#if UNITY_IOS
			appId = SWSDKData.Instance.swIOSAppId;
			#elif UNITY_ANDROID
			appId = SWSDKData.Instance.swAndroidAppId;
			#endif
			
			string xSellUrl = string.Format("{0}?client={1}&appid={2}", xsellServerURL, SWSDKCore.GetDeviceType(), appId);
			SWSDKDebug.Log("SWXSellManager SendXSellRequest Target Url: " + xSellUrl);
			
			WWW www = new WWW(xSellUrl);
			yield return www;
			
			string error = www.error;
			if(!string.IsNullOrEmpty(error))
			{
				SWSDKDebug.LogError("SWXSellManager SendXSellRequest Error: " + www.error);
				yield break;
			}
			
			SWSDKDebug.Log("SWXSellManager SendXSellRequest Response: " + www.text);
			
			JSONObject json = new JSONObject(www.text);
			if(json)
			{
				HandleXSellJson(json);
			}
		}
		
		void HandleXSellJson(JSONObject json)
		{
			try
			{
				int status = SWSDKCore.JsonParseInt(json, "status", true);
				if(status == 1)
				{
					string name = SWSDKCore.JsonParseString(json, "name", true);
					name = ConvertUnicodeToString(name);
					
					string message = SWSDKCore.JsonParseString(json, "message", true);
					message = ConvertUnicodeToString(message);
					
					string url = SWSDKCore.JsonParseString(json, "url", true);
					url = Regex.Unescape(url);
					
					string deeplink = SWSDKCore.JsonParseString(json, "deeplink", true);
					deeplink = Regex.Unescape(deeplink);
					
					ShowXSell(name, message, url, deeplink);
				}
			}
			catch(Exception e)
			{
				SWSDKDebug.LogError(e.Message);
			}
		}
		
		public void ShowXSell(string title, string message, string url, string deeplink)
		{
			SWSDKDebug.Log("SWXSellManager ShowXSell: " + title + ", " + message + ", " + url + ", " + deeplink);
		
			object[] param = new object[] { title, message, url, deeplink };
			SWSDKCore.currentActivity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
			{
				xsellManager.CallStatic("showXSellDialogPopup", param);
			}));
		}
		
		string ConvertUnicodeToString(string s)
		{
			return Regex.Replace(s,
			                     @"\\[Uu]([0-9A-Fa-f]{4})",
			                     m => char.ToString(
			(char) ushort.Parse(m.Groups[1].Value, System.Globalization.NumberStyles.AllowHexSpecifier)
			)
			                     );
		}
	}
}
