/*
 * Tests the SDK adapter flows dranonex-editor-native and, on Android, dranonex-android-native. It
 * covers SDK login, game login through platform login or the login page, payments, the cached
 * account and the system buttons. LoggedInPlayer starts a game, by default in the editor-native
 * flow, stores an SDK account and requires the SDK login to succeed. Login then runs LoginTask and
 * returns the server uid, or null with the reason in its out argument. Most tests build on both
 * helpers.
 */
using System.Linq;
using DalneRio;
using LitJson;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

public class SdkAdapterTests
{
    private static string LoginSDK()
    {
        string status = null;
        Game.Run(SDKManager.Task_LoginSDK((s, info) => status = s));
        return status;
    }

    private static void LoggedInPlayer(string uid, params string[] manifest)
    {
        // A given manifest replaces the default entirely, so a caller adding an option must repeat
        // the flow too, as the force-normal-login case does.
        Game.Start(manifest.Length > 0 ? manifest : new[] { "flow=dranonex-editor-native" });
        Game.StoreSdkAccount(uid);
        Assert.Equal("SUCCESS", LoginSDK());
    }

    private static string Login(out string reason)
    {
        bool ok = false;
        NetworkFrame.ServerToken token = null;
        string why = null;
        Game.Run(SDKManager.LoginTask((s, t, r) => { ok = s; token = t; why = r; }));
        reason = why;
        // The token's uid is read only on success; on failure null is returned and the reason is
        // in the out argument.
        return ok ? token.uid : null;
    }

    [Fact]
    public void LoginSDKKeepsTheSdkUserOrFails()
    {
        LoggedInPlayer("900201");
        // The stored account must log in without the entrance logging an error.
        Assert.False(Game.Logged("StartEntrance Error"));
        Assert.Equal("900201", SDKManager.lastLoginedSdkUserInfo["uid"].ToString());
        Assert.Equal("token-900201", SDKManager.lastLoginedSdkUserInfo["token"].ToString());

        Game.Start("flow=dranonex-editor-native");
        Game.Unreachable();
        Assert.Equal("FAIL", LoginSDK());
    }

    [Fact]
    public void LoginGoesThroughThePlatformLoginOrTheLoginPage()
    {
        LoggedInPlayer("900202");
        string reason;
        string uid = Login(out reason);
        Assert.Equal(GameCore.GameInfo.UID, uid);
        Assert.Equal("Player" + uid, GameCore.GameInfo.Name);

        // A forged access token makes platform login fail with the server's reason, "invalid sdk
        // token".
        SWAccessManager.userInfo.accessToken = "forged";
        Assert.Null(Login(out reason));
        Assert.Equal("invalid sdk token", reason);

        // With force-normal-login, LoginTask opens the login page; one frame is run so the page
        // exists before it is looked up.
        LoggedInPlayer("900203", "flow=dranonex-editor-native", "force-normal-login=true");
        System.Func<bool> done = Game.Begin(SDKManager.LoginTask((s, t, r) => uid = s ? t.uid : null));
        UnityHost.RunFrame();
        LoginPage page = GameObject.Find("LoginPage").GetComponent<LoginPage>();
        Assert.NotNull(page);
        page.account.value = "bob";
        page.password.value = "bob-pass";
        // The click goes through SendMessage, which calls OnLoginClick by name on the page's
        // object.
        page.gameObject.SendMessage("OnLoginClick");
        Game.Until(done);
        Assert.Equal("10002", uid);
    }

