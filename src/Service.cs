/// <summary>
/// A game service that GameRoot creates at the start (SDKManager.NeedService names them).
/// </summary>
public class Service
{
    public virtual void OnLaunch()
    {
    }

    public virtual void OnStaticDataLoaded()
    {
    }
}

public class OneOffService
{
    public static OneOffService instance = new OneOffService();

    private System.Collections.Generic.HashSet<string> consumed = new System.Collections.Generic.HashSet<string>();

    /// <summary>
    /// True the first time a key is given, false after.
    /// </summary>
    public bool ConsumeKey(string key)
    {
        return consumed.Add(key);
    }
}
