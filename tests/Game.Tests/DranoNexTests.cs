/*
 * Tests the dranonex-editor SDK flow. It covers SDK login through the DalneRio entrance, store
 * purchases confirmed by server verification, the cached SDK account and facade button, the system
 * buttons per flow, and analytics events. LoginSDK and Pay run a task to its end. Pay also
 * confirms any dialog and keeps its text in the static dialog field for the assertions that
 * follow. Purchase outcomes are steered through UnityPurchasing's ApprovePurchases and
 * ReceiptIssued.
 */
using System.Collections.Generic;
using System.Linq;
using DalneRio;
using LitJson;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

public class DranoNexTests
{
    private static string LoginSDK()
    {
        string status = null;
        // With info the status gets the uid after a space, e.g. "SUCCESS 900101"; with null info
        // it is the bare status, e.g. "FAIL".
        Game.Run(SDKManager.Task_LoginSDK((s, info) => status = s + (info != null ? " " + info["uid"] : "")));
        return status;
    }

    [Fact]
    public void LoginSDKLogsInThroughTheDalneRioEntrance()
    {
        Game.Start("flow=dranonex-editor");
        Game.StoreSdkAccount("900101");
        Assert.Equal("SUCCESS 900101", LoginSDK());
        Assert.Equal("token-900101", SDKManager.lastLoginedSdkUserInfo["token"].ToString());

        Game.Start("flow=dranonex-editor");
        // After Game.Unreachable on a fresh start, the same login ends in FAIL.
        Game.Unreachable();
        Assert.Equal("FAIL", LoginSDK());
    }

    /// <summary>
    /// Holds the text of the last dialog Pay confirmed, or null if none showed.
    /// </summary>
    private static string dialog;

    private static SDKManager.PayResult Pay(int item)
    {
        SDKManager.PayResult result = SDKManager.PayResult.Unkonw;
        System.Func<bool> done = Game.Begin(SDKManager.PayTask(item, r => result = r));
        Game.Until(() => done() || Game.Dialog != null);
        dialog = Game.Dialog;
        if (dialog != null)
        {
            Game.Answer("confirm");
        }
        Game.Until(done);
        return result;
    }

    [Fact]
    public void PayIsVerifiedDeliveredAndFetchedOnlyWhenTheStoreAndTheVerificationSayPaid()
    {
        Game.Start("flow=dranonex-editor");
        Game.AccountLogin("bob");
        // There are three stages. A store that does not approve gives Fail and the failure dialog.
        // An approving store whose receipt is not marked paid still fails and leaves no order.
        // Only with both does the item arrive.
        Assert.Equal(SDKManager.PayResult.Fail, Pay(3002));
        Assert.Equal(Localization.Get("pay_fail_msg"), dialog);

        UnityPurchasing.ApprovePurchases = true;
        Assert.Equal(SDKManager.PayResult.Fail, Pay(3002));
        Assert.Equal(Localization.Get("pay_fail_msg"), dialog);
        Assert.Empty(OrderManager.dic);

        // Each issued receipt is passed to the game server's MarkReceiptPaid, so verification
        // finds it paid.
        UnityPurchasing.ReceiptIssued = Game.Servers.MarkReceiptPaid;
        int diamonds = GameCore.GameInfo.UserInfo.Diamond;
        Assert.Equal(SDKManager.PayResult.Succes, Pay(3002));
        // Item 3002 adds 300 diamonds, and the dialog shows the change, e.g. "Diamond: 0 -> 300"
        // from a start of 0.
        Assert.Contains("Diamond: " + diamonds + " -> " + (diamonds + 300), dialog);
        Order order = OrderManager.dic.Values.Single();
        Assert.Equal(OrderStatus.Fetched, order.status);
        Assert.Equal(diamonds + 300, GameCore.GameInfo.UserInfo.Diamond);
        // Delivery is also reported as an iap_purchase event with the item's sku and as an
        // af_purchase tracking call.
        Assert.Contains(Game.Servers.RestEvents, e => e.Event == "iap_purchase" && e.Query["sku"] == "com.dalnerio.game.item3002");
        Assert.True(Game.Recorded("AppsFlyer.trackRichEvent(af_purchase"));
    }

