/*
 * Drives the Fox SDK (types in the Cyz namespace) through reflection on foxType, and does nothing
 * while that field is null. Init creates a FoxConfig and copies the iOS and Android credentials
 * and the debug flag from SWSDKData into whichever public fields exist. It then calls Fox.activate
 * with that config, followed by the parameterless trackInstall. The other methods construct a
 * FoxEvent named after the action, fill optional fields on it and pass it to the static
 * trackEvent.
 */
using System;
using System.Reflection;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;

namespace DalneRio
{
	public class SWFoxWrapper
	{
		//find FoxConfig class
		public static Type foxType = null;
		
		public static void Init()
		{
			if(foxType != null)
			{
				//init foxConfig
		        Type foxConfigType = Type.GetType("Cyz.FoxConfig");
		
				object foxConfig = null;
		        try
		        {
		            // Any construction failure, including a null type from GetType, is swallowed
		            // and leaves foxConfig null. In that case activation is skipped entirely.
		            foxConfig = Activator.CreateInstance(foxConfigType);
		        }
		        catch(Exception)
		        {

		        }
				
				if(foxConfig != null)
				{
					//iOS credentials
					FieldInfo iosAppIdField = foxConfigType.GetField("iOSAppId");
					int iosAppIdValue = 0;
					// If parsing fails, the out value is reset to 0. So "1234" gives 1234, while
					// null, "" or "abc" all give 0.
					int.TryParse(SWSDKData.Instance.foxIOSAppId, out iosAppIdValue);
					// Each config field is optional: a missing field is skipped and the others are
					// still set.
					if(iosAppIdField != null)
					{
						// SetValue needs a field type that can take the boxed int. An incompatible
						// type throws ArgumentException.
						iosAppIdField.SetValue(foxConfig, iosAppIdValue);
					}
					
					FieldInfo iosAppKeyField = foxConfigType.GetField("iOSAppKey");
					string iosAppKeyValue = SWSDKData.Instance.foxIOSAppKey;
					if(iosAppKeyField != null)
					{
						iosAppKeyField.SetValue(foxConfig, iosAppKeyValue);
					}
					
					FieldInfo iosAppSaltField = foxConfigType.GetField("iOSAppSalt");
					string iosAppSaltValue = SWSDKData.Instance.foxIOSAppSalt;
					if(iosAppSaltField != null)
					{
						iosAppSaltField.SetValue(foxConfig, iosAppSaltValue);
					}
					
					//Android credentials
					FieldInfo androidAppIdField = foxConfigType.GetField("androidAppId");
					int androidAppIdValue = 0;
					int.TryParse(SWSDKData.Instance.foxAndroidAppId, out androidAppIdValue);
					if(androidAppIdField != null)
					{
						androidAppIdField.SetValue(foxConfig, androidAppIdValue);
					}
					
					FieldInfo androidAppKeyField = foxConfigType.GetField("androidAppKey");
					string androidAppKeyValue = SWSDKData.Instance.foxAndroidAppKey;
					if(androidAppKeyField != null)
					{
						androidAppKeyField.SetValue(foxConfig, androidAppKeyValue);
					}
					
					FieldInfo androidAppSaltField = foxConfigType.GetField("androidAppSalt");
					string androidAppSaltValue = SWSDKData.Instance.foxAndroidAppSalt;
					if(androidAppSaltField != null)
					{
						androidAppSaltField.SetValue(foxConfig, androidAppSaltValue);
					}
					
					//Debug
					FieldInfo isDebugField = foxConfigType.GetField("isDebug");
					bool isDebugValue = SWSDKData.Instance.debugOn;
					if(isDebugField != null)
					{
						isDebugField.SetValue(foxConfig, isDebugValue);
					}
					
					//Fox.activate(foxConfig);
					object[] activateParameter = new object[] { foxConfig };
					// activate receives the filled config before any tracking call.
					MethodInfo activateMethod = foxType.GetMethod("activate");
					activateMethod.Invoke(null, activateParameter);
					
					// The overload with zero parameters is chosen explicitly. If it is absent,
					// trackInstallMethod is null and Invoke throws.
					MethodInfo trackInstallMethod = foxType.GetMethods().FirstOrDefault(method => method.Name == "trackInstall" && method.GetParameters().Count() == 0);
					trackInstallMethod.Invoke(null, null);
				}
			}
		}
		
