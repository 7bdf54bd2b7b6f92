/*
 * Calls the Adjust attribution SDK entirely through reflection, so this class builds and runs
 * whether or not that SDK is present. Every public API first checks adjustType, and while it is
 * null each call does nothing. Init builds an AdjustConfig, applies fixed options through its
 * setters and passes it to the static start method. LogEvent and LogRevenue each build an
 * AdjustEvent from a token and hand it to the static trackEvent. SetEditorType separately scans
 * the types returned by SWSDKCore.GetAllSubTypes for one named AdjustEditor.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace DalneRio
{
	sealed public class SWAdjustWrapper
	{
		//find Adjust class
		public static Type adjustType = null;

		public static Type editorType;

		public static void SetEditorType()
		{
			// The first type whose simple name matches wins and the loop stops. If none matches,
			// editorType keeps whatever value it already had.
			foreach(Type type in SWSDKCore.GetAllSubTypes(null))
			{
				if(type.Name == "AdjustEditor")
				{ 
					editorType = type;
					break;
				}
			}
		}
	
		public static void DisableAdjustEditor()
		{
		}
		
		public static void ResetAdjustEditor()
		{
		}
		
		//Adjust APIs
		public static void Init()
		{
			if(adjustType != null)
			{
			    // A namespace-qualified name with no assembly part is looked up only in the
			    // calling assembly and mscorlib. If the lookup returns null, CreateInstance below
			    // throws, the catch swallows it, and Adjust is never started.
			    Type adjustConfigType = Type.GetType("com.adjust.sdk.AdjustConfig");
			
	            object adjustConfig = null;
	            try
	            {
	                // The arguments are the app token, an environment number (sandbox mode gives
	                // 0, otherwise 1) and false. Any failure here leaves adjustConfig null,
	                // including a missing type or no matching constructor.
	                adjustConfig = Activator.CreateInstance(adjustConfigType, new object[] { SWSDKData.Instance.adjustAppToken, SWSDKData.Instance.adjustSandboxMode ? 0 : 1, false });
	            }
	            catch(Exception)
	            {
	                //no Android support
	            }
	
	            if(adjustConfig != null)
	            {
	                // debugOn selects level 3; otherwise level 4 is used.
	                int logLevel = SWSDKData.Instance.debugOn ? 3 : 4;
	                object[] setLogLevelParameter = new object[] { logLevel };
	                // These lookups are not guarded the way construction is. If a setter is
	                // absent, GetMethod returns null and Invoke throws to the caller.
	                MethodInfo setLogLevelMethod = adjustConfigType.GetMethod("setLogLevel");
	                setLogLevelMethod.Invoke(adjustConfig, setLogLevelParameter);
	

	                object[] setSendInBackgroundParameter = new object[] { false };
	                MethodInfo setSendInBackgroundMethod = adjustConfigType.GetMethod("setSendInBackground");
	                setSendInBackgroundMethod.Invoke(adjustConfig, setSendInBackgroundParameter);
	
	                object[] setEventBufferingEnabledParameter = new object[] { false };
	                MethodInfo setEventBufferingEnabledMethod = adjustConfigType.GetMethod("setEventBufferingEnabled");
	                setEventBufferingEnabledMethod.Invoke(adjustConfig, setEventBufferingEnabledParameter);
	
	                object[] setLaunchDeferredDeeplinkParameter = new object[] { true };
	                MethodInfo setLaunchDeferredDeeplinkMethod = adjustConfigType.GetMethod("setLaunchDeferredDeeplink");
	                setLaunchDeferredDeeplinkMethod.Invoke(adjustConfig, setLaunchDeferredDeeplinkParameter);
	                
	                object[] startParameter = new object[] { adjustConfig };
	                // start is static, so it is invoked with a null target. It runs only after
	                // every setter above has been applied to the config.
	                MethodInfo startMethod = adjustType.GetMethod("start");
	                startMethod.Invoke(null, startParameter);
	            }
			}
		}

		public static void LogEvent(string token)
		{
			if(adjustType != null)
			{
				SWSDKDebug.Log("SWAdjustWrapper LogEvent: " + token);
				
				Type adjustEventType = Type.GetType("com.adjust.sdk.AdjustEvent");
				
	            object adjustEvent = null;
	            try
	            {
	                // Construction is caught for the same reasons as in Init. A null event skips
	                // tracking silently.
	                adjustEvent = Activator.CreateInstance(adjustEventType, new object[] { token });
	            }
	            catch(Exception)
	            {
	                //no Android support
	            }
	        
	            if(adjustEvent != null)
	            {
	                object[] trackEventParameter = new object[] { adjustEvent };
	                MethodInfo trackEventMethod = adjustType.GetMethod("trackEvent");
	                trackEventMethod.Invoke(null, trackEventParameter);
	            }
			}
		}
		
		public static void LogRevenue(string token, float val, string currency)
		{
			if(adjustType != null)
			{
				SWSDKDebug.Log("SWAdjustWrapper LogRevenue: " + token + ", " + val + ", " + currency);
			
				Type adjustEventType = Type.GetType("com.adjust.sdk.AdjustEvent");
				
	            object adjustEvent = null;
	            try
	            {
	                adjustEvent = Activator.CreateInstance(adjustEventType, new object[] { token });
	            }
	            catch(Exception)
	            {
	                //no Android support
	            }
	
		        if(adjustEvent != null)
		        {
		            // The float is widened to double for setRevenue, so 0.99f arrives as
		            // 0.9900000095367432.
		            object[] setRevenueParameter = new object[] { (double)val, currency };
		            MethodInfo setRevenueMethod = adjustEventType.GetMethod("setRevenue");
		            setRevenueMethod.Invoke(adjustEvent, setRevenueParameter);
		                
		            object[] trackEventParameter = new object[] { adjustEvent };
		            MethodInfo trackEventMethod = adjustType.GetMethod("trackEvent");
		            trackEventMethod.Invoke(null, trackEventParameter);
		        }
			}
		}
		
		public static void SetDeviceToken(string token)
		{
			if(adjustType != null)
			{
		        object[] parameter = new object[] { token };
		        // Unlike the event paths, this call has no try/catch, so a missing setDeviceToken
		        // throws to the caller.
		        MethodInfo setDeviceTokenMethod = adjustType.GetMethod("setDeviceToken");
		        setDeviceTokenMethod.Invoke(null, parameter);
			}
		}
	}
}
