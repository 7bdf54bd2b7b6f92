// Stand-in for the DalneRio SDK's cross-sell server (mobile-xsell.example), which is not here. It
// answers SWXSellManager's prompt request from the prompts registered per app id.
using System;
using System.Collections.Generic;
using System.Text;

namespace Servers
{
    internal sealed class XSellServer
    {
        public const string Host = "mobile-xsell.example";

        public readonly Dictionary<string, string[]> Prompts = new Dictionary<string, string[]>();

        public XSellServer()
        {
            Prompts["com.dalnerio.game"] = new[]
            {
                "Dalnerio Saga", "A new adventure awaits \u2014 play Dalnerio Saga now!",
                "https://store.example/apps/details?id=com.dalnerio.saga", "dalneriosaga://open?from=xsell"
            };
        }

        public Reply Handle(Request request)
        {
            if (request.Path != "/prompt.php")
            {
                return Reply.Json(new Dictionary<string, object> { { "status", 0 } }, 404);
            }
            string[] prompt;
            if (!Prompts.TryGetValue(request.Arg("appid") ?? string.Empty, out prompt))
            {
                return Reply.Json(new Dictionary<string, object> { { "status", 0 } });
            }
            // Escaped the way the client undoes it: \uXXXX for the texts, backslashes before
            // slashes for the links (Regex.Unescape).
            return Reply.Json(new Dictionary<string, object>
            {
                { "status", 1 },
                { "name", UnicodeEscape(prompt[0]) },
                { "message", UnicodeEscape(prompt[1]) },
                { "url", SlashEscape(prompt[2]) },
                { "deeplink", SlashEscape(prompt[3]) },
            });
        }

        private static string UnicodeEscape(string text)
        {
            StringBuilder escaped = new StringBuilder();
            foreach (char c in text)
            {
                if (c < 128)
                {
                    escaped.Append(c);
                }
                else
                {
                    escaped.Append("\\u").Append(((int)c).ToString("x4"));
                }
            }
            return escaped.ToString();
        }

        private static string SlashEscape(string text)
        {
            return text.Replace("\\", "\\\\").Replace("/", "\\/");
        }
    }
}
