// Stand-in for the DalneRio SDK's account server (account-api.example), which is not here. It
// answers SWAccessManager's entrance request, issues guest accounts from its login page (the page
// the client opens in a browser tab) and shows the in-game account page, from its own accounts.
using System;
using System.Collections.Generic;
using System.Net;
using System.Security.Cryptography;

namespace Servers
{
    public sealed class SdkAccount
    {
        public string Uid { get; private set; }
        public string Token { get; private set; }
        public bool Verified { get; private set; }

        internal SdkAccount(string uid, string token, bool verified)
        {
            Uid = uid;
            Token = token;
            Verified = verified;
        }
    }

    internal sealed class AccountServer
    {
        public const string Host = "account-api.example";

        public readonly List<SdkAccount> Accounts = new List<SdkAccount>();
        public string UrlScheme = "dalnerio";
        private long nextGuestUid = 800001;

        public AccountServer()
        {
            Add("700001", "sdk-token-700001", true);
        }

        public SdkAccount Add(string uid, string token, bool verified)
        {
            Accounts.RemoveAll(a => a.Uid == uid);
            SdkAccount account = new SdkAccount(uid, token, verified);
            Accounts.Add(account);
            return account;
        }

        public SdkAccount FindByToken(string token)
        {
            return string.IsNullOrEmpty(token) ? null : Accounts.Find(a => a.Token == token);
        }

        /// <summary>True when uid and token name the same account (the game server's platform login).</summary>
        public bool Check(string uid, string token)
        {
            SdkAccount account = FindByToken(token);
            return account != null && account.Uid == uid;
        }

        public Reply Handle(Request request)
        {
            // /v1/{appKey}/entrance | login | ingame
            string[] parts = request.Path.Trim('/').Split('/');
            if (parts.Length != 3 || parts[0] != "v1")
            {
                return Reply.Json(new Dictionary<string, object> { { "result", "error" }, { "action", "none" } }, 404);
            }
            string appKey = parts[1];
            switch (parts[2])
            {
                case "entrance":
                    return Entrance(request, appKey);
                case "login":
                    return LoginPage(request, appKey);
                case "ingame":
                    return InGamePage(request);
                default:
                    return Reply.Json(new Dictionary<string, object> { { "result", "error" }, { "action", "none" } }, 404);
            }
        }

        private Reply Entrance(Request request, string appKey)
        {
            SdkAccount account = FindByToken(request.Arg("access_token"));
            Dictionary<string, object> reply = new Dictionary<string, object>();
            if (account == null)
            {
                string lang = request.Arg("lang") ?? "en-us";
                reply["result"] = "empty";
                reply["action"] = "redirect";
                reply["target"] = "https://" + Host + "/v1/" + appKey + "/login?lang=" + Uri.EscapeDataString(lang);
                return Reply.Json(reply);
            }
            reply["result"] = account.Verified ? "verified" : "guest";
            reply["action"] = "none";
            reply["uid"] = account.Uid;
            reply["access_token"] = account.Token;
            reply["ingameurl"] = Uri.EscapeDataString(InGameUrl(appKey, account));
            return Reply.Json(reply);
        }

        private Reply LoginPage(Request request, string appKey)
        {
            string uid = (nextGuestUid++).ToString();
            SdkAccount account = Add(uid, Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant(), false);
            string back = UrlScheme + "://token#access_token=" + account.Token + "&uid=" + account.Uid
                + "&ingameurl=" + Uri.EscapeDataString(InGameUrl(appKey, account)) + "&type=guest";
            Reply reply = Reply.Text(back, 302);
            reply.Location = back;
            return reply;
        }

        private Reply InGamePage(Request request)
        {
            string uid = request.Arg("uid");
            SdkAccount account = FindByToken(request.Arg("access_token"));
            if (account == null || account.Uid != uid)
            {
                return Reply.Html("<html><body><h1>Unknown account</h1></body></html>", 404);
            }
            return Reply.Html("<html><body><h1>Account " + WebUtility.HtmlEncode(account.Uid) + "</h1>"
                + "<p>" + (account.Verified ? "Verified account" : "Guest account") + "</p>"
                + "<p><a href=\"" + UrlScheme + "://close\">Back to the game</a></p>"
                + "<p><a href=\"" + UrlScheme + "://logout\">Log out</a></p>"
                + "</body></html>");
        }

        private static string InGameUrl(string appKey, SdkAccount account)
        {
            return "https://" + Host + "/v1/" + Uri.EscapeDataString(appKey) + "/ingame?uid=" + Uri.EscapeDataString(account.Uid)
                + "&access_token=" + Uri.EscapeDataString(account.Token);
        }
    }
}
