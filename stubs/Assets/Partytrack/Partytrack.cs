// Stand-in for the Partytrack attribution SDK (the vendor SDK is not rebuilt): the statics that
// SWPartyTrackWrapper reflects on. Each call is recorded with CallRecord.
using UnityEngine;

public static class Partytrack
{
    public static void start(int appId, string appKey)
    {
        CallRecord.Add("Partytrack", "start", appId, appKey);
    }

    public static void openDebugInfo()
    {
        CallRecord.Add("Partytrack", "openDebugInfo");
    }

    public static void sendPayment(string itemName, int itemNum, string currency, double itemPrice)
    {
        CallRecord.Add("Partytrack", "sendPayment", itemName, itemNum, currency, itemPrice);
    }
}
