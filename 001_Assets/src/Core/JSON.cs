/*
 * Provides thin Newtonsoft.Json wrappers for parsing text to a token tree or a typed object, and
 * for serializing.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ZENLANIX
{
    public class JSON
    {
        protected JSON() { }

        public static JToken ParseObject(string json)
        {
            // Null or empty text returns null rather than letting JToken.Parse throw.
            return string.IsNullOrEmpty(json) ? null : JToken.Parse(json);
        }

        public static T ParseObject<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        public static string SerializeObject(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }
    }
}
