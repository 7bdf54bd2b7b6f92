/*
 * Checks the SDK core: which vendor SDKs Start initialises and in what order, and how analytics
 * reach both the REST server and the vendor wrappers. It also covers level durations driven by
 * heartbeats, the fallback chain for the device id, the debug self-test and tracking on resume.
 * Rest is shared with the services tests. It renders server events as event?key=value pairs so
 * assertions can match parts of query strings.
 */
using System.Globalization;
using System.Linq;
using android.provider;
using android.telephony;
using com.google.android.gms.ads.identifier;
using DalneRio;
using UnityEngine;
using Xunit;

public class SdkTests
{
    /// <summary>
    /// The advertising id the device reports by default, as the first GetGUDID assertion shows.
    /// </summary>
    private const string Adid = "38400000-8cf0-11bd-b23e-10b96e40000d";

    /// <summary>
    /// Waits until at least from + count events exist, then joins every event from index from
    /// onward, one per line. For example, Rest(n, 6) waits for n + 6 events but may return more if
    /// more arrived.
    /// </summary>
    internal static string Rest(int from, int count)
    {
        Game.Until(() => Game.Servers.RestEvents.Count >= from + count);
        return string.Join("\n", Game.Servers.RestEvents.Skip(from).Select(e => e.Event + "?" + string.Join("&", e.Query.Select(p => p.Key + "=" + p.Value))));
    }

    [Fact]
    public void StartInitializesEnabledVendorsOnlyAndDestroysASecondSdk()
    {
        Game.Start("flow=normal");
        Assert.True(Game.Recorded("HelpshiftSdk.install()"));
        Assert.Contains(string.Join("\n",
            "Adjust.start(AdjustConfig(appToken=dalnerio-adjust-token, environment=0, suppressLogLevel=false, logLevel=3, sendInBackground=false, eventBufferingEnabled=false, launchDeferredDeeplink=true))",
            "AppsFlyer.setAppsFlyerKey(dalnerio-appsflyer-key)", "AppsFlyer.setIsDebug(true)", "AppsFlyer.setAppID(com.dalnerio.game)",
            "AppsFlyer.init(dalnerio-appsflyer-key)", "AppsFlyer.setGCMProjectNumber(YOUR_GCM_PROJECT_NUMBER)",
            "FB.Init(InitDelegate, null, null)", "FB.ActivateApp()",
            "Fox.activate(FoxConfig(iOSAppId=0, iOSAppKey=, iOSAppSalt=, androidAppId=4321, androidAppKey=dalnerio-fox-key, androidAppSalt=dalnerio-fox-salt, isDebug=true))",
            "Fox.trackInstall()", "Partytrack.start(8765, dalnerio-partytrack-key)", "Partytrack.openDebugInfo()"),
            string.Join("\n", CallRecord.Entries));

        // With the Fox flag off, re-running Start still starts the other vendors but makes no Fox
        // call.
        SWSDKData.Instance.enableFox = false;
        CallRecord.Clear();
        GameObject.Find("SWSDK").SendMessage("Start");
        Assert.True(Game.Recorded("Partytrack.start("));
        Assert.False(Game.Recorded("Fox."));

        // A second SWSDK logs the multiple-instance error and is destroyed. The destroyed object
        // then compares as false, so !second holds.
        GameObject second = new GameObject("SWSDK2");
        second.AddComponent<SWSDK>();
        Assert.True(Game.Logged("[Error] ERROR: Multiple SWSDK Instance"));
        Assert.True(!second);
    }

    [Fact]
    public void AnalyticsReachTheRestServerAndTheVendors()
    {
        Game.Start("flow=normal");
        int n = Game.Servers.RestEvents.Count;
        // The six SWSDK calls each produce one REST event, while the two Adjust wrapper calls
        // reach only the vendor.
        SWSDK.LogFtue(3);
        SWSDK.LogTutorialComplete();
        SWSDK.LogLevel(5, "pvp");
        SWSDK.LogIapPurchase("sku1", 2.5f, "USD", "r1");
        SWSDK.LogViPurchase("gems", 120f, "DIA", 2, "shop");
        SWSDK.LogFacebookId("fb-42");
        SWAdjustWrapper.LogEvent("ev1");
        SWAdjustWrapper.LogRevenue("ev2", 2.5f, "EUR");
        string rest = Rest(n, 6);
        // Before login, uid and access_token are sent empty and device_id is the advertising id. A
        // first level reports duration 0.
        foreach (string e in new[] {
            "ftue?app_key=dalnerio-app-key&uid=&access_token=&device_id=" + Adid + "&step=3", "tutorial_complete?",
            "&level=5&level_type=pvp&duration=0", "&sku=sku1&value=2.5&currency=USD&receipt=r1",
            "&sku=gems&value=120&currency=DIA&qty=2&tag=shop", "&fb_id=fb-42" })
        {
            Assert.Contains(e, rest);
        }
        foreach (string call in new[] {
            "AppsFlyer.trackRichEvent(af_ftue, {af_content_id=3, af_success=true})",
            "FB.LogAppEvent(fb_ftue, null, {fb_content_id=3, fb_success=1})",
            "Fox.trackEvent(FoxEvent(Ftue, eventParams={Step=3}))",
            "FB.LogAppEvent(fb_mobile_tutorial_completion, null, {fb_content_type=tc, fb_success=1})",
            "AppsFlyer.trackRichEvent(af_level_achieved, {af_level=5, af_content_type=pvp})",
            "FB.LogAppEvent(fb_mobile_level_achieved, null, {fb_content_type=pvp, fb_level=5, fb_success=1})",
            "Fox.trackEvent(FoxEvent(Level, eventParams={LevelType=pvp, Level=5}))",
            "AppsFlyer.trackRichEvent(af_purchase, {af_content_id=sku1, af_revenue=2.50, af_currency=USD, af_quantity=1})",
            "FB.LogPurchase(2.5, USD, {fb_content_type=sku1, fb_success=1})",
            "Fox.trackEvent(FoxEvent(Purchase, price=2.5, sku=sku1, currency=USD, quantity=1))",
            "Partytrack.sendPayment(sku1, 1, USD, 2.5)",
            "Adjust.trackEvent(AdjustEvent(token=ev1))",
            "Adjust.trackEvent(AdjustEvent(token=ev2, revenue=2.5, currency=EUR))" })
        {
            Assert.Contains(call, CallRecord.Entries);
        }
        // de-DE writes decimals with a comma, so the 0.99 assertion shows revenue is formatted the
        // same under any culture. The culture is restored right after the call so later code keeps
        // the original.
        CultureInfo culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        SWAppsFlyerWrapper.LogIapPurchase("sku2", 0.99f, "EUR");
        CultureInfo.CurrentCulture = culture;
        Assert.True(Game.Recorded("AppsFlyer.trackRichEvent(af_purchase, {af_content_id=sku2, af_revenue=0.99,"));
    }

