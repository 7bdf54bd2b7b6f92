using GameCore;
using UnityEngine;

/// <summary>
/// The busy indicator, also reachable as control "Flower".
/// </summary>
public class Flower : View
{
    public static Flower Instance { get; private set; }

    private void Awake()
    {
        Instance = this;
    }

    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}

/// <summary>
/// The input blocker over the UI; a click on it runs the callback set last.
/// </summary>
public class Blocker : MonoBehaviour
{
    public static Blocker Instance { get; private set; }

    public float maskAlpha;

    private CallBack callback;

    private void Awake()
    {
        Instance = this;
    }

    public bool Block
    {
        set { gameObject.SetActive(value); }
    }

    public void SetMaskAlpha(float alpha)
    {
        maskAlpha = alpha;
    }

    public void SetCallback(CallBack callback)
    {
        this.callback = callback;
    }

    private void OnClick()
    {
        if (callback != null)
        {
            callback();
        }
    }
}

public class SelectServerState
{
    public string CurServerName
    {
        get { return "S" + GameInfo.SID; }
    }
}

public enum OrderStatus
{
    Paid,
    Fetched,
    FetchHttpError
}

public enum SystemButton
{
    AccountSettings,
    FAQ,
    Conversation,
    SwitchAccount
}

public enum FacadeButton
{
    SwitchID
}
