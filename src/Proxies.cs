using System.Runtime.InteropServices;
using UnityEngine;

/// <summary>
/// The game's Android side: its SDK manager and message queue, through the engine's Java bridge.
/// </summary>
public class JavaProxy
{
    public const string SDKManagerClass = "solroria.game.hos.AndroidSDKManager";

    public static string dequeueMessage()
    {
        return new AndroidJavaClass(SDKManagerClass).CallStatic<string>("dequeueMessage");
    }
}

public class JavaProxyHelper
{
    public static void CallStatic(string className, string method, object[] args)
    {
        new AndroidJavaClass(className).CallStatic(method, args);
    }
}

/// <summary>
/// The game's iOS side (Objective-C, linked into the player); reached only on IPhonePlayer.
/// </summary>
public class OCProxy
{
    [DllImport("__Internal")]
    private static extern string _proxyDequeueMessage();

    public static string proxyDequeueMessage()
    {
        return _proxyDequeueMessage();
    }
}

public class OCProxyHelper
{
    [DllImport("__Internal")]
    private static extern void _callStatic(string className, string method, string[] args, int count);

    public static void CallStatic(string className, string method, string[] args)
    {
        _callStatic(className, method, args, args.Length);
    }
}
