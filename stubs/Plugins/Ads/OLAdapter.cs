// Stand-in for the OL publisher-tracking plugin bridge: a desktop build links no device.
namespace ValnoVia.OL
{
	public static class OLAdapter
	{
		public static string puid;
		public static void Init() { }
		public static void LinkDevice() { }
	}
}
