// Stand-in for the servers that are not here (the game's server and the DalneRio SDK's servers):
// one listener on 127.0.0.1 serves every host by its Host header; tests read and set state here.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Servers
{
    public sealed class StandInServers
    {
        public static readonly string[] Hosts =
        {
            GameServer.Host, AccountServer.Host, NotificationServer.Host,
            XSellServer.Host, PaymentVerifyServer.Host, RestApiServer.Host,
        };

        private readonly object sync = new object();
        private readonly AccountServer account = new AccountServer();
        private readonly GameServer game;
        private readonly NotificationServer notification = new NotificationServer();
        private readonly XSellServer xsell = new XSellServer();
        private readonly PaymentVerifyServer payment = new PaymentVerifyServer();
        private readonly RestApiServer rest = new RestApiServer();

        public int Port { get; private set; }

        public bool Log { get; set; } = true;

        private StandInServers()
        {
            game = new GameServer(account);
        }

        public static StandInServers Start(int port)
        {
            StandInServers servers = new StandInServers();
            servers.Port = new HttpLoop(port, servers.Handle).Port;
            return servers;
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
                string line = "[Servers] " + request.Host + " " + request.Method + " " + request.Path
                    + (request.RawQuery.Length > 0 ? "?" + request.RawQuery : string.Empty)
                    + (request.Form.ContainsKey("msg") ? " msg=" + request.Form["msg"] : string.Empty)
                    + " -> " + reply.Status + " " + reply.Body.Replace("\r", " ").Replace("\n", " ");
                Console.WriteLine(line.Length > 400 ? line.Substring(0, 400) + "..." : line);
            }
            return reply;
        }

        // Snapshots (seeded: alice 10001, bob 10002).
        public List<GameAccount> GameAccounts
        {
            get { lock (sync) { return game.Accounts.Select(a => a.Copy()).ToList(); } }
        }

        public GameAccount FindGameAccount(string uid)
        {
            return GameAccounts.Find(a => a.Uid == uid);
        }

        public void AddAccount(string uid, string token, bool verified)
        {
            lock (sync) { account.Add(uid, token, verified); }
        }

        // Seeded: 700001, verified.
        public List<SdkAccount> SdkAccounts
        {
            get { lock (sync) { return account.Accounts.ToList(); } }
        }

        public List<Dictionary<string, string>> DeviceTokens
        {
            get { lock (sync) { return notification.DeviceTokens.ToList(); } }
        }

        public List<Dictionary<string, string>> BadgeResets
        {
            get { lock (sync) { return notification.BadgeResets.ToList(); } }
        }

        // The only way a receipt becomes paid.
        public void MarkReceiptPaid(string receipt)
        {
            lock (sync) { payment.PaidReceipts.Add(receipt); }
        }

        public List<RestEvent> RestEvents
        {
            get { lock (sync) { return rest.Events.ToList(); } }
        }
    }
}
