using System;
using System.Collections;
using System.Linq;
using Servers;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The running game for a test: the stand-in servers in-process, the scene as the example builds it.
/// </summary>
public static class Game
{
    private static StandInServers servers;

    public static StandInServers Servers
    {
        get
        {
            if (servers == null)
            {
                servers = StandInServers.Start(0);
                servers.Log = false;
                Environment.SetEnvironmentVariable("UNITY_HOSTS", "*.example=127.0.0.1:" + servers.Port);
            }
            return servers;
        }
    }

    /// <summary>
    /// A fresh launch with the manifest values given as key=value, on the given platform.
    /// </summary>
    public static void Start(params string[] manifest)
    {
        Start(RuntimePlatform.WindowsEditor, manifest);
    }

    public static void Start(RuntimePlatform platform, params string[] manifest)
    {
        Environment.SetEnvironmentVariable("UNITY_HOSTS", "*.example=127.0.0.1:" + Servers.Port);
        Application.platform = platform;
        Scene.Load(manifest);
    }

    /// <summary>
    /// Starts a coroutine as the game's pages do; the result tells whether it has ended.
    /// </summary>
    public static Func<bool> Begin(IEnumerator routine)
    {
        bool done = false;
        CoroutineService.Start(Wrap(routine, () => done = true));
        return () => done;
    }

    public static void Run(IEnumerator routine, float seconds = 30f)
    {
        Func<bool> done = Begin(routine);
        Assert.True(UnityHost.RunUntil(done, seconds), "the coroutine did not end");
    }

    private static IEnumerator Wrap(IEnumerator routine, Action onEnd)
    {
        yield return routine;
        onEnd();
    }

    public static void Until(Func<bool> condition, float seconds = 30f)
    {
        Assert.True(UnityHost.RunUntil(condition, seconds), "timed out");
    }

    /// <summary>
    /// The text of the dialog on screen, or null.
    /// </summary>
    public static string Dialog
    {
        get
        {
            GameObject dialog = GameObject.Find("DialogView");
            return dialog ? dialog.GetComponent<GameCore.DialogView>().content.text : null;
        }
    }

    public static void Answer(string answer)
    {
        GameObject.Find("DialogView").SendMessage(answer == "confirm" ? "OnConfirmClick" : "OnCancelClick");
        UnityHost.RunFrame();
    }

    /// <summary>
    /// The player logs in on LoginPage with an account of the game server.
    /// </summary>
    public static void AccountLogin(string account)
    {
        LoginPage page = Single<GameCore.UIHandler>.Instance.ShowPage<LoginPage>();
        page.account.value = account;
        page.password.value = account + "-pass";
        page.gameObject.SendMessage("OnLoginClick");
        Until(() => page.serverToken != null);
    }

    /// <summary>
    /// A stored DalneRio token of an account the account server knows, as after an earlier login.
    /// </summary>
    public static void StoreSdkAccount(string uid, bool verified = false)
    {
        Servers.AddAccount(uid, "token-" + uid, verified);
        PlayerPrefs.SetString("6wAccessToken", "token-" + uid);
    }

    public static void Unreachable()
    {
        Environment.SetEnvironmentVariable("UNITY_HOSTS", "*.example=127.0.0.1:1");
    }

    public static bool Logged(string text)
    {
        return UnityHost.Log.Any(line => line.Contains(text));
    }

    public static bool Recorded(string entry)
    {
        return CallRecord.Entries.Any(e => e.StartsWith(entry));
    }
}
