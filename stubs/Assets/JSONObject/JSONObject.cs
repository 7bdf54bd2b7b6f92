// Replacement for the JSONObject script that the DalneRio SDK was shipped with (not rebuilt): a
// JSON tree with the members SWHelper.cs, SWAccessManager.cs and SWXSellManager.cs use. Parsing
// and printing are handed on to System.Text.Json. Text that is not JSON gives a NULL object.
// An object keeps its keys and values in the parallel lists keys and list; an array keeps its
// items in list. keys is empty for anything but an object; list is null for a non-container.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

public class JSONObject
{
    public enum Type
    {
        NULL,
        STRING,
        NUMBER,
        OBJECT,
        ARRAY,
        BOOL
    }

    public Type type = Type.NULL;
    public List<JSONObject> list;
    public List<string> keys = new List<string>();
    public string str;
    public float f;
    public bool b;

    public JSONObject()
    {
        MakeObject();
    }

    public JSONObject(float f)
    {
        type = Type.NUMBER;
        this.f = f;
    }

    public JSONObject(string str)
    {
        if (string.IsNullOrEmpty(str))
        {
            return;
        }
        try
        {
            using (JsonDocument doc = JsonDocument.Parse(str))
            {
                Load(doc.RootElement);
            }
        }
        catch (JsonException)
        {
        }
    }

    private JSONObject(JsonElement element)
    {
        Load(element);
    }

    public bool IsNull
    {
        get { return type == Type.NULL; }
    }

    public JSONObject this[string index]
    {
        get
        {
            int i = type == Type.OBJECT ? keys.IndexOf(index) : -1;
            return i >= 0 ? list[i] : null;
        }
    }

    public static implicit operator bool(JSONObject o)
    {
        return (object)o != null && o.type != Type.NULL;
    }

    public void SetField(string name, int val)
    {
        if (type != Type.OBJECT)
        {
            MakeObject();
        }
        int i = keys.IndexOf(name);
        if (i >= 0)
        {
            list[i] = new JSONObject(val);
        }
        else
        {
            keys.Add(name);
            list.Add(new JSONObject(val));
        }
    }

    public string Print()
    {
        JsonWriterOptions options = new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        using (MemoryStream stream = new MemoryStream())
        {
            using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, options))
            {
                Write(writer);
            }
            return Encoding.UTF8.GetString(stream.ToArray());
        }
    }

    private void MakeObject()
    {
        type = Type.OBJECT;
        keys = new List<string>();
        list = new List<JSONObject>();
    }

    private void Load(JsonElement element)
    {
        switch (element.ValueKind)
        {
            case JsonValueKind.Object:
                MakeObject();
                foreach (JsonProperty property in element.EnumerateObject())
                {
                    keys.Add(property.Name);
                    list.Add(new JSONObject(property.Value));
                }
                break;
            case JsonValueKind.Array:
                type = Type.ARRAY;
                list = new List<JSONObject>();
                foreach (JsonElement item in element.EnumerateArray())
                {
                    list.Add(new JSONObject(item));
                }
                break;
            case JsonValueKind.String:
                type = Type.STRING;
                str = element.GetString();
                break;
            case JsonValueKind.Number:
                type = Type.NUMBER;
                f = float.Parse(element.GetRawText(), NumberStyles.Float, CultureInfo.InvariantCulture);
                break;
            case JsonValueKind.True:
            case JsonValueKind.False:
                type = Type.BOOL;
                b = element.ValueKind == JsonValueKind.True;
                break;
            default:
                type = Type.NULL;
                break;
        }
    }

    private void Write(Utf8JsonWriter writer)
    {
        switch (type)
        {
            case Type.OBJECT:
                writer.WriteStartObject();
                for (int i = 0; i < keys.Count; i++)
                {
                    writer.WritePropertyName(keys[i]);
                    WriteItem(writer, list[i]);
                }
                writer.WriteEndObject();
                break;
            case Type.ARRAY:
                writer.WriteStartArray();
                foreach (JSONObject item in list)
                {
                    WriteItem(writer, item);
                }
                writer.WriteEndArray();
                break;
            case Type.STRING:
                writer.WriteStringValue(str);
                break;
            case Type.NUMBER:
                if (float.IsFinite(f))
                {
                    writer.WriteNumberValue(f);
                }
                else
                {
                    writer.WriteNullValue();
                }
                break;
            case Type.BOOL:
                writer.WriteBooleanValue(b);
                break;
            default:
                writer.WriteNullValue();
                break;
        }
    }

    private static void WriteItem(Utf8JsonWriter writer, JSONObject item)
    {
        if (item == null)
        {
            writer.WriteNullValue();
        }
        else
        {
            item.Write(writer);
        }
    }
}
