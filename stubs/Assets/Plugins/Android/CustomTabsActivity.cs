// Stand-in for the publisher's Android plugin class com.dranonex.sdk.CustomTabsActivity on the
// device (the device is not rebuilt): records the login page it is asked to open or close. What
// the page sends back arrives from the host, as SWAccessManager.OnHandleWebview and
// OnWebViewFinished.
using UnityEngine;

namespace com.dranonex.sdk
{
    public static class CustomTabsActivity
    {
        public static void startActivityWithUrl(string url, bool useChromeCustomTabs)
        {
            CallRecord.Add("CustomTabsActivity", "startActivityWithUrl", url, useChromeCustomTabs);
        }

        public static void stopActivity()
        {
            CallRecord.Add("CustomTabsActivity", "stopActivity");
        }
    }
}