    [Fact]
    public void CachedAccountAndFacadeButtonFollowTheStoredSdkAccount()
    {
        Game.Start("flow=dranonex-editor");
        Assert.False(SDKManager.HasCachedAccount());
        // Without a stored account there is neither a cached account nor any facade button; after
        // SDK login the only button is SwitchID.
        Assert.Empty(SDKManager.GetFacadeButtonList());
        Game.StoreSdkAccount("900102");
        LoginSDK();
        Assert.Equal("900102", SDKManager.GetCachedAccount());
        Assert.Equal(new[] { FacadeButton.SwitchID }, SDKManager.GetFacadeButtonList());

        // SwitchID clears the cached account and opens the account page in a browser tab.
        SDKManager.OnFacadeButton(FacadeButton.SwitchID);
        Assert.False(SDKManager.HasCachedAccount());
        Game.Until(() => Game.Recorded("CustomTabsActivity.startActivityWithUrl(https://account-api.example"));

        Game.StoreSdkAccount("900103");
        // ClearChachedAccount, spelled as declared, also drops an account stored after the last
        // login.
        SDKManager.ClearChachedAccount();
        Assert.False(SDKManager.HasCachedAccount());
    }

    [Fact]
    public void SystemButtonsOpenTheHelpCentreWithThePlayerAndTheAccountPage()
    {
        Game.Start("flow=normal");
        // The system buttons depend on the flow: none for normal, SwitchAccount alone for
        // uzonegames-editor, and three in this order for dranonex-editor.
        Assert.Empty(SDKManager.GetSystemButtonList());
        Game.Start("flow=uzonegames-editor");
        Assert.Equal(new[] { SystemButton.SwitchAccount }, SDKManager.GetSystemButtonList());
        Game.Start("flow=dranonex-editor");
        Assert.Equal(new[] { SystemButton.AccountSettings, SystemButton.FAQ, SystemButton.Conversation }, SDKManager.GetSystemButtonList());

        Game.StoreSdkAccount("900104");
        LoginSDK();
        Game.AccountLogin("alice");
        SDKManager.OnSystemButton(SystemButton.FAQ);
        // The help centre metadata carries the SDK account, server 1, and the player's uid, name
        // and level.
        Assert.True(Game.Recorded("HelpshiftSdk.updateMetaData({6w_account_id=900104, server_id=1, user_id=10001, user_name=Alice, user_level=12"));
        Assert.True(Game.Recorded("HelpshiftSdk.showFAQs()"));
        SDKManager.OnSystemButton(SystemButton.Conversation);
        Assert.True(Game.Recorded("HelpshiftSdk.showConversation()"));
        SDKManager.OnSystemButton(SystemButton.AccountSettings);
        Assert.True(Game.Recorded("CustomTabsActivity.startActivityWithUrl(https://account-api.example/v1/dalnerio-app-key/ingame?uid=900104"));

        // FAQ still opens without an SDK login.
        Game.Start("flow=dranonex-editor");
        Game.AccountLogin("alice");
        SDKManager.OnSystemButton(SystemButton.FAQ);
        Assert.True(Game.Recorded("HelpshiftSdk.showFAQs()"));
    }

    [Fact]
    public void GuideAndGameEventsReachTheSdkAnalytics()
    {
        Game.Start("flow=dranonex-editor");
        Game.StoreSdkAccount("900105");
        LoginSDK();
        int before = Game.Servers.RestEvents.Count;
        SDKManager.OnGuideComplete(new JDguideStep { sdkstep = 0 });
        SDKManager.OnGameEvent(GameEvent.CREATE_ROLE);
        SDKManager.OnGuideComplete(new JDguideStep { sdkstep = 4 });
        SDKManager.OnGameEvent(GameEvent.CLAUSES_END);
        SDKManager.OnGameEvent(GameEvent.LEVEL_UP);
        // After three events arrive, one more second is run so any late extra event also shows up.
        Game.Until(() => Game.Servers.RestEvents.Count >= before + 3);
        UnityHost.RunFor(1f);
        // Heartbeats are ignored and the rest sorted, so the five calls must yield exactly these
        // three events; the ftue event carries step 4.
        Assert.Equal(new[] { "ftue", "level", "tutorial_complete" }, Game.Servers.RestEvents.Skip(before).Select(e => e.Event).Where(e => e != "heartbeat").OrderBy(e => e));
        Assert.Equal("4", Game.Servers.RestEvents.Skip(before).First(e => e.Event == "ftue").Query["step"]);
    }
}
