/*
 * Provides Android device identity lookups through Unity's Java bridge, a PlayerPrefs-backed store
 * of per-level play durations, and typed readers for JSONObject trees that throw ParseException on
 * bad input. GetGUDID falls back step by step: the advertising id, then the Android id setting,
 * then the telephony device id, then a locally generated id saved in PlayerPrefs. Level durations
 * live as one JSON object under swLevelDurations. ResetLevelDuration writes an entry at 0,
 * LevelDurationsHeartbeat adds heartbeatInterval seconds to every entry, and GetLevelDuration
 * reads one back or returns -1. VerifyPurchaseParseResult reads a server reply through the same
 * JSON readers.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;

namespace DalneRio
{
    /// <summary>
    /// Data and asset override in inspector
    /// </summary>
	public class LabelOverride : PropertyAttribute {
		/// <summary>
		/// Stored as given; the constructor does no checking, so a null or empty label is kept.
		/// </summary>
		public string label;
		public LabelOverride(string label) {
			this.label = label;
		}
	}
	
    /// <summary>
    /// Helper Methods / Core Utils / Low Level APIs
    /// </summary>
	public sealed class SWSDKCore {
		public const string androidGCMProjectNumber = "YOUR_GCM_PROJECT_NUMBER";

		/// <summary>
		/// Seconds. SWSDK.Update compares a timer built from Time.deltaTime against it, and
		/// LevelDurationsHeartbeat adds it to each stored duration, so both count the same
		/// 120-second step.
		/// </summary>
		public const float heartbeatInterval = 120f; //Send heartbead per 2 min
		public const float xsellCooldown = 10800f; // If no request success then retry after 3 hours

		/// <summary>
		/// swLocalDeviceId and swLevelDurations serve as PlayerPrefs keys below; changing one of
		/// these strings leaves data saved by earlier runs under the old key unread.
		/// </summary>
		public const string swUserId = "6wUserId";
		public const string swAccessToken = "6wAccessToken";
		public const string swInGameUrl = "6wInGameUrl";
		public const string swLocalDeviceId = "6wLocalDeviceId";
		public const string swLevelDurations = "6wLevelDurations"; //JSON

		private const string androidPlayerClass = "com.unity3d.player.UnityPlayer";

		/// <summary>
		/// Created on first access and reused for the life of the process; currentActivity is read
		/// through it.
		/// </summary>
		private static AndroidJavaClass _unityClass = null;
		public static AndroidJavaClass unityClass {
			get {
				if (_unityClass == null) {
					_unityClass = new AndroidJavaClass(androidPlayerClass);
				}
				return _unityClass;
			}
		}

		/// <summary>
		/// Read once from UnityPlayer's static currentActivity field and cached, so later calls
		/// return the same Java object without crossing the bridge again.
		/// </summary>
		private static AndroidJavaObject _currentActivity = null;
		public static AndroidJavaObject currentActivity {
			get {
				if (_currentActivity == null) {
					_currentActivity = unityClass.GetStatic<AndroidJavaObject>("currentActivity");
				}
				return _currentActivity;
			}
		}

		public static string GetDeviceType(){
			return "android";
		}

		public static float heartbeatTimer = 0;
		
		/// <summary>
		/// Whole seconds since the Unix epoch in UTC. Convert.ToInt64 rounds to the nearest
		/// integer, with ties to even, rather than truncating, so 1.6 elapsed seconds gives 2.
		/// </summary>
		public static long GetCurrentTimeStamp(){
			return Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds);
		}
		
		public static string GetGUDID(){
			/* priority list
			 * 1. ADID (if unlimited ad tracking is off)
			 * 2. UDID (if UDID != "9774d56d682e549c")
			 * 3. UDID (if condition 2 failed)
			 * 4. Local generated reference id (Backup when UDID is not supported by device)
			 */
			string id = string.Empty;
			id = GetADID();
			// The ADID is rejected when empty or when it has no character in 1-9 and no letter; an
			// id made only of '0' and '-' characters matches nothing and falls through to the
			// Android id.
			if(string.IsNullOrEmpty(id) || Regex.Matches(id, "[1-9A-Za-z]").Count == 0) {
				id = GetUDID();
				bool needLocal = false;
				try {
					// The Android id is replaced when missing or equal to the fixed value compared
					// here; any other value is returned as is.
					if(string.IsNullOrEmpty(id) || id == "9774d56d682e549c") {
						// Set before the Java calls and cleared only after getDeviceId returns, so
						// an exception thrown part way leaves it true and the local id is used.
						needLocal = true;
						//Try to get device id from the telephony service
						AndroidJavaClass contextClass = new AndroidJavaClass("android.content.Context");
						string TELEPHONY_SERVICE = contextClass.GetStatic<string>("TELEPHONY_SERVICE");
						AndroidJavaObject phone = currentActivity.Call<AndroidJavaObject>("getSystemService", TELEPHONY_SERVICE);
						id = phone.Call<string>("getDeviceId");
						needLocal = false;
					}
				} catch(Exception e) {

				}

				// Also covers getDeviceId returning null or empty without throwing.
				if(needLocal || string.IsNullOrEmpty(id)) {
					id = GetLocalDeviceId();
				}
			}
			return id;
		}
		
		public static string GetADID(){
			// This zero id is returned on any failure, when there is no activity or when the user
			// limits ad tracking, never null.
			string id = "00000000-0000-0000-0000-000000000000";
			try {
				if(currentActivity != null) {
					AndroidJavaClass ajc = new AndroidJavaClass("com.google.android.gms.ads.identifier.AdvertisingIdClient");
					AndroidJavaObject advertisingIdInfo = ajc.CallStatic<AndroidJavaObject>("getAdvertisingIdInfo", currentActivity);
					// With limited ad tracking on, the default id set above is kept.
					if(!advertisingIdInfo.Call<bool>("isLimitAdTrackingEnabled")) {
						id = advertisingIdInfo.Call<string>("getId").ToString();
					}
				}
			} catch(Exception ex) {
				id = "00000000-0000-0000-0000-000000000000";
			}
			
			return id;
		}
		
		public static string GetUDID(){
			// Returns the Settings.Secure android_id string, or null when any bridge call throws,
			// including when currentActivity is null.
			try {
				AndroidJavaObject resolver = currentActivity.Call<AndroidJavaObject>("getContentResolver");
				AndroidJavaClass clsSecure = new AndroidJavaClass("android.provider.Settings$Secure");
				if(clsSecure != null) {
					return clsSecure.CallStatic<string>("getString", resolver, "android_id");	
				}
			}catch(Exception e) {
				
			}	
			return null;
		}
		
		/// <summary>
		/// Returns exactly what GetADID returns, so it carries the same default on failure.
		/// </summary>
		public static string GetVID(){
			string id = string.Empty;
			
			id = GetADID();
				
			return id;
		}

		public static string GetLocalDeviceId(){
			// Generated once and kept in PlayerPrefs, so later calls and later runs return the
			// same string until the key is deleted.
			string localDeviceId = PlayerPrefs.GetString (swLocalDeviceId);
			if (string.IsNullOrEmpty (localDeviceId)) {
				string time = DateTime.Now.ToString ("yyyyMMddHHmmssffff");
				string ip = Network.player.ipAddress;
				ip = ip.Replace (".", string.Empty); //Remove the "." in IP address

				// The form is 'ip', then the IP digits with dots removed, then 't', then local
				// time as yyyyMMddHHmmssffff (18 digits, down to a ten-thousandth of a second).
				localDeviceId = "ip" + ip + "t" + time;

				PlayerPrefs.SetString (swLocalDeviceId, localDeviceId);
			}

			return localDeviceId;
		}

		/// <summary>
		/// Adds heartbeatInterval to every value in the stored object and writes it back, leaving
		/// the keys untouched. Values pass through int, so fractions are dropped: an entry of 240.7
		/// becomes 360. Only entries already present grow, so a level type starts counting only
		/// after ResetLevelDuration has written it.
		/// </summary>
		public static void LevelDurationsHeartbeat(){
			string levelDurations = PlayerPrefs.GetString (swLevelDurations);
			JSONObject json = new JSONObject (levelDurations);

			// Nothing is written when the parsed value has no list.
			if (json.list != null) {
				for (int i = 0; i < json.list.Count; i++) {
					int val = (int)json.list [i].f;
					val += (int)SWSDKCore.heartbeatInterval;
					json.list [i] = new JSONObject ((float)val);
				}
			
				levelDurations = json.Print ();
				PlayerPrefs.SetString (swLevelDurations, levelDurations);
			}
		}

		/// <summary>
		/// Returns the stored seconds for levelType truncated to int. It returns -1 when
		/// JsonParseInt throws: the key is missing, it holds a non-number or a non-integer string,
		/// or the stored JSON is null.
		/// </summary>
		public static int GetLevelDuration(string levelType){
			string levelDurations = PlayerPrefs.GetString (swLevelDurations);
			JSONObject json = new JSONObject (levelDurations);

			int ret = -1;
			try {
				ret = JsonParseInt( json, levelType, true );
			} catch (Exception e) {
				
			}
			return ret;
		}

		/// <summary>
		/// Sets levelType's entry to 0, creating it when absent, and saves the whole object back.
		/// </summary>
		public static void ResetLevelDuration(string levelType){
			string levelDurations = PlayerPrefs.GetString (swLevelDurations);
			JSONObject json = new JSONObject (levelDurations);
			json.SetField (levelType, 0);

			levelDurations = json.Print ();
			PlayerPrefs.SetString (swLevelDurations, levelDurations);

		}

		#region Request Parsing
        /// <summary>
        /// Json Encapsulation and Utilities
        /// </summary>
		
		public static bool VerifyPurchaseParseResult(string productId, WWW www){
			// Returns true only when the request had no error and the reply's status field reads
			// as 1; a missing or unreadable status throws inside the try and yields false.
			if (!string.IsNullOrEmpty (www.error)) {
				SWSDKDebug.Log ("SWSDK Verify Purchase Result Error: " + www.error);
				return false;
			}

			try {
				string result = www.text;
				SWSDKDebug.Log ("SWSDK Verify Purchase Result: " + result);

				JSONObject json = new JSONObject (result);
				int status = JsonParseInt (json, "status");
				// Read as optional, so a reply without an error field still reaches the status
				// check.
				string error = JsonParseString (json, "error", false);

				bool valid = false;
				if (status == 1) {
					SWSDKDebug.Log ("SWSDK Verify Purchase Success");
					valid = true;
				} else {
					SWSDKDebug.Log ("SWSDK Verify Purchase Failed, Error: " + error);
				}

				return valid;

			} catch (Exception ex) {
				
			}

			return false;
		}

		/// <summary>
		/// An empty key reads json itself; otherwise it reads json[key]. A string value goes
		/// through int.Parse, so "42" gives 42 and "4.2" throws; a number is cast, so 3.9 gives 3.
		/// A present key of another type always throws. An absent key throws when required and
		/// returns 0 otherwise, which callers cannot tell from a stored 0.
		/// </summary>
		public static int JsonParseInt(JSONObject json, string key = "", bool required = true){
			if(json == null || json.IsNull) throw new ParseException("Error Parsing Int (" + key + "): json null");
			
			if(key == string.Empty) {
				if(json.type == JSONObject.Type.STRING) {
					try {
						int result = int.Parse(json.str);
						return result;
					} catch(Exception e) {
						throw new ParseException("Error Parsing Int (self)");
					}
				} else if(json.type == JSONObject.Type.NUMBER) {
					return (int)json.f;
				} else {
					throw new ParseException("Error Parsing Int (self)");
				}
			}
			
			if(json.keys.Contains(key) && json[key].type == JSONObject.Type.STRING) {
				try {
					int result = int.Parse(json[key].str);
					return result;
				} catch(Exception e) {
					throw new ParseException("Error Parsing Int (" + key + ")");
				}
			} else if(json.keys.Contains(key) && json[key].type == JSONObject.Type.NUMBER) {
				return (int)json[key].f;
			} else if(json.keys.Contains(key)) {
				throw new ParseException("Error Parsing Int (" + key + "): (type mismatch)");
			} else if(required) {
				throw new ParseException("Error Parsing Int (" + key + "): (missing key)");	
			}
			
			return 0;
		}
		
		/// <summary>
		/// Same rules as JsonParseInt, using ulong.Parse and a cast to ulong; an absent optional
		/// key returns 0.
		/// </summary>
		public static ulong JsonParseUlong(JSONObject json, string key = "", bool required = true){
			if(json == null || json.IsNull) throw new ParseException("Error Parsing Ulong (" + key + "): json null");
			
			if(key == string.Empty) {
				if(json.type == JSONObject.Type.STRING) {
					try {
						ulong result = ulong.Parse(json.str);
						return result;
					} catch(Exception e) {
						throw new ParseException("Error Parsing Ulong (self)");
					}
				} else if(json.type == JSONObject.Type.NUMBER) {
					return (ulong)json.f;
				} else {
					throw new ParseException("Error Parsing Ulong (self)");
				}
			}
			
			if(json.keys.Contains(key) && json[key].type == JSONObject.Type.STRING) {
				try {
					ulong result = ulong.Parse(json[key].str);
					return result;
				} catch(Exception e) {
					throw new ParseException("Error Parsing Ulong (" + key + ")");
				}
			} else if(json.keys.Contains(key) && json[key].type == JSONObject.Type.NUMBER) {
				return (ulong)json[key].f;
			} else if(json.keys.Contains(key)) {
				throw new ParseException("Error Parsing Ulong (" + key + "): (type mismatch)");
			} else if(required) {
				throw new ParseException("Error Parsing Ulong: (missing key)");	
			}
			
			return 0;
		}
		
		/// <summary>
		/// Accepts only string values. An absent optional key returns null, and a present
		/// non-string throws whatever required says.
		/// </summary>
		public static string JsonParseString(JSONObject json, string key = "", bool required = true){
			if(json == null || json.IsNull) throw new ParseException("Error Parsing String (" + key + "): json null");
			
			if(key == string.Empty) {
				if(json.type == JSONObject.Type.STRING) {
					return json.str;
				} else {
					throw new ParseException("Error Parsing String (self)");
				}
			}
			
			if(json.keys.Contains(key) && json[key].type == JSONObject.Type.STRING) {
				return json[key].str;
			} else if(json.keys.Contains(key)) {
				throw new ParseException("Error Parsing String (" + key + "): (type mismatch)");
			} else if(required) {
				throw new ParseException("Error Parsing String: (missing key)");	
			}
			
			return null;
		}
		
		/// <summary>
		/// A JSON null value reads as a new empty list, and an array returns its own list rather
		/// than a copy. When required is false, an absent key or a value of another type returns
		/// null; when required is true, both throw.
		/// </summary>
		public static List<JSONObject> JsonParseArray(JSONObject json, string key = "", bool required = true){
			if(json == null || json.IsNull) throw new ParseException("Error Parsing Array (" + key + "): json null");
			
			if(key == string.Empty) {
				if(json.type == JSONObject.Type.ARRAY) {
					return json.list;
				} else if(json.keys.Contains(key) && json[key].type == JSONObject.Type.NULL){
					return new List<JSONObject>();
				} else {
					throw new ParseException("Error Parsing Array: (self)");
				}
			}
			
			if(json.keys.Contains(key) && json[key].type == JSONObject.Type.ARRAY) {
				return json[key].list;
			} else if(json.keys.Contains(key) && json[key].type == JSONObject.Type.NULL){
				return new List<JSONObject>();
			} else if(required) {
				throw new ParseException("Error Parsing Array (" + key + "): (type mismatch)");	
			}
			
			return null;
		}
		
		/// <summary>
		/// An empty key returns json itself whatever its type. A JSON null value yields a new empty
		/// JSONObject; an absent key or a non-object value throws when required and returns null
		/// otherwise.
		/// </summary>
		public static JSONObject JsonParseObject(JSONObject json, string key = "", bool required = true){
			if(json == null || json.IsNull) throw new ParseException("Error Parsing Object: json null");
			
			if(key == string.Empty) {
				return json;
			}
			
			if(json.keys.Contains(key) && json[key].type == JSONObject.Type.OBJECT) {
				return json[key];
			} else if(json.keys.Contains(key) && json[key].type == JSONObject.Type.NULL){
				return new JSONObject();
			} else if(required) {
				throw new ParseException("Error Parsing Object (" + key + ")");	
			}
			
			return null;
		}
		#endregion

        /// <summary>
        /// Error handling class for json utilies
        /// </summary>
        private class ParseException : Exception {
		    /// <summary>
		    /// Private to SWSDKCore, so code outside this class can only catch these as Exception.
		    /// </summary>
		    public ParseException(){
		    }
		    public ParseException(string message) : base(message) {
		    }
	    }

		/// <summary>
		/// Collects types from every loaded assembly that derive from aBaseClass, excluding
		/// aBaseClass itself because IsSubclassOf is false for the same type; a null base returns
		/// every type.
		/// </summary>
		public static System.Type[] GetAllSubTypes(System.Type aBaseClass){
			
			List<System.Type> result = new List<System.Type> ();
			Assembly[] assemblies = System.AppDomain.CurrentDomain.GetAssemblies ();
			foreach (Assembly assembly in assemblies) {
				System.Type[] types = assembly.GetTypes ();
				foreach (System.Type type in types) {
					if (aBaseClass == null || type.IsSubclassOf (aBaseClass)) {
						result.Add (type);
					}
				}
			}
			return result.ToArray ();
		}
	}
}
