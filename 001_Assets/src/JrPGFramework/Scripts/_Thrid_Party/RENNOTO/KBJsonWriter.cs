/*
 * Serializes any object to indented JSON text with Newtonsoft.Json.
 */
namespace RENNOTO
{
	public static class KBJsonWriter
	{
		public static string PrettyFormat(object o)
		{
			return Newtonsoft.Json.JsonConvert.SerializeObject(o, Newtonsoft.Json.Formatting.Indented);
		}
	}
}
