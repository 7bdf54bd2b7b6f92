// Stand-in for the Facebook SDK's FB class (the vendor SDK is not rebuilt): the statics that
// SWFacebookWrapper reflects on. Each call is recorded with CallRecord; Init then reports the
// SDK ready by running its callback at once.
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    public static class FB
    {
        public static void Init(InitDelegate onInitComplete, object onHideUnity, string authResponse)
        {
            CallRecord.Add("FB", "Init", onInitComplete, onHideUnity, authResponse);
            if (onInitComplete != null)
            {
                onInitComplete();
            }
        }

        public static void ActivateApp()
        {
            CallRecord.Add("FB", "ActivateApp");
        }

        public static void LogAppEvent(string logEvent, float? valueToSum, Dictionary<string, object> parameters)
        {
            CallRecord.Add("FB", "LogAppEvent", logEvent, valueToSum, parameters);
        }

        public static void LogPurchase(float logPurchase, string currency, Dictionary<string, object> parameters)
        {
            CallRecord.Add("FB", "LogPurchase", logPurchase, currency, parameters);
        }
    }
}
