// Stand-in for the game's server (game.example), which is not here. It speaks the game's client
// protocol (NetworkFrame): POST /gate with form fields msg (message id) and args (a JSON object),
// and computes each reply from the request and its own accounts.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace Servers
{
    /// <summary>A game account; the copies that StandInServers hands out are snapshots.</summary>
    public sealed class GameAccount
    {
        public string Uid;
        public string Account;
        public string Password;
        /// <summary>The SDK uid of a platform-login account, else null.</summary>
        public string SdkUid;
        public string Name;
        public int Level;
        public int Vip;
        public long Time;
        public float RmbFloat;
        public int Diamond;
        internal HashSet<string> UsedCodes = new HashSet<string>();
        internal Dictionary<string, Dictionary<string, object>> Orders = new Dictionary<string, Dictionary<string, object>>();

        public string BindCode
        {
            get { return "BIND" + Uid; }
        }

        public GameAccount Copy()
        {
            GameAccount copy = (GameAccount)MemberwiseClone();
            copy.UsedCodes = new HashSet<string>(UsedCodes);
            copy.Orders = new Dictionary<string, Dictionary<string, object>>(Orders);
            return copy;
        }

        public IReadOnlyCollection<string> OrderIds
        {
            get { return Orders.Keys; }
        }
    }

    internal sealed class GameServer
    {
        public const string Host = "game.example";
        public const int BindAward = 100;

        private static readonly Dictionary<int, int> prices = new Dictionary<int, int>
        {
            { 1001, 25 }, { 1002, 30 }, { 1003, 45 }, { 1004, 68 }, { 1005, 98 }, { 1006, 128 },
            { 2001, 6 }, { 2002, 12 },
            { 3001, 6 }, { 3002, 30 }, { 3003, 68 }, { 3004, 128 }, { 3005, 328 }, { 3006, 648 },
        };

        public readonly List<GameAccount> Accounts = new List<GameAccount>();
        private readonly Dictionary<string, string> sessions = new Dictionary<string, string>(); // cookie -> uid
        private readonly AccountServer sdk;
        private int nextSdkGameUid = 1;

        public GameServer(AccountServer sdk)
        {
            this.sdk = sdk;
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            Accounts.Add(new GameAccount { Uid = "10001", Account = "alice", Password = "alice-pass", Name = "Alice", Level = 12, Diamond = 100, Time = now });
            Accounts.Add(new GameAccount { Uid = "10002", Account = "bob", Password = "bob-pass", Name = "Bob", Level = 3, Diamond = 20, Time = now });
        }

        public Reply Handle(Request request)
        {
            if (request.Path != "/gate")
            {
                return Reply.Json(Error(9004, "no such path: " + request.Path), 404);
            }
            int msg;
            if (!int.TryParse(request.Arg("msg"), out msg))
            {
                return Reply.Json(Error(9002, "missing msg"));
            }
            Dictionary<string, string> args = Json.ReadObject(request.Arg("args"));
            if (args == null)
            {
                return Reply.Json(Error(9003, "args is not a JSON object"));
            }
            switch (msg)
            {
                case 100001: return Reply.Json(AccountLogin(args));
                case 100008: return Reply.Json(PlatformLogin(args));
                case 302007: return Reply.Json(RedeemCode(args));
                case 300101: return Reply.Json(Buy(args));
                case 300102: return Reply.Json(OrderData(args));
                default: return Reply.Json(Error(9001, "unknown msg " + msg));
            }
        }

        private Dictionary<string, object> AccountLogin(Dictionary<string, string> args)
        {
            string name = Get(args, "account");
            GameAccount account = Accounts.Find(a => a.Account != null && a.Account == name);
            if (account == null)
            {
                return Error(1001, "unknown account");
            }
            if (account.Password != Get(args, "password"))
            {
                return Error(1002, "wrong password");
            }
            return LoginReply(account, account.Account);
        }

        private Dictionary<string, object> PlatformLogin(Dictionary<string, string> args)
        {
            string sdkUid = Get(args, "uid");
            if (!sdk.Check(sdkUid, Get(args, "token")))
            {
                return Error(1003, "invalid sdk token");
            }
            GameAccount account = Accounts.Find(a => a.SdkUid == sdkUid);
            if (account == null)
            {
                string uid = "2" + (nextSdkGameUid++).ToString("D4");
                account = new GameAccount
                {
                    Uid = uid, SdkUid = sdkUid, Name = "Player" + uid, Level = 1,
                    Time = DateTimeOffset.UtcNow.ToUnixTimeSeconds()
                };
                Accounts.Add(account);
            }
            return LoginReply(account, sdkUid);
        }

        private Dictionary<string, object> RedeemCode(Dictionary<string, string> args)
        {
            string failure;
            GameAccount account = Resolve(args, false, out failure);
            if (account == null)
            {
                return Error(1004, failure);
            }
            string code = Get(args, "key").Trim().ToUpperInvariant();
            if (Accounts.Find(a => a.BindCode == code) == null)
            {
                return Error(2001, "unknown code");
            }
            if (!account.UsedCodes.Add(code))
            {
                return Error(2002, "code already used");
            }
            account.Diamond += BindAward;
            return Success(new Dictionary<string, object> { { "Diamond", account.Diamond } });
        }

        private Dictionary<string, object> Buy(Dictionary<string, string> args)
        {
            int item;
            int price;
            if (!int.TryParse(Get(args, "item"), out item) || !prices.TryGetValue(item, out price))
            {
                return Error(3001, "unknown item " + Get(args, "item"));
            }
            string failure;
            GameAccount account = Resolve(args, true, out failure);
            if (account == null)
            {
                return Error(3002, failure);
            }
            account.Diamond += price * 10;
            account.RmbFloat += price;
            account.Vip = (int)(account.RmbFloat / 100);
            Dictionary<string, object> cache = new Dictionary<string, object>
            {
                { "Diamond", account.Diamond }, { "RMB_float", account.RmbFloat }, { "Vip", account.Vip }
            };
            string orderId = Get(args, "orderid");
            if (orderId.Length > 0)
            {
                account.Orders[orderId] = cache;
            }
            return Success(cache);
        }

        private Dictionary<string, object> OrderData(Dictionary<string, string> args)
        {
            string failure;
            GameAccount account = Resolve(args, false, out failure);
            if (account == null)
            {
                return Error(1004, failure);
            }
            Dictionary<string, object> cache;
            if (!account.Orders.TryGetValue(Get(args, "id"), out cache))
            {
                return Error(3003, "order not found");
            }
            return Success(cache);
        }

        /// <summary>
        /// The account a request is for: by its session cookie ($id), or by uid. A request that
        /// names a uid (a purchase) is for that uid even when it also carries a cookie.
        /// </summary>
        private GameAccount Resolve(Dictionary<string, string> args, bool preferUid, out string failure)
        {
            string cookie = Get(args, "$id");
            string uid = Get(args, "uid");
            if (uid.Length > 0 && (preferUid || cookie.Length == 0))
            {
                failure = "unknown user " + uid;
                return Accounts.Find(a => a.Uid == uid);
            }
            failure = "not logged in";
            string sessionUid;
            if (cookie.Length == 0 || !sessions.TryGetValue(cookie, out sessionUid))
            {
                return null;
            }
            return Accounts.Find(a => a.Uid == sessionUid);
        }

        private Dictionary<string, object> LoginReply(GameAccount account, string oid)
        {
            string cookie = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
            sessions[cookie] = account.Uid;
            return new Dictionary<string, object>
            {
                { "code", 0 },
                { "token", new Dictionary<string, object>
                    {
                        { "oid", oid }, { "sid", 1 }, { "uid", account.Uid }, { "cookie", cookie }, { "name", account.Name }
                    }
                },
                { "user", new Dictionary<string, object>
                    {
                        { "Name", account.Name }, { "Level", account.Level }, { "Vip", account.Vip },
                        { "time", account.Time }, { "RMB_float", account.RmbFloat }, { "Diamond", account.Diamond }
                    }
                },
            };
        }

        private static Dictionary<string, object> Success(Dictionary<string, object> cache)
        {
            return new Dictionary<string, object> { { "code", 0 }, { "cache", cache } };
        }

        private static Dictionary<string, object> Error(int code, string reason)
        {
            return new Dictionary<string, object> { { "code", code }, { "msg", reason } };
        }

        private static string Get(Dictionary<string, string> args, string key)
        {
            string value;
            return args.TryGetValue(key, out value) && value != null ? value : string.Empty;
        }
    }
}
