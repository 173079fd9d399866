// Stand-in for the OL publisher-tracking plugin bridge: a desktop build links no device, it logs the calls as "[OL] ...".
using UnityEngine;

namespace ValnoVia.OL
{
	public static class OLAdapter
	{
		public static string puid;
		public static void Init() { Debug.Log("[OL] Init " + puid); }
		public static void LinkDevice() { Debug.Log("[OL] LinkDevice " + puid); }
	}
}
