// Stand-in for the FacebookSNS plugin: the static events that carry the plugin's answers.
using System;

public static class FacebookSNSAgent
{
	public static event Action OnUserLoggedIn;
	public static event Action<string> OnUserFailedToLogIn;
	public static event Action<FacebookUserInfo> OnUserInfoArrived;
	public static event Action<string> OnFailedToGetUserInfo;
	public static event Action<string> OnStoryPostedWithFeedDialog;
	public static event Action<string> OnFailedToPostStoryWithFeedDialog;

	internal static void UserLoggedIn()
	{
		if (OnUserLoggedIn != null) OnUserLoggedIn();
	}

	internal static void UserInfoArrived(FacebookUserInfo info)
	{
		if (OnUserInfoArrived != null) OnUserInfoArrived(info);
	}

	internal static void UserFailedToLogIn(string error)
	{
		if (OnUserFailedToLogIn != null) OnUserFailedToLogIn(error);
	}

	internal static void FailedToPostStoryWithFeedDialog(string error)
	{
		if (OnFailedToPostStoryWithFeedDialog != null) OnFailedToPostStoryWithFeedDialog(error);
	}
}
