/*
 * Drives UI pages and scene test components through the Unity host. It covers slide tweens,
 * dialogs answered via Game.Answer, result labels, key and button input, and SDKManager tasks that
 * show dialogs or choosers. Shown relies on GameObject.Find finding only active objects, with the
 * result converted to bool.
 */
using System;
using System.Linq;
using GameCore;
using UnityEngine;
using Xunit;

public class UiTests
{
    private static bool Shown(string name)
    {
        return GameObject.Find(name);
    }

    [Fact]
    public void BindCodePageSlidesInRejectsShortCodesLocallyAndSlidesBackOnClose()
    {
        Game.Start();
        BindCodePage page = Single<UIHandler>.Instance.ShowPage<BindCodePage>();
        // The page shows 100 diamonds, and after 1 s its slide-in tween sits at x 0.
        Assert.Equal("100", page.diamond.text);
        UnityHost.RunFor(1);
        Assert.Equal(0f, page.tweenPosition.position.x);
        // An empty code raises dialog 4116 with only a confirm button. A 7-character code is
        // rejected with 4388, and 302007 is never logged.
        page.OnConfirm();
        Assert.Equal(Localization.Get(4116), Game.Dialog);
        Assert.False(Shown("DialogView.cancel"));
        Game.Answer("confirm");
        page.uiInput.value = "ABCD123";
        page.OnConfirm();
        UnityHost.RunFor(1);
        Assert.Equal(Localization.Get(4388), Game.Dialog);
        Assert.False(Game.Logged("302007"));
        // Closing slides the page left. It is still present at 0.5 s and gone within a further
        // second, leaving FacadePage shown.
        page.OnCloseClick();
        UnityHost.RunFor(0.5f);
        Assert.True(page.tweenPosition.position.x < 0f && Shown("BindCodePage"));
        Game.Until(() => !Shown("BindCodePage"), 1f);
        Assert.True(Shown("FacadePage"));
    }

    [Fact]
    public void BattleResultShowsTheSideOneOfWinAndLoseAndTheScores()
    {
        Game.Start();
        ZcResultUnit unit = GameObject.Find("ZcResultUnit").GetComponent<ZcResultUnit>();
        Func<object> shown = () => (unit.name_label.text, unit.win_label.enabled, unit.lose_label.enabled, unit.score_labe.text);
        // An info with only score set renders as our side winning; a losing enemy info shows the
        // lose label instead.
        unit.SetInfo(new ZcResultTeamInfo { score = 3 });
        Assert.Equal(("Our side", true, false, "3"), shown());
        unit.SetInfo(new ZcResultTeamInfo { self = false, win = false, score = 7 });
        Assert.Equal(("Enemy", false, true, "7"), shown());
        ZhanChangOverPage over = GameObject.Find("ZhanChangOverPage").GetComponent<ZhanChangOverPage>();
        over.SetInfo(3, 7);
        Assert.Equal(("3", "7"), (over.LeftScore.text, over.RightScore.text));
    }

    [Fact]
    public void KeyPSetsEachMaterialRenderQueueToItsShaders()
    {
        Game.Start();
        Renderer[] renderers = GameObject.Find("AlphaTest").GetComponent<AlphaTest>().gos.Select(g => g.GetComponent<Renderer>()).ToArray();
        // After P is pressed and a frame runs, each material's render queue equals its shader's.
        UnityHost.PressKey(KeyCode.P);
        UnityHost.RunFrame();
        Assert.All(renderers, r => Assert.Equal(r.material.shader.renderQueue, r.material.renderQueue));
    }

    [Fact]
    public void EachCha02ButtonTogglesItsOwnGroup()
    {
        Game.Start();
        Cha02Test test = GameObject.Find("Cha02Test").GetComponent<Cha02Test>();
        GameObject[] groups = { test.m_effect, test.m_high, test.m_other, test.m_terrain };
        // Each label toggles only its own group: Effect, clicked twice, ends active, while the
        // three clicked once end inactive.
        foreach (string label in new[] { "Effect", "High", "other", "terrain", "Effect" })
        {
            UnityHost.ClickButton(label);
            UnityHost.RunFrame();
        }
        Assert.Equal(new[] { true, false, false, false }, groups.Select(g => g.activeSelf));
    }

    [Fact]
    public void LogoutAsksAndOnlyConfirmLogsTheSdkOut()
    {
        Game.Start("flow=dranonex-editor");
        // Both answers show the same confirm dialog with a cancel button. Cancel keeps the stored
        // user id; confirm removes it.
        foreach (string answer in new[] { "cancel", "confirm" })
        {
            PlayerPrefs.SetString("6wUserId", "700001");
            Func<bool> done = Game.Begin(SDKManager.Task_LogoutSDK());
            Assert.Equal("Log out of this account?", Game.Dialog);
            Assert.True(Shown("DialogView.cancel"));
            Game.Answer(answer);
            Game.Until(done);
            Assert.Equal(answer == "cancel", PlayerPrefs.HasKey("6wUserId"));
        }
    }

    [Fact]
    public void ThirdPayChooserCancelEndsThePayWithCancelAndNoBlocker()
    {
        Game.Start("flow=uzonegames-editor");
        GameInfo.UserInfo.Level = 10;
        SDKManager.PayResult result = SDKManager.PayResult.Unkonw;
        Func<bool> done = Game.Begin(SDKManager.PayTask(1001, r => result = r));
        // Cancelling the pay chooser ends the pay task with Cancel and leaves no chooser, blocker
        // or flower shown.
        GameObject.Find("SelectPaywayPage").SendMessage("OnCancelClick");
        Game.Until(done);
        Assert.Equal(SDKManager.PayResult.Cancel, result);
        Assert.False(Shown("SelectPaywayPage") || Shown("Blocker") || Shown("Flower"));
    }

    [Fact]
    public void FacebookInviteShowsNotImplementedOnNormalAndEndsQuietlyInEvnorioEditor()
    {
        // On the normal flow, the invite task waits on a not-implemented dialog until it is
        // confirmed. In the evnorio editor it ends with no dialog or blocker.
        Game.Start("flow=normal");
        Func<bool> done = Game.Begin(SDKManager.EvnorioFacebookInviteTask());
        UnityHost.RunFor(1);
        Assert.False(done());
        Assert.Equal("NOT IMPLEMENT ON NORMAL FLOW", Game.Dialog);
        Game.Answer("confirm");
        Game.Until(done);
        Game.Start("flow=evnorio-editor");
        Game.Run(SDKManager.FacebookInviteTask());
        Assert.False(Game.Dialog != null || Shown("Blocker") || Shown("Flower"));
    }
}
