// Stand-in for the Unity engine (not rebuilt): the application and device facts, PlayerPrefs in
// memory, Random, and Resources loaded from the Resources folders copied to the output.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.Json;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        WindowsEditor = 1,
        IPhonePlayer = 2,
        Android = 3
    }

    public static class Application
    {
        private static string dataPath;

        /// <summary>
        /// Unity reports the platform the game actually runs on and does not let code set it, but
        /// this stub lets it be set.
        /// </summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.WindowsEditor;

        public static string version { get; } = "1.0.0";

        public static string bundleIdentifier { get; } = "com.dalnerio.game";

        /// <summary>
        /// Unity keeps one folder per application that lasts across runs, but this stub makes a new
        /// temporary folder for each process ID, so files written in one run are not there in the
        /// next.
        /// </summary>
        public static string persistentDataPath
        {
            get
            {
                if (dataPath == null)
                {
                    dataPath = Path.Combine(Path.GetTempPath(), "UnityStandIn", Environment.ProcessId.ToString());
                    Directory.CreateDirectory(dataPath);
                }
                return dataPath;
            }
        }

        // A blank 1x1 PNG: there is no renderer.
        public static void CaptureScreenshot(string filename)
        {
            File.WriteAllBytes(Path.Combine(persistentDataPath, filename), Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGP4//8/AAX+Av4N70a4AAAAAElFTkSuQmCC"));
        }
    }

    public static class SystemInfo
    {
        public static string deviceModel
        {
            get
            {
                const string dmi = "/sys/devices/virtual/dmi/id/product_name";
                string product = File.Exists(dmi) ? File.ReadAllText(dmi).Trim() : "";
                return product.Length > 0 ? product : Environment.MachineName;
            }
        }

        public static string operatingSystem
        {
            get { return RuntimeInformation.OSDescription; }
        }
    }

    public struct NetworkPlayer
    {
        public string ipAddress { get; internal set; }
    }

    public static class Network
    {
        public static NetworkPlayer player
        {
            get
            {
                foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (nic.OperationalStatus == OperationalStatus.Up && nic.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    {
                        foreach (UnicastIPAddressInformation unicast in nic.GetIPProperties().UnicastAddresses)
                        {
                            if (unicast.Address.AddressFamily == AddressFamily.InterNetwork)
                            {
                                return new NetworkPlayer { ipAddress = unicast.Address.ToString() };
                            }
                        }
                    }
                }
                return new NetworkPlayer { ipAddress = "127.0.0.1" };
            }
        }
    }

    /// <summary>
    /// Values live only in this dictionary and are gone when the process ends, unlike Unity, which
    /// writes PlayerPrefs to disk. This stub also has no Save method.
    /// </summary>
    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static void SetString(string key, string value)
        {
            values[key] = value;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return values.TryGetValue(key, out object value) && value is string s ? s : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            values[key] = value;
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return values.TryGetValue(key, out object value) && value is int i ? i : defaultValue;
        }

        public static bool HasKey(string key)
        {
            return values.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            values.Remove(key);
        }

        public static void DeleteAll()
        {
            values.Clear();
        }
    }

    public static class Random
    {
        public static int Range(int min, int max)
        {
            return max <= min ? min : System.Random.Shared.Next(min, max);
        }
    }

    public class TextAsset : Object
    {
        public TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; }
    }

    // A .asset file is JSON {"type": "Full.Type.Name", "fields": {...}} and loads as that ScriptableObject.
    public static class Resources
    {
        private static Dictionary<string, string> index;
        private static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        public static Object Load(string path)
        {
            string file = Locate(path);
            if (file == null)
            {
                return null;
            }
            if (loaded.TryGetValue(file, out Object cached) && cached)
            {
                return cached;
            }
            Object asset = file.EndsWith(".asset") ? LoadAsset(file) : new TextAsset(File.ReadAllText(file));
            if (asset is null)
            {
                return null;
            }
            asset.name = Path.GetFileNameWithoutExtension(file);
            loaded[file] = asset;
            return asset;
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            List<Object> found = new List<Object>();
            foreach (GameObject go in UnityHost.objects)
            {
                found.Add(go);
                found.AddRange(go.components);
            }
            found.AddRange(loaded.Values);
            return found.FindAll(obj => obj is T && obj).ConvertAll(obj => (T)obj).ToArray();
        }

        internal static void ClearCache()
        {
            loaded.Clear();
        }

        private static string Locate(string name)
        {
            if (index == null)
            {
                index = new Dictionary<string, string>();
                foreach (string folder in Directory.EnumerateDirectories(AppContext.BaseDirectory, "Resources", SearchOption.AllDirectories))
                {
                    foreach (string file in Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories))
                    {
                        string relative = Path.GetRelativePath(folder, file).Replace(Path.DirectorySeparatorChar, '/');
                        index.TryAdd(relative.Substring(0, relative.Length - Path.GetExtension(relative).Length), file);
                    }
                }
            }
            index.TryGetValue(name.Replace('\\', '/').Trim('/'), out string path);
            return path;
        }

        private static Object LoadAsset(string file)
        {
            try
            {
                using (JsonDocument document = JsonDocument.Parse(File.ReadAllText(file)))
                {
                    JsonElement root = document.RootElement;
                    Type type = FindType(root.GetProperty("type").GetString());
                    ScriptableObject asset = ScriptableObject.CreateInstance(type);
                    foreach (JsonProperty property in root.GetProperty("fields").EnumerateObject())
                    {
                        FieldInfo field = type.GetField(property.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                        field.SetValue(asset, property.Value.Deserialize(field.FieldType));
                    }
                    return asset;
                }
            }
            catch (Exception e)
            {
                Debug.LogError("Resources: cannot read " + file + ": " + e.Message);
                return null;
            }
        }

        internal static Type FindType(string fullName)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type type = assembly.GetType(fullName);
                if (type != null)
                {
                    return type;
                }
            }
            return null;
        }
    }
}
