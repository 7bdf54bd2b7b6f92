using System.Collections;
using System.Collections.Generic;
using GameCore;
using NbaLitJson;
using UnityEngine;

namespace NetworkFrame
{
    public delegate void NetworkCallback(uint msgId, object msg);

    public enum NetworkCmd : uint
    {
        NC_MSG_MARKET_MONTH = 300101,
        NC_MSG_PAYMENT_ORDER_DATA = 300102
    }

    public class NetworkArgument
    {
        private Dictionary<string, object> values = new Dictionary<string, object>();

        public void AddParam(string key, object value)
        {
            values[key] = value;
        }

        public object this[string key]
        {
            set { values[key] = value; }
        }

        public string ToJson()
        {
            return JsonMapper.Instance.ToJson(values);
        }
    }

    /// <summary>
    /// A reply of the game server. code is 0 on success, the server's error code, or
    /// HttpErrorCode when the server was not reached; cache is the user data that changed.
    /// </summary>
    public class NetMsg
    {
        public const int HttpErrorCode = -1;

        public int code;
        public string msg;
        public object cache;
    }

    public class ServerToken
    {
        public string oid;
        public int sid;
        public string uid;
        public string cookie;
        public string name;
    }

    /// <summary>
    /// Requests by message id to the game server of the manifest ("game-server"), over WWW.
    /// </summary>
    public class NetworkHandler
    {
        public const uint MSG_ACCOUNT_LOGIN = 100001;

        private static NetworkHandler instance = new NetworkHandler();

        public static NetworkHandler Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// A success reaches onSuccess as a NetMsg, or as a ServerToken for a login, after which
        /// GameInfo holds the player. An error reaches onError as a NetMsg; without onError the
        /// server's message is shown in a dialog.
        /// </summary>
        public void Request(uint msgId, NetworkArgument args, NetworkCallback onSuccess, NetworkCallback onError = null)
        {
            CoroutineService.Start(Send(msgId, args, onSuccess, onError));
        }

        private IEnumerator Send(uint msgId, NetworkArgument args, NetworkCallback onSuccess, NetworkCallback onError)
        {
            WWWForm form = new WWWForm();
            form.AddField("msg", msgId.ToString());
            form.AddField("args", args.ToJson());
            WWW www = new WWW(GameManifestFinal.Get("game-server", string.Empty) + "/gate", form);
            yield return www;
            NetMsg netMsg = new NetMsg();
            JsonData reply = null;
            if (!string.IsNullOrEmpty(www.error))
            {
                netMsg.code = NetMsg.HttpErrorCode;
                netMsg.msg = www.error;
            }
            else
            {
                reply = JsonMapper.Instance.ToObject(www.text);
                netMsg.code = reply.TryGet("code", 0);
                netMsg.msg = reply.TryGet("msg", string.Empty);
                netMsg.cache = reply.TryGet("cache", (JsonData)null);
            }
            if (netMsg.code != 0)
            {
                Debug.Log("[NetworkHandler] " + msgId + " error " + netMsg.code + ": " + netMsg.msg);
                if (onError != null)
                {
                    onError(msgId, netMsg);
                }
                else
                {
                    Single<UIHandler>.Instance.ShowDialog(DialogStyle.DS_ConfirmOnly, string.Empty, netMsg.msg, null, true, string.Empty);
                }
                yield break;
            }
            Debug.Log("[NetworkHandler] " + msgId + " ok");
            if (reply.ContainsKey("token"))
            {
                ServerToken token = JsonMapper.Instance.ToObject<ServerToken>(reply["token"].ToJson());
                GameInfo.Login(token, reply.TryGet("user", (JsonData)null));
                onSuccess(msgId, token);
            }
            else
            {
                onSuccess(msgId, netMsg);
            }
        }
    }

    /// <summary>
    /// A request to yield on: response on success, error (the NetMsg) on failure, httpError when
    /// the server was not reached.
    /// </summary>
    public class GameRequest : CustomYieldInstruction
    {
        public NetMsg response;
        public object error;
        public bool httpError;

        private bool done;

        public GameRequest(NetworkCmd cmd, NetworkArgument args, bool flag = false)
        {
            NetworkHandler.Instance.Request((uint)cmd, args, delegate(uint msgId, object msg)
            {
                response = msg as NetMsg;
                done = true;
            }, delegate(uint msgId, object msg)
            {
                error = msg;
                httpError = ((NetMsg)msg).code == NetMsg.HttpErrorCode;
                done = true;
            });
        }

        public override bool keepWaiting
        {
            get { return !done; }
        }
    }
}
