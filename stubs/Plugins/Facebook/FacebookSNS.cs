// Stand-in for the FacebookSNS plugin (native Facebook SDK bridge): a desktop build has no Facebook sign-in,
// so a login and a feed story are refused through FacebookSNSAgent. Only a test's own call (testUser = a profile) makes
// a login succeed with that user.
public class FacebookSNS
{
	public const string NOT_AVAILABLE = "Facebook is not available";
	public static FacebookUserInfo testUser;

	static FacebookSNS _instance;

	public static FacebookSNS Instance()
	{
		if (_instance == null) _instance = new FacebookSNS();
		return _instance;
	}

	public void Init(string appId, string appSecret, bool a, bool b, bool c, bool d, bool e, bool f, bool g, bool h, bool i, string s1, string s2)
	{
	}

	public void Login()
	{
		if (testUser == null) {
			FacebookSNSAgent.UserFailedToLogIn(NOT_AVAILABLE);
			return;
		}
		FacebookSNSAgent.UserLoggedIn();
		FacebookSNSAgent.UserInfoArrived(testUser);
	}

	public void PostStoryWithFeedDialog(string to, string name, string caption, string description, string link, string pictureURL, string source)
	{
		FacebookSNSAgent.FailedToPostStoryWithFeedDialog(NOT_AVAILABLE);
	}
}
