// Stand-in for the DalneRio SDK's notification server (notification.example), which is not here.
// It records SWNotificationManager's device token registrations and badge resets and answers ok.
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
            record.Add(new Dictionary<string, string>(request.Query));
            return Reply.Json(new Dictionary<string, object> { { "status", 1 } });
        }
    }
}
