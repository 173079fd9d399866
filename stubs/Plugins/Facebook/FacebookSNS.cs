// Stand-in for the FacebookSNS plugin (native Facebook SDK bridge): a desktop build has no Facebook sign-in,
// so a login and a feed story are refused through FacebookSNSAgent.
public class FacebookSNS
{
	public const string NOT_AVAILABLE = "Facebook is not available";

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
		FacebookSNSAgent.UserFailedToLogIn(NOT_AVAILABLE);
	}

	public void PostStoryWithFeedDialog(string to, string name, string caption, string description, string link, string pictureURL, string source)
	{
		FacebookSNSAgent.FailedToPostStoryWithFeedDialog(NOT_AVAILABLE);
	}
}
