// Stand-in for the ValnoVia Google Play games plugin: a desktop build has no Google sign-in, so sign-in is refused.
using ValnoVia.Core;

namespace ValnoVia.Social
{
	public class KGoogleService
	{
		static KGoogleService _instance;
		IActionHandler handler;

		public static KGoogleService getInstance()
		{
			if (_instance == null) _instance = new KGoogleService();
			return _instance;
		}

		public void setAcitionHandler(IActionHandler h)
		{
			handler = h;
		}

		public void AuthehticatLocalUser()
		{
			if (handler != null) handler.handleAction("ac_login_result", false, this);
		}

		public bool IsSignInGameServices()
		{
			return false;
		}

		public string GetGoogleAccountName()
		{
			return string.Empty;
		}

		public void LookUpQuest()
		{
		}

		public void QuaryAvailableQuests()
		{
		}

		public void ShowAchievements()
		{
		}

		public void ShowLeaderboard()
		{
		}

		public void SubmitScore(string categoryID, long score)
		{
		}

		public void UnlockAchievement(string achievmentId)
		{
		}
	}
}
