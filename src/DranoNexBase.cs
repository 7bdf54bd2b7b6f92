/*
 * Joins the game's SDK calls to the account SDK, the help centre and in-app purchase. A call
 * starts a login or payment with a callback, and when that answers, the result becomes a JSON
 * message with an "@name" field on a static queue that the caller polls through DequeueMessage.
 * Login and Pay take plain callbacks so that SDKAdapter can wrap the same flows in its own reply
 * format. A payment is bought, its receipt verified, the item delivered by the game server and the
 * purchase logged, in that order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DalneRio;
using GameCore;
using NbaLitJson;
using NetworkFrame;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Purchasing;

/// <summary>
/// The dranonex flows' .NET base: SDKManager's calls reach the DalneRio SDK and PurchaseService
/// here, and the answers come back through the message queue. SDKAdapter uses the same joins.
/// </summary>
public static class DranoNexBase
{
    /// <summary>
    /// The login and pay callbacks fill this queue, and it is read oldest first.
    /// </summary>
    private static Queue<string> messageQueue = new Queue<string>();
    private static JsonData helpshiftMetadata;

    public static string DequeueMessage()
    {
        // Returns null rather than throwing when nothing is waiting.
        return messageQueue.Count > 0 ? messageQueue.Dequeue() : null;
    }

    private static void EnqueueMessage(JsonData json)
    {
        string msg = json.ToJson();
        messageQueue.Enqueue(msg);
        Debug.Log("[DranoNexBase] enqueue message: " + msg);
    }

    public static void loginSDK()
    {
        Login(delegate(string status)
        {
            JsonData result = new JsonData();
            result["@name"] = "loginSDK.result";
            result["status"] = status;
            if (status == "SUCCESS")
            {
                // The SDK user's uid and token are sent only with a success.
                result["userInfo"] = SDKUser();
            }
            EnqueueMessage(result);
        });
    }

    public static void logoutSDK()
    {
        SWAccessManager.Instance.ClearPlayerPrefs();
    }

    public static string getCachedAccount()
    {
        // Returns the user id stored under that PlayerPrefs key, which is empty when none is
        // stored.
        return PlayerPrefs.GetString("6wUserId");
    }

    public static bool hasCachedAccount()
    {
        return !string.IsNullOrEmpty(getCachedAccount());
    }

    public static void clearChachedAccount()
    {
        SWAccessManager.Instance.ClearPlayerPrefs();
    }

    public static void pay(string json)
    {
        Pay(json, delegate(string status, string orderId, string reason)
        {
            JsonData result = new JsonData();
            result["@name"] = "pay.result";
            result["status"] = status;
            // Failures carry no order id, so the key is left out.
            if (orderId != null)
            {
                result["orderId"] = orderId;
            }
            EnqueueMessage(result);
        });
    }

    public static void setHelpshiftMetadata(string json)
    {
        // Kept until replaced, and onSystemButton reads it under the game's own key names.
        helpshiftMetadata = JsonMapper.Instance.ToObject(json);
    }

    public static void onSystemButton(string name)
    {
        SystemButton(name, UserMeta(helpshiftMetadata, "server_id", "user_id", "user_name", "user_level", "user_vip_level", "user_creation_date", "user_guild_name"));
    }

    /// <summary>
    /// The help centre's player metadata from a JSON, under the given keys in UserMeta's order.
    /// </summary>
    internal static SWHelpshiftWrapper.UserMeta UserMeta(JsonData data, params string[] keys)
    {
        // keys must hold at least seven names, in the order of the fields below, and with null
        // data every field keeps its default.
        SWHelpshiftWrapper.UserMeta meta = new SWHelpshiftWrapper.UserMeta();
        if (data != null)
        {
            meta.serverId = data.TryGet(keys[0], (string)null);
            meta.userId = data.TryGet(keys[1], (string)null);
            meta.userName = data.TryGet(keys[2], (string)null);
            meta.userLevel = data.TryGet(keys[3], (string)null);
            meta.userVIPLevel = data.TryGet(keys[4], (string)null);
            meta.userCreationDate = data.TryGet(keys[5], (string)null);
            meta.userGuildName = data.TryGet(keys[6], (string)null);
        }
        return meta;
    }

    public static void onFacadeButton(string name)
    {
        if (name == FacadeButton.SwitchID.ToString())
        {
            // Switching account drops the cached one and opens the entrance login again.
            clearChachedAccount();
            loginSDK();
        }
    }

    public static void onGuideComplete(string step)
    {
        // The step arrives as text and must parse as an int.
        SWSDK.LogFtue(int.Parse(step));
    }

    public static void onGameEvent(string name)
    {
        if (name == GameEvent.CLAUSES_END)
        {
            SWSDK.LogTutorialComplete();
        }
        else if (name == GameEvent.LEVEL_UP)
        {
            SWSDK.LogLevel(GameInfo.UserInfo.Level, "level");
        }
    }

    /// <summary>
    /// The DalneRio entrance login; onResult gets SUCCESS, FAIL or CANCEL. A login asked for while
    /// one runs gets that one's answer.
    /// </summary>
    internal static void Login(Action<string> onResult)
    {
        SWAccessManager manager = SWAccessManager.Instance;
        // Declared as null first so that done can refer to the three handlers it removes before
        // they are assigned.
        UnityAction success = null;
        UnityAction error = null;
        UnityAction cancel = null;
        Action<string> done = delegate(string status)
        {
            manager.onLoginSuccess.RemoveListener(success);
            manager.onLoginError.RemoveListener(error);
            manager.onLoginCancelled.RemoveListener(cancel);
            // All three handlers are removed before the answer goes out, so this call's callback
            // runs once even if the manager raises more events.
            onResult(status);
        };
        success = delegate { done("SUCCESS"); };
        error = delegate { done("FAIL"); };
        cancel = delegate { done("CANCEL"); };
        manager.onLoginSuccess.AddListener(success);
        manager.onLoginError.AddListener(error);
        manager.onLoginCancelled.AddListener(cancel);
        manager.StartEntrance();
    }

    internal static JsonData SDKUser()
    {
        JsonData user = new JsonData();
        user["uid"] = SWAccessManager.userInfo.userId;
        user["token"] = SWAccessManager.userInfo.accessToken;
        return user;
    }

    internal static void SystemButton(string name, SWHelpshiftWrapper.UserMeta meta)
    {
        // Button names are compared with the SystemButton member names, and an unknown name does
        // nothing.
        if (name == global::SystemButton.FAQ.ToString())
        {
            SWHelpshiftWrapper.ShowFAQs(meta);
        }
        else if (name == global::SystemButton.Conversation.ToString())
        {
            SWHelpshiftWrapper.ShowConversation(meta);
        }
        else if (name == global::SystemButton.AccountSettings.ToString())
        {
            SWAccessManager.Instance.DranoNexButtonCommand();
        }
    }

    /// <summary>
    /// Buys the pay JSON's productId in the store, verifies the receipt, has the game server deliver
    /// the item under the order id (payNo) and logs the purchase; onResult gets status, order id
    /// and reason.
    /// </summary>
    internal static void Pay(string json, Action<string, string, string> onResult)
    {
        JsonData args = JsonMapper.Instance.ToObject(json);
        PurchaseService.instance.Pay(args["productId"].ToString(), delegate(PurchaseEventArgs e)
        {
            CoroutineService.Start(Deliver(args, e.purchasedProduct.receipt, onResult));
        }, delegate(PurchaseFailureReason reason)
        {
            // Only a user cancel counts as CANCEL, and every failure passes its reason's name and
            // no order id.
            onResult(reason == PurchaseFailureReason.UserCancelled ? "CANCEL" : "FAIL", null, reason.ToString());
        });
    }

    private static IEnumerator Deliver(JsonData args, string receipt, Action<string, string, string> onResult)
    {
        // The receipt's Payload is itself a JSON string, so it is parsed twice to reach its json
        // and signature fields.
        JsonData payload = JsonMapper.Instance.ToObject(JsonMapper.Instance.ToObject(receipt)["Payload"].ToString());
        string data = payload["json"].ToString();
        string productId = args["productId"].ToString();
        SWSDK.VerifyResult verified = new SWSDK.VerifyResult();
        // Waits for the verification to finish, and its answer comes back in verified.val.
        yield return SWSDK.VerifyPurchase(productId, data, payload["signature"].ToString(), verified);
        if (!verified.val)
        {
            onResult("FAIL", null, "verification failed");
            yield break;
        }
        // The pay JSON must carry productId, payNo, itemId, oid, sid, uid, productPrice and
        // currency; payNo becomes the order id that is sent to the server and returned.
        string orderId = args["payNo"].ToString();
        NetworkArgument market = new NetworkArgument();
        market.AddParam("item", args["itemId"].ToString());
        market.AddParam("oid", args["oid"].ToString());
        market.AddParam("sid", args["sid"].ToString());
        market.AddParam("uid", args["uid"].ToString());
        market.AddParam("orderid", orderId);
        GameRequest request = new GameRequest(NetworkCmd.NC_MSG_MARKET_MONTH, market);
        yield return request;
        // A request with no response counts as a failed delivery, and nothing is logged.
        if (request.response == null)
        {
            onResult("FAIL", null, "delivery failed");
            yield break;
        }
        // The purchase is logged only after the server has delivered the item.
        SWSDK.LogIapPurchase(productId, float.Parse(args["productPrice"].ToString()), args["currency"].ToString(), data);
        onResult("SUCCESS", orderId, null);
    }
}
