// Stand-in for JsonFx.Json 1.x (JsonWriter), handing on to Newtonsoft.Json.
namespace JsonFx.Json
{
	public class JsonWriter
	{
		public static string Serialize(object value)
		{
			return Newtonsoft.Json.JsonConvert.SerializeObject(value);
		}
	}
}
