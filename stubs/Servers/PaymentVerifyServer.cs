// Stand-in for the DalneRio SDK's purchase verification server (payment-verify.example), which is
// not here. A billing stand-in: every receipt is unpaid unless a test's own call marked it paid.
using System.Collections.Generic;

namespace Servers
{
    internal sealed class PaymentVerifyServer
    {
        public const string Host = "payment-verify.example";

        public readonly HashSet<string> PaidReceipts = new HashSet<string>();

        public Reply Handle(Request request)
        {
            if (request.Path != "/gp_verify.php")
            {
                return Reply.Json(new Dictionary<string, object> { { "status", 0 }, { "error", "no such path" } }, 404);
            }
            string receipt = request.Arg("receipt");
            if (string.IsNullOrEmpty(receipt))
            {
                return Reply.Json(new Dictionary<string, object> { { "status", 0 }, { "error", "missing receipt" } });
            }
            if (!PaidReceipts.Contains(receipt))
            {
                return Reply.Json(new Dictionary<string, object> { { "status", 0 }, { "error", "receipt not paid" } });
            }
            return Reply.Json(new Dictionary<string, object> { { "status", 1 }, { "appid", request.Arg("appid") ?? string.Empty } });
        }
    }
}
