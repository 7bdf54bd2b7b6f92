// Stand-in for the servers that are not here: the little JSON the stand-ins write and read,
// done with System.Text.Json.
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
        private static readonly JsonWriterOptions options = new JsonWriterOptions
        {
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };

        /// <summary>
        /// Writes dictionaries (in insertion order), lists, strings, numbers, bools and null.
        /// A float is always written with a decimal point ("25.0"), so JSON readers that tell
        /// integers from reals (LitJson) see a real.
        /// </summary>
        public static string Write(object value)
        {
            MemoryStream buffer = new MemoryStream();
            using (Utf8JsonWriter writer = new Utf8JsonWriter(buffer, options))
            {
                WriteValue(writer, value);
            }
            return Encoding.UTF8.GetString(buffer.ToArray());
        }

        private static void WriteValue(Utf8JsonWriter writer, object value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
            }
            else if (value is string)
            {
                writer.WriteStringValue((string)value);
            }
            else if (value is bool)
            {
                writer.WriteBooleanValue((bool)value);
            }
            else if (value is float || value is double)
            {
                string text = Convert.ToDouble(value, CultureInfo.InvariantCulture).ToString("R", CultureInfo.InvariantCulture);
                if (text.IndexOf('.') < 0 && text.IndexOf('E') < 0)
                {
                    text += ".0";
                }
                writer.WriteRawValue(text);
            }
            else if (value is int || value is long)
            {
                writer.WriteNumberValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
            }
            else if (value is IDictionary)
            {
                writer.WriteStartObject();
                foreach (DictionaryEntry entry in (IDictionary)value)
                {
                    writer.WritePropertyName((string)entry.Key);
                    WriteValue(writer, entry.Value);
                }
                writer.WriteEndObject();
            }
            else if (value is IEnumerable)
            {
                writer.WriteStartArray();
                foreach (object item in (IEnumerable)value)
                {
                    WriteValue(writer, item);
                }
                writer.WriteEndArray();
            }
            else
            {
                writer.WriteStringValue(Convert.ToString(value, CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Reads a JSON object into its top-level values as text: strings as they are, numbers
        /// and everything else as their JSON text. Null when the text is not a JSON object.
        /// </summary>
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
                    if (document.RootElement.ValueKind != JsonValueKind.Object)
                    {
                        return null;
                    }
                    foreach (JsonProperty property in document.RootElement.EnumerateObject())
                    {
                        JsonValueKind kind = property.Value.ValueKind;
                        values[property.Name] = kind == JsonValueKind.String ? property.Value.GetString()
                            : kind == JsonValueKind.Null ? null
                            : property.Value.GetRawText();
                    }
                }
            }
            catch (JsonException)
            {
                return null;
            }
            return values;
        }
    }
}
