// Stand-in for the ValnoVia ads/analytics plugin (MAT, Facebook ads, NewRelic, Nanigans, Chartboost, app rating,
// UserVoice): a desktop build has none of these services, so each call is only logged as "[KADS] ...".
using UnityEngine;

namespace ValnoVia.ADS
{
	public static class KADS
	{
		public static void InitMAT() { Debug.Log("[KADS] InitMAT"); }
		public static void InitFacebook() { Debug.Log("[KADS] InitFacebook"); }
		public static void InitGoolgeService() { Debug.Log("[KADS] InitGoolgeService"); }
		public static void StartNewRelic() { Debug.Log("[KADS] StartNewRelic"); }
		public static void Chartboost() { Debug.Log("[KADS] Chartboost"); }
		public static void TrackNanigansEvent(string naid, string type, string name, string extra) { Debug.Log("[KADS] Nanigans " + naid + " " + type + " " + name); }
		public static void OpenAppRating(bool force) { Debug.Log("[KADS] OpenAppRating"); }
		public static void OpenUserVoice(int uid, string name) { Debug.Log("[KADS] OpenUserVoice " + uid + " " + name); }
	}
}
