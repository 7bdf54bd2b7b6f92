// Stand-in for the Unity engine (not rebuilt): the player loop as the host drives it (UnityHost),
// messages found by name, game time, key and OnGUI button input, the console (Debug) and a call
// recorder for the other stand-ins (CallRecord).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// The host's entry: runs frames, feeds input and application events, and clears the scene.
    /// Call it from one thread only; game code runs only inside these calls.
    /// </summary>
    public static class UnityHost
    {
        /// <summary>Game seconds per frame (Time.deltaTime).</summary>
        public const float FrameStep = 0.05f;

        /// <summary>HTTP requests (WWW) not answered yet.</summary>
        public static int RequestsInFlight
        {
            get { return WWW.InFlight; }
        }

        /// <summary>
        /// Real milliseconds a frame waits at its end while a WWW request is in flight; a finished
        /// request ends the wait early. Local replies so arrive within a few frames.
        /// </summary>
        public const int RequestWaitMs = 10;

        internal static int frame;
        internal static double gameTime;

        private static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<Object> pendingDestroy = new List<Object>();
        private static readonly HashSet<KeyCode> pendingKeys = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> frameKeys = new HashSet<KeyCode>();
        private static readonly List<string> pendingClicks = new List<string>();
        private static readonly List<string> frameClicks = new List<string>();
        private static bool inOnGUI;

        /// <summary>Every Debug line as printed: "[Log] ...", "[Warning] ..." or "[Error] ...".</summary>
        public static List<string> Log { get; } = new List<string>();

        /// <summary>
        /// One frame: time advances by FrameStep; pending Starts, Update, coroutines, OnGUI,
        /// end-of-frame coroutines, then the objects destroyed with Destroy go; then, while a WWW
        /// is in flight, a wait of at most RequestWaitMs real milliseconds.
        /// </summary>
        public static void RunFrame()
        {
            frame++;
            gameTime = frame * (double)FrameStep;
            frameKeys.Clear();
            frameKeys.UnionWith(pendingKeys);
            pendingKeys.Clear();
            frameClicks.Clear();
            frameClicks.AddRange(pendingClicks);
            pendingClicks.Clear();

            foreach (Component component in LiveComponents())
            {
                if (!component.destroyed && !component.started && component.awoken && Runs(component))
                {
                    component.started = true;
                    Messages.Send(component, "Start");
                }
            }
            foreach (Component component in LiveComponents())
            {
                if (!component.destroyed && component.started && Runs(component))
                {
                    Messages.Send(component, "Update");
                }
            }
            Scheduler.RunPhase(false);
            inOnGUI = true;
            try
            {
                foreach (Component component in LiveComponents())
                {
                    if (!component.destroyed && component.started && Runs(component))
                    {
                        Messages.Send(component, "OnGUI");
                    }
                }
            }
            finally
            {
                inOnGUI = false;
            }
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
            WWW.AwaitAny(RequestWaitMs);
        }

        /// <summary>Runs frames until the condition holds (checked before each frame) or the game time passes; returns the condition.</summary>
        public static bool RunUntil(Func<bool> condition, float gameSeconds)
        {
            double end = gameTime + gameSeconds;
            while (true)
            {
                if (condition())
                {
                    return true;
                }
                if (gameTime + 1e-6 >= end)
                {
                    return false;
                }
                RunFrame();
            }
        }

        public static void RunFor(float gameSeconds)
        {
            double end = gameTime + gameSeconds;
            while (gameTime + 1e-6 < end)
            {
                RunFrame();
            }
        }

        /// <summary>Input.GetKeyDown(key) is true during the next frame only.</summary>
        public static void PressKey(KeyCode key)
        {
            pendingKeys.Add(key);
        }

        /// <summary>GUI.Button with this label returns true once, in the next frame's OnGUI.</summary>
        public static void ClickButton(string label)
        {
            pendingClicks.Add(label);
        }

        /// <summary>OnApplicationPause(paused) to every component of the active objects.</summary>
        public static void Pause(bool paused)
        {
            Broadcast("OnApplicationPause", new object[] { paused });
        }

        /// <summary>OnApplicationQuit to every component of the active objects.</summary>
        public static void Quit()
        {
            Broadcast("OnApplicationQuit", new object[0]);
        }

        /// <summary>
        /// Destroys every object at once (OnDisable/OnDestroy run), then clears coroutines, time,
        /// pending input, PlayerPrefs, the Resources cache, CallRecord, Log and
        /// UnityPurchasing.ApprovePurchases. Application.platform is left as it is.
        /// </summary>
        public static void Reset()
        {
            foreach (GameObject go in objects.ToArray())
            {
                DestroyNow(go);
            }
            objects.Clear();
            pendingDestroy.Clear();
            Scheduler.Clear();
            frame = 0;
            gameTime = 0;
            pendingKeys.Clear();
            frameKeys.Clear();
            pendingClicks.Clear();
            frameClicks.Clear();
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

        internal static bool KeyDown(KeyCode key)
        {
            return frameKeys.Contains(key);
        }

        internal static bool TakeClick(string label)
        {
            return inOnGUI && frameClicks.Remove(label);
        }

        internal static void Register(GameObject go)
        {
            objects.Add(go);
        }

        internal static GameObject[] AllObjects()
        {
            return objects.FindAll(go => !go.destroyed).ToArray();
        }

        internal static GameObject FindObject(string name)
        {
            foreach (GameObject go in objects)
            {
                if (!go.destroyed && go.activeSelf && go.name == name)
                {
                    return go;
                }
            }
            return null;
        }

        internal static void QueueDestroy(Object obj)
        {
            if (Object.Alive(obj) && !pendingDestroy.Contains(obj))
            {
                pendingDestroy.Add(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (!Object.Alive(obj) || obj.dying)
            {
                return;
            }
            obj.dying = true;
            if (obj is GameObject go)
            {
                foreach (Component component in go.components.ToArray())
                {
                    DestroyComponent(component);
                }
                objects.Remove(go);
            }
            else if (obj is Component component)
            {
                DestroyComponent(component);
            }
            else
            {
                Messages.Send(obj, "OnDisable");
                Messages.Send(obj, "OnDestroy");
            }
            obj.destroyed = true;
        }

        private static void DestroyComponent(Component component)
        {
            if (component.destroyed)
            {
                return;
            }
            component.dying = true;
            Deactivate(component);
            if (component is MonoBehaviour behaviour)
            {
                Scheduler.StopOwner(behaviour);
            }
            if (component.awoken)
            {
                Messages.Send(component, "OnDestroy");
            }
            component.destroyed = true;
            component.gameObject.components.Remove(component);
        }

        /// <summary>The component's object became active or it was enabled: Awake the first time, then OnEnable.</summary>
        internal static void Activate(Component component)
        {
            if (!component.awoken)
            {
                component.awoken = true;
                Messages.Send(component, "Awake");
            }
            if (component is Behaviour behaviour && !behaviour.destroyed && behaviour.enabled && !behaviour.enableSent
                && behaviour.gameObject.activeSelf && !behaviour.gameObject.destroyed)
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
            return !(component.gameObject is null) && component.gameObject.activeSelf && !component.gameObject.destroyed
                && (!(component is Behaviour behaviour) || behaviour.enabled);
        }

        private static List<Component> LiveComponents()
        {
            List<Component> list = new List<Component>();
            foreach (GameObject go in objects.ToArray())
            {
                if (!go.destroyed && go.activeSelf)
                {
                    list.AddRange(go.components);
                }
            }
            return list;
        }

        private static void Broadcast(string message, object[] args)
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

    /// <summary>Messages found by name on the object's own classes (private included).</summary>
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
                        foreach (MethodInfo method in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        {
                            if (method.Name == name && !method.IsGenericMethodDefinition)
                            {
                                candidates.Add(method);
                            }
                        }
                    }
                    cache[(type, name)] = candidates;
                }
            }
            foreach (MethodInfo method in candidates)
            {
                ParameterInfo[] parameters = method.GetParameters();
                if (parameters.Length != args.Length)
                {
                    continue;
                }
                bool fits = true;
                for (int i = 0; i < args.Length && fits; i++)
                {
                    Type p = parameters[i].ParameterType;
                    fits = args[i] == null ? !p.IsValueType || Nullable.GetUnderlyingType(p) != null : p.IsInstanceOfType(args[i]);
                }
                if (fits)
                {
                    return method;
                }
            }
            return null;
        }

        internal static bool Send(Object target, string name, params object[] args)
        {
            MethodInfo method = Find(target.GetType(), name, args);
            if (method == null)
            {
                return false;
            }
            Invoke(target, method, args);
            return true;
        }

        /// <summary>An exception is logged, never thrown on; an IEnumerator result runs as a coroutine.</summary>
        internal static void Invoke(Object target, MethodInfo method, object[] args)
        {
            try
            {
                object result = method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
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
        /// <summary>A fixed step each frame (UnityHost.FrameStep).</summary>
        public static float deltaTime
        {
            get { return UnityHost.FrameStep; }
        }

        /// <summary>Game seconds since the start (or the last UnityHost.Reset).</summary>
        public static float time
        {
            get { return (float)UnityHost.gameTime; }
        }

        public static int frameCount
        {
            get { return UnityHost.frame; }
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
            return UnityHost.KeyDown(key);
        }
    }

    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public static class GUI
    {
        /// <summary>True in the OnGUI after UnityHost.ClickButton(text), once.</summary>
        public static bool Button(Rect position, string text)
        {
            return UnityHost.TakeClick(text);
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Write("Log", message);
        }

        public static void Log(object message, Object context)
        {
            Write("Log", message);
        }

        public static void LogWarning(object message)
        {
            Write("Warning", message);
        }

        public static void LogWarning(object message, Object context)
        {
            Write("Warning", message);
        }

        public static void LogError(object message)
        {
            Write("Error", message);
        }

        public static void LogError(object message, Object context)
        {
            Write("Error", message);
        }

        /// <summary>Logged as an error: type, message and stack.</summary>
        public static void LogException(Exception exception)
        {
            Write("Error", exception);
        }

        public static void LogException(Exception exception, Object context)
        {
            Write("Error", exception);
        }

        private static void Write(string level, object message)
        {
            string line = "[" + level + "] " + (message == null ? "Null" : message.ToString());
            lock (UnityHost.Log)
            {
                UnityHost.Log.Add(line);
                Console.WriteLine(line);
            }
        }
    }

    /// <summary>What the other stand-ins (vendor SDKs, device classes) were asked, for the host and tests to read.</summary>
    public static class CallRecord
    {
        /// <summary>Lines "who.method(arg1, arg2)".</summary>
        public static List<string> Entries { get; } = new List<string>();

        /// <summary>Stores and logs "who.method(args)": null as null, dictionaries as {k=v, ...}, lists as [a, b].</summary>
        public static void Add(string who, string method, params object[] args)
        {
            if (args == null)
            {
                args = new object[] { null };
            }
            StringBuilder entry = new StringBuilder();
            entry.Append(who).Append('.').Append(method).Append('(');
            for (int i = 0; i < args.Length; i++)
            {
                if (i > 0)
                {
                    entry.Append(", ");
                }
                Format(entry, args[i]);
            }
            entry.Append(')');
            string line = entry.ToString();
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

        private static void Format(StringBuilder text, object value)
        {
            if (value == null)
            {
                text.Append("null");
            }
            else if (value is string s)
            {
                text.Append(s);
            }
            else if (value is bool b)
            {
                text.Append(b ? "true" : "false");
            }
            else if (value is IDictionary dictionary)
            {
                text.Append('{');
                bool first = true;
                foreach (DictionaryEntry pair in dictionary)
                {
                    text.Append(first ? "" : ", ");
                    first = false;
                    Format(text, pair.Key);
                    text.Append('=');
                    Format(text, pair.Value);
                }
                text.Append('}');
            }
            else if (value is IEnumerable list)
            {
                text.Append('[');
                bool first = true;
                foreach (object item in list)
                {
                    text.Append(first ? "" : ", ");
                    first = false;
                    Format(text, item);
                }
                text.Append(']');
            }
            else if (value is Delegate del)
            {
                text.Append(del.GetType().Name);
            }
            else if (value is IFormattable formattable)
            {
                text.Append(formattable.ToString(null, CultureInfo.InvariantCulture));
            }
            else
            {
                text.Append(value);
            }
        }
    }
}
