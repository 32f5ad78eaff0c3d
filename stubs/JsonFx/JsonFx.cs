// Stand-in for JsonFx (JsonFx.Json JsonReader/JsonWriter), handed on to Newtonsoft.Json: public fields and properties, enums as names.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace JsonFx.Json
{
    public class JsonReader
    {
        internal static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            DateParseHandling = DateParseHandling.None,
            Culture = CultureInfo.InvariantCulture,
            Converters = { new StringEnumConverter() },
        };

        public static T Deserialize<T>(string value)
        {
            return string.IsNullOrEmpty(value) ? default(T) : JsonConvert.DeserializeObject<T>(value, Settings);
        }

        public static object Deserialize(string value, System.Type type)
        {
            return string.IsNullOrEmpty(value) ? null : JsonConvert.DeserializeObject(value, type, Settings);
        }

        /// <summary>Untyped: objects become Dictionary&lt;string, object&gt;, arrays object[], numbers int/long/double.</summary>
        public static object Deserialize(string value)
        {
            if (string.IsNullOrEmpty(value)) return null;
            using (var reader = new JsonTextReader(new StringReader(value)) { DateParseHandling = DateParseHandling.None })
                return Plain(JToken.ReadFrom(reader));
        }

        static object Plain(JToken t)
        {
            switch (t.Type)
            {
                case JTokenType.Object: return ((JObject)t).Properties().ToDictionary(p => p.Name, p => Plain(p.Value));
                case JTokenType.Array: return t.Select(Plain).ToArray();
                case JTokenType.Integer:
                    var v = ((JValue)t).Value;
                    if (v is long l) return l >= int.MinValue && l <= int.MaxValue ? (object)(int)l : l;
                    return System.Convert.ToDouble(v, CultureInfo.InvariantCulture);
                case JTokenType.Float: return (double)t;
                case JTokenType.Boolean: return (bool)t;
                case JTokenType.String: return (string)t;
                default: return null;
            }
        }
    }

    public class JsonWriter
    {
        public static string Serialize(object value)
        {
            return JsonConvert.SerializeObject(value, JsonReader.Settings);
        }
    }
}
