/*
 * Forwards a login request from the native side to the game server and answers the same callId
 * with a JSON status message. On success the reply holds status SUCCESS and the server token; on
 * failure it holds status FAIL and the server's message text as "reason".
 */
using System.Collections.Generic;
using Solroria;
using UnityEngine;
using NbaLitJson;


/// <summary>
/// 网络
/// </summary>
[UpstreamBridgeClass]
public class NetworkBridge
{
    /// <summary>
    /// 调用平台的登录接口
    /// </summary>
    /// <param name="callId"></param>
    /// <param name="arg"></param>
    [UpstreamCall]
    public static void PlatformLogin(string callId, string arg)
    {
        // arg must be a flat JSON object of string values; each pair is copied into the request
        // arguments under the caller's own key name.
        Dictionary<string, string> kvs = NbaLitJson.JsonMapper.Instance.ToObject<Dictionary<string, string>>(arg);
        NetworkFrame.NetworkArgument args = new NetworkFrame.NetworkArgument();
        foreach (var kv in kvs)
        {
            args[kv.Key] = kv.Value;
        }

        // The success callback receives the message as object and casts it to ServerToken.
        NetworkFrame.NetworkHandler.Instance.Request(100008u, args, (uint id, object msg) =>
        {
            NetworkFrame.ServerToken msgServerToken = msg as NetworkFrame.ServerToken;
            // The token is serialized to JSON text and stored as a string field, so the reply
            // carries JSON inside JSON that the receiver must parse twice.
            string serverTokenJson = NbaLitJson.JsonMapper.Instance.ToJson(msgServerToken);
            JsonData jd = new JsonData();
            jd["status"] = "SUCCESS";
            jd["serverTokenJson"] = serverTokenJson;
            NativeBridge.UpstreamCallReturn(callId, jd.ToJson());

        }, (uint id, object error) =>
        {
            // The error object is cast to NetMsg and its msg text is passed on unchanged as the
            // failure reason.
            NetworkFrame.NetMsg msg = error as NetworkFrame.NetMsg;
            string reason = msg.msg;
            JsonData jd = new JsonData();
            jd["status"] = "FAIL";
            jd["reason"] = reason;
            NativeBridge.UpstreamCallReturn(callId, jd.ToJson());
        });
    }
}
