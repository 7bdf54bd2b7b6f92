/*
 * Tests NativeBridge's upstream classes in the dranonex-editor-native flow. Each call names a
 * class and a method through NativeBridge.CallUpstream, and its answer arrives later through a
 * callback. Call resets the shared reply field and Reply waits until the callback fills it, so
 * each call must be answered before the next one is made.
 */
using GameCore;
using LitJson;
using Solroria;
using UnityEngine;
using Xunit;

public class BridgeTests
{
    private static string reply;

    private static void Call(string className, string method, string arg = null)
    {
        // Resetting first means Reply never returns the answer to an earlier call.
        reply = null;
        NativeBridge.CallUpstream(className, method, "7", arg, r => reply = r);
    }

    private static string Reply()
    {
        Game.Until(() => reply != null);
        return reply;
    }

    private static JsonData PlatformLogin(string token)
    {
        // This registers the SDK account with token bridge-token; as the bad-token test shows,
        // PlatformLogin with any other token is refused.
        Game.Servers.AddAccount("bridge-sdk", "bridge-token", true);
        Call("NetworkBridge", "PlatformLogin", "{\"uid\":\"bridge-sdk\",\"token\":\"" + token + "\"}");
        return JsonMapper.ToObject(Reply());
    }

    [Fact]
    public void OnGameLogicAwakeInEditorNativeRegistersTheUpstreamClassesAndNotifiesDownstream()
    {
        Game.Start("flow=dranonex-editor-native");
        foreach (string name in new[] { "FacadePage", "DialogBridge", "GameInfoBridge", "NetworkBridge", "UIBridge" })
        {
            Assert.True(Game.Logged("[NativeBridge] RegisterBrigeClass: " + name));
        }
        Assert.True(Game.Logged("notify(SDKAdapter, OnGameLogicAwake"));
    }

    [Fact]
    public void DialogBridgeRepliesWithTheAnswerAndLocalizedTexts()
    {
        Game.Start("flow=dranonex-editor-native");
        Call("DialogBridge", "Confirm", "Go?");
        Assert.Equal("Go?", Game.Dialog);
        // Confirm shows no cancel button while ConfirmCancel does; the reply is the name of the
        // button that was answered.
        Assert.False(GameObject.Find("DialogView.cancel"));
        Game.Answer("confirm");
        Assert.Equal("confirm", Reply());
        Call("DialogBridge", "ConfirmCancel", "Leave?");
        Assert.True(GameObject.Find("DialogView.cancel"));
        Game.Answer("cancel");
        Assert.Equal("cancel", Reply());
        Call("DialogBridge", "Localize", "pay_fail_msg");
        Assert.Equal("The payment failed.", Reply());
        // A key with no localization comes back unchanged.
        Call("DialogBridge", "Localize", "no_such_key");
        Assert.Equal("no_such_key", Reply());
    }

    [Fact]
    public void GameInfoBridgeGetRepliesWithThePlayerAndTheSdkAccount()
    {
        Game.Start("flow=dranonex-editor-native");
        PlayerPrefs.SetString("6wUserId", "sdk-42");
        // The uid comes from the server token the platform login returned, so it can be compared
        // with what GameInfoBridge reports.
        string uid = (string)JsonMapper.ToObject((string)PlatformLogin("bridge-token")["serverTokenJson"])["uid"];
        Call("GameInfoBridge", "Get");
        JsonData info = JsonMapper.ToObject(Reply());
        Assert.Equal("sdk-42", (string)info["sdkid"]);
        Assert.Equal(uid, (string)info["uid"]);
        Assert.Equal("bridge-sdk", (string)info["oid"]);
        Assert.Equal("Player" + uid, (string)info["name"]);
        // A fresh player is reported at level "1" with an empty club, both as strings.
        Assert.Equal("1", (string)info["level"]);
        Assert.Equal("", (string)info["club"]);
    }

    [Fact]
    public void PlatformLoginRepliesFailWithTheReasonOrSuccessWithTheServerToken()
    {
        Game.Start("flow=dranonex-editor-native");
        JsonData failed = PlatformLogin("bad-token");
        Assert.Equal("FAIL", (string)failed["status"]);
        Assert.Equal("invalid sdk token", (string)failed["reason"]);
        JsonData done = PlatformLogin("bridge-token");
        Assert.Equal("SUCCESS", (string)done["status"]);
        // A successful platform login also sets GameInfo.UID to the token's uid.
        Assert.Equal(GameInfo.UID, (string)JsonMapper.ToObject((string)done["serverTokenJson"])["uid"]);
    }

    [Fact]
    public void NormalLoginOpensLoginPageAndRepliesWithTheServerToken()
    {
        Game.Start("flow=dranonex-editor-native");
        Call("UIBridge", "NormalLogin");
        LoginPage page = GameObject.Find("LoginPage").GetComponent<LoginPage>();
        page.account.value = "bob";
        page.password.value = "bob-pass";
        page.OnLoginClick();
        JsonData token = JsonMapper.ToObject(Reply());
        // The reply is the page login's server token: uid 10002 and the same cookie the page
        // holds.
        Assert.Equal("10002", (string)token["uid"]);
        Assert.Equal(page.serverToken.cookie, (string)token["cookie"]);
    }
}
