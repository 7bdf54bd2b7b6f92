// Stand-in for the Unity engine (not rebuilt): the player loop the host drives (UnityHost), messages
// found by name, game time, input, the console (Debug) and the other stand-ins' call record.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    // The host's entry. Call it from one thread only: game code runs only inside these calls.
    public static class UnityHost
    {
        public const float FrameStep = 0.05f;

        internal static int frame;
        internal static double gameTime;

        internal static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<Object> pendingDestroy = new List<Object>();
        private static readonly HashSet<KeyCode> pendingKeys = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> frameKeys = new HashSet<KeyCode>();
        private static readonly List<string> pendingClicks = new List<string>();
        internal static readonly List<string> frameClicks = new List<string>();
        internal static bool inOnGUI;

        public static int RequestsInFlight
        {
            get { return WWW.InFlight; }
        }

        public static List<string> Log { get; } = new List<string>();

        public static void RunFrame()
        {
            frame++;
            gameTime = frame * (double)FrameStep;
            frameKeys.UnionWith(pendingKeys);
            pendingKeys.Clear();
            frameClicks.AddRange(pendingClicks);
            pendingClicks.Clear();
            foreach (Component component in LiveComponents())
            {
                if (!component.started && component.awoken && Runs(component))
                {
                    component.started = true;
                    Messages.Send(component, "Start");
                }
            }
            SendToStarted("Update");
            Scheduler.RunPhase(false);
            inOnGUI = true;
            SendToStarted("OnGUI");
            inOnGUI = false;
            foreach (string label in frameClicks)
            {
                Debug.LogWarning("No GUI.Button '" + label + "' was drawn in the frame after the click");
            }
            frameClicks.Clear();
            Scheduler.RunPhase(true);
            while (pendingDestroy.Count > 0)
            {
                Object obj = pendingDestroy[0];
                pendingDestroy.RemoveAt(0);
                DestroyNow(obj);
            }
            frameKeys.Clear();
            // While a WWW is in flight, at most 10 real ms: local replies come within a few frames.
            WWW.AwaitAny(10);
        }

        public static bool RunUntil(Func<bool> condition, float gameSeconds)
        {
            double end = gameTime + gameSeconds;
            while (!condition())
            {
                if (gameTime + 1e-6 >= end)
                {
                    return false;
                }
                RunFrame();
            }
            return true;
        }

        public static void RunFor(float gameSeconds)
        {
            RunUntil(() => false, gameSeconds);
        }

        public static void PressKey(KeyCode key)
        {
            pendingKeys.Add(key);
        }

        public static void ClickButton(string label)
        {
            pendingClicks.Add(label);
        }

        public static void Pause(bool paused)
        {
            Broadcast("OnApplicationPause", paused);
        }

        public static void Quit()
        {
            Broadcast("OnApplicationQuit");
        }

        public static void Reset()
        {
            foreach (GameObject go in objects.ToArray())
            {
                DestroyNow(go);
            }
            objects.Clear();
            pendingDestroy.Clear();
            Scheduler.StopOwner(null);
            frame = 0;
            gameTime = 0;
            pendingKeys.Clear();
            pendingClicks.Clear();
            PlayerPrefs.DeleteAll();
            Resources.ClearCache();
            CallRecord.Clear();
            Purchasing.UnityPurchasing.ApprovePurchases = false;
            Purchasing.UnityPurchasing.ReceiptIssued = null;
            lock (Log)
            {
                Log.Clear();
            }
        }

        internal static void QueueDestroy(Object obj)
        {
            if (obj && !pendingDestroy.Contains(obj))
            {
                pendingDestroy.Add(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (!obj || obj.dying)
            {
                return;
            }
            obj.dying = true;
            if (obj is GameObject go)
            {
                foreach (Component component in go.components.ToArray())
                {
                    DestroyNow(component);
                }
                objects.Remove(go);
            }
            else if (obj is Component component)
            {
                Deactivate(component);
                if (component is MonoBehaviour behaviour)
                {
                    Scheduler.StopOwner(behaviour);
                }
                if (component.awoken)
                {
                    Messages.Send(component, "OnDestroy");
                }
                component.gameObject.components.Remove(component);
            }
            obj.destroyed = true;
        }

        internal static void Activate(Component component)
        {
            if (!component.awoken)
            {
                component.awoken = true;
                Messages.Send(component, "Awake");
            }
            if (component is Behaviour behaviour && Runs(behaviour) && !behaviour.enableSent)
            {
                behaviour.enableSent = true;
                Messages.Send(behaviour, "OnEnable");
            }
        }

        internal static void Deactivate(Component component)
        {
            if (component is Behaviour behaviour && behaviour.enableSent)
            {
                behaviour.enableSent = false;
                Messages.Send(behaviour, "OnDisable");
            }
        }

        private static bool Runs(Component component)
        {
            return !component.destroyed && component.gameObject.activeSelf && !component.gameObject.destroyed
                && (!(component is Behaviour behaviour) || behaviour.enabled);
        }

        private static List<Component> LiveComponents()
        {
            return objects.Where(go => go.activeSelf).SelectMany(go => go.components).ToList();
        }

        private static void SendToStarted(string message)
        {
            foreach (Component component in LiveComponents())
            {
                if (component.started && Runs(component))
                {
                    Messages.Send(component, message);
                }
            }
        }

        private static void Broadcast(string message, params object[] args)
        {
            foreach (Component component in LiveComponents())
            {
                if (!component.destroyed && component.awoken && component.gameObject.activeSelf)
                {
                    Messages.Send(component, message, args);
                }
            }
        }
    }

    internal static class Messages
    {
        private static readonly Dictionary<(Type, string), List<MethodInfo>> cache = new Dictionary<(Type, string), List<MethodInfo>>();

        internal static MethodInfo Find(Type type, string name, object[] args)
        {
            List<MethodInfo> candidates;
            lock (cache)
            {
                if (!cache.TryGetValue((type, name), out candidates))
                {
                    candidates = new List<MethodInfo>();
                    for (Type t = type; t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
                    {
                        candidates.AddRange(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                            .Where(m => m.Name == name && !m.IsGenericMethodDefinition));
                    }
                    cache[(type, name)] = candidates;
                }
            }
            return candidates.Find(method =>
            {
                ParameterInfo[] parameters = method.GetParameters();
                return parameters.Length == args.Length && parameters.Select(p => p.ParameterType).Zip(args)
                    .All(pair => pair.Second == null ? !pair.First.IsValueType || Nullable.GetUnderlyingType(pair.First) != null : pair.First.IsInstanceOfType(pair.Second));
            });
        }

        internal static void Send(Object target, string name, params object[] args)
        {
            MethodInfo method = Find(target.GetType(), name, args);
            if (method != null)
            {
                Invoke(target, method, args);
            }
        }

        internal static void Invoke(Object target, MethodInfo method, object[] args)
        {
            try
            {
                object result = method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
                // Any message method that returns an IEnumerator is started as a coroutine here.
                // Unity allows this only for some messages, such as Start, and reports a script
                // error for an Update written as a coroutine.
                if (result is IEnumerator routine && target is MonoBehaviour behaviour)
                {
                    behaviour.StartCoroutine(routine);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    public static class Time
    {
        /// <summary>
        /// This is fixed at FrameStep, 0.05 s, in every frame, whereas Unity's deltaTime is the
        /// measured, scaled time since the last frame. RunFrame advances gameTime by the same step,
        /// so twenty frames make one game second.
        /// </summary>
        public static float deltaTime
        {
            get { return UnityHost.FrameStep; }
        }
    }

    public enum KeyCode
    {
        None = 0,
        Return = 13,
        Escape = 27,
        Space = 32,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z
    }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key)
        {
            return UnityHost.frameKeys.Contains(key);
        }
    }

    public struct Rect
    {
        /// <summary>
        /// The arguments are dropped and the struct keeps no fields, unlike Unity's Rect, which
        /// stores x, y, width and height. Nothing can read a position back from it.
        /// </summary>
        public Rect(float x, float y, float width, float height)
        {
        }
    }

    public static class GUI
    {
        /// <summary>
        /// The position is ignored. The method returns true only inside OnGUI and only for a label
        /// queued by UnityHost.ClickButton, and removing that click makes one click answer one
        /// Button call. Unity returns true when the mouse is released over the rect.
        /// </summary>
        public static bool Button(Rect position, string text)
        {
            return UnityHost.inOnGUI && UnityHost.frameClicks.Remove(text);
        }
    }

    public static class Debug
    {
        /// <summary>
        /// The context argument is ignored here, whereas Unity uses it to highlight the related
        /// object in the editor when the message is selected.
        /// </summary>
        public static void Log(object message, Object context = null)
        {
            Write("Log", message);
        }

        public static void LogWarning(object message)
        {
            Write("Warning", message);
        }

        public static void LogError(object message, Object context = null)
        {
            Write("Error", message);
        }

        public static void LogException(Exception exception)
        {
            Write("Error", exception);
        }

        private static void Write(string level, object message)
        {
            string line = "[" + level + "] " + (message ?? "Null");
            lock (UnityHost.Log)
            {
                UnityHost.Log.Add(line);
                Console.WriteLine(line);
            }
        }
    }

    // What the other stand-ins (vendor SDKs, device classes) were asked, for the host and tests to read.
    public static class CallRecord
    {
        public static List<string> Entries { get; } = new List<string>();

        public static void Add(string who, string method, params object[] args)
        {
            string line = who + "." + method + "(" + string.Join(", ", (args ?? new object[] { null }).Select(Format)) + ")";
            lock (Entries)
            {
                Entries.Add(line);
            }
            Debug.Log(line);
        }

        public static void Clear()
        {
            lock (Entries)
            {
                Entries.Clear();
            }
        }

        private static string Format(object value)
        {
            switch (value)
            {
                case null:
                    return "null";
                case string s:
                    return s;
                case bool b:
                    return b ? "true" : "false";
                case IDictionary dictionary:
                    List<string> pairs = new List<string>();
                    foreach (DictionaryEntry pair in dictionary)
                    {
                        pairs.Add(Format(pair.Key) + "=" + Format(pair.Value));
                    }
                    return "{" + string.Join(", ", pairs) + "}";
                case IEnumerable list:
                    return "[" + string.Join(", ", list.Cast<object>().Select(Format)) + "]";
                case Delegate del:
                    return del.GetType().Name;
                case IFormattable formattable:
                    return formattable.ToString(null, CultureInfo.InvariantCulture);
                default:
                    return value.ToString();
            }
        }
    }
}
