// Stand-in for JsonFx.Json 1.x (JsonReader), handing on to Newtonsoft.Json. As JsonFx 1.x does, an untyped target
// (object, object[], Dictionary<string, object>) gets plain values: objects become Dictionary<string, object>, arrays object[].
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace JsonFx.Json
{
	public class JsonReader
	{
		public static T Deserialize<T>(string json)
		{
			JToken token = JToken.Parse(json);
			object plain = ToPlain(token);
			if (plain is T) return (T)plain;
			return token.ToObject<T>();
		}

		static object ToPlain(JToken t)
		{
			switch (t.Type) {
			case JTokenType.Object:
				return ((JObject)t).Properties().ToDictionary(p => p.Name, p => ToPlain(p.Value));
			case JTokenType.Array:
				return t.Select(ToPlain).ToArray();
			default:
				return ((JValue)t).Value;
			}
		}
	}
}
