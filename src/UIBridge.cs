/*
 * Handles an upstream request to show the normal login page. NormalLogin returns at once. A
 * coroutine shows the page, waits for the "LoginPage.LoginSuccess" event, reads the page's server
 * token and sends it to callId as raw JSON, without the status wrapper used by NetworkBridge.
 */
using System;
using System.Collections;
using UnityEngine;
using GameCore;
using Solroria;
using NbaLitJson;

/// <summary>
/// UI
/// </summary>
[UpstreamBridgeClass]
public class UIBridge
{

    /// <summary>
    /// 弹出普通登陆页面
    /// </summary>
    /// <param name="callId"></param>
    [UpstreamCall]
    public static void NormalLogin(string callId)
    {
        CoroutineService.Start(_NormalLoginTask(callId));
    }


    /// <summary>
    /// 弹出普通登陆页面
    /// </summary>
    /// <returns></returns>
    private static IEnumerator _NormalLoginTask(string callId)
    {
        LoginPage page = Single<UIHandler>.Instance.ShowPage<LoginPage>();
        // The reply to callId is sent only after this event fires; until then the caller gets no
        // answer.
        yield return CoroutineHelper.WaitEvent("LoginPage.LoginSuccess");
        // Read from the page instance shown above after the event, so the page must have set
        // serverToken by then.
        NetworkFrame.ServerToken serverToken = page.serverToken;
        string serverTokenJson = NbaLitJson.JsonMapper.Instance.ToJson(serverToken);
        NativeBridge.UpstreamCallReturn(callId, serverTokenJson);
    }

}
