// Stand-in for the Android device's android.telephony.TelephonyManager (the device is not
// rebuilt): the device id, which a host or a test may change (null for a device without one).
// Each call is recorded with CallRecord.
using UnityEngine;

namespace android.telephony
{
    public class TelephonyManager
    {
        public static string deviceId = "358240051111110";

        public string getDeviceId()
        {
            CallRecord.Add("TelephonyManager", "getDeviceId");
            return deviceId;
        }
    }
}
