using System;
using System.IO;
using System.Net.Http;
using Xunit;

// issue 9: home hub and menu, daily login reward, system notices, the dialogs the server can force
public class JobsHomeTests
{
	static void CloseLoginReward(GameSession game) { game.Do("click Close_Btn", "wait 1", "click Close_Btn", "wait 1"); }

	static string Gm(GameSession game, string cmd) { using (var h = new HttpClient(new HttpClientHandler { UseProxy = false })) return h.GetStringAsync(game.server.Url + "/gm/" + cmd).Result; }

	[Theory]
	[InlineData(1, "summon")]
	[InlineData(2, "questmain")]
	[InlineData(3, "MainParty")]
	[InlineData(4, "arenaLobby")]
	[InlineData(5, "shop")]
	public void HomeShowsThePlayerAndEachMenuEntryReachesItsState(int entry, string reached)
	{
		using (var game = new GameSession("veteran")) {
			CloseLoginReward(game);
			var home = game.Screens;
			Assert.Contains("Level (UILabel) \"6\"", home);
			Assert.Contains("BpValue (UILabel) \"15/15\"", home);
			Assert.Contains("CurGems (UILabel) \"500\"", home);
			game.Do("click Menu_Desc " + entry, "wait 2");
			Assert.Contains(reached, game.States.Split('\n')[0]);
		}
	}

	[Fact]
	public void ApAndBpBarsCountDownUntilFull()
	{
		using (var game = new GameSession("tired")) {
			CloseLoginReward(game);
			Assert.Contains("ApBar (UIProgressBar) value=0.29", game.Screens);
			game.Do("wait 3");
			Assert.Matches("ApCountDownValue \\(UITimer\\) \"0:0[0-3]:[0-5][0-9]\"", game.Screens);
			game.Do("click ApBar", "wait 1");
			Assert.Contains("stack: UserItemPrompt, chrome", game.States);
		}
	}

	[Fact]
	public void TheFirstLoginOfTheDayShowsTheSevenDayRewardAndItsDetail()
	{
		using (var game = new GameSession("veteran")) {
			Assert.Contains("stack: loginrewardDetail, loginreward, chrome", game.States);
			var s = game.Screens;
			Assert.Contains("title_id (UILabel) \"Day 1 Login Reward\"", s);
			Assert.Contains("itemNum (UILabel) \"X500\"", s);
			Assert.Contains("itemNum (UILabel) \"X10\"", s);
			Assert.Contains("dayGrid[6]", s);
			Assert.Contains("tipNode (UILabel) \"7 more days to get", s);
			game.Do("click Close_Btn", "wait 1");
			Assert.Contains("stack: loginreward, chrome", game.States);
			game.Do("click Close_Btn", "wait 1");
			Assert.Contains("stack: chrome", game.States);
			// the same day again: updateSeed brings no reward
			using (var h = new HttpClient(new HttpClientHandler { UseProxy = false })) {
				var r = h.PostAsync(game.server.Url + "/cardserver/public/updateSeed", new StringContent("mobileId=veteran&gameVersion=1.0.0")).Result;
				var reply = r.Content.ReadAsStringAsync().Result;
				Assert.Contains("getMsg", reply);
				Assert.DoesNotContain("getLoginReward", reply);
			}
		}
	}

	[Fact]
	public void NoticesPageAndTheirButtonActs()
	{
		using (var game = new GameSession("veteran")) {
			CloseLoginReward(game);
			if (!game.Screens.Contains("loginMsg_PageLabel")) game.Do("click NOTICE");
			Assert.True(game.Screens.Contains("loginMsg_PageLabel (UILabel) \"1/3\""), game.Screens);
			game.Do("click loginMsg_NextBtn", "click loginMsg_NextBtn", "click loginMsg_NextBtn");
			Assert.Contains("loginMsg_PageLabel (UILabel) \"3/3\"", game.Screens);
			var old = Console.Out; var out_ = new StringWriter();
			Console.SetOut(out_);
			try { game.Do("click loginMsg_OKBtn"); } finally { Console.SetOut(old); }
			Assert.Contains("[OpenURL] http://game.example/news", out_.ToString());
			game.Do("click loginMsg_PrevBtn");
			Assert.Contains("loginMsg_TitleLabel (UILabel) \"Arena season\"", game.Screens);
			game.Do("click loginMsg_CloseBtn");
			Assert.DoesNotContain("loginMsg_PageLabel", game.Screens);
			game.Do("click NOTICE", "click loginMsg_NextBtn", "click loginMsg_OKBtn", "wait 2");
			Assert.Contains("stack: arenaLobby", game.States);
		}
	}

