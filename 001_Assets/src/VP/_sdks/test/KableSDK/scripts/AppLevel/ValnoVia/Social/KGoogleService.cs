// Stand-in for the ValnoVia Google Play games plugin: a desktop build has no Google sign-in, so sign-in is refused, the
// answer arriving a moment later as the native one does. Only a test's own call (testAccount = a name) makes sign-in
// succeed with that account. The games UI opened and the achievements and scores submitted are logged as "[GooglePlay] ...".
using UnityEngine;
using ValnoVia.Core;

namespace ValnoVia.Social
{
	public class KGoogleService
	{
		public static string testAccount;

		static KGoogleService _instance;
		IActionHandler handler;
		bool signedIn;

		public static KGoogleService getInstance()
		{
			if (_instance == null) _instance = new KGoogleService();
			return _instance;
		}

		public void setAcitionHandler(IActionHandler h)
		{
			handler = h;
		}

		// the connection is up at once, its result message comes a few frames later
		public void AuthehticatLocalUser()
		{
			bool ok = !string.IsNullOrEmpty(testAccount);
			signedIn = ok;
			Debug.Log("[GooglePlay] sign-in " + (ok ? testAccount : "not available"));
			ZENLANIX.Coroutines.SetTimeout(() => { if (handler != null) handler.handleAction("ac_login_result", ok, this); }, 200);
		}

		public bool IsSignInGameServices()
		{
			return signedIn && !string.IsNullOrEmpty(testAccount);
		}

		public string GetGoogleAccountName()
		{
			return IsSignInGameServices() ? testAccount : string.Empty;
		}

		public void LookUpQuest()
		{
		}

		public void QuaryAvailableQuests()
		{
		}

		public void ShowAchievements()
		{
			Debug.Log("[GooglePlay] ShowAchievements");
		}

		public void ShowLeaderboard()
		{
			Debug.Log("[GooglePlay] ShowLeaderboard");
		}

		public void SubmitScore(string categoryID, long score)
		{
			Debug.Log("[GooglePlay] SubmitScore " + categoryID + " " + score);
		}

		public void UnlockAchievement(string achievmentId)
		{
			Debug.Log("[GooglePlay] UnlockAchievement " + achievmentId);
		}
	}
}
