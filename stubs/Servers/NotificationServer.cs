// Stand-in for the DalneRio SDK's notification server (notification.example), which is not here.
// It records SWNotificationManager's device token registrations and badge resets and answers ok.
using System;
using System.Collections.Generic;

namespace Servers
{
    internal sealed class NotificationServer
    {
        public const string Host = "notification.example";

        public readonly List<Dictionary<string, string>> DeviceTokens = new List<Dictionary<string, string>>();
        public readonly List<Dictionary<string, string>> BadgeResets = new List<Dictionary<string, string>>();

        public Reply Handle(Request request)
        {
            List<Dictionary<string, string>> record;
            if (request.Path == "/android_device_token.php")
            {
                record = DeviceTokens;
            }
            else if (request.Path == "/reset_badge.php")
            {
                record = BadgeResets;
            }
            else
            {
                return Reply.Json(new Dictionary<string, object> { { "status", 0 }, { "error", "no such path" } }, 404);
            }
            // The client escapes each value and then the whole URL again: undo the second escape.
            Dictionary<string, string> values = new Dictionary<string, string>();
            foreach (KeyValuePair<string, string> pair in request.Query)
            {
                values[pair.Key] = Uri.UnescapeDataString(pair.Value);
            }
            foreach (KeyValuePair<string, string> pair in request.Form)
            {
                values[pair.Key] = pair.Value;
            }
            record.Add(values);
            return Reply.Json(new Dictionary<string, object> { { "status", 1 } });
        }
    }
}
