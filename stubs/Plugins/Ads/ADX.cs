// Stand-in for the AdX ad-tracking plugin bridge: a desktop build reports nothing.
namespace ValnoVia.Adx
{
	public static class ADX
	{
		public static void reportAppOpen() { }
		public static void SendAdXEvent(string name, string data, string currency) { }
	}
}
