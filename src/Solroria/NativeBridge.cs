/*
 * Routes calls both ways between game code and an SDK side. Game classes marked
 * [UpstreamBridgeClass] are registered by simple type name. CallUpstream finds a public static
 * [UpstreamCall] method on such a class by reflection, stores the caller's reply callback under
 * the call id, and invokes the method; the method later hands its result to UpstreamCallReturn,
 * which runs that callback once and drops it. In the other direction, SendNotify, InvokeCall and
 * SyncCall first offer the call to Gate. Only a notify that Gate refuses falls through to the Java
 * gate class, and only after Init has set the native gate to Android, since native starts as None.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Solroria
{
    /// <summary>
    /// None is the default value of the native field, so before Init every notify that Gate refuses
    /// is only logged.
    /// </summary>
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
    /// to the class Gate registered in .NET under the target's name; a notify no class takes goes
    /// to the native gate.
    /// The SDK side calls the game's [UpstreamCall] methods through CallUpstream.
    /// </summary>
    public static class NativeBridge
    {
        /// <summary>
        /// The notify fallback calls a static notify method on this Java class with three string
        /// arguments: target, method and arg.
        /// </summary>
        public const string AndroidGateClass = "solroria.game.hos.NativeGate";

        private static GateType native;
        /// <summary>
        /// Keyed by Type.Name without its namespace, so registering a second class with the same
        /// simple name replaces the first.
        /// </summary>
        private static Dictionary<string, Type> upstreamClasses = new Dictionary<string, Type>();
        /// <summary>
        /// Pending reply callbacks by call id. Each entry lives from CallUpstream until the
        /// matching UpstreamCallReturn, and reusing a call id that is still pending overwrites the
        /// older callback.
        /// </summary>
        private static Dictionary<string, Action<string>> upstreamReturns = new Dictionary<string, Action<string>>();

        /// <summary>
        /// self only appears in the log line; routing depends on native alone.
        /// </summary>
        public static void Init(GateType self, GateType native)
        {
            NativeBridge.native = native;
            Log("Init: " + self + " -> " + native);
        }

        public static void RegisterBrigeClass(Type type)
        {
            // A type without the attribute is logged and skipped, so a later CallUpstream naming
            // it finds no class.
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
        /// passes to UpstreamCallReturn goes to onReturn.
        /// </summary>
        public static void CallUpstream(string className, string method, string callId, string arg, Action<string> onReturn)
        {
            Type type;
            MethodInfo methodInfo = null;
            if (upstreamClasses.TryGetValue(className, out type))
            {
                // Only public static methods are found; a class with overloads of that name makes
                // GetMethod throw AmbiguousMatchException.
                methodInfo = type.GetMethod(method, BindingFlags.Static | BindingFlags.Public);
            }
            // An unknown class, an unknown method and a method without [UpstreamCall] all end here
            // the same way, and onReturn is never stored or called.
            if (methodInfo == null || !NativeBridgeUtil.HasAttribute(methodInfo, typeof(UpstreamCallAttribute)))
            {
                Log("CallUpstream: no upstream call " + className + "." + method);
                return;
            }
            // The callback is stored before Invoke, so a method that replies synchronously inside
            // the call still finds it.
            upstreamReturns[callId] = onReturn;
            // A one-parameter method receives only callId, and arg is dropped; any other parameter
            // count receives both. For example, Login(string callId) gets ["42"] and Pay(string
            // callId, string json) gets ["42", json]. A method with no parameters, or with three
            // or more, makes Invoke throw TargetParameterCountException.
            object[] args = methodInfo.GetParameters().Length == 1 ? new object[] { callId } : new object[] { callId, arg };
            // An exception thrown by the method arrives wrapped in TargetInvocationException, and
            // its callback stays pending.
            methodInfo.Invoke(null, args);
        }

        public static void UpstreamCallReturn(string callId, string result)
        {
            Action<string> onReturn;
            // An unknown or already answered call id is ignored, so each callback runs at most
            // once.
            if (upstreamReturns.TryGetValue(callId, out onReturn))
            {
                // The entry is removed before the callback runs, so a callback that starts a new
                // call with the same id keeps that new entry.
                upstreamReturns.Remove(callId);
                onReturn(result);
            }
        }

        public static void SendNotify(string target, string method, string arg = null)
        {
            if (!Gate.Notify(target, method, arg))
            {
                CallNative(target, method, arg);
            }
        }

        public static void InvokeCall(string target, string method, string arg, Action<string> callback)
        {
            // Unlike SendNotify, a call that Gate refuses has no native fallback, and nothing here
            // invokes callback.
            if (!Gate.Call(target, method, arg, callback))
            {
                Log("no .NET class takes " + target + "." + method);
            }
        }

        public static string SyncCall(string target, string method)
        {
            string result;
            // result is returned as Gate.SyncCall left it, even when Gate refuses the call.
            if (!Gate.SyncCall(target, method, out result))
            {
                Log("no .NET class takes " + target + "." + method);
            }
            return result;
        }

        /// <summary>
        /// A notify that no .NET class takes goes to the native gate.
        /// </summary>
        private static void CallNative(string target, string method, string arg)
        {
            // Any native type other than Android, DotNet included, stops at this log line.
            if (native != GateType.Android)
            {
                Log("no native gate for notify(" + target + ", " + method + ", " + arg + ")");
                return;
            }
            try
            {
                // Only AndroidJavaException is caught here; any other exception propagates to the
                // SendNotify caller.
                new AndroidJavaClass(AndroidGateClass).CallStatic("notify", target, method, arg);
            }
            catch (AndroidJavaException e)
            {
                Log("native gate notify failed: " + e.Message);
            }
        }

        private static void Log(string msg)
        {
            Debug.Log("[NativeBridge] " + msg);
        }
    }
}
