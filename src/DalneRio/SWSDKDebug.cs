/*
 * Offers debug-only logging wrappers and a TestSDK self-check, all gated on
 * SWSDKData.Instance.debugOn. TestSDK reports any missing manager singletons and logs each device
 * identifier from SWSDKCore. It then fires every SWSDK logging API once with dummy values and
 * starts a cross-sell request and a notification request. A one-shot listener logs the first
 * notification token that arrives and then unsubscribes itself.
 */
using UnityEngine;

namespace DalneRio
{
	sealed public class SWSDKDebug
	{
		public static void TestSDK()
		{
			if(SWSDKData.Instance.debugOn)
			{
				// A missing singleton is only reported here and does not stop the test. The later
				// steps check the managers again before using them.
				if(SWSDK.Instance == null)
				{
					Debug.LogError("SWSDK Instance NULL");
				}
				if(SWAccessManager.Instance == null)
				{
					Debug.LogError("SWAccessManager Instance NULL");
				}
				if(SWXSellManager.Instance == null)
				{
					Debug.LogError("SWXSellManager Instance NULL");
				}
				if(SWNotificationManager.Instance == null)
				{
					Debug.LogError("SWNotificationManager Instance NULL");
				}
				string device_type = SWSDKCore.GetDeviceType();
				Debug.Log("SWSDKCore.GetDeviceType(): " + device_type);
				string gudid = SWSDKCore.GetGUDID();
				Debug.Log("SWSDKCore.GetGUDID(): " + gudid);
				string adid = SWSDKCore.GetADID();
				Debug.Log("SWSDKCore.GetADID(): " + adid);
				string udid = SWSDKCore.GetUDID();
				Debug.Log("SWSDKCore.GetUDID(): " + udid);
				string vid = SWSDKCore.GetVID();
				Debug.Log("SWSDKCore.GetVID(): " + vid);

				// -1 and 0f are dummy inputs so that each logging path runs without real data.
				SWSDK.LogFtue(-1);
				SWSDK.LogTutorialComplete();
				SWSDK.LogLevel(-1, "DEBUG_TYPE");
				SWSDK.LogIapPurchase("DEBUG_SKU", 0f, "USD", "DEBUG_RECEIPT");
				SWSDK.LogViPurchase("DEBUG_SKU", 0f, "USD", 1, "DEBUG_TAG");
				SWSDK.LogFacebookId("DEBUG_FBID");
				if(SWXSellManager.Instance != null)
				{
					SWXSellManager.Instance.XSellRequest();
				}

				if(SWNotificationManager.Instance != null)
				{
					SWNotificationManager.Instance.RequestNotification();
					// The listener is attached after the request, so it only sees tokens delivered
					// after this point.
					SWNotificationManager.Instance.onReceiveNotificationToken.AddListener(DebugOnReceiveNotificationToken);
				}
			}
			else
			{
				Debug.LogError("SWSDKDebug TestSDK Error: debug mode is off");
			}
		}

		static void DebugOnReceiveNotificationToken(string token)
		{
			Debug.Log("SWSDKDebug OnReceiveNotificationToken: " + token);
			// The listener removes itself, so only the first token received is logged.
			SWNotificationManager.Instance.onReceiveNotificationToken.RemoveListener(DebugOnReceiveNotificationToken);
		}

		//Custom Debug.Log
		public static void Log(object message)
		{
			// With debugOn false, nothing is logged, and this includes errors sent through
			// LogError.
			if(SWSDKData.Instance.debugOn)
			{
				Debug.Log(message);
			}
		}
		
		/// <summary>
		/// Object here means UnityEngine.Object, because System is not imported in this file.
		/// </summary>
		public static void Log(object message, Object context)
		{
			if(SWSDKData.Instance.debugOn)
			{
				Debug.Log(message, context);
			}
		}

		public static void LogError(object message)
		{
			if(SWSDKData.Instance.debugOn)
			{
				Debug.LogError(message);
			}
		}
		
		public static void LogError(object message, Object context)
		{
			if(SWSDKData.Instance.debugOn)
			{
				Debug.LogError(message, context);
			}
		}
	}
}
