/*
 * Exposes upstream calls that show a confirm dialog or look up a localized string, and answer
 * through NativeBridge.UpstreamCallReturn with the caller's id. The dialog calls return
 * immediately, and the answer is sent later from the dialog callback with whatever string the
 * dialog passes back, so the id is what links each reply to its request.
 */
using System;
using Solroria;

/// <summary>
/// 对话框
/// </summary>
[UpstreamBridgeClass]
public class DialogBridge
{
    /// <summary>
    /// 对话框
    /// </summary>
    /// <param name="id"></param>
    /// <param name="arg"></param>
    [UpstreamCall]
    public static void ConfirmCancel(string id, string arg)
    {
        // arg becomes the dialog message; the title and last argument are empty strings.
        Single<GameCore.UIHandler>.Instance.ShowDialog(GameCore.DialogStyle.DS_ConfirmCancel, string.Empty, arg, (string msg) =>
        {
            NativeBridge.UpstreamCallReturn(id, msg);

        }, true, string.Empty);
    }

    /// <summary>
    /// 对话框
    /// </summary>
    /// <param name="id"></param>
    /// <param name="arg"></param>
    [UpstreamCall]
    public static void Confirm(string id, string arg)
    {
        Single<GameCore.UIHandler>.Instance.ShowDialog(GameCore.DialogStyle.DS_ConfirmOnly, string.Empty, arg, (string msg) =>
        {
            NativeBridge.UpstreamCallReturn(id, msg);

        }, true, string.Empty);
    }



    /// <summary>
    /// 获取指定key的本地语言字符串
    /// </summary>
    /// <param name="id"></param>
    /// <param name="key"></param>
    [UpstreamCall]
    public static void Localize(string id, string key)
    {
        // Answers synchronously in the same call, unlike the dialog methods.
        string str = Localization.Get(key);
        NativeBridge.UpstreamCallReturn(id, str);
    }
}
