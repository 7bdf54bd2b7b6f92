// Stand-in for the AppsFlyer attribution SDK (the vendor SDK is not rebuilt): a MonoBehaviour,
// found by SWSDK by its simple name, with the statics SWAppsFlyerWrapper reflects on. Each call
// is recorded with CallRecord.
using System.Collections.Generic;
using UnityEngine;

public class AppsFlyer : MonoBehaviour
{
    public static void setAppsFlyerKey(string key)
    {
        CallRecord.Add("AppsFlyer", "setAppsFlyerKey", key);
    }

    public static void setIsDebug(bool shouldEnable)
    {
        CallRecord.Add("AppsFlyer", "setIsDebug", shouldEnable);
    }

    public static void setAppID(string appID)
    {
        CallRecord.Add("AppsFlyer", "setAppID", appID);
    }

    public static void updateServerUninstallToken(string token)
    {
        CallRecord.Add("AppsFlyer", "updateServerUninstallToken", token);
    }

    public static void init(string devKey)
    {
        CallRecord.Add("AppsFlyer", "init", devKey);
    }

    public static void setGCMProjectNumber(string projectNumber)
    {
        CallRecord.Add("AppsFlyer", "setGCMProjectNumber", projectNumber);
    }

    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
    {
        CallRecord.Add("AppsFlyer", "trackRichEvent", eventName, eventValues);
    }
}
