// Stand-in for the publisher's Android plugin class com.dranonex.sdk.XSellManager on the device
// (the device is not rebuilt): records the cross-sell popup it is asked to show.
using UnityEngine;

namespace com.dranonex.sdk
{
    public class XSellManager
    {
        public static void showXSellDialogPopup(string title, string message, string url, string deeplink)
        {
            CallRecord.Add("XSellManager", "showXSellDialogPopup", title, message, url, deeplink);
        }
    }
}
