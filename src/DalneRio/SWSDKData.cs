/*
 * Holds the SDK's configuration as a ScriptableObject singleton, loaded lazily from a Resources
 * asset named SWSDK. The first read of Instance loads it. If no such asset exists, an empty
 * instance with the field defaults below is used instead. When the asset is found, the Android
 * version name and code are read from the native SDK manager on the UI thread, so they arrive
 * after the first access rather than during it.
 */
using UnityEngine;

namespace DalneRio
{
	public sealed class SWSDKData : ScriptableObject
	{
		const string SDKAssetPath = "Assets/SWSDK/Resources";
		const string SDKAssetName = "SWSDK";
		const string SDKAssetExtension = ".asset";

		public string swAppKey;
		public string swIOSAppId;
		public string swAndroidAppId;
		public string urlScheme;
		public bool debugOn;
		
		public string iosAppId;
		public string iOSBundleVersion;
		public string iOSBundleShortVersionString;
		public string androidVersionName;
		/// <summary>
		/// -1 means the version code has not been read yet.
		/// </summary>
		public int androidVersionCode = -1;
		public bool enableReadPhoneState;
		public bool enableExternalStorage = true;

		public bool enableHelpshift;
		
		public bool enableAdjust;
		public string adjustAppToken;
		public bool adjustSandboxMode = true;

		public bool enableAppsFlyer;		
		public string appsFlyerDevKey;

		public bool enableFacebook;

		public bool enableFox;
		public string foxIOSAppId;
		public string foxIOSAppKey;
		public string foxIOSAppSalt;
		public string foxAndroidAppId;
		public string foxAndroidAppKey;
		public string foxAndroidAppSalt;

		public bool enablePartyTrack;
		public string partytrackIOSAppId;
		public string partytrackIOSAppKey;
		public string partytrackAndroidAppId;
		public string partytrackAndroidAppKey;

		public bool enableManifestMod = true;
		public bool enableGCMMod = true;
		public bool enableDelegateSwizzling = true;

		static SWSDKData _instance;
		public static SWSDKData Instance
		{
			get
			{
				// This uses UnityEngine.Object's equality operator, so a destroyed asset also
				// counts as null and triggers a reload.
				if(_instance == null)
				{
					LoadSDKData();
				}
				return _instance;
			}
		}

		static void LoadSDKData()
		{
			// Resources.Load searches every Resources folder by name, and "as" yields null if the
			// asset is of another type.
			_instance = Resources.Load(SDKAssetName) as SWSDKData;
			if(_instance == null)
			{
				// In this fallback the flags such as debugOn are false and the Android version
				// fields are never filled.
				_instance = ScriptableObject.CreateInstance<SWSDKData>();
			}
			else
			{
				//Load androidVersionCode
				SWSDKCore.currentActivity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
				{
					// Any exception from the native calls is swallowed, which leaves the defaults
					// in place.
					try
					{
						_instance.androidVersionName = SWSDK.sdkManager.CallStatic<string>("getVersionName");
						_instance.androidVersionCode = SWSDK.sdkManager.CallStatic<int>("getVersionCode");
					}
					catch
					{
					}
				}));
			}
		}
	}
}