		public static void TrackSession()
		{
			if(foxType != null)
			{
				//Fox.trackSession();
				MethodInfo trackSessionMethod = foxType.GetMethod("trackSession");
				// There is no null check on the method, so a missing trackSession throws to the
				// caller.
				trackSessionMethod.Invoke(null, null);
			}
		}
		
		public static void LogFtue(int step)
		{
			if(foxType != null)
			{
				//Fox.trackEvent
				Type foxEventType = Type.GetType("Cyz.FoxEvent");
				
				// Unlike in Init, construction here is not wrapped in try/catch. A missing
				// FoxEvent type or constructor throws to the caller.
				object foxEvent = Activator.CreateInstance(foxEventType, new object[] { "Ftue" });
				
				FieldInfo eventParamsField = foxEventType.GetField("eventParams");
				// Without an eventParams field, the event is still tracked, carrying only its
				// name.
				if(eventParamsField != null)
				{
				    Dictionary<string,string> ftueParam = new Dictionary<string,string>();
		            ftueParam.Add("Step", "" + step);

                    // The field must accept a Dictionary<string,string>, or SetValue throws.
                    eventParamsField.SetValue(foxEvent, ftueParam);
				}

				object[] logFtueEventParameter = new object[] { foxEvent };
				MethodInfo logFtueEventMethod = foxType.GetMethod("trackEvent");
				logFtueEventMethod.Invoke(null, logFtueEventParameter);
			}
		}

		public static void LogTutorialComplete()
		{
			if(foxType != null)
			{
				//Fox.trackEvent
				Type foxEventType = Type.GetType("Cyz.FoxEvent");
				
				// This event carries no parameters beyond its name.
				object foxEvent = Activator.CreateInstance(foxEventType, new object[] { "TutorialComplete" });

				object[] logTutorialParameter = new object[] { foxEvent };
				MethodInfo logTutorialCompleteMethod = foxType.GetMethod("trackEvent");
				logTutorialCompleteMethod.Invoke(null, logTutorialParameter);
			}
		}

		public static void LogLevel(int level, string levelType)
		{
			if(foxType != null)
			{
				//Fox.trackEvent
				Type foxEventType = Type.GetType("Cyz.FoxEvent");
				
				object foxEvent = Activator.CreateInstance(foxEventType, new object[] { "Level" });
				
				FieldInfo eventParamsField = foxEventType.GetField("eventParams");
				if(eventParamsField != null)
				{
				    Dictionary<string,string> levelParam = new Dictionary<string,string>();
		            // Add allows a null value, so a null levelType is stored as null.
		            levelParam.Add("LevelType", levelType);
		            levelParam.Add("Level", "" + level);

                    eventParamsField.SetValue(foxEvent, levelParam);
				}

				object[] logLevelParameter = new object[] { foxEvent };
				MethodInfo logLevelEventMethod = foxType.GetMethod("trackEvent");
				logLevelEventMethod.Invoke(null, logLevelParameter);
			}
		}

		public static void LogIapPurchase(string sku, float val, string currency)
		{
			if(foxType != null)
			{
				//Fox.trackEvent
				Type foxEventType = Type.GetType("Cyz.FoxEvent");
				
				object foxEvent = Activator.CreateInstance(foxEventType, new object[] { "Purchase" });
				
				FieldInfo priceField = foxEventType.GetField("price");
				if(priceField != null)
				{
		            // The float price is widened to double before it is assigned; for example,
		            // 0.99f becomes 0.9900000095367432.
		            priceField.SetValue(foxEvent, (double)val);
				}
				FieldInfo skuField = foxEventType.GetField("sku");
				if(skuField != null)
				{
		            skuField.SetValue(foxEvent, sku);
				}
				FieldInfo currencyField = foxEventType.GetField("currency");
				if(currencyField != null)
				{
		            currencyField.SetValue(foxEvent, currency);
				}
				FieldInfo quantityField = foxEventType.GetField("quantity");
				// Each purchase is reported with a quantity of 1.
				int quantityValue = 1;
				if(quantityField != null)
				{
		            quantityField.SetValue(foxEvent, quantityValue);
				}

				object[] logIapPurchaseEventParameter = new object[] { foxEvent };
				MethodInfo logIapPurchaseEventMethod = foxType.GetMethod("trackEvent");
				logIapPurchaseEventMethod.Invoke(null, logIapPurchaseEventParameter);
			}
		}
	}
}