    [Fact]
    public void PayFailsWithTheReasonUnlessTheStoreAndTheVerificationSayPaid()
    {
        LoggedInPlayer("900204");
        Login(out string reason);
        SDKManager.PayResult result = SDKManager.PayResult.Unkonw;
        System.Func<bool> done = Game.Begin(SDKManager.PayTask(2001, r => result = r));
        Game.Until(() => Game.Dialog != null);
        // Before the store approves, the dialog adds the store's reason after a line break, with
        // "resone" spelled as the game writes it.
        Assert.Equal(Localization.Get("pay_fail_msg") + "\nresone: PaymentDeclined", Game.Dialog);
        Game.Answer("confirm");
        Game.Until(done);
        Assert.Equal(SDKManager.PayResult.Fail, result);

        UnityPurchasing.ApprovePurchases = true;
        UnityPurchasing.ReceiptIssued = Game.Servers.MarkReceiptPaid;
        done = Game.Begin(SDKManager.PayTask(2001, r => result = r));
        // Even a successful payment shows a dialog, which must be confirmed before the task ends.
        Game.Until(() => Game.Dialog != null);
        Game.Answer("confirm");
        Game.Until(done);
        Assert.Equal(SDKManager.PayResult.Succes, result);
        // The manager holds a single order, the one just paid, and it has been fetched.
        Assert.True(OrderManager.IsOrderFetched(OrderManager.dic.Keys.Single()));
    }

    [Fact]
    public void AccountSyncCallsAnswerFromTheStoredSdkAccount()
    {
        Game.Start("flow=dranonex-editor-native");
        Assert.False(SDKManager.HasCachedAccount());
        Game.StoreSdkAccount("900205");
        LoginSDK();
        Assert.True(SDKManager.HasCachedAccount());
        Assert.Equal("900205", SDKManager.GetCachedAccount());
        Login(out string reason);
        string info = null;
        // GameInfoBridge reports the cached SDK account as sdkid.
        Solroria.NativeBridge.CallUpstream("GameInfoBridge", "Get", "1", null, json => info = json);
        Assert.Equal("900205", JsonMapper.ToObject(info)["sdkid"].ToString());
        SDKManager.ClearChachedAccount();
        Assert.False(SDKManager.HasCachedAccount());
        // After clearing, GetSDKAccount gives an empty string.
        Assert.Equal(string.Empty, SDKManager.GetSDKAccount());

        Game.StoreSdkAccount("900208");
        LoginSDK();
        System.Func<bool> done = Game.Begin(SDKManager.Task_LogoutSDK());
        Game.Until(() => Game.Dialog != null);
        Game.Answer("confirm");
        Game.Until(done);
        // A confirmed logout both logs out the access manager's user and drops the cached account.
        Assert.False(SWAccessManager.userInfo.isLoggedIn());
        Assert.False(SDKManager.HasCachedAccount());
    }

    [Fact]
    public void SystemButtonsOpenTheHelpCentreWithGameInfoAndTheAccountPage()
    {
        LoggedInPlayer("900206");
        Login(out string reason);
        SDKManager.OnSystemButton(SystemButton.FAQ);
        // The metadata's user_id is the game uid from Login, and the user name begins with Player.
        Assert.True(Game.Recorded("HelpshiftSdk.updateMetaData({6w_account_id=900206, server_id=1, user_id=" + GameCore.GameInfo.UID + ", user_name=Player"));
        Assert.True(Game.Recorded("HelpshiftSdk.showFAQs()"));
        SDKManager.OnSystemButton(SystemButton.AccountSettings);
        Assert.True(Game.Recorded("CustomTabsActivity.startActivityWithUrl(https://account-api.example/v1/dalnerio-app-key/ingame?uid=900206"));
    }

    [Fact]
    public void AndroidNativeFlowLogsInThroughSdkAdapterAndSendsTheRestToTheAndroidGate()
    {
        Game.Start(RuntimePlatform.Android, "flow=dranonex-android-native");
        Game.StoreSdkAccount("900207");
        Assert.Equal("SUCCESS", LoginSDK());
        Assert.Equal("900207", SDKManager.lastLoginedSdkUserInfo["uid"].ToString());
        // On Android the adapter notifies through NativeGate with a null argument: OnGameRoot at
        // login and OnUserCheckIn on check-in.
        Assert.True(Game.Recorded("NativeGate.notify(SDKAdapter, OnGameRoot, null)"));
        SDKManager.OnUserCheckIn();
        Assert.True(Game.Recorded("NativeGate.notify(SDKAdapter, OnUserCheckIn, null)"));
    }
}
