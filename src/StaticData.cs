/*
 * Loads JSON text assets from Resources into static lookups for game data, manifest values and
 * localized texts. StaticDatar parses the StaticData asset into two StaticTable lookups, strings
 * by string key and payments by int key, and publishes them in G; GetSingle loads lazily on first
 * use. GameManifestFinal and Localization each parse their own asset into a string dictionary on
 * first access and keep it. Missing keys fall back to something: StaticDataMgr.GetStr and
 * Localization.Get return the key itself, and GameManifestFinal.Get returns the caller's default.
 */
using System.Collections.Generic;
using NbaLitJson;
using UnityEngine;

public class JDbase
{
    public string val;
}

public class JDpayment
{
    public string name;
    public string android_sku;
    public string ios_sku;
    public int rmb;
}

public class JDguideStep
{
    public int sdkstep;
}

/// <summary>
/// Rows by key; a missing row reads as null.
/// </summary>
public class StaticTable<TKey, TRow> where TRow : class
{
    private Dictionary<TKey, TRow> rows = new Dictionary<TKey, TRow>();

    public bool ContainsKey(TKey key)
    {
        return rows.ContainsKey(key);
    }

    /// <summary>
    /// Setting a key adds a row or replaces the existing one.
    /// </summary>
    public TRow this[TKey key]
    {
        get { return GetElement(key); }
        set { rows[key] = value; }
    }

    public TRow GetElement(TKey key)
    {
        TRow row;
        rows.TryGetValue(key, out row);
        return row;
    }
}

/// <summary>
/// The static data, loaded from the data file StaticData in Resources.
/// </summary>
public class StaticDatar
{
    private class DataFile
    {
        public Dictionary<string, JDbase> m_base;
        public Dictionary<string, JDpayment> m_payment;
    }

    /// <summary>
    /// G stays null until Load runs. Load swaps in a whole new instance, so references to an older
    /// StaticDatar keep the old tables.
    /// </summary>
    public static StaticDatar G;

    public StaticTable<string, JDbase> m_base_dic = new StaticTable<string, JDbase>();
    public StaticTable<int, JDpayment> m_payment_dic = new StaticTable<int, JDpayment>();

    public static StaticDatar GetSingle()
    {
        if (G == null)
        {
            Load();
        }
        return G;
    }

    public static void Load()
    {
        // When the resource is missing, the as cast yields null and text.text throws
        // NullReferenceException.
        TextAsset text = Resources.Load("StaticData") as TextAsset;
        DataFile file = JsonMapper.Instance.ToObject<DataFile>(text.text);
        StaticDatar data = new StaticDatar();
        foreach (KeyValuePair<string, JDbase> row in file.m_base)
        {
            data.m_base_dic[row.Key] = row.Value;
        }
        foreach (KeyValuePair<string, JDpayment> row in file.m_payment)
        {
            // Payment keys arrive as JSON property names, so they are parsed here; "1001" becomes
            // 1001. A non-numeric key throws FormatException.
            data.m_payment_dic[int.Parse(row.Key)] = row.Value;
        }
        // G is assigned only after both tables are filled, so a failed load leaves the previous G
        // (or null) in place, and GetSingle tries again on its next call.
        G = data;
    }
}

public class StaticDataMgr
{
    public static string GetStr(string key)
    {
        JDbase row = StaticDatar.GetSingle().m_base_dic.GetElement(key);
        // GetStr("title") with no "title" row returns "title"; a row whose val is null returns
        // null.
        return row != null ? row.val : key;
    }
}

/// <summary>
/// The game manifest (Resources/GameManifest): flow, force-normal-login, game-server, locale.
/// </summary>
public class GameManifestFinal
{
    private static Dictionary<string, string> values;

    public static string Get(string key, string defaultValue)
    {
        // Load is called on every Get but parses the asset only the first time.
        Load();
        string value;
        return values.TryGetValue(key, out value) ? value : defaultValue;
    }

    /// <summary>
    /// Overrides a manifest value, as a build's manifest would (the host's start arguments).
    /// </summary>
    public static void Set(string key, string value)
    {
        Load();
        // Only the cached dictionary changes; the asset is not rewritten. A Set before any Get
        // still loads the file first, so the override sits on top of the file's values.
        values[key] = value;
    }

    private static void Load()
    {
        if (values == null)
        {
            TextAsset text = Resources.Load("GameManifest") as TextAsset;
            values = JsonMapper.Instance.ToObject<Dictionary<string, string>>(text.text);
        }
    }
}

public class Config
{
    public static string curLocalName
    {
        // Read from the manifest on every access; "en" is used when the manifest has no locale
        // entry.
        get { return GameManifestFinal.Get("locale", "en"); }
    }
}

/// <summary>
/// Texts of the current locale by key or id (Resources/Localization_[locale]); an unknown key gives the key.
/// </summary>
public class Localization
{
    private static Dictionary<string, string> texts;

    public static string Get(string key)
    {
        if (texts == null)
        {
            // The locale is read only here, on the first Get. For example, locale "fr" loads
            // Localization_fr, and a later GameManifestFinal.Set("locale", ...) does not reload
            // the texts.
            TextAsset text = Resources.Load("Localization_" + Config.curLocalName) as TextAsset;
            texts = JsonMapper.Instance.ToObject<Dictionary<string, string>>(text.text);
        }
        string value;
        return texts.TryGetValue(key, out value) ? value : key;
    }

    public static string Get(int id)
    {
        // An id of 12 looks up the key "12" and, if that key is absent, returns "12".
        return Get(id.ToString());
    }
}
