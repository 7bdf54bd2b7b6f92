using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// The .NET gate of the native bridge: classes of the SDK side registered by name. A notify
/// reaches a public static method (arg), a call one taking (arg, Action&lt;string&gt; reply), a sync
/// call one taking nothing and returning the reply.
/// </summary>
public static class Gate
{
    private static Dictionary<string, Type> classes = new Dictionary<string, Type>();

    public static void RegisterBridgeClass(Type type)
    {
        if (type == null)
        {
            Debug.Log("[Gate] RegisterBridgeClass: no class, nothing registered");
            return;
        }
        classes[type.Name] = type;
        Debug.Log("[Gate] RegisterBridgeClass: " + type.Name);
    }

    public static bool Notify(string target, string method, string arg)
    {
        return Invoke(target, method, new object[] { arg }, out _);
    }

    public static bool Call(string target, string method, string arg, Action<string> reply)
    {
        return Invoke(target, method, new object[] { arg, reply ?? delegate(string r) { } }, out _);
    }

    public static bool SyncCall(string target, string method, out string result)
    {
        bool found = Invoke(target, method, new object[0], out object reply);
        result = reply as string;
        return found;
    }

    /// <summary>
    /// False when no class is registered under target or it lacks the method (logged); the bridge
    /// then hands a notify to the native gate.
    /// </summary>
    private static bool Invoke(string target, string method, object[] args, out object result)
    {
        result = null;
        Type type;
        if (!classes.TryGetValue(target, out type))
        {
            return false;
        }
        MethodInfo methodInfo = type.GetMethod(method, BindingFlags.Static | BindingFlags.Public);
        if (methodInfo == null || methodInfo.GetParameters().Length > args.Length)
        {
            Debug.Log("[Gate] " + target + " has no " + method);
            return false;
        }
        Array.Resize(ref args, methodInfo.GetParameters().Length);
        result = methodInfo.Invoke(null, args);
        return true;
    }
}

/// <summary>
/// A downstream call to yield on; the reply is in result.
/// </summary>
public class DownstreamCall : CustomYieldInstruction
{
    public string result;

    private bool done;

    public DownstreamCall(string target, string method, string arg = null)
    {
        Solroria.NativeBridge.InvokeCall(target, method, arg, delegate(string reply)
        {
            result = reply;
            done = true;
        });
    }

    public override bool keepWaiting
    {
        get { return !done; }
    }
}
