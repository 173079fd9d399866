using Xunit;

public class StartJobTests
{
	[Fact]
	public void LogInWithADeviceAccountReachesHome()
	{
		using (var game = new GameSession("veteran"))
		{
			Assert.Contains("stack: chrome", game.States);
			Assert.Contains("ApValue (UILabel) \"30/30\"", game.Screens);
		}
	}

	[Fact]
	public void BootingTwiceInOneProcessReachesTheServerChoiceAgain()
	{
		using (var game = new GameSession()) Assert.Contains("stack: selectserver", game.States);
		using (var game = new GameSession()) Assert.Contains("stack: selectserver", game.States);
	}
}
