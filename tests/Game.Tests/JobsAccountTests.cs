/*
 * Runs account flows end to end through a booted GameSession. Each test types player commands and
 * checks labels in Screens and the state stack in States. Post talks to the server's
 * /cardserver/public/ endpoints directly, to set up links or to read back what the game stored.
 * Relogin and NewDevice mimic a restart and a second device, and Logged captures Console.Error so
 * tests can assert on what the game and its platform services printed. Test-only statics such as
 * FacebookSNS.testUser and KGoogleService.testAccount are set before a session and reset in
 * finally, so a failing test cannot leave them set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using UnityEngine;
using ValnoVia.Social;
using Xunit;

// Privetor ID, Facebook, Google Play / Game Center, the partner (WB) account reward
public class JobsAccountTests
{

	// the game's restart (the confirm dialog's OK), then the server choice and a login as that device
	static void Relogin(GameSession game, string mobileId) { game.Do("click ButtonOK", "wait 2"); game.Login(mobileId); }

	// another device: the Facebook manager's statics start afresh, as in a new process
	static void NewDevice()
	{
		// Nulling the private static mInstance makes Instance build a new manager; Iniliaze then
		// starts it with none of the earlier login state.
		typeof(KBFacebookMgr).GetField("mInstance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		KBFacebookMgr.Instance.Iniliaze();
	}

	/// <summary>
	/// UseProxy is false because GameSession points http_proxy at the server; this client calls the
	/// server URL directly. gameVersion is appended to every form.
	/// </summary>
	static string Post(GameSession game, string id, string form)
	{
		using (var h = new HttpClient(new HttpClientHandler { UseProxy = false }))
			return h.PostAsync(game.server.Url + "/cardserver/public/" + id, new StringContent(form + "&gameVersion=1.0.0")).Result.Content.ReadAsStringAsync().Result;
	}

	/// <summary>
	/// Swaps in a StringWriter for Console.Error and restores the old writer in finally, even if
	/// run throws, then returns everything printed meanwhile.
	/// </summary>
	static string Logged(Action run)
	{
		var err = new StringWriter(); var old = Console.Error;
		Console.SetError(err);
		try { run(); } finally { Console.SetError(old); }
		return err.ToString();
	}

	/// <summary>
	/// An ID made by "veteran" is later used from the "rich" device; after signing in there, the
	/// restarted game shows veteran's level 6 and 500 gems instead of rich's level 1.
	/// </summary>
	[Fact]
	public void APrivetorIdMadeOnOneDeviceLogsAnotherDeviceIntoThatAccount()
	{
		using (var game = new GameSession("veteran")) {
			game.CloseLoginReward();
			game.Do("click Settings", "wait 1", "click Menu_Desc 1", "wait 1", "click SignUp", "wait 1");
			Assert.Contains("stack: PrivetorIDSignUp, Settings", game.States);
			// The password tip is hidden until a form is submitted.
			Assert.DoesNotContain("TipPasswd ", game.Screens);
			game.Do("type EmailPanelBg vet@mail.example", "type PasswordPanelBg secret77", "type ConfirmPanelBg secret77", "click Create", "wait 2");
			Assert.Contains("\"Account created. The game will restart.\"", game.Screens);
			Relogin(game, "veteran");
			game.CloseLoginReward();
			game.Do("click Settings", "wait 1", "click Menu_Desc 1", "wait 1");
			Assert.Contains("UserName (UILabel) \"vet@mail.example\"", game.Screens);
			Assert.DoesNotContain("SignUp", game.Screens);

			game.Do("click ID_Close", "wait 1", "click GoChrome", "wait 1");
			// Restarts directly, without going through the confirm dialog, so the next login can
			// be as a different device.
			AppMgr.RestartGame(true);
			game.Do("wait 2");
			game.Login("rich");
			game.CloseLoginReward();
			Assert.Contains("Level (UILabel) \"1\"", game.Screens);
			game.Do("click Settings", "wait 1", "click Menu_Desc 1", "wait 1", "type UseNamePanel vet@mail.example", "type PasswdPanel wrongpass", "click Login", "wait 2");
			Assert.Contains("\"Wrong email or password.\"", game.Screens);
			game.Do("click ButtonOK", "wait 1", "type PasswdPanel secret77", "click Login", "wait 2");
			Assert.Contains("\"Signed in. The game will restart.\"", game.Screens);
			Relogin(game, "rich");
			Assert.Contains("Level (UILabel) \"6\"", game.Screens);
			Assert.Contains("CurGems (UILabel) \"500\"", game.Screens);
		}
	}

	[Fact]
	public void APrivetorSignUpNeedsAnEmailALongEnoughMatchingPasswordAndAFreeValidAddress()
	{
		using (var game = new GameSession("veteran")) {
			game.CloseLoginReward();
			// The same address is registered twice; the joined answers contain serverLogicError
			// whichever call was refused, and the address is now taken for the form below.
			Assert.Contains("serverLogicError", Post(game, "signupPrivetor", "mobileId=rich&email=taken@mail.example&password=secret77") + Post(game, "signupPrivetor", "mobileId=rich&email=taken@mail.example&password=secret77"));
			game.Do("click Settings", "wait 1", "click Menu_Desc 1", "wait 1", "click SignUp", "wait 1", "click Create", "wait 1");
			Assert.Contains("TipEmail (UILabel) \"Please enter your email.\"", game.Screens);
			game.Do("type EmailPanelBg vet.mail.example", "type PasswordPanelBg short", "type ConfirmPanelBg short", "click Create", "wait 1");
			// An address without "@" passes the form's own check, which clears the email tip; only
			// the password length is flagged.
			Assert.Contains("TipPasswd (UILabel)", game.Screens);
			Assert.DoesNotContain("TipEmail", game.Screens);
			game.Do("type PasswordPanelBg secret77", "type ConfirmPanelBg secret78", "click Create", "wait 1");
			Assert.Contains("TipPasswdConfirm (UILabel) \"The passwords do not match.\"", game.Screens);
			game.Do("type ConfirmPanelBg secret77", "click Create", "wait 2");
			// With matching passwords the form reaches the server, which refuses the malformed
			// address with a dialog.
			Assert.Contains("\"The email is not valid.\"", game.Screens);
			game.Do("click ButtonOK", "wait 1", "type EmailPanelBg taken@mail.example", "click Create", "wait 2");
			Assert.Contains("\"That email is already registered.\"", game.Screens);
			// The error dialog sits on top of the sign-up screen, which stays open for another
			// try.
			Assert.Contains("stack: confirmDialoge, PrivetorIDSignUp, Settings", game.States);
		}
	}

	/// <summary>
	/// Settings item 2 links the test Facebook user to veteran; a second tap says it is already
	/// signed in, and the server's answer carries a linked account id.
	/// </summary>
	[Fact]
	public void AFacebookLoginLinksTheAccountOnceAndALinkedOneOffersTheSwitch()
	{
		FacebookSNS.testUser = new FacebookUserInfo { id = "fb-7", name = "Ann" };
		try {
			using (var game = new GameSession("veteran")) {
				NewDevice();
				game.CloseLoginReward();
				game.Do("click Settings", "wait 1", "click Menu_Desc 2", "wait 2", "click Menu_Desc 2", "wait 1");
				Assert.Contains("\"You are already signed in to Facebook.\"", game.Screens);
				Assert.Contains("\"naid\":\"na10001\"", Post(game, "getOpenIdInfo", "mobileId=rich&type=facebook&openid=fb-7"));

				game.Do("click ButtonOK", "wait 1", "click GoChrome", "wait 1");
				// A fresh manager for the next device, so the Facebook login starts again instead
				// of reusing veteran's session.
				NewDevice();
				AppMgr.RestartGame(true);
				game.Do("wait 2");
				game.Login("rich");
				game.CloseLoginReward();
				game.Do("click Settings", "wait 1", "click Menu_Desc 2", "wait 2");
				// The same Facebook user is already linked to veteran, so the rich device is
				// offered a switch; OK leads to the restart dialog and veteran's level 6.
				Assert.Contains("\"This account is linked to another game. Switch to it?\"", game.Screens);
				game.Do("click ButtonOK", "wait 1");
				Assert.Contains("stack: confirmDialoge", game.States);
				Relogin(game, "rich");
				Assert.Contains("Level (UILabel) \"6\"", game.Screens);
			}
		} finally { FacebookSNS.testUser = null; }
	}

	[Fact]
	public void WithoutFacebookTheLoginEndsInTheFailureHandlingAndAnOfferedSwitchIsAskedAtMostThreeTimes()
	{
		using (var game = new GameSession("rich")) {
			NewDevice();
			game.CloseLoginReward();
			// Without a test user the Facebook login fails; the game prints the failure and stays
			// on Settings.
			var log = Logged(() => game.Do("click Settings", "wait 1", "click Menu_Desc 2", "wait 1"));
			Assert.Contains("facebook login failed!!", log);
			Assert.Contains("stack: Settings", game.States);

			// Links fb-9 to veteran on the server only, so rich's next Facebook login finds a link
			// to another account.
			Post(game, "signupOpenId", "mobileId=veteran&openid=fb-9&type=facebook");
			FacebookSNS.testUser = new FacebookUserInfo { id = "fb-9" };
			try {
				// Each pass uses a fresh manager. The first three taps show the switch prompt and
				// are cancelled; the fourth shows none and leaves Settings on top.
				for (int i = 0; i < 4; i++) {
					NewDevice();
					game.Do("click Menu_Desc 2", "wait 2");
					if (i < 3) {
						Assert.Contains("\"This account is linked to another game. Switch to it?\"", game.Screens);
						game.Do("click ButtonCancel", "wait 1");
					}
				}
				Assert.Contains("stack: Settings", game.States);
				// The prompt count is kept in PlayerPrefs and stops at 3.
				Assert.Equal(3, PlayerPrefs.GetInt("promot_times_facebook"));
			} finally { FacebookSNS.testUser = null; }
		}
	}

	[Fact]
	public void GooglePlaySignsInAfterLoginLinksTheAccountUploadsAndOpensTheGamesUi()
	{
		KGoogleService.testAccount = "ann@play.example";
		try {
			// Starts without a login so that Logged captures the whole sign-in that follows the
			// login.
			using (var game = new GameSession()) {
				string log = Logged(() => { game.Login("veteran"); game.Do("wait 2"); });
				Assert.Contains("[GooglePlay] sign-in ann@play.example", log);
				Assert.Contains("[GooglePlay] UnlockAchievement 1001", log);
				Assert.Contains("[GooglePlay] SubmitScore level 6", log);
				// Level 6 unlocks achievement 1001 only, and the score reported is the level.
				Assert.DoesNotContain("UnlockAchievement 1002", log);
				// Queried under another mobileId, the server still reports the Google Play id
				// linked to the account.
				Assert.Contains("\"player_openid\":\"ann@play.example\"", Post(game, "getOpenIdInfo", "mobileId=rich&type=googleplay&openid=ann@play.example"));
				game.CloseLoginReward();
				game.Do("click Settings", "wait 1", "click Menu_Desc 3", "wait 1");
				Assert.Contains("stack: gamecenter_dialog, Settings", game.States);
				Assert.Contains("gamecenterTitle (UILabel) \"Google Play\"", game.Screens);
				// The leaderboard button calls the service and closes the dialog, leaving Settings
				// on top.
				log = Logged(() => game.Do("click ach_dialog_lead", "wait 1"));
				Assert.Contains("[GooglePlay] ShowLeaderboard", log);
				Assert.Contains("stack: Settings", game.States);
			}
		} finally { KGoogleService.testAccount = null; }
	}

	[Fact]
	public void RefusedGooglePlaySignInIsTriedAutomaticallyAtMostThreeTimesAndOnRequest()
	{
		using (var game = new GameSession()) {
			string log = Logged(() => { game.Login("veteran"); game.Do("wait 1"); });
			Assert.Contains("Google service disconnected!", log);
			// A refused automatic sign-in increments GPlusAutoFailed.
			Assert.Equal(1, PlayerPrefs.GetInt("GPlusAutoFailed"));
			// At 3 failures, the next login makes no automatic sign-in attempt.
			PlayerPrefs.SetInt("GPlusAutoFailed", 3);
			AppMgr.RestartGame(true);
			game.Do("wait 2");
			log = Logged(() => { game.Login("veteran"); game.Do("wait 1"); });
			Assert.DoesNotContain("[GooglePlay] sign-in", log);
			game.CloseLoginReward();
			log = Logged(() => game.Do("click Settings", "wait 1", "click Menu_Desc 3", "wait 1"));
			// The sign-in asked for from Settings still runs and reports that the service is not
			// available.
			Assert.Contains("[GooglePlay] sign-in not available", log);
			Assert.Contains("stack: Settings", game.States);
		}
	}

	[Fact]
	public void ThePartnerNoticeJoinsThroughTheSoapServiceAndGivesTheRewardOnce()
	{
		// Points SSL_CERT_FILE at the server's CA file so the game's HTTPS calls to the SOAP
		// service accept its certificate; reset in finally.
		Environment.SetEnvironmentVariable("SSL_CERT_FILE", GameServer.Tunnel.CaFile);
		try {
			using (var game = new GameSession("partner")) {
				game.CloseLoginReward();
				game.Do("click loginMsg_OKBtn", "wait 1");
				Assert.Contains("stack: WBPlay, chrome", game.States);
				// The join offer shows the reward of 20 items before any account exists.
				Assert.Contains("itemNum (UILabel) \"X20\"", game.Screens);
				game.Do("click ID_Button_Join", "wait 1", "click ID_CountryBG", "wait 1", "click ID_Button 1", "wait 1",
					"click ID_BirthdayBG", "wait 1", "drag ID_Year 0 -400", "wait 1", "click ID_Close", "wait 1");
				var s = game.Screens;
				Assert.Contains("ID_Country (UILabel) \"United States\"", s);
				Assert.Contains("ID_Birthday (UILabel) \"1960-01-01\"", s);
				string log = Logged(() => game.Do("type ID_Email ann@mail.example", "type ID_Password secret7", "click ID_CheckBox", "click ID_Button", "wait 4"));
				Assert.Contains("stack: chrome", game.States);
				Assert.Contains("CreateAccount ann@mail.example", log);
				Assert.Contains("AuthenticateWbid ann@mail.example", log);
				Assert.Contains("SetOptInResponse  ok", log);
				// Receiving gifts yields the 20 items; a second reward request then gets an error
				// code instead of more items.
				Assert.Contains("\"count\":20", Post(game, "receiveAllGifts", "mobileId=partner"));
				Assert.Contains("\"code\":30004", Post(game, "getWBReward", "mobileId=partner"));
			}
		} finally { Environment.SetEnvironmentVariable("SSL_CERT_FILE", null); }
	}

	[Fact]
	public void ThePartnerSignInChecksTheEmailAndTheServiceRefusesAnUnknownAccount()
	{
		Environment.SetEnvironmentVariable("SSL_CERT_FILE", GameServer.Tunnel.CaFile);
		try {
			using (var game = new GameSession("partner")) {
				game.CloseLoginReward();
				// Submitting before the checkbox is ticked opens no dialog.
				game.Do("click loginMsg_OKBtn", "wait 1", "click ID_Button_Sign", "wait 1", "click ID_Button", "wait 1");
				Assert.DoesNotContain("confirmDialoge", game.States);
				game.Do("click ID_CheckBox", "type ID_Email ann.mail.example", "type ID_Password secret7", "click ID_Button", "wait 1");
				Assert.Contains("\"Please enter a valid email.\"", game.Screens);
				game.Do("click ButtonOK", "wait 1", "type ID_Email ann@mail.example", "type ID_Password 12345", "click ID_Button", "wait 1");
				// A valid email with a five-character password is refused with this message.
				Assert.Contains("\"Please enter your password.\"", game.Screens);
				game.Do("click ButtonOK", "wait 1", "type ID_Password secret7", "click ID_Button", "wait 3");
				// A well-formed form reaches the service, which refuses the unknown account; the
				// dialog sits on the sign-in screen.
				Assert.Contains("\"Sign-in failed.\"", game.Screens);
				Assert.Contains("stack: confirmDialoge, WBPlayJoinSign, chrome", game.States);
			}
		} finally { Environment.SetEnvironmentVariable("SSL_CERT_FILE", null); }
	}
}
