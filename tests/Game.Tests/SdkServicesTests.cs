/*
 * Checks the account, push-notification, cross-sell, purchase-verification and help-centre
 * services through their singleton instances. Native callbacks are simulated with SendMessage, and
 * outcomes are checked against recorded native calls, the log, the local servers' event lists and
 * PlayerPrefs. Each test begins with Game.Start. Most record a server event count first, so later
 * assertions see only what that test added. Listen captures the names of every UnityEvent the
 * access manager fires, which lets tests assert the exact order of login and webview callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DalneRio;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

public class SdkServicesTests
{
    /// <summary>
    /// Reflection subscribes to every public UnityEvent field on the current access manager
    /// instance, appending the field's name each time it fires. The returned list keeps growing as
    /// events fire, so callers read it after acting. The first test calls it again after its second
    /// Game.Start so the second half starts from an empty list.
    /// </summary>
    private static List<string> Listen()
    {
        List<string> seen = new List<string>();
        foreach (FieldInfo field in typeof(SWAccessManager).GetFields().Where(f => f.FieldType == typeof(UnityEvent)))
        {
            ((UnityEvent)field.GetValue(SWAccessManager.Instance)).AddListener(() => seen.Add(field.Name));
        }
        return seen;
    }

    /// <summary>
    /// SendMessage reaches the handler by name whether or not it is public, just as a callback from
    /// the native webview would.
    /// </summary>
    private static void Webview(string result) => SWAccessManager.Instance.SendMessage("OnHandleWebview", result);

    private static void Finished() => SWAccessManager.Instance.SendMessage("OnWebViewFinished");

    /// <summary>
    /// Stores an account for uid, runs the entrance flow and blocks until that uid is the current
    /// user. The verified flag decides whether the login ends as a registered user or a guest, as
    /// the userType asserts show.
    /// </summary>
    private static void LogIn(string uid, bool verified = false)
    {
        Game.StoreSdkAccount(uid, verified);
        SWAccessManager.Instance.StartEntrance();
        Game.Until(() => SWAccessManager.userInfo.userId == uid);
    }

    [Fact]
    public void EntranceLogsInAStoredTokenElseOpensTheLoginPage()
    {
        Game.Start("flow=normal");
        List<string> seen = Listen();
        int n = Game.Servers.RestEvents.Count;
        Game.StoreSdkAccount("700101", true);
        // This entrance is still running when LogIn calls StartEntrance again. The second call is
        // therefore rejected with the loginFlowDone error, and only one onLoginSuccess fires.
        SWAccessManager.Instance.StartEntrance();
        LogIn("700101", true);
        Assert.True(Game.Logged("StartEntrance Error (loginFlowDone == false)"));
        Assert.Equal(new[] { "onLoginSuccess" }, seen);
        Assert.Equal(SWUserInfo.UserType.Registered, SWAccessManager.userInfo.userType);
        Assert.Equal("700101", PlayerPrefs.GetString("6wUserId"));
        // Rest waits for the one event after index n; its query carries the app key, the uid and
        // the stored token.
        Assert.Contains("access?app_key=dalnerio-app-key&uid=700101&access_token=token-700101", SdkTests.Rest(n, 1));

        // An unverified stored account logs in as a guest.
        LogIn("700102");
        Assert.Equal(SWUserInfo.UserType.Guest, SWAccessManager.userInfo.userType);
        // With a token in PlayerPrefs, entrance logs in the account that token belongs to. Success
        // shows that a token containing /, + and = reaches the server intact.
        Game.Servers.AddAccount("700104", "tok/700104+=", false);
        PlayerPrefs.SetString("6wAccessToken", "tok/700104+=");
        SWAccessManager.Instance.StartEntrance();
        Game.Until(() => SWAccessManager.userInfo.userId == "700104");

        // With no stored token, entrance falls back to opening the login page in a custom tab,
        // built from the app key and language.
        PlayerPrefs.DeleteKey("6wAccessToken");
        SWAccessManager.Instance.StartEntrance();
        Game.Until(() => seen.Contains("onWebviewStarted"));
        Assert.True(Game.Recorded("CustomTabsActivity.startActivityWithUrl(https://account-api.example/v1/dalnerio-app-key/login?lang=en-us, true)"));

        Game.Start("flow=normal");
        seen = Listen();
        // The entrance request fails while the servers are unreachable and fires onLoginError. A
        // banned entrance response is then fed in directly and fires onLoginError a second time.
        Game.Unreachable();
        SWAccessManager.Instance.StartEntrance();
        Game.Until(() => seen.Count > 0);
        SWAccessManager.Instance.SendMessage("HandleEntranceJson", new JSONObject("{\"result\":\"banned\",\"action\":\"none\"}"));
        Assert.Equal(new[] { "onLoginError", "onLoginError" }, seen);
        // Setting the private serverURL shows that the entrance URL is built from it plus the app
        // key and the entrance path.
        typeof(SWAccessManager).GetField("serverURL", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(SWAccessManager.Instance, "https://staging.account-api.example/v1/");
        SWAccessManager.Instance.StartEntrance();
        Assert.True(Game.Logged("Target Url: https://staging.account-api.example/v1/dalnerio-app-key/entrance"));
    }

    [Fact]
    public void WebviewResultsLogInFailCloseLogOutAndCancel()
    {
        Game.Start("flow=normal");
        List<string> seen = Listen();
        // Starts an entrance with no stored token and waits until the login webview is open, so
        // each Webview call lands in a live session.
        Action open = () =>
        {
            SWAccessManager.Instance.StartEntrance();
            Game.Until(() => seen.LastOrDefault() == "onWebviewStarted");
        };
        open();
        // This token has no ingameurl, and the final sequence shows it yields onLoginError rather
        // than a login.
        Webview("dalnerio://token#access_token=t1&uid=800100&type=verified");
        Finished();
        open();
        // With a percent-encoded ingameurl the login succeeds as a registered user, and the URL is
        // stored decoded.
        Webview("dalnerio://token#access_token=t2&uid=800200&ingameurl=https%3A%2F%2Fx.example%2Fa&type=verified");
        Assert.Equal(SWUserInfo.UserType.Registered, SWAccessManager.userInfo.userType);
        Assert.Equal("https://x.example/a", SWAccessManager.userInfo.ingameUrl);
        // Close while logged in only fires onWebviewClosed; logout fires onLogoutSuccess and
        // clears the login.
        Webview("dalnerio://close");
        Webview("dalnerio://logout");
        Assert.False(SWAccessManager.userInfo.isLoggedIn());
        Finished();
        open();
        // Close with nobody logged in fires onLoginError; Finished then reports the webview
        // closed.
        Webview("dalnerio://close");
        Finished();
        open();
        // Finishing with no result at all leads to onLoginCancelled after a delay: it has not
        // fired by 0.5 s but has by 0.7 s.
        Finished();
        UnityHost.RunFor(0.5f);
        Assert.DoesNotContain("onLoginCancelled", seen);
        UnityHost.RunFor(0.2f);
        // Four sessions, each opened by onWebviewStarted: failed token, login then logout, close
        // without login, and cancel.
        Assert.Equal("onWebviewStarted onLoginError onWebviewClosed"
            + " onWebviewStarted onLoginSuccess onWebviewClosed onLogoutSuccess onWebviewClosed"
            + " onWebviewStarted onLoginError onWebviewClosed onWebviewStarted onLoginCancelled onWebviewClosed", string.Join(" ", seen));
    }

    [Fact]
    public void AccountButtonOpensTheInGameUrlUntilLogout()
    {
        Game.Start("flow=normal");
        LogIn("700103");
        // When logged in, the account button opens the in-game page with the current uid and
        // access token.
        SWAccessManager.Instance.DranoNexButtonCommand();
        Assert.True(Game.Recorded("CustomTabsActivity.startActivityWithUrl(https://account-api.example/v1/dalnerio-app-key/ingame?uid=700103&access_token=token-700103, true)"));
        // Clearing prefs logs out and removes the stored user id. Afterwards the button only logs
        // a null URL and makes no native call.
        SWAccessManager.Instance.ClearPlayerPrefs();
        Assert.False(SWAccessManager.userInfo.isLoggedIn());
        Assert.False(PlayerPrefs.HasKey("6wUserId"));
        CallRecord.Clear();
        SWAccessManager.Instance.DranoNexButtonCommand();
        Assert.True(Game.Logged("DranoNexButtonCommand: swInGameUrl null"));
        Assert.Empty(CallRecord.Entries);
    }

    [Fact]
    public void PushTokenIsRegisteredOnceAndHandedToVendors()
    {
        Game.Start("flow=normal");
        SWNotificationManager manager = SWNotificationManager.Instance;
        // Setting the user id directly is enough for registration, which sends it as gudid.
        SWAccessManager.userInfo.userId = "700001";
        manager.RequestNotification();
        Assert.True(Game.Recorded("NotificationManager.RequestNotification(YOUR_GCM_PROJECT_NUMBER)"));
        int n = Game.Servers.DeviceTokens.Count;
        // A duplicate token and an empty one check that a token is registered once and an empty
        // token is dropped.
        foreach (string token in new[] { "fcm:push-1", "fcm:push-1", "" })
        {
            manager.SendMessage("OnReceiveNotificationToken", token);
        }
        Assert.True(Game.Logged("empty token (ignored)"));
        Game.Until(() => Game.Servers.DeviceTokens.Count > n);
        // The extra half second gives a second registration time to appear, so Assert.Single
        // proves the duplicate was not resent. The payload pairs the app id and user id with the
        // device and advertising ids and the token.
        UnityHost.RunFor(0.5f);
        Assert.Equal("appid=com.dalnerio.game gudid=700001 udid=9f3c2a7b1d4e5f60 vid=38400000-8cf0-11bd-b23e-10b96e40000d token=fcm:push-1",
            string.Join(" ", Assert.Single(Game.Servers.DeviceTokens.Skip(n)).Select(p => p.Key + "=" + p.Value)));
        Assert.True(Game.Recorded("Adjust.setDeviceToken(fcm:push-1)"));
        Assert.True(Game.Recorded("AppsFlyer.updateServerUninstallToken(fcm:push-1)"));
        Assert.True(Game.Recorded("HelpshiftSdk.registerDeviceToken(fcm:push-1)"));

        int b = Game.Servers.BadgeResets.Count;
        // A badge reset is posted to the server with the app id.
        manager.ClearNotificationBadge();
        Game.Until(() => Game.Servers.BadgeResets.Count > b);
        Assert.Equal("com.dalnerio.game", Game.Servers.BadgeResets[b]["appid"]);

        // A failed registration is logged as an error.
        Game.Unreachable();
        manager.SendMessage("OnReceiveNotificationToken", "push-2");
        Game.Until(() => Game.Logged("RegisterNotificationToken Error"));
        // UNITY_HOSTS maps every .example host to the local server port. After that, resending the
        // same token registers it.
        Environment.SetEnvironmentVariable("UNITY_HOSTS", "*.example=127.0.0.1:" + Game.Servers.Port);
        manager.SendMessage("OnReceiveNotificationToken", "push-2");
        Game.Until(() => Game.Servers.DeviceTokens.Any(t => t["token"] == "push-2"));
    }

    [Fact]
    public void CrossSellPromptsAfterThreeHoursOnStatusOne()
    {
        Game.Start("flow=normal");
        SWXSellManager xsell = SWXSellManager.Instance;
        long now = SWSDKCore.GetCurrentTimeStamp();
        // The first TrackSession sets the cross-sell timestamp. A timestamp 10000 s old sends no
        // request, while one 10801 s old (just past 10800 s) does.
        xsell.TrackSession();
        PlayerPrefs.SetString("6wXSellTimestamp", (now - 10000).ToString());
        xsell.TrackSession();
        Assert.False(Game.Logged("SendXSellRequest"));
        PlayerPrefs.SetString("6wXSellTimestamp", (now - 10801).ToString());
        xsell.TrackSession();
        Game.Until(() => Game.Recorded("XSellManager."));
        // Exactly one popup is shown, carrying title, message, store URL and deep link from the
        // response.
        Assert.Equal(new[] { "XSellManager.showXSellDialogPopup(Dalnerio Saga, A new adventure awaits \u2014 play Dalnerio Saga now!, https://store.example/apps/details?id=com.dalnerio.saga, dalneriosaga://open?from=xsell)" },
            CallRecord.Entries.Where(e => e.StartsWith("XSellManager.")));

        // An app id with no campaign gets status 0, and no popup follows.
        SWSDKData.Instance.swAndroidAppId = "com.dalnerio.none";
        CallRecord.Clear();
        xsell.XSellRequest();
        Game.Until(() => Game.Logged("SendXSellRequest Response: {\"status\":0}"));
        Assert.False(Game.Recorded("XSellManager."));
    }

    [Fact]
    public void VerifyPurchaseIsTrueOnlyForAPaidReceipt()
    {
        Game.Start("flow=normal");
        bool? valid = null;
        // Game.Run drives the coroutine to completion. An unpaid receipt verifies as false through
        // the callback overload.
        Game.Run(SWSDK.VerifyPurchase("sku1", "receipt-unpaid", "sig", v => valid = v));
        Assert.False(valid);
        Game.Servers.MarkReceiptPaid("receipt-paid");
        SWSDK.VerifyResult result = new SWSDK.VerifyResult();
        // The VerifyResult overload reports true once the server marks the receipt paid.
        Game.Run(SWSDK.VerifyPurchase("sku1", "receipt-paid", "sig", result));
        Assert.True(result.val);
        // With the server unreachable, even the paid receipt verifies as false.
        Game.Unreachable();
        Game.Run(SWSDK.VerifyPurchase("sku1", "receipt-paid", "sig", v => valid = v));
        Assert.False(valid);
    }

    [Fact]
    public void HelpCentreSendsMetadataBeforeOpening()
    {
        Game.Start("flow=normal");
        PlayerPrefs.SetString("6wUserId", "700001");
        CallRecord.Clear();
        // ShowFAQs sends full metadata first: the account id comes from the stored user id, and
        // unset fields are sent as null. A null meta sends only the account id.
        SWHelpshiftWrapper.ShowFAQs(new SWHelpshiftWrapper.UserMeta { serverId = "s1", userName = "Alice" });
        SWHelpshiftWrapper.ShowConversation(null);
        SWHelpshiftWrapper.SetSDKLanguage("ja");
        SWHelpshiftWrapper.RegisterDeviceToken("push-2");
        // getInstance lookups are filtered out because they are incidental to the ordered calls
        // being checked.
        Assert.Equal(new[] {
            "HelpshiftSdk.updateMetaData({6w_account_id=700001, server_id=s1, user_id=null, user_name=Alice, user_level=null, user_vip_level=null, user_creation_date=null, user_guild_name=null})",
            "HelpshiftSdk.showFAQs()", "HelpshiftSdk.updateMetaData({6w_account_id=700001})", "HelpshiftSdk.showConversation()",
            "HelpshiftSdk.setSDKLanguage(ja)", "HelpshiftSdk.registerDeviceToken(push-2)" },
            CallRecord.Entries.Where(e => !e.EndsWith("getInstance()")));
    }
}
