// Stand-in for LitJson.JsonMapper, JsonReader and JsonWriter: JsonMapper hands reading on to Newtonsoft.Json
// (JsonData values included); JsonReader and JsonWriter hold nothing (the game names JsonWriter in its exporter
// delegates only).
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LitJson
{
    public class JsonMapper
    {
        private static readonly JsonConverter[] Converters = { new JsonDataConverter() };

        public static JsonData ToObject(string json) => new JsonData(JToken.Parse(json));
        public static T ToObject<T>(string json) => JsonConvert.DeserializeObject<T>(json, Converters);

        private class JsonDataConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType) => objectType == typeof(JsonData);
            public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) => new JsonData(JToken.Load(reader));
            public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, JsonSerializer serializer) => ((JsonData)value).token.WriteTo(writer);
        }
    }

    public class JsonReader
    {
    }

    /// <summary>
    /// Holds nothing, unlike LitJson's JsonWriter, which writes JSON text.
    /// </summary>
    public class JsonWriter
    {
    }
}
