/*
 * Answers the native flows' downstream SDK calls in .NET. Asynchronous calls take a reply callback
 * and answer with a JSON string, while simple ones return a string directly. Where the SDK side
 * needs something from the game, it calls upstream through NativeBridge with a numbered call id
 * and continues in the callback.
 */
using System;
using DalneRio;
using NbaLitJson;
using Solroria;
using UnityEngine;

/// <summary>
/// The native flows' SDK side in .NET, registered with Gate: SDKManager's downstream calls reach
/// the DalneRio SDK and PurchaseService through DranoNexBase's joins.
/// </summary>
public static class SDKAdapter
{
    /// <summary>
    /// Counts upstream calls so that each gets a distinct id: "SDKAdapter-1", "SDKAdapter-2" and so
    /// on.
    /// </summary>
    private static int nextCallId;

    public static void LoginSDK(string arg, Action<string> reply)
    {
        DranoNexBase.Login(delegate(string status)
        {
            // The reply holds uid, token and status, and the SDK user is read whatever the status.
            JsonData result = DranoNexBase.SDKUser();
            result["status"] = status;
            reply(result.ToJson());
        });
    }

    /// <summary>
    /// The game login: the platform login with the SDK account, else (or with force-normal-login)
    /// the account login page.
    /// </summary>
    public static void Login(string arg, Action<string> reply)
    {
        // An account already logged in to the SDK goes straight to the platform login, and the
        // upstream answer is passed back unchanged.
        if (SWAccessManager.userInfo.isLoggedIn() && !SDKManager.ForceNormalLogin)
        {
            CallUpstream("NetworkBridge", "PlatformLogin", DranoNexBase.SDKUser().ToJson(), reply);
            return;
        }
        // The normal login always replies SUCCESS with the server token JSON it got from the login
        // page.
        CallUpstream("UIBridge", "NormalLogin", null, delegate(string serverTokenJson)
        {
            JsonData result = new JsonData();
            result["status"] = "SUCCESS";
            result["serverTokenJson"] = serverTokenJson;
            reply(result.ToJson());
        });
    }

    public static void Pay(string arg, Action<string> reply)
    {
        DranoNexBase.Pay(arg, delegate(string status, string orderId, string reason)
        {
            JsonData result = new JsonData();
            result["status"] = status;
            // All three keys are set on every reply, success or failure.
            result["orderId"] = orderId;
            result["reason"] = reason;
            reply(result.ToJson());
        });
    }

    public static string GetCachedAccount()
    {
        return DranoNexBase.getCachedAccount();
    }

    public static string GetSDKAccount()
    {
        // Returns the same value as GetCachedAccount.
        return DranoNexBase.getCachedAccount();
    }

    public static string HasCachedAccount()
    {
        // Answers with the text "true" or "false".
        return DranoNexBase.hasCachedAccount() ? "true" : "false";
    }

    public static string ClearChachedAccount()
    {
        DranoNexBase.clearChachedAccount();
        return null;
    }

    public static void OnGuideComplete(string step)
    {
        DranoNexBase.onGuideComplete(step);
    }

    public static void OnGameEvent(string name)
    {
        DranoNexBase.onGameEvent(name);
    }

    public static void OnFacadeButton(string name)
    {
        DranoNexBase.onFacadeButton(name);
    }

    /// <summary>
    /// The help centre gets the player's metadata from the upstream GameInfoBridge.Get.
    /// </summary>
    public static void OnSystemButton(string name)
    {
        CallUpstream("GameInfoBridge", "Get", null, delegate(string json)
        {
            JsonData info = JsonMapper.Instance.ToObject(json);
            // The upstream keys map in order to server id, user id, name, level, VIP level,
            // creation date and guild name.
            SWHelpshiftWrapper.UserMeta meta = DranoNexBase.UserMeta(info, "sid", "uid", "name", "level", "vip", "time", "club");
            DranoNexBase.SystemButton(name, meta);
        });
    }

    private static void CallUpstream(string className, string method, string arg, Action<string> onReturn)
    {
        NativeBridge.CallUpstream(className, method, "SDKAdapter-" + (++nextCallId), arg, onReturn);
    }
}
