// Stand-in for the AdX ad-tracking plugin bridge: a desktop build sends nothing, it logs each event as "[ADX] ...".
using UnityEngine;

namespace ValnoVia.Adx
{
	public static class ADX
	{
		public static void reportAppOpen() { Debug.Log("[ADX] reportAppOpen"); }
		public static void SendAdXEvent(string name, string data, string currency) { Debug.Log("[ADX] " + name + " " + data + " " + currency); }
	}
}
