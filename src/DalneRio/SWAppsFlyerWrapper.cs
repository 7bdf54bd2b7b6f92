/*
 * Sends install, tutorial, level and purchase events to the AppsFlyer SDK through reflection on
 * appsFlyerType. While that field is null, every method returns without doing anything. Init must
 * run before the logging methods. It sets the dev key, the debug flag and the app ID, then calls
 * init, and finally sets a GCM project number. The event methods each build a string dictionary of
 * af_ parameters and pass it with an event name to the static trackRichEvent.
 */
using System;
using System.Reflection;
using UnityEngine;
using System.Collections.Generic;

namespace DalneRio
{
	public class SWAppsFlyerWrapper
	{
		const string swAppsFlyerDeviceToken = "6wAppsFlyerDeviceToken";

		//find AppsFlyer class
		public static Type appsFlyerType = null;

		public static void Init()
		{
			// The order of the static calls is kept: key, debug flag, app ID, then init, then the
			// GCM number.
			if(appsFlyerType != null)
			{
				//AppsFlyer.setAppsFlyerKey
				object[] appsFlyerKeyParameter = new object[] { SWSDKData.Instance.appsFlyerDevKey };
				MethodInfo setAppsFlyerKeyMethod = appsFlyerType.GetMethod("setAppsFlyerKey");
				setAppsFlyerKeyMethod.Invoke(null, appsFlyerKeyParameter);
				
				//AppsFlyer.setIsDebug
				object[] isDebugParameter = new object[] { SWSDKData.Instance.debugOn };
				MethodInfo setIsDebugMethod = appsFlyerType.GetMethod("setIsDebug");
				setIsDebugMethod.Invoke(null, isDebugParameter);
				
				//AppsFlyer.setAppID
				string bundleId = Application.bundleIdentifier;
				object[] appIdParameter = new object[] { bundleId };
				MethodInfo setAppIDMethod = appsFlyerType.GetMethod("setAppID");
				setAppIDMethod.Invoke(null, appIdParameter);
				
				//AppsFlyer.init
				object[] keyParameter = new object[] { SWSDKData.Instance.appsFlyerDevKey };
				MethodInfo initMethod = appsFlyerType.GetMethod("init");
				initMethod.Invoke(null, keyParameter);
				
				//AppsFlyer.setGCMProjectNumber
				string gcmProjectNumber = "YOUR_GCM_PROJECT_NUMBER";
				object[] gcmProjectNumberParameter = new object[] { gcmProjectNumber };
				MethodInfo setGCMProjectNumberMethod = appsFlyerType.GetMethod("setGCMProjectNumber");
				setGCMProjectNumberMethod.Invoke(null, gcmProjectNumberParameter);
			}
		}
		
		public static void LogFtue(int step)
		{
			if(appsFlyerType != null)
			{
				//AppsFlyer.trackRichEvent
				Dictionary<string,string> ftueParam = new Dictionary<string,string>();
		        // The step is turned into text by concatenation, so step 3 becomes "3" and -1
		        // becomes "-1". af_success is always "true" here.
		        ftueParam.Add("af_content_id", "" + step);
		        ftueParam.Add("af_success", "true");
				// trackRichEvent receives two arguments: the event name and the dictionary. If a
				// method with that name is missing, GetMethod returns null and Invoke throws.
				object[] logFtueEventParameter = new object[] { "af_ftue", ftueParam };
				MethodInfo logFtueEventMethod = appsFlyerType.GetMethod("trackRichEvent");
				logFtueEventMethod.Invoke(null, logFtueEventParameter);
			}
		}

		public static void LogTutorialComplete()
		{
			if(appsFlyerType != null)
			{
				//AppsFlyer.trackRichEvent
				Dictionary<string,string> tutorialParam = new Dictionary<string,string>();
				tutorialParam.Add("af_success", "true");
				object[] logTutorialParameter = new object[] { "af_tutorial_completion", tutorialParam };
				MethodInfo logTutorialCompleteMethod = appsFlyerType.GetMethod("trackRichEvent");
				logTutorialCompleteMethod.Invoke(null, logTutorialParameter);
			}
		}
		
		public static void LogLevel(int level, string levelType)
		{
			if(appsFlyerType != null)
			{
				//AppsFlyer.trackRichEvent
				Dictionary<string,string> levelParam = new Dictionary<string,string>();
				// Dictionary.Add accepts a null value, so a null levelType is sent as a null
				// af_content_type.
				levelParam.Add("af_level", "" + level);
				levelParam.Add("af_content_type", levelType);
				object[] logLevelParameter = new object[] { "af_level_achieved", levelParam };
				MethodInfo logLevelEventMethod = appsFlyerType.GetMethod("trackRichEvent");
				logLevelEventMethod.Invoke(null, logLevelParameter);
			}
		}
		
		public static void LogIapPurchase(string sku, float val, string currency)
		{
			if(appsFlyerType != null)
			{
				//AppsFlyer.trackRichEvent
				Dictionary<string,string> purchaseParam = new Dictionary<string,string>();
				purchaseParam.Add("af_content_id", sku);
		        // Revenue is formatted with two decimals and a decimal point in every locale, e.g. 0.99f
		        // becomes "0.99".
		        purchaseParam.Add("af_revenue", String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.00}", val));
		        purchaseParam.Add("af_currency", currency);
		        // Every purchase is reported as a single unit.
		        purchaseParam.Add("af_quantity", "1");
				object[] logIapPurchaseEventParameter = new object[] { "af_purchase", purchaseParam };
				MethodInfo logIapPurchaseEventMethod = appsFlyerType.GetMethod("trackRichEvent");
				logIapPurchaseEventMethod.Invoke(null, logIapPurchaseEventParameter);
			}
		}
		
		public static void RegisterDeviceToken(string token)
		{
			if(appsFlyerType != null)
			{
				//AppsFlyer.updateServerUninstallToken
				object[] tokenParameter = new object[] { token };
				// The push token is passed unchanged to AppsFlyer's uninstall-tracking call.
				MethodInfo updateServerUninstallTokenMethod = appsFlyerType.GetMethod("updateServerUninstallToken");
				updateServerUninstallTokenMethod.Invoke(null, tokenParameter);
			}
		}
	}
}
