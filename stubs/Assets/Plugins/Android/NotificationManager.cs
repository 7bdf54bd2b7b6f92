// Stand-in for the publisher's Android plugin class com.dranonex.sdk.NotificationManager on the
// device (the device is not rebuilt): records the token request. The token itself arrives later
// from the host, as SWNotificationManager.OnReceiveNotificationToken.
using UnityEngine;

namespace com.dranonex.sdk
{
    public class NotificationManager
    {
        public static void RequestNotification(string projectNumber)
        {
            CallRecord.Add("NotificationManager", "RequestNotification", projectNumber);
        }
    }
}
