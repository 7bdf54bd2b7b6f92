// Stand-in for the Unity engine (not rebuilt): the application and device facts, PlayerPrefs in
// memory, Random, and Resources loaded from the Resources folders copied to the output.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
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

        /// <summary>WindowsEditor unless the host sets another.</summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.WindowsEditor;

        public static string version { get; set; } = "1.0.0";

        public static string bundleIdentifier { get; set; } = "com.dalnerio.game";

        /// <summary>A folder of this process under the temp folder, created on first use.</summary>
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

        /// <summary>Writes a blank 1x1 white PNG at persistentDataPath/filename (there is no renderer).</summary>
        public static void CaptureScreenshot(string filename)
        {
            string path = Path.Combine(persistentDataPath, filename);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGP4//8/AAX+Av4N70a4AAAAAElFTkSuQmCC"));
        }
    }

    public static class SystemInfo
    {
        public static string deviceModel
        {
            get
            {
                try
                {
                    const string dmi = "/sys/devices/virtual/dmi/id/product_name";
                    if (File.Exists(dmi))
                    {
                        string product = File.ReadAllText(dmi).Trim();
                        if (product.Length > 0)
                        {
                            return product;
                        }
                    }
                }
                catch (Exception)
                {
                }
                return Environment.MachineName;
            }
        }

        public static string operatingSystem
        {
            get { return RuntimeInformation.OSDescription; }
        }
    }

    public struct NetworkPlayer
    {
        private readonly string address;

        internal NetworkPlayer(string address)
        {
            this.address = address;
        }

        public string ipAddress
        {
            get { return address; }
        }
    }

    public static class Network
    {
        /// <summary>The machine's first IPv4 address on an interface that is up (loopback if none other).</summary>
        public static NetworkPlayer player
        {
            get
            {
                string found = null;
                try
                {
                    foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
                    {
                        if (nic.OperationalStatus != OperationalStatus.Up && nic.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                        {
                            continue;
                        }
                        foreach (UnicastIPAddressInformation unicast in nic.GetIPProperties().UnicastAddresses)
                        {
                            if (unicast.Address.AddressFamily != AddressFamily.InterNetwork)
                            {
                                continue;
                            }
                            if (nic.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                            {
                                return new NetworkPlayer(unicast.Address.ToString());
                            }
                            found = found ?? unicast.Address.ToString();
                        }
                    }
                }
                catch (Exception)
                {
                }
                return new NetworkPlayer(found ?? "127.0.0.1");
            }
        }
    }

    /// <summary>In memory only; UnityHost.Reset empties it.</summary>
    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static void SetString(string key, string value)
        {
            values[key] = value;
        }

        public static string GetString(string key)
        {
            return GetString(key, "");
        }

        public static string GetString(string key, string defaultValue)
        {
            return values.TryGetValue(key, out object value) && value is string s ? s : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            values[key] = value;
        }

        public static int GetInt(string key)
        {
            return GetInt(key, 0);
        }

        public static int GetInt(string key, int defaultValue)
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

        public static void Save()
        {
        }
    }

    public static class Random
    {
        /// <summary>max is exclusive.</summary>
        public static int Range(int min, int max)
        {
            return max <= min ? min : System.Random.Shared.Next(min, max);
        }

        /// <summary>max is inclusive.</summary>
        public static float Range(float min, float max)
        {
            return min + (float)System.Random.Shared.NextDouble() * (max - min);
        }
    }

    public class TextAsset : Object
    {
        private readonly byte[] data;

        public TextAsset(byte[] data)
        {
            this.data = data;
        }

        public byte[] bytes
        {
            get { return data; }
        }

        public string text
        {
            get { return new UTF8Encoding(false).GetString(data).TrimStart('\uFEFF'); }
        }

        public override string ToString()
        {
            return text;
        }
    }

    /// <summary>
    /// Loads the files under every folder named Resources below AppContext.BaseDirectory. A name is
    /// the path below that folder without extension, or just the file name without extension.
    /// A .asset file is JSON {"type": "Full.Type.Name", "fields": {...}} and loads as that
    /// ScriptableObject; any other file loads as a TextAsset.
    /// </summary>
    public static class Resources
    {
        private static List<(string key, string path)> index;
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
            Object asset = file.EndsWith(".asset", StringComparison.OrdinalIgnoreCase) ? LoadAsset(file) : new TextAsset(File.ReadAllBytes(file));
            if (asset is null)
            {
                return null;
            }
            asset.name = Path.GetFileNameWithoutExtension(file);
            loaded[file] = asset;
            return asset;
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path) as T;
        }

        /// <summary>Every live object of that type: GameObjects and components, active or not, and loaded assets.</summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            List<T> found = new List<T>();
            foreach (GameObject go in UnityHost.AllObjects())
            {
                if (go is T asT)
                {
                    found.Add(asT);
                }
                foreach (Component component in go.components)
                {
                    if (component is T match && !component.destroyed)
                    {
                        found.Add(match);
                    }
                }
            }
            foreach (Object asset in loaded.Values)
            {
                if (asset is T match && asset)
                {
                    found.Add(match);
                }
            }
            return found.ToArray();
        }

        internal static void ClearCache()
        {
            loaded.Clear();
            index = null;
        }

        private static string Locate(string name)
        {
            if (index == null)
            {
                index = new List<(string, string)>();
                string root = AppContext.BaseDirectory;
                foreach (string folder in Directory.EnumerateDirectories(root, "Resources", SearchOption.AllDirectories))
                {
                    foreach (string file in Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories))
                    {
                        if (file.EndsWith(".meta", StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }
                        string relative = Path.GetRelativePath(folder, file).Replace(Path.DirectorySeparatorChar, '/');
                        string key = relative.Substring(0, relative.Length - Path.GetExtension(relative).Length);
                        index.Add((key, file));
                    }
                }
            }
            string wanted = name.Replace('\\', '/').Trim('/');
            foreach ((string key, string path) in index)
            {
                if (key == wanted)
                {
                    return path;
                }
            }
            foreach ((string key, string path) in index)
            {
                if (Path.GetFileNameWithoutExtension(path) == wanted)
                {
                    return path;
                }
            }
            return null;
        }

        private static Object LoadAsset(string file)
        {
            try
            {
                using (JsonDocument document = JsonDocument.Parse(File.ReadAllText(file)))
                {
                    JsonElement root = document.RootElement;
                    string typeName = root.GetProperty("type").GetString();
                    Type type = FindType(typeName);
                    if (type == null || !typeof(ScriptableObject).IsAssignableFrom(type))
                    {
                        Debug.LogError("Resources: no ScriptableObject type '" + typeName + "' for " + file);
                        return null;
                    }
                    ScriptableObject asset = ScriptableObject.CreateInstance(type);
                    if (root.TryGetProperty("fields", out JsonElement fields))
                    {
                        foreach (JsonProperty property in fields.EnumerateObject())
                        {
                            FieldInfo field = type.GetField(property.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                            if (field == null)
                            {
                                Debug.LogWarning("Resources: " + type.Name + " has no field '" + property.Name + "' (" + file + ")");
                                continue;
                            }
                            field.SetValue(asset, property.Value.Deserialize(field.FieldType));
                        }
                    }
                    return asset;
                }
            }
            catch (Exception e) when (e is JsonException || e is InvalidOperationException || e is KeyNotFoundException || e is NotSupportedException)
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
            Assembly entry = Assembly.GetEntryAssembly();
            if (entry != null)
            {
                foreach (AssemblyName reference in entry.GetReferencedAssemblies())
                {
                    try
                    {
                        Type type = Assembly.Load(reference).GetType(fullName);
                        if (type != null)
                        {
                            return type;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return null;
        }
    }
}
