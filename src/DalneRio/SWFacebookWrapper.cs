/*
 * Reaches the Facebook Unity SDK's static FB class through reflection on fbType. While fbType is
 * null, every method returns at once. Init looks up the three-argument FB.Init and binds
 * FBInitCallback as its InitDelegate, so ActivateApp runs only once the SDK reports that it is
 * ready. The logging methods build object dictionaries of fb_ parameters and pass them to
 * LogAppEvent, or to LogPurchase for purchases.
 */
using System;
using System.Reflection;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;

namespace DalneRio
{
	public class SWFacebookWrapper
	{
		public static string fbAppName;
		public static string fbAppId;
		public static string fbClientToken;
		//find Facebook class
		public static Type fbType = null;

		/// <summary>
		/// This method is bound by name in Init, so it must stay public, static and parameterless
		/// to match InitDelegate.
		/// </summary>
		public static void FBInitCallback()
		{
			if(fbType != null)
			{
				//FB.ActivateApp
				MethodInfo activateAppMethod = fbType.GetMethod("ActivateApp");
				activateAppMethod.Invoke(null, null);
			}
		}
		
		public static void Init()
		{
			if(fbType != null)
			{
				//FB.Init(null, null, null)
				MethodInfo initMethod = fbType.GetMethods().FirstOrDefault(method => method.Name == "Init" && method.GetParameters().Count() == 3);
				
				// The assembly-qualified name lets the delegate type be found in the
				// Facebook.Unity assembly.
				Type fbInitDelegateType = Type.GetType("Facebook.Unity.InitDelegate,Facebook.Unity");
				Type dranonexInitWrapperType = typeof(SWFacebookWrapper);
				// Because throwOnBindFailure is true, a signature mismatch throws here instead of
				// returning null.
				var fbInitDelegate = Delegate.CreateDelegate(fbInitDelegateType, dranonexInitWrapperType, "FBInitCallback", true);
				
				// Only the init callback is supplied; the other two Init arguments are passed as
				// null.
				object[] parameter = new object[] {fbInitDelegate, null, null };
				initMethod.Invoke(null, parameter);
			}
		}
		
		public static void LogFtue(int step)
		{
			if(fbType != null)
			{
				//FB.LogAppEvent("fb_ftue", null, dic)
				Dictionary<string,object> ftueParam = new Dictionary<string,object>();
		        // Indexer assignment overwrites any existing key instead of throwing the way
		        // Dictionary.Add would.
		        ftueParam["fb_content_id"] = "" + step;
		        ftueParam["fb_success"] = "1";
				// The middle argument is passed as null, and the parameters go third.
				object[] logFtueEventParameter = new object[] { "fb_ftue", null, ftueParam };
				MethodInfo logFtueEventMethod = fbType.GetMethod("LogAppEvent");
				logFtueEventMethod.Invoke(null, logFtueEventParameter);
			}
		}

		public static void LogTutorialComplete()
		{
			if(fbType != null)
			{
				//FB.LogAppEvent("fb_mobile_tutorial_completion", null, dic)
				Dictionary<string,object> tutorialParam = new Dictionary<string,object>();
				tutorialParam["fb_content_type"] = "tc";
				tutorialParam["fb_success"] = "1";
				object[] logTutorialParameter = new object[] { "fb_mobile_tutorial_completion", null, tutorialParam };
				MethodInfo logTutorialCompleteMethod = fbType.GetMethod("LogAppEvent");
				logTutorialCompleteMethod.Invoke(null, logTutorialParameter);
			}
		}

		public static void LogLevel(int level, string levelType)
		{
			if(fbType != null)
			{
				//FB.LogAppEvent("fb_mobile_level_achieved", null, dic)
				Dictionary<string,object> levelParam = new Dictionary<string,object>();
		        levelParam["fb_content_type"] = levelType;
		        levelParam["fb_level"] = "" + level;
		        levelParam["fb_success"] = "1";
				object[] logLevelParameter = new object[] { "fb_mobile_level_achieved", null, levelParam };
				MethodInfo logLevelEventMethod = fbType.GetMethod("LogAppEvent");
				logLevelEventMethod.Invoke(null, logLevelParameter);
			}
		}

		public static void LogIapPurchase(string sku, float val, string currency)
		{
			if(fbType != null)
			{
				//FB.LogPurchase(val, currency, dic)
				Dictionary<string,object> purchaseParam = new Dictionary<string,object>();
		        // The SKU is reported under fb_content_type, and the float price is passed as it
		        // is to LogPurchase.
		        purchaseParam["fb_content_type"] = sku;
		        purchaseParam["fb_success"] = "1";
				object[] logIapPurchaseEventParameter = new object[] { val, currency, purchaseParam };
				MethodInfo logIapPurchaseEventMethod = fbType.GetMethod("LogPurchase");
				logIapPurchaseEventMethod.Invoke(null, logIapPurchaseEventParameter);
			}
		}
	}
}
