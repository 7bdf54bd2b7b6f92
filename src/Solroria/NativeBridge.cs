using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Solroria
{
    public enum GateType
    {
        None,
        DotNet,
        Android
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class UpstreamBridgeClassAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class UpstreamCallAttribute : Attribute
    {
    }

    /// <summary>
    /// The bridge between the game (upstream) and the SDK side (downstream). Downstream calls go
    /// to the class Gate registered in .NET under the target's name, else to the native gate.
    /// The SDK side calls the game's [UpstreamCall] methods through CallUpstream.
    /// </summary>
    public static class NativeBridge
    {
        public const string AndroidGateClass = "solroria.game.hos.NativeGate";

        private static bool inited;
        private static GateType native;
        private static Dictionary<string, Type> upstreamClasses = new Dictionary<string, Type>();
        private static Dictionary<string, Action<string>> upstreamReturns = new Dictionary<string, Action<string>>();
        private static Dictionary<string, Action<string>> downstreamReturns = new Dictionary<string, Action<string>>();
        private static int nextCallId;

        public static void Init(GateType self, GateType native)
        {
            NativeBridge.native = native;
            inited = true;
            Log("Init: " + self + " -> " + native);
        }

        public static void RegisterBrigeClass(Type type)
        {
            if (!NativeBridgeUtil.HasAttribute<UpstreamBridgeClassAttribute>(type))
            {
                Log("RegisterBrigeClass: " + type + " is not an [UpstreamBridgeClass]");
                return;
            }
            upstreamClasses[type.Name] = type;
            Log("RegisterBrigeClass: " + type.Name);
        }

        /// <summary>
        /// The SDK side's entry: calls className.method(callId[, arg]); the reply that method
        /// passes to UpstreamCallReturn goes to onReturn, or to the native gate without one.
        /// </summary>
        public static void CallUpstream(string className, string method, string callId, string arg, Action<string> onReturn = null)
        {
            Type type;
            MethodInfo methodInfo = null;
            if (upstreamClasses.TryGetValue(className, out type))
            {
                methodInfo = type.GetMethod(method, BindingFlags.Static | BindingFlags.Public);
            }
            if (methodInfo == null || !NativeBridgeUtil.HasAttribute(methodInfo, typeof(UpstreamCallAttribute)))
            {
                Log("CallUpstream: no upstream call " + className + "." + method);
                return;
            }
            if (onReturn != null)
            {
                upstreamReturns[callId] = onReturn;
            }
            object[] args = methodInfo.GetParameters().Length == 1 ? new object[] { callId } : new object[] { callId, arg };
            methodInfo.Invoke(null, args);
        }

        public static void UpstreamCallReturn(string callId, string result)
        {
            Action<string> onReturn;
            if (upstreamReturns.TryGetValue(callId, out onReturn))
            {
                upstreamReturns.Remove(callId);
                onReturn(result);
                return;
            }
            CallNative("upstreamCallReturn", callId, result);
        }

        public static void SendNotify(string target, string method, string arg = null)
        {
            if (!inited)
            {
                return;
            }
            if (!Gate.Notify(target, method, arg))
            {
                CallNative("notify", target, method, arg);
            }
        }

        public static void InvokeCall(string target, string method, string arg, Action<string> callback)
        {
            if (!inited)
            {
                return;
            }
            if (Gate.Call(target, method, arg, callback))
            {
                return;
            }
            string callId = (++nextCallId).ToString();
            if (callback != null)
            {
                downstreamReturns[callId] = callback;
            }
            CallNative("call", target, method, arg, callId);
        }

        /// <summary>
        /// The native gate's reply to an InvokeCall.
        /// </summary>
        public static void DownstreamCallReturn(string callId, string result)
        {
            Action<string> callback;
            if (downstreamReturns.TryGetValue(callId, out callback))
            {
                downstreamReturns.Remove(callId);
                callback(result);
            }
        }

        public static string SyncCall(string target, string method)
        {
            if (!inited)
            {
                return null;
            }
            string result;
            if (Gate.SyncCall(target, method, out result))
            {
                return result;
            }
            return CallNative("syncCall", target, method) as string;
        }

        private static object CallNative(string method, params object[] args)
        {
            if (native != GateType.Android)
            {
                Log("no native gate for " + method + "(" + string.Join(", ", args) + ")");
                return null;
            }
            try
            {
                AndroidJavaClass gate = new AndroidJavaClass(AndroidGateClass);
                if (method == "syncCall")
                {
                    return gate.CallStatic<string>(method, args);
                }
                gate.CallStatic(method, args);
            }
            catch (AndroidJavaException e)
            {
                Log("native gate " + method + " failed: " + e.Message);
            }
            return null;
        }

        private static void Log(string msg)
        {
            Debug.Log("[NativeBridge] " + msg);
        }
    }
}
