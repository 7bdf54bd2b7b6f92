// Stand-in for the servers that are not here (the game's server and the DalneRio SDK's servers).
// One listener on 127.0.0.1 serves every host, dispatching on the Host header; each stand-in
// computes its replies from the request and its own state, which tests can read and set here.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Servers
{
    public sealed class StandInServers : IDisposable
    {
        public static readonly string[] Hosts =
        {
            GameServer.Host, AccountServer.Host, NotificationServer.Host,
            XSellServer.Host, PaymentVerifyServer.Host, RestApiServer.Host,
        };

        /// <summary>Diamonds a redeemed bind code adds.</summary>
        public const int BindAward = GameServer.BindAward;

        private readonly object sync = new object();
        private readonly AccountServer account = new AccountServer();
        private readonly GameServer game;
        private readonly NotificationServer notification = new NotificationServer();
        private readonly XSellServer xsell = new XSellServer();
        private readonly PaymentVerifyServer payment = new PaymentVerifyServer();
        private readonly RestApiServer rest = new RestApiServer();
        private HttpLoop loop;

        /// <summary>The port it listens on (the one asked for, or a free one when asked for 0).</summary>
        public int Port { get; private set; }

        /// <summary>When false, requests are not logged to the console.</summary>
        public bool Log { get; set; } = true;

        private StandInServers()
        {
            game = new GameServer(account);
        }

        /// <summary>Listens on http://127.0.0.1:{port}/ (0: any free port) and serves on background threads.</summary>
        public static StandInServers Start(int port)
        {
            StandInServers servers = new StandInServers();
            servers.loop = new HttpLoop(port, servers.Handle);
            servers.Port = servers.loop.Port;
            return servers;
        }

        public void Stop()
        {
            if (loop != null)
            {
                loop.Stop();
                loop = null;
            }
        }

        public void Dispose()
        {
            Stop();
        }

        private Reply Handle(Request request)
        {
            Reply reply;
            lock (sync)
            {
                switch (request.Host)
                {
                    case GameServer.Host: reply = game.Handle(request); break;
                    case AccountServer.Host: reply = account.Handle(request); break;
                    case NotificationServer.Host: reply = notification.Handle(request); break;
                    case XSellServer.Host: reply = xsell.Handle(request); break;
                    case PaymentVerifyServer.Host: reply = payment.Handle(request); break;
                    case RestApiServer.Host: reply = rest.Handle(request); break;
                    default: reply = Reply.Text("no stand-in server for host '" + request.Host + "'", 404); break;
                }
            }
            if (Log)
            {
                string msg = request.Form.ContainsKey("msg") ? " msg=" + request.Form["msg"] : string.Empty;
                Console.WriteLine("[Servers] " + request.Host + " " + request.Method + " " + request.Path
                    + (request.RawQuery.Length > 0 ? "?" + request.RawQuery : string.Empty) + msg + " -> " + reply.Status
                    + " " + OneLine(reply.Body));
            }
            return reply;
        }

        private static string OneLine(string body)
        {
            string line = body.Replace("\r", " ").Replace("\n", " ");
            return line.Length > 200 ? line.Substring(0, 200) + "..." : line;
        }

        // ---- game.example ----

        /// <summary>Snapshots of the game accounts (seeded alice 10001, bob 10002, and platform-login ones).</summary>
        public IReadOnlyList<GameAccount> GameAccounts
        {
            get { lock (sync) { return game.Accounts.Select(a => a.Copy()).ToList(); } }
        }

        /// <summary>A snapshot of the game account with that uid, or null.</summary>
        public GameAccount FindGameAccount(string uid)
        {
            lock (sync)
            {
                GameAccount found = game.Accounts.Find(a => a.Uid == uid);
                return found == null ? null : found.Copy();
            }
        }

        // ---- account-api.example ----

        /// <summary>Adds (or replaces) an SDK account that the entrance answers verified or guest for.</summary>
        public void AddAccount(string uid, string token, bool verified)
        {
            lock (sync) { account.Add(uid, token, verified, false); }
        }

        /// <summary>All SDK accounts: seeded (700001, verified), added, and issued by the login page.</summary>
        public IReadOnlyList<SdkAccount> SdkAccounts
        {
            get { lock (sync) { return account.Accounts.ToList(); } }
        }

        /// <summary>The guest accounts the login page issued, oldest first.</summary>
        public IReadOnlyList<SdkAccount> IssuedAccounts
        {
            get { lock (sync) { return account.Accounts.Where(a => a.Issued).ToList(); } }
        }

        /// <summary>The scheme of the login page's redirect back to the app ("dalnerio" by default).</summary>
        public string UrlScheme
        {
            get { lock (sync) { return account.UrlScheme; } }
            set { lock (sync) { account.UrlScheme = value; } }
        }

        // ---- notification.example ----

        /// <summary>Each device token registration's values (appid, gudid, udid, vid, token).</summary>
        public IReadOnlyList<IReadOnlyDictionary<string, string>> DeviceTokens
        {
            get { lock (sync) { return notification.DeviceTokens.Select(d => (IReadOnlyDictionary<string, string>)new Dictionary<string, string>(d)).ToList(); } }
        }

        /// <summary>Each badge reset's values (appid, gudid, udid, vid).</summary>
        public IReadOnlyList<IReadOnlyDictionary<string, string>> BadgeResets
        {
            get { lock (sync) { return notification.BadgeResets.Select(d => (IReadOnlyDictionary<string, string>)new Dictionary<string, string>(d)).ToList(); } }
        }

        // ---- mobile-xsell.example ----

        /// <summary>The prompt for appId (one is seeded for com.dalnerio.game); texts given plain.</summary>
        public void SetXSellPrompt(string appId, string title, string message, string url, string deeplink)
        {
            lock (sync) { xsell.Prompts[appId] = new[] { title, message, url, deeplink }; }
        }

        public void RemoveXSellPrompt(string appId)
        {
            lock (sync) { xsell.Prompts.Remove(appId); }
        }

        // ---- payment-verify.example ----

        /// <summary>The only way a receipt becomes paid: gp_verify.php answers status 1 for it from now on.</summary>
        public void MarkReceiptPaid(string receipt)
        {
            lock (sync) { payment.PaidReceipts.Add(receipt); }
        }

        // ---- rest-api.example ----

        /// <summary>A snapshot of the analytics events received, oldest first.</summary>
        public IReadOnlyList<RestEvent> RestEvents
        {
            get { lock (sync) { return rest.Events.ToList(); } }
        }
    }
}
