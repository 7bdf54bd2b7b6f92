// Stand-in for Google Play services' AdvertisingIdClient on the Android device (the device is not
// rebuilt): the advertising id and the user's limit ad tracking setting, which a host or a test
// may change. When available is false, getAdvertisingIdInfo throws, as it does without Google Play
// services. Each call is recorded with CallRecord.
using System;
using UnityEngine;

namespace com.google.android.gms.ads.identifier
{
    public static class AdvertisingIdClient
    {
        public static string id = "38400000-8cf0-11bd-b23e-10b96e40000d";
        public static bool available = true;
        public static bool limitAdTracking;

        public static Info getAdvertisingIdInfo(object context)
        {
            CallRecord.Add("AdvertisingIdClient", "getAdvertisingIdInfo", context);
            if (!available)
            {
                throw new InvalidOperationException("Google Play services is not available");
            }
            return new Info(id, limitAdTracking);
        }

        public class Info
        {
            private readonly string advertisingId;
            private readonly bool limitAdTrackingEnabled;

            public Info(string advertisingId, bool limitAdTrackingEnabled)
            {
                this.advertisingId = advertisingId;
                this.limitAdTrackingEnabled = limitAdTrackingEnabled;
            }

            public bool isLimitAdTrackingEnabled()
            {
                CallRecord.Add("Info", "isLimitAdTrackingEnabled");
                return limitAdTrackingEnabled;
            }

            public string getId()
            {
                CallRecord.Add("Info", "getId");
                return advertisingId;
            }
        }
    }
}
