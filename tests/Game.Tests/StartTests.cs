/*
 * Covers SDKManager's rounding helper plus editor login and store start-up, with each test picking
 * its flow through Game.Start.
 */
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void RoundHalvesUpForPositiveInputAndFloorsNegativeHalves()
    {
        // 2.5 rounds up to 3 and 2.4 down to 2, while -2.5 floors to -3.
        Assert.Equal(3, SDKManager.Round(2.5f));
        Assert.Equal(2, SDKManager.Round(2.4f));
        Assert.Equal(-3, SDKManager.Round(-2.5f));
    }

    [Fact]
    public void LoginSDKInEvnorioEditorReturnsTheUserInfoCommonBaseQueued()
    {
        Game.Start("flow=evnorio-editor");
        string status = null;
        JsonData info = null;
        // Login finishes within Game.Run and caches the very JsonData object the callback
        // receives.
        Game.Run(SDKManager.Task_LoginSDK((s, i) => { status = s; info = i; }));
        Assert.Equal("SUCCESS", status);
        Assert.Equal("fakeuid", info["uid"].ToString());
        Assert.Same(info, SDKManager.lastLoginedSdkUserInfo);
    }

    [Fact]
    public void StartInDranonexEditorInitializesTheStoreWithThePaymentRowsAndroidSkus()
    {
        Game.Start("flow=dranonex-editor");
        Assert.NotNull(PurchaseService.instance);
        Assert.True(PurchaseService.init);
        Assert.True(Game.Logged("[PurchaseService] 1001 -> com.dalnerio.game.item1001"));
        Assert.True(Game.Logged("[PurchaseService] 3006 -> com.dalnerio.game.item3006"));
    }
}
