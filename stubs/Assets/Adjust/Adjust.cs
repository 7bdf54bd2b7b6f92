// Stand-in for the Adjust attribution SDK (the vendor SDK is not rebuilt): the statics that
// SWAdjustWrapper reflects on. Each call is recorded with CallRecord.
using UnityEngine;

namespace com.adjust.sdk
{
    public static class Adjust
    {
        public static void start(AdjustConfig adjustConfig)
        {
            CallRecord.Add("Adjust", "start", adjustConfig);
        }

        public static void trackEvent(AdjustEvent adjustEvent)
        {
            CallRecord.Add("Adjust", "trackEvent", adjustEvent);
        }

        public static void setDeviceToken(string deviceToken)
        {
            CallRecord.Add("Adjust", "setDeviceToken", deviceToken);
        }
    }
}
