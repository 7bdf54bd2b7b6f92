// Stand-in for the servers that are not here: the little JSON the stand-ins write and read.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace Servers
{
    internal static class Json
    {
        // A float always has a decimal point ("25.0"), so LitJson reads a real.
        public static string Write(object value)
        {
            MemoryStream buffer = new MemoryStream();
            using (Utf8JsonWriter writer = new Utf8JsonWriter(buffer, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
            {
                WriteValue(writer, value);
            }
            return Encoding.UTF8.GetString(buffer.ToArray());
        }

        private static void WriteValue(Utf8JsonWriter writer, object value)
        {
            switch (value)
            {
                case null:
                    writer.WriteNullValue();
                    break;
                case string text:
                    writer.WriteStringValue(text);
                    break;
                case bool flag:
                    writer.WriteBooleanValue(flag);
                    break;
                case float or double:
                    string real = Convert.ToDouble(value).ToString("R", CultureInfo.InvariantCulture);
                    writer.WriteRawValue(real.Contains('.') || real.Contains('E') ? real : real + ".0");
                    break;
                case int or long:
                    writer.WriteNumberValue(Convert.ToInt64(value));
                    break;
                case IDictionary dictionary:
                    writer.WriteStartObject();
                    foreach (DictionaryEntry entry in dictionary)
                    {
                        writer.WritePropertyName((string)entry.Key);
                        WriteValue(writer, entry.Value);
                    }
                    writer.WriteEndObject();
                    break;
                case IEnumerable list:
                    writer.WriteStartArray();
                    foreach (object item in list)
                    {
                        WriteValue(writer, item);
                    }
                    writer.WriteEndArray();
                    break;
                default:
                    // Any other type, such as a decimal, is written as a JSON string of its
                    // invariant text, where System.Text.Json's serializer would write a decimal as
                    // a number.
                    writer.WriteStringValue(Convert.ToString(value, CultureInfo.InvariantCulture));
                    break;
            }
        }

        // Top-level values as text: strings as they are, the rest as JSON; null when not an object.
        public static Dictionary<string, string> ReadObject(string text)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            if (string.IsNullOrWhiteSpace(text))
            {
                return values;
            }
            try
            {
                using (JsonDocument document = JsonDocument.Parse(text))
                {
                    foreach (JsonProperty property in document.RootElement.EnumerateObject())
                    {
                        JsonValueKind kind = property.Value.ValueKind;
                        values[property.Name] = kind == JsonValueKind.String ? property.Value.GetString()
                            : kind == JsonValueKind.Null ? null
                            : property.Value.GetRawText();
                    }
                }
            }
            catch (Exception e) when (e is JsonException || e is InvalidOperationException)
            {
                return null;
            }
            return values;
        }
    }
}
