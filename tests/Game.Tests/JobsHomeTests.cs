/*
 * Exercises the home hub of a logged-in session: menu entries, the AP and BP bars, the daily
 * reward, notices, the back key and the dialogs the server can push. Shows polls through
 * GameSession.WaitFor until the state stack or the screen dump contains a text, and on failure
 * puts both into the assertion message. CloseLoginReward waits for the two reward dialogs before
 * closing them. Gm sends a GET to the server's /gm/ route to set a restart, upgrade or maintenance
 * mode, and the test then triggers the game's next request by opening a menu entry. The tests
 * check each resulting dialog and where its OK button leads.
 */
using System;
using System.IO;
using System.Net.Http;
using Xunit;

// home hub and menu, daily login reward, system notices, the dialogs the server can force
public class JobsHomeTests
{
	static void CloseLoginReward(GameSession game)
	{
		Shows(game, "stack: loginrewardDetail, loginreward, chrome");
		game.CloseLoginReward();
	}

	// the state stack or a screen comes to show the text within 15 s
	static void Shows(GameSession game, string text) { Assert.True(game.WaitFor(g => g.States.Contains(text) || g.Screens.Contains(text)), game.States + "\n" + game.Screens); }

	/// <summary>
	/// The proxy is turned off so the request goes straight to the local server URL.
	/// </summary>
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
			// The first line of States is the top of the stack, so each entry must put its own
			// state on top.
			Assert.True(game.WaitFor(g => g.States.Split('\n')[0].Contains(reached)), game.States);
		}
	}

	[Fact]
	public void ApAndBpBarsCountDownUntilFull()
	{
		using (var game = new GameSession("tired")) {
			CloseLoginReward(game);
			// Ten of 34 AP points give 10/34 ≈ 0.29.
			Shows(game, "ApBar (UIProgressBar) value=0.29");
			game.Do("wait 3");
			// One point takes 180 s, so the countdown to the next point never shows more than
			// three minutes.
			Assert.Matches("ApCountDownValue \\(UITimer\\) \"0:0[0-3]:[0-5][0-9]\"", game.Screens);
			game.Do("click ApBar", "wait 1");
			Shows(game, "stack: UserItemPrompt, chrome");
		}
	}

	[Fact]
	public void TheFirstLoginOfTheDayShowsTheSevenDayRewardAndItsDetail()
	{
		using (var game = new GameSession("veteran")) {
			Shows(game, "stack: loginrewardDetail, loginreward, chrome");
			var s = game.Screens;
			Assert.Contains("title_id (UILabel) \"Day 1 Login Reward\"", s);
			Assert.Contains("itemNum (UILabel) \"X500\"", s);
			Assert.Contains("itemNum (UILabel) \"X10\"", s);
			Assert.Contains("dayGrid[6]", s);
			Assert.Contains("tipNode (UILabel) \"7 more days to get Dragonlord", s);
			Assert.Contains("Portrait (UITexture) texture=15001", s);
			game.Do("click Close_Btn", "wait 1");
			Shows(game, "stack: loginreward, chrome");
			game.Do("click Close_Btn", "wait 1");
			Shows(game, "stack: chrome");
			// the same day again: updateSeed brings no reward
			using (var h = new HttpClient(new HttpClientHandler { UseProxy = false })) {
				// A second updateSeed on the same day answers with messages but without a reward
				// event.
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
			// The notices may already be open once the reward is closed; otherwise NOTICE opens
			// them.
			if (!game.Screens.Contains("loginMsg_PageLabel")) game.Do("click NOTICE");
			Assert.True(game.Screens.Contains("loginMsg_PageLabel (UILabel) \"1/3\""), game.Screens);
			// Three Next taps on three pages stop at the last page rather than going past it.
			game.Do("click loginMsg_NextBtn", "click loginMsg_NextBtn", "click loginMsg_NextBtn");
			Shows(game, "loginMsg_PageLabel (UILabel) \"3/3\"");
			var old = Console.Out; var out_ = new StringWriter();
			Console.SetOut(out_);
			// OpenURL is written to standard output, so that stream is captured and restored in
			// finally.
			try { game.Do("click loginMsg_OKBtn"); } finally { Console.SetOut(old); }
			Assert.Contains("[OpenURL] http://game.example/news", out_.ToString());
			game.Do("click loginMsg_PrevBtn");
			Shows(game, "loginMsg_TitleLabel (UILabel) \"Arena season\"");
			game.Do("click loginMsg_CloseBtn");
			Assert.DoesNotContain("loginMsg_PageLabel", game.Screens);
			// The second notice's button switches to the arena lobby instead of opening a URL.
			game.Do("click NOTICE", "click loginMsg_NextBtn", "click loginMsg_OKBtn", "wait 2");
			Shows(game, "stack: arenaLobby");
		}
	}

	[Fact]
	public void TheServerForcesRestartAndUpgrade()
	{
		using (var game = new GameSession("veteran")) {
			CloseLoginReward(game);
			Gm(game, "restart");
			game.Do("click Menu_Desc 4", "wait 2");
			// The next request after the mode is set answers with the restart dialog, and OK
			// returns to server selection.
			Shows(game, "The game data has changed. The game will restart.");
			game.Do("click ButtonOK", "wait 2");
			Shows(game, "stack: selectserver");
			game.Login("veteran");
			Shows(game, "stack: chrome");
			Gm(game, "forceUpgrade?version=9.0");
			var old = Console.Out; var out_ = new StringWriter();
			Console.SetOut(out_);
			try {
				game.Do("click Menu_Desc 4", "wait 2");
				Shows(game, "A new version is required");
				game.Do("click ButtonOK", "wait 1");
			} finally { Console.SetOut(old); }
			// The upgrade dialog's OK opens a URL and the dialog stays up.
			Assert.Contains("[OpenURL] http://dev.game-asia.example/app/", out_.ToString());
			Shows(game, "stack: confirmDialoge");
		}
	}

	[Fact]
	public void MaintenanceCountsDownThenRestarts()
	{
		using (var game = new GameSession("veteran")) {
			CloseLoginReward(game);
			Gm(game, "maintaince?remainTime=4");
			game.Do("click Menu_Desc 4", "wait 1");
			// With 4 s set and one second waited, the countdown shows 1 to 3 s left and offers no
			// OK button.
			Assert.Matches("under maintenance. Time left: 0:00:0[1-3]", game.Screens);
			Assert.DoesNotContain("ButtonOK", game.Screens);
			game.Do("wait 4");
			Shows(game, "stack: selectserver");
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
			Shows(game, "ConfirmDialoge_Desc (UILabel) \"Your account was signed in on another device.\"");
			game.Do("click ButtonOK", "wait 2");
			Shows(game, "stack: selectserver");
		}
	}

	[Fact]
	public void BackKeyClosesADialogThenOffersToQuit()
	{
		using (var game = new GameSession("veteran")) {
			Shows(game, "stack: loginrewardDetail, loginreward, chrome");
			// Each escape closes only the top dialog.
			game.Do("key escape", "wait 1");
			Shows(game, "stack: loginreward, chrome");
			game.Do("key escape", "wait 1", "click BpBar", "wait 1");
			Shows(game, "Your BP is full.");
			// the mask under the dialog takes a tap on the bar beneath it
			game.Do("click BpBar", "wait 1");
			Assert.StartsWith("stack: confirmDialoge, chrome", game.States);
			game.Do("key escape", "wait 1");
			Shows(game, "stack: chrome");
			// On a bare home screen escape opens a quit confirmation, and another escape dismisses
			// it without quitting.
			game.Do("key escape", "wait 1");
			Shows(game, "stack: confirmDialoge, chrome");
			game.Do("key escape", "wait 1");
			Shows(game, "stack: chrome");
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
			// With the server gone, ten seconds let the request fail before the retry dialog
			// appears.
			game.Do("click Menu_Desc 4", "wait 10");
			Shows(game, "Network error. Tap OK to try again.");
			// A new server on the same URL lets OK retry the request and reach the arena lobby.
			using (GameServer.StandIn.Start(url, 0)) {
				game.Do("click ButtonOK", "wait 2");
				Shows(game, "stack: arenaLobby");
			}
		}
	}
}
