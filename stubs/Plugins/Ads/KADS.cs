// Stand-in for the ValnoVia ads/analytics plugin (MAT, Facebook ads, NewRelic, Nanigans, Chartboost, app rating,
// UserVoice): a desktop build has none of these services, so the calls do nothing.
namespace ValnoVia.ADS
{
	public static class KADS
	{
		public static void InitMAT() { }
		public static void InitFacebook() { }
		public static void InitGoolgeService() { }
		public static void StartNewRelic() { }
		public static void Chartboost() { }
		public static void TrackNanigansEvent(string naid, string type, string name, string extra) { }
		public static void OpenAppRating(bool force) { }
		public static void OpenUserVoice(int uid, string name) { }
	}
}
