using System;
using System.Globalization;
using System.Text;

namespace DalneRio
{
	/// <summary>
	/// The SDK's analytics calls to its REST server: one GET per event to /v1/&lt;event&gt; with the
	/// app key, the logged-in user and the device id, sent through SWSDK.SendUrlRequest (so nothing
	/// is sent while no SWSDK instance is alive). Replies are only logged.
	/// </summary>
	public class SWRestApiHelper {
		private const string restApiServerURL = "https://rest-api.example/v1";

		public static void Heartbeat(){
			Send ("heartbeat");
		}

		public static void LogAccess(){
			Send ("access");
		}

		public static void LogFtue(int step){
			Send ("ftue", "step", Text (step));
		}

		public static void LogTutorialComplete(){
			Send ("tutorial_complete");
		}

		public static void LogLevel(int level, string levelType, int duration){
			Send ("level", "level", Text (level), "level_type", levelType, "duration", Text (duration));
		}

		public static void LogIapPurchase(string sku, float val, string currency, string receipt){
			Send ("iap_purchase", "sku", sku, "value", Text (val), "currency", currency, "receipt", receipt);
		}

		public static void LogViPurchase(string sku, float val, string currency, int qty, string tag){
			Send ("vi_purchase", "sku", sku, "value", Text (val), "currency", currency, "qty", Text (qty), "tag", tag);
		}

		public static void LogFacebookId(string fbId){
			Send ("facebook_id", "fb_id", fbId);
		}

		/// <summary>
		/// Builds restApiServerURL/eventName?app_key=..&amp;uid=..&amp;access_token=..&amp;device_id=..
		/// followed by the event's own key/value pairs, each value escaped; a missing value is sent empty.
		/// </summary>
		private static void Send(string eventName, params string[] keyValues){
			SWUserInfo user = SWAccessManager.userInfo;
			StringBuilder url = new StringBuilder (restApiServerURL + "/" + eventName);
			url.Append ("?app_key=").Append (Escape (SWSDKData.Instance.swAppKey));
			url.Append ("&uid=").Append (Escape (user != null ? user.userId : null));
			url.Append ("&access_token=").Append (Escape (user != null ? user.accessToken : null));
			url.Append ("&device_id=").Append (Escape (SWSDKCore.GetGUDID ()));
			for (int i = 0; i + 1 < keyValues.Length; i += 2) {
				url.Append ('&').Append (keyValues [i]).Append ('=').Append (Escape (keyValues [i + 1]));
			}
			SWSDK.SendUrlRequest (url.ToString (), "SWRestApiHelper " + eventName);
		}

		private static string Escape(string value){
			return Uri.EscapeDataString (value ?? string.Empty);
		}

		private static string Text(int value){
			return value.ToString (CultureInfo.InvariantCulture);
		}

		private static string Text(float value){
			return value.ToString (CultureInfo.InvariantCulture);
		}
	}
}