    [Fact]
    public void HeartbeatWhileLoggedInGrowsTrackedLevelDurations()
    {
        Game.Start("flow=normal");
        int n = Game.Servers.RestEvents.Count;
        Game.StoreSdkAccount("700201");
        SWAccessManager.Instance.StartEntrance();
        Game.Until(() => SWAccessManager.userInfo.isLoggedIn());
        SWSDK.LogLevel(1, "pvp");
        // Resetting the timer aligns the heartbeat schedule before 245.5 s of simulated time pass.
        SWSDKCore.heartbeatTimer = 0;
        UnityHost.RunFor(245.5f);
        SWSDK.LogLevel(2, "pvp");
        SWSDK.LogLevel(3, "pvp");
        SWSDK.LogLevel(1, "boss");
        string rest = Rest(n, 7);
        // The 245.5 s at level 1 is reported as 245 for the next pvp level. A level of another
        // type starts from 0.
        Assert.Contains("&level=2&level_type=pvp&duration=245", rest);
        Assert.Contains("&level=3&level_type=pvp&duration=5", rest);
        Assert.Contains("&level=1&level_type=boss&duration=0", rest);

        // After logout, 130 s more pass; the total of two heartbeats since n shows none fired in
        // that time.
        SWAccessManager.Instance.ClearPlayerPrefs();
        UnityHost.RunFor(130f);
        Assert.Equal(2, Game.Servers.RestEvents.Skip(n).Count(e => e.Event == "heartbeat"));
    }

    [Fact]
    public void DeviceIdFallsBackToAndroidIdTelephonyIdAndALocalId()
    {
        Game.Start("flow=normal");
        Assert.Equal(Adid, SWSDKCore.GetGUDID());
        // With ad tracking limited, the device id falls back to the Android id. The same happens
        // when the advertising client is unavailable.
        AdvertisingIdClient.limitAdTracking = true;
        Assert.Equal("9f3c2a7b1d4e5f60", SWSDKCore.GetGUDID());
        AdvertisingIdClient.available = false;
        Assert.Equal("9f3c2a7b1d4e5f60", SWSDKCore.GetGUDID());
        // With this Android id value, the telephony device id is returned instead.
        Settings.Secure.androidId = "9774d56d682e549c";
        Assert.Equal("358240051111110", SWSDKCore.GetGUDID());
        // Without a telephony id, a local id starting with ip is generated and returned unchanged
        // on later calls.
        TelephonyManager.deviceId = null;
        string local = SWSDKCore.GetGUDID();
        Assert.StartsWith("ip", local);
        Assert.Equal(local, SWSDKCore.GetGUDID());
    }

    [Fact]
    public void SelfTestSendsEachEventOnlyWithDebugOn()
    {
        Game.Start("flow=normal");
        int n = Game.Servers.RestEvents.Count;
        SWSDKDebug.TestSDK();
        Assert.True(Game.Logged("SWSDKCore.GetGUDID(): " + Adid));
        Assert.True(Game.Recorded("NotificationManager.RequestNotification(YOUR_GCM_PROJECT_NUMBER)"));
        Rest(n, 6);
        // The six self-test events are sorted because they arrive in no fixed order.
        Assert.Equal(new[] { "facebook_id", "ftue", "iap_purchase", "level", "tutorial_complete", "vi_purchase" },
            Game.Servers.RestEvents.Skip(n).Select(e => e.Event).OrderBy(e => e));
        Game.Until(() => Game.Recorded("XSellManager.showXSellDialogPopup("));

        // With debug off, TestSDK logs only its error, and SWSDKDebug.Log writes nothing.
        SWSDKData.Instance.debugOn = false;
        UnityHost.Log.Clear();
        SWSDKDebug.TestSDK();
        SWSDKDebug.Log("quiet");
        Assert.Equal(new[] { "[Error] SWSDKDebug TestSDK Error: debug mode is off" }, UnityHost.Log);
    }

    [Fact]
    public void ResumeTracksXSellAndFoxSessions()
    {
        Game.Start("flow=normal");
        // Resuming tracks a Fox session and stores a cross-sell timestamp.
        UnityHost.Pause(false);
        Assert.True(Game.Recorded("Fox.trackSession()"));
        Assert.NotEmpty(PlayerPrefs.GetString("6wXSellTimestamp"));
    }
}
