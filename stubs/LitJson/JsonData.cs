// Stand-in for LitJson.JsonData, JsonType and IJsonWrapper: a JSON value (object, array, string, number, bool or
// null) with LitJson's members that the game uses; it wraps a Newtonsoft.Json token.
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace LitJson
{
    public enum JsonType { None, Object, Array, String, Int, Long, Double, Boolean }

    public interface IJsonWrapper
    {
    }

    public class JsonData : IJsonWrapper, IEquatable<JsonData>
    {
        internal readonly JToken token;

        internal JsonData(JToken token) { this.token = token ?? JValue.CreateNull(); }

        public bool IsObject => token.Type == JTokenType.Object;
        public bool IsArray => token.Type == JTokenType.Array;
        public bool IsString => token.Type == JTokenType.String;
        public bool IsBoolean => token.Type == JTokenType.Boolean;
        public bool IsDouble => token.Type == JTokenType.Float;
        public bool IsLong => token.Type == JTokenType.Integer && ((long)token < int.MinValue || (long)token > int.MaxValue);
        public bool IsInt => token.Type == JTokenType.Integer && !IsLong;

        public JsonType GetJsonType() =>
            IsObject ? JsonType.Object : IsArray ? JsonType.Array : IsString ? JsonType.String : IsInt ? JsonType.Int :
            IsLong ? JsonType.Long : IsDouble ? JsonType.Double : IsBoolean ? JsonType.Boolean : JsonType.None;

        public int Count => token is JContainer c ? c.Count : 0;

        public ICollection<string> Keys
        {
            get
            {
                var keys = new List<string>();
                if (token is JObject o) foreach (var p in o.Properties()) keys.Add(p.Name);
                return keys;
            }
        }

        /// <summary>
        /// On an array or a scalar this gives false here, where LitJson throws
        /// InvalidOperationException.
        /// </summary>
        public bool ContainsKey(string key) => token is JObject o && o.ContainsKey(key);

        // A missing key reads as null.
        public JsonData this[string prop_name]
        {
            // Here a missing key gives null, where LitJson throws KeyNotFoundException.
            get => token is JObject o && o.TryGetValue(prop_name, out JToken v) ? new JsonData(v) : null;
            set => ((JObject)token)[prop_name] = value?.token;
        }

        public JsonData this[int index]
        {
            get => new JsonData(((JArray)token)[index]);
            set => ((JArray)token)[index] = value?.token;
        }

        public string ToJson() => token.ToString(Newtonsoft.Json.Formatting.None);

        public override string ToString() =>
            token is JValue v && v.Value != null ? Convert.ToString(v.Value, CultureInfo.InvariantCulture) :
            IsObject ? "JsonData object" : IsArray ? "JsonData array" : "";

        public bool Equals(JsonData x) => x != null && JToken.DeepEquals(token, x.token);

        /// <summary>
        /// A number or bool converts to its text here, where LitJson throws InvalidCastException
        /// for anything but a string.
        /// </summary>
        public static explicit operator string(JsonData data) => data == null || data.token.Type == JTokenType.Null ? null : (string)data.token;
        public static explicit operator bool(JsonData data) => (bool)data.token;
        public static explicit operator int(JsonData data) => (int)data.token;
        public static explicit operator long(JsonData data) => (long)data.token;
        public static explicit operator double(JsonData data) => (double)data.token;
    }
}
