// Stand-in for the Android device's android.provider.Settings$Secure (the device is not
// rebuilt): the device's android_id, which a host or a test may change (null for a device
// without one). Each call is recorded with CallRecord.
using UnityEngine;

namespace android.provider
{
    public static class Settings
    {
        public static class Secure
        {
            public static string androidId = "9f3c2a7b1d4e5f60";

            public static string getString(object resolver, string name)
            {
                CallRecord.Add("Secure", "getString", resolver, name);
                return name == "android_id" ? androidId : null;
            }
        }
    }
}