	[Fact]
	public void TheServerForcesRestartAndUpgrade()
	{
		using (var game = new GameSession("veteran")) {
			CloseLoginReward(game);
			Gm(game, "restart");
			game.Do("click Menu_Desc 4", "wait 2");
			Assert.Contains("The game data has changed. The game will restart.", game.Screens);
			game.Do("click ButtonOK", "wait 2");
			Assert.Contains("stack: selectserver", game.States);
			game.Login("veteran");
			Assert.Contains("stack: chrome", game.States);
			Gm(game, "forceUpgrade?version=9.0");
			var old = Console.Out; var out_ = new StringWriter();
			Console.SetOut(out_);
			try {
				game.Do("click Menu_Desc 4", "wait 2");
				Assert.Contains("A new version is required", game.Screens);
				game.Do("click ButtonOK", "wait 1");
			} finally { Console.SetOut(old); }
			Assert.Contains("[OpenURL] http://dev.game-asia.example/app/", out_.ToString());
			Assert.Contains("stack: confirmDialoge", game.States);
		}
	}

	[Fact]
	public void MaintenanceCountsDownThenRestarts()
	{
		using (var game = new GameSession("veteran")) {
			CloseLoginReward(game);
			Gm(game, "maintaince?remainTime=4");
			game.Do("click Menu_Desc 4", "wait 1");
			Assert.Matches("under maintenance. Time left: 0:00:0[1-3]", game.Screens);
			Assert.DoesNotContain("ButtonOK", game.Screens);
			game.Do("wait 4");
			Assert.Contains("stack: selectserver", game.States);
		}
	}

	[Fact]
	public void ASecondLoginElsewhereEndsThisSessionWithTheServersErrorText()
	{
		using (var game = new GameSession("veteran")) {
			CloseLoginReward(game);
			using (var h = new HttpClient(new HttpClientHandler { UseProxy = false }))
				h.PostAsync(game.server.Url + "/cardserver/public/login", new StringContent("mobileId=veteran&gameVersion=1.0.0")).Result.EnsureSuccessStatusCode();
			game.Do("click Menu_Desc 4", "wait 2");
			Assert.Contains("ConfirmDialoge_Desc (UILabel) \"Your account was signed in on another device.\"", game.Screens);
			game.Do("click ButtonOK", "wait 2");
			Assert.Contains("stack: selectserver", game.States);
		}
	}

	[Fact]
	public void BackKeyClosesADialogThenOffersToQuit()
	{
		using (var game = new GameSession("veteran")) {
			CloseLoginReward(game);
			game.Do("click BpBar", "wait 1");
			Assert.Contains("Your BP is full.", game.Screens);
			game.Do("key escape", "wait 1");
			Assert.Contains("stack: chrome", game.States);
			game.Do("key escape", "wait 1");
			Assert.Contains("stack: confirmDialoge, chrome", game.States);
			game.Do("key escape", "wait 1");
			Assert.Contains("stack: chrome", game.States);
			Assert.False(game.host.quit);
		}
	}

	[Fact]
	public void WhenTheServerDoesNotAnswerTheRequestIsRetriedFromADialog()
	{
		using (var game = new GameSession("veteran")) {
			CloseLoginReward(game);
			var url = game.server.Url;
			game.server.Dispose();
			game.Do("click Menu_Desc 4", "wait 10");
			Assert.Contains("Network error. Tap OK to try again.", game.Screens);
			using (GameServer.StandIn.Start(url, 0)) {
				game.Do("click ButtonOK", "wait 2");
				Assert.Contains("stack: arenaLobby", game.States);
			}
		}
	}
}
