// Stand-in for the publisher's Android plugin class com.dranonex.sdk.SDKManager on the device (the
// device is not rebuilt): the app's version, which a host or a test may change. Each call is
// recorded with CallRecord.
using UnityEngine;

namespace com.dranonex.sdk
{
    public class SDKManager
    {
        public static string versionName = "1.0.0";
        public static int versionCode = 1;

        public static string getVersionName()
        {
            CallRecord.Add("SDKManager", "getVersionName");
            return versionName;
        }

        public static int getVersionCode()
        {
            CallRecord.Add("SDKManager", "getVersionCode");
            return versionCode;
        }
    }
}
