/*
 * Simulates native SDK calls inside the game. Account, payment and invite calls put JSON result
 * messages into a static string queue, and the caller collects them by polling DequeueMessage.
 * onWillInitGame must run first because it creates the queue: enqueuing before then throws on the
 * null queue, while dequeuing just returns null. Pay runs as a coroutine that waits three seconds,
 * sends the order fields to the game server, and then enqueues a "pay.result" message whose status
 * depends on whether a response came back. Account queries always return fixed values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using NbaLitJson;
using NetworkFrame;

public class CommonBase
{
    /// <summary>
    /// Serialized JSON messages in order of arrival; EnqueueMessage adds to it and DequeueMessage
    /// removes from it.
    /// </summary>
    private static Queue<string> messageQueue;

    #region 生命周期

    public static void onWillInitGame()
    {
        // Each call replaces the queue, so calling this again drops any messages not yet dequeued.
        messageQueue = new Queue<string>();
    }

    public static void onWillCloseGame()
    {
    }

    #endregion

    #region 账号

    /// <summary>
    /// 调起登录接口
    /// </summary>
    public static void loginSDK()
    {
        Log("LoginSDK");

        // "@name" names the call this message answers, so a poller can tell results apart; login
        // always reports SUCCESS with the fixed uid and token under "userInfo".
        JsonData result = new JsonData();
        result["@name"] = "loginSDK.result";
        result["status"] = "SUCCESS";
        JsonData info = new JsonData();
        string uid = "fakeuid";
        string token = "faketoken";
        info["uid"] = uid;
        info["token"] = token;
        result["userInfo"] = info;

        EnqueueMessage(result);
    }

    /// <summary>
    /// 修改账号（修改游戏账号）
    /// </summary>
    public static void logoutSDK()
    {

    }

    #endregion

    #region 消息管理
    private static void EnqueueMessage(JsonData json)
    {
        // Stored as JSON text, so DequeueMessage hands callers the same string that is logged
        // here.
        string msg = json.ToJson();
        messageQueue.Enqueue(msg);
        Log("enqueue message: " + msg);
    }

    private static void Log(string msg)
    {
        Debug.Log("[CommonBase] " + msg);
    }

    /// <summary>
    /// 获取消息
    /// </summary>
    /// <returns></returns>
    public static string DequeueMessage()
    {
        // Before onWillInitGame the queue is null; this returns null instead of throwing, the same
        // value as for an empty queue, so callers cannot tell the two cases apart.
        if (messageQueue == null)
        {
            return null;
        }
        if (messageQueue.Count > 0)
        {
            string msg = messageQueue.Dequeue();
            Log("dequeue message: " + msg);
            return msg;
        }
        return null;
    }
    #endregion

    /// <summary>
    /// 获得缓存账号信息
    /// </summary>
    /// <returns></returns>
    public static String GetCachedAccount()
    {
        return "fake-account";
    }

    /// <summary>
    /// 清除缓存账号
    /// </summary>
    public static void ClearChachedAccount()
    {
    }

    /// <summary>
    /// 是否存在缓存账号
    /// </summary>
    /// <returns></returns>
    public static bool HasCachedAccount()
    {
        return true;
    }

    /// <summary>
    /// 统计打点
    /// </summary>
    public static void OnGuideComplete(string step)
    {
    }

    public static void OnGameEvent(string name)
    {

    }

    public static void OnSystemButton(string name)
    {

    }

    /// <summary>
    /// 充值发起端 客户端------充值----(>应用商店)
    /// </summary>
    public static void Pay(string jsonArgs)
    {
        // Returns at once; the payment result arrives later as a "pay.result" message in the
        // queue.
        CoroutineService.Start(_Pay(jsonArgs));
    }

    static IEnumerator _Pay(string jsonArgs)
    {
        Log("start simulator native pay");
        yield return new WaitForSeconds(3.0f);
        // jsonArgs must be a JSON object with itemId, oid, sid, uid and payNo; they are sent as
        // "item", "oid", "sid", "uid" and "orderid".
        JsonData jd = JsonMapper.Instance.ToObject(jsonArgs);
        string itemId = jd["itemId"].ToString();
        string oid = jd["oid"].ToString();
        string sid = jd["sid"].ToString();
        string uid = jd["uid"].ToString();
        string orderId = jd["payNo"].ToString();

        var args = new NetworkArgument();
        args.AddParam("item", itemId);
        args.AddParam("oid", oid);
        args.AddParam("sid", sid);
        args.AddParam("uid", uid);
        args.AddParam("orderid", orderId);
        GameRequest request = new GameRequest(NetworkCmd.NC_MSG_MARKET_MONTH, args, true);
        // Waits until the request completes; a null response counts as failure and gives status
        // FAIL.
        yield return request;
        if (request.response != null)
        {
            Log("call test payment success.");
            JsonData ret = new JsonData();
            ret["@name"] = "pay.result";
            ret["status"] = "SUCCESS";
            EnqueueMessage(ret);
            yield break;
        }
        else
        {
            Log("call test payment error.");
            JsonData ret = new JsonData();
            ret["@name"] = "pay.result";
            ret["status"] = "FAIL";
            EnqueueMessage(ret);
        }
        yield break;
    }

    /// <summary>
    /// facebook邀请
    /// </summary>
    public static void facebookInvite(string jsonArgs)
    {
        // jsonArgs is ignored and the result is always SUCCESS, delivered through the queue like
        // the real calls.
        Log("simulate facebookInvite success");
        JsonData ret = new JsonData();
        ret["@name"] = "facebookInvite.result";
        ret["status"] = "SUCCESS";
        EnqueueMessage(ret);
    }
}
