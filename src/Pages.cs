/*
 * Pages the SDK flows show: a payment-way chooser that records the choice and closes, a login page
 * that asks the game server for a token and announces the login as a game event, and the title
 * page.
 */
using GameCore;
using NetworkFrame;
using Solroria;
using UnityEngine;

/// <summary>
/// Chooser between the official and the third-party payment.
/// </summary>
public class SelectPaywayPage : View
{
    public enum Result
    {
        Third,
        Cancel,
        Official
    }

    public Result result;

    /// <summary>
    /// The page is not full screen, so the page below stays visible under the chooser.
    /// </summary>
    public override bool FullScreen
    {
        get { return false; }
    }

    public void OnOfficialClick()
    {
        Close(Result.Official);
    }

    public void OnThirdClick()
    {
        Close(Result.Third);
    }

    public void OnCancelClick()
    {
        Close(Result.Cancel);
    }

    private void Close(Result result)
    {
        // The result is set before the page closes, so it can be read once the chooser is gone.
        this.result = result;
        // ShowLastPage closes whichever page is on top of the stack.
        Single<UIHandler>.Instance.ShowLastPage();
    }
}

/// <summary>
/// Account and password login to the game server.
/// </summary>
public class LoginPage : View
{
    public UIInput account;
    public UIInput password;

    public ServerToken serverToken;

    public void OnLoginClick()
    {
        NetworkArgument args = new NetworkArgument();
        args.AddParam("account", account.value);
        args.AddParam("password", password.value);
        NetworkHandler.Instance.Request(NetworkHandler.MSG_ACCOUNT_LOGIN, args, delegate(uint msgId, object msg)
        {
            // The message is kept only if it is a ServerToken; otherwise serverToken becomes null.
            serverToken = msg as ServerToken;
            Single<UIHandler>.Instance.ShowLastPage();
            // Code waiting on this event name, such as CoroutineHelper.WaitEvent, resumes after
            // the page has closed.
            Single<EventManager>.Instance.SendEvent("LoginPage.LoginSuccess");
        });
    }
}

/// <summary>
/// The title page.
/// </summary>
[UpstreamBridgeClass]
public class FacadePage : View
{
}
