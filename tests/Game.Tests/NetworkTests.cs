/*
 * Tests the game's network requests against the local test servers: bind codes, payments in the
 * normal and evnorio-editor flows, and the login page. Login starts a flow, registers a fresh SDK
 * account whose token equals its uid, and sends request 100008 with both. It then waits until
 * GameInfo.UID is set. Dialog waits for a dialog, confirms it and returns its text.
 */
using System;
using GameCore;
using NetworkFrame;
using UnityEngine;
using Xunit;

public class NetworkTests
{
    private static string Login(string flow)
    {
        Game.Start("flow=" + flow);
        // A new GUID gives each login its own SDK account.
        string sdkUid = Guid.NewGuid().ToString("N");
        Game.Servers.AddAccount(sdkUid, sdkUid, true);
        NetworkArgument args = new NetworkArgument();
        args.AddParam("uid", sdkUid);
        args.AddParam("token", sdkUid);
        // The reply callback does nothing; login is detected instead by GameInfo.UID becoming set.
        NetworkHandler.Instance.Request(100008, args, (id, msg) => { });
        Game.Until(() => GameInfo.UID != null);
        return (string)GameInfo.UID;
    }

    private static string Dialog()
    {
        Game.Until(() => Game.Dialog != null);
        string text = Game.Dialog;
        Game.Answer("confirm");
        return text;
    }

    [Fact]
    public void BindCodeRedeemsOnceShowingTheDiamondsAndAUsedOrUnknownCodeShowsTheServersError()
    {
        string uid = Login("normal");
        BindCodePage page = Single<UIHandler>.Instance.ShowPage<BindCodePage>();
        // Each step enters a code and expects a dialog. The first use of BIND10001 adds 100
        // diamonds, while a second use and the unknown BIND99999 show the server's error text.
        foreach (string[] step in new[] { new[] { "BIND10001", "Diamond: 0 -> 100" }, new[] { "BIND10001", "code already used" }, new[] { "BIND99999", "unknown code" } })
        {
            page.uiInput.value = step[0];
            page.OnConfirm();
            Assert.Equal(step[1], Dialog());
        }
        // Only the first redemption counted: 100 diamonds, both in the client and in the server's
        // account.
        Assert.Equal(100, GameInfo.UserInfo.Diamond);
        Assert.Equal(100, Game.Servers.FindGameAccount(uid).Diamond);
    }

    [Fact]
    public void PayTaskInNormalFlowGrantsTheItemAndFailsForAnUnknownItem()
    {
        Login("normal");
        SDKManager.PayResult result = 0;
        Game.Run(SDKManager.PayTask(1001, r => result = r));
        Assert.Equal(SDKManager.PayResult.Succes, result);
        // Item 1001 leaves the new player with 250 diamonds; the unknown item 9999 fails and
        // leaves that count unchanged.
        Assert.Equal(250, GameInfo.UserInfo.Diamond);
        Assert.True(Game.Logged("[EventManager] UpdateBalance"));
        Game.Run(SDKManager.PayTask(9999, r => result = r));
        Assert.Equal(SDKManager.PayResult.Fail, result);
        Assert.Equal(250, GameInfo.UserInfo.Diamond);
    }

    [Fact]
    public void PayInEvnorioEditorReachesTheServerAfterThreeSecondsAndFetchesTheOrder()
    {
        string uid = Login("evnorio-editor");
        SDKManager.PayResult result = 0;
        Func<bool> done = Game.Begin(SDKManager.PayTask(1002, r => result = r));
        // At 2.9 seconds no order has reached the server yet; it must arrive only after the
        // three-second delay.
        UnityHost.RunFor(2.9f);
        Assert.Empty(Game.Servers.FindGameAccount(uid).OrderIds);
        Game.Until(done);
        string id = Assert.Single(Game.Servers.FindGameAccount(uid).OrderIds);
        // The order id begins with the player's uid.
        Assert.StartsWith(uid, id);
        Assert.True(OrderManager.IsOrderExsists(id) && OrderManager.IsOrderFetched(id));
        Assert.True(Game.Logged("{\"@name\":\"pay.result\",\"status\":\"SUCCESS\"}"));
        Assert.True(Game.Logged("[EventManager] RMB_CHARGE_EVENT"));
        Assert.Equal(SDKManager.PayResult.Succes, result);
        Assert.Equal(300, GameInfo.UserInfo.Diamond);

        // A fetch of an order the server never saw leaves it Paid and unfetched; with the server
        // unreachable, the fetch ends in FetchHttpError.
        Order unseen = OrderManager.CreateOrder("unseen");
        Game.Run(OrderManager.Fetch(unseen));
        Assert.Equal(OrderStatus.Paid, unseen.status);
        Assert.False(OrderManager.IsOrderFetched("unseen"));
        Game.Unreachable();
        Game.Run(OrderManager.Fetch(unseen));
        Assert.Equal(OrderStatus.FetchHttpError, unseen.status);
    }

    [Fact]
    public void LoginPageShowsAWrongPasswordAndLogsInWithTheRightOne()
    {
        Game.Start("flow=normal");
        LoginPage page = Single<UIHandler>.Instance.ShowPage<LoginPage>();
        page.account.value = "alice";
        // The other account's password is refused with the server's text and leaves no server
        // token.
        page.password.value = "bob-pass";
        page.OnLoginClick();
        Assert.Equal("wrong password", Dialog());
        Assert.Null(page.serverToken);
        page.password.value = "alice-pass";
        page.OnLoginClick();
        // Success is awaited through the logged LoginSuccess event, and no dialog may remain
        // afterward.
        Game.Until(() => Game.Logged("[EventManager] LoginPage.LoginSuccess"));
        Assert.Equal("10001", page.serverToken.uid);
        Assert.Equal("10001", GameInfo.UID);
        Assert.Equal(12, GameInfo.UserInfo.Level);
        Assert.Null(Game.Dialog);
    }
}
