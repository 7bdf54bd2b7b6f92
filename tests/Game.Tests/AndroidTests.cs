/*
 * Tests the SDK tasks that talk to the device on the Android platform. Each task is started, and
 * the test waits until the expected AndroidSDKManager call is recorded. It then queues the JSON
 * reply the native side would send and checks the callback result, any dialog and the recorded
 * device calls. Reply drives that whole exchange and clears the call record first, so Device,
 * which filters the record down to device calls, sees only the latest task. Each test begins by
 * starting the game with a flow manifest.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using solroria.game.hos;
using UnityEngine;
using Xunit;

public class AndroidTests
{
    /// <summary>
    /// Runs a task until the device gets the call, queues the native SDK's reply, confirms a dialog
    /// if one shows, and gives its text (or null).
    /// </summary>
    private static string Reply(IEnumerator task, string call, string reply)
    {
        // Clearing here makes both the wait for the call and Device's later output cover this task
        // only, not earlier ones in the same test.
        CallRecord.Clear();
        Func<bool> done = Game.Begin(task);
        // The reply is queued only after the task has made its device call, so each queued reply
        // answers the call this task made.
        Game.Until(() => Game.Recorded("AndroidSDKManager." + call));
        AndroidSDKManager.Enqueue(reply);
        // A failing reply can stop the task on a dialog, so the wait ends on either completion or
        // a dialog; the text is read before the dialog is answered.
        Game.Until(() => done() || Game.Dialog != null);
        string dialog = Game.Dialog;
        if (dialog != null)
        {
            Game.Answer("confirm");
        }
        Game.Until(done);
        // Neither object may remain once the task has ended, whatever the reply was.
        Assert.False(GameObject.Find("Blocker") || GameObject.Find("Flower"));
        return dialog;
    }

    /// <summary>
    /// The calls the game made on the device since the last clear (the host's queue aside).
    /// </summary>
    private static string Device()
    {
        // Entries containing "queue" are dropped, so the host's queue calls do not count as device
        // calls.
        return string.Join("\n", CallRecord.Entries.Where(e => e.StartsWith("AndroidSDKManager.") && !e.Contains("queue")));
    }

    [Fact]
    public void LoginSDKEndsWithTheResultTheNativeSdkQueues()
    {
        Game.Start(RuntimePlatform.Android, "flow=evnorio-android");
        // The flow must have started the Java message reader and told the device the game logic is
        // awake before any SDK call is tried.
        Assert.True(Game.Logged("Java message reader loop started") && Game.Recorded("AndroidSDKManager.OnGameLogicAwake()"));
        string got = null;
        // On SUCCESS the callback gets the userInfo object, so info["uid"] yields fb-1 and got
        // becomes "SUCCESS fb-1". A FAIL reply without userInfo passes null info, giving "FAIL
        // True".
        Reply(SDKManager.Task_LoginSDK((s, info) => got = s + " " + info["uid"]), "loginSDK()",
            "{\"@name\":\"loginSDK.result\",\"status\":\"SUCCESS\",\"userInfo\":{\"uid\":\"fb-1\"}}");
        Assert.Equal("SUCCESS fb-1", got);
        Reply(SDKManager.Task_LoginSDK((s, info) => got = s + " " + (info == null)), "loginSDK()", "{\"@name\":\"loginSDK.result\",\"status\":\"FAIL\"}");
        Assert.Equal("FAIL True", got);
    }

    [Fact]
    public void PayTakesTheNativeOrderIdAndFetchesItOrShowsTheFailureOrCancels()
    {
        Game.Start(RuntimePlatform.Android, "flow=evnorio-android");
        Game.AccountLogin("alice");
        // The publisher's server credits the native order to the game server.
        HttpRequestMessage credit = new HttpRequestMessage(HttpMethod.Post, "http://127.0.0.1:" + Game.Servers.Port + "/gate");
        // The request goes to the local port but carries the game's host name in the Host header,
        // so the local server receives it as addressed to that host.
        credit.Headers.Host = "game.example";
        credit.Content = new FormUrlEncodedContent(new Dictionary<string, string>
        {
            { "msg", "300101" }, { "args", "{\"item\":3001,\"uid\":\"10001\",\"orderid\":\"gp-1\"}" }
        });
        new HttpClient().Send(credit).EnsureSuccessStatusCode();
        // Unkonw is spelled as the enum declares it; it stays if the callback never runs.
        SDKManager.PayResult result = SDKManager.PayResult.Unkonw;
        // The native reply names order gp-1, the id already credited above, so the pay task can
        // fetch it and report Succes.
        Reply(SDKManager.PayTask(3001, r => result = r), "pay(", "{\"@name\":\"pay.result\",\"status\":\"SUCCESS\",\"orderId\":\"gp-1\"}");
        // The pay call's JSON argument carries the product id ending in the item number 3001.
        Assert.Contains("\"productId\":\"com.dalnerio.game.item3001\"", Device());
        Assert.Equal(SDKManager.PayResult.Succes, result);
        Assert.Equal(OrderStatus.Fetched, OrderManager.TryGetOrder("gp-1").status);
        // Exactly one order exists now; the second Single check proves the failed and cancelled
        // payments below add none.
        Assert.Single(OrderManager.dic);

        // FAIL shows the localized pay failure text and gives Fail, while CANCEL gives Cancel with
        // no dialog, so Reply returns null.
        Assert.Equal(Localization.Get("pay_fail_msg"), Reply(SDKManager.PayTask(3002, r => result = r), "pay(", "{\"@name\":\"pay.result\",\"status\":\"FAIL\"}"));
        Assert.Equal(SDKManager.PayResult.Fail, result);
        Assert.Null(Reply(SDKManager.PayTask(3002, r => result = r), "pay(", "{\"@name\":\"pay.result\",\"status\":\"CANCEL\"}"));
        Assert.Equal(SDKManager.PayResult.Cancel, result);
        Assert.Single(OrderManager.dic);
    }

    [Fact]
    public void FacebookShareAndInvitesShowTheirFailureOnlyOnFail()
    {
        Game.Start(RuntimePlatform.Android, "flow=evnorio-android");
        // Share failure and success differ in the dialog: FAIL returns the FBShareFail text and
        // SUCCESS returns null.
        Assert.Equal(Localization.Get("FBShareFail"), Reply(SDKManager.FacebookShareTask(), "facebookShare(", "{\"@name\":\"facebookShare.result\",\"status\":\"FAIL\"}"));
        Assert.Contains("\"link\":\"https://game.example/?ref=share\"", Device());
        Assert.Null(Reply(SDKManager.FacebookShareTask(), "facebookShare(", "{\"@name\":\"facebookShare.result\",\"status\":\"SUCCESS\"}"));
        Assert.Equal(Localization.Get("FBInviteFail"), Reply(SDKManager.FacebookInviteTask(), "facebookInvite(", "{\"@name\":\"facebookInvite.result\",\"status\":\"FAIL\"}"));
        // The two invite tasks show different localized failure texts for the same FAIL reply.
        Assert.Equal(Localization.Get("invite_fail"), Reply(SDKManager.EvnorioFacebookInviteTask(), "facebookInvite(", "{\"@name\":\"facebookInvite.result\",\"status\":\"FAIL\"}"));
        // Since Reply clears the record, Device holds just the last invite call, whose argument is
        // the FB_Android_InviteMsg value from the static data.
        Assert.Equal("AndroidSDKManager.facebookInvite(" + StaticDatar.GetSingle().m_base_dic.GetElement("FB_Android_InviteMsg").val + ")", Device());
    }

    [Fact]
    public void ScreenshotShareSendsThePathAndTellsAMissingFacebookApart()
    {
        Game.Start(RuntimePlatform.Android, "flow=evnorio-android");
        string path = Path.Combine(Application.persistentDataPath, "Screenshot.png");
        // Failure code 2 is reported with the facebook_not_installed text, while code 5 gets the
        // general share_fail text.
        Assert.Equal(Localization.Get("facebook_not_installed"), Reply(SDKManager.EvnorioShareScreenshotTask(), "sharePersistentPngToFacebook(",
            "{\"@name\":\"sharePersistentPngToFacebook.result\",\"status\":\"FAIL\",\"code\":2}"));
        // The screenshot file exists at the persistent data path, and that full path is the call's
        // only argument.
        Assert.True(File.Exists(path));
        Assert.Equal("AndroidSDKManager.sharePersistentPngToFacebook(" + path + ")", Device());
        Assert.Equal(Localization.Get("share_fail"), Reply(SDKManager.EvnorioShareScreenshotTask(), "sharePersistentPngToFacebook(",
            "{\"@name\":\"sharePersistentPngToFacebook.result\",\"status\":\"FAIL\",\"code\":5}"));
    }

    [Fact]
    public void WelleraInviteCountIsTheQueuedCountOrMinusOne()
    {
        Game.Start(RuntimePlatform.Android, "flow=wellera-android");
        int count = 0;
        // A reply with count 7 yields 7; a reply with no count field yields -1.
        Reply(SDKManager.GetFacebookInviteCountTask(c => count = c), "getFacebookInviteCount()", "{\"@name\":\"getFacebookInviteCount.result\",\"count\":7}");
        Assert.Equal(7, count);
        Reply(SDKManager.GetFacebookInviteCountTask(c => count = c), "getFacebookInviteCount()", "{\"@name\":\"getFacebookInviteCount.result\"}");
        Assert.Equal(-1, count);
    }

    [Fact]
    public void DranoNexAndroidCallsBothSidesAndAnswersWithDranoNexBase()
    {
        Game.Start(RuntimePlatform.Android, "flow=dranonex-android");
        // This flow starts both the Java and the DotNet message readers.
        Assert.True(Game.Logged("Java message reader loop started") && Game.Logged("DotNet message reader loop started"));
        Game.StoreSdkAccount("900301");
        string status = null;
        // Game.Run is enough here because no reply is queued: login ends in SUCCESS from the
        // stored account, after both loginSDK and getCachedAccount reached the device.
        Game.Run(SDKManager.Task_LoginSDK((s, info) => status = s));
        Assert.Equal("SUCCESS", status);
        Assert.True(SDKManager.HasCachedAccount());
        Assert.Equal("900301", SDKManager.GetCachedAccount());
        Assert.True(Game.Recorded("AndroidSDKManager.loginSDK()") && Game.Recorded("AndroidSDKManager.getCachedAccount()"));
    }

    [Fact]
    public void NotificationsReachTheDeviceWithTheirArguments()
    {
        Game.Start(RuntimePlatform.Android, "flow=evnorio-android");
        Game.AccountLogin("alice");
        // Clearing after login leaves only the calls made below in the expected list.
        CallRecord.Clear();
        SDKManager.OnUserCheckIn();
        SDKManager.OnGameEvent("NAMING");
        SDKManager.OnGuideComplete(new JDguideStep { sdkstep = 4 });
        // A pause followed by a resume records only onApplicationResume; no pause call is
        // expected.
        UnityHost.Pause(true);
        UnityHost.Pause(false);
        SDKManager.OnRequestRecordPermission();
        // Logout stops on a dialog that must be confirmed before the task ends.
        Func<bool> done = Game.Begin(SDKManager.Task_LogoutSDK());
        Game.Until(() => Game.Dialog != null);
        Game.Answer("confirm");
        Game.Until(done);
        // The list's order is the order of the calls; setExtra follows onUserCheckIn with uid
        // 10001 and sid 1.
        Assert.Equal(string.Join("\n", "AndroidSDKManager.onUserCheckIn()", "AndroidSDKManager.setExtra({\"uid\":\"10001\",\"sid\":1})",
            "AndroidSDKManager.onGameEvent(NAMING)", "AndroidSDKManager.onGuideComplete(4)", "AndroidSDKManager.onApplicationResume()",
            "AndroidSDKManager.onRequestRecrodPermission()", "AndroidSDKManager.logoutSDK()"), Device());
    }
}
