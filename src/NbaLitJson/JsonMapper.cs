global using JsonData = LitJson.JsonData;

namespace NbaLitJson
{
    /// <summary>
    /// The game's JSON entry over the LitJson package; JsonData is LitJson's own data type.
    /// </summary>
    public class JsonMapper
    {
        private static readonly JsonMapper instance = new JsonMapper();

        public static JsonMapper Instance
        {
            get { return instance; }
        }

        public JsonData ToObject(string json)
        {
            return LitJson.JsonMapper.ToObject(json);
        }

        public T ToObject<T>(string json)
        {
            return LitJson.JsonMapper.ToObject<T>(json);
        }

        public string ToJson(object obj)
        {
            return LitJson.JsonMapper.ToJson(obj);
        }
    }

    public static class JsonDataExtensions
    {
        /// <summary>
        /// The value under key converted to T, or defaultValue when there is no such key or it is null.
        /// </summary>
        public static T TryGet<T>(this JsonData data, string key, T defaultValue)
        {
            if (data == null || !data.IsObject || !data.ContainsKey(key) || data[key] == null)
            {
                return defaultValue;
            }
            JsonData value = data[key];
            if (typeof(T) == typeof(JsonData))
            {
                return (T)(object)value;
            }
            if (typeof(T) == typeof(string))
            {
                return (T)(object)(value.IsString ? (string)value : value.ToJson());
            }
            return (T)System.Convert.ChangeType(value.ToString(), typeof(T), System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
