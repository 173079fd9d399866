/*
 * Checks the device-facing side effects of a session. These cover the local reminders PushMgr
 * records when the game is paused and the AudioSource children under the Fabric object that play
 * as states and settings change. They also cover log lines written at login, on later home visits
 * and after a restart, and the error report and restart dialog that follow an unhandled exception.
 * Logged swaps Console.Error for a StringWriter during one action and restores it in finally, so a
 * throwing action cannot leave the stream redirected. Pushes turns the reminders recorded for one
 * text into their fire times at minute precision, so comparisons ignore seconds.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using ValnoVia.KPush;
using Xunit;

// local push reminders, sound and music, analytics and ads, client error reports
public class JobsDeviceTests
{

	static string Logged(Action run)
	{
		var err = new StringWriter(); var old = Console.Error;
		Console.SetError(err);
		try { run(); } finally { Console.SetError(old); }
		return err.ToString();
	}

	/// <summary>
	/// localPushes maps fire time to text, so this selects by text and formats the keys.
	/// </summary>
	static string[] Pushes(string text) { return PushMgr.localPushes.Where(p => p.Value == text).Select(p => p.Key.ToString("yyyy-MM-dd HH:mm")).ToArray(); }

	[Fact]
	public void PausingSchedulesTheFullBarsThe24HourAndThreeMorningReminders()
	{
		using (var game = new GameSession("tired")) {
			game.CloseLoginReward();
			DateTime paused = DateTime.Now;
			game.Do("pause", "resume");
			var morning = Pushes("Your daily login reward is waiting.");
			Assert.Equal(3, morning.Length);
			// The first morning reminder is 8:30 today if the pause came before it, otherwise 8:30
			// tomorrow; a pause at 21:00 gives next day 08:30, then two more a day apart.
			DateTime first = paused.Date.AddHours(8.5) > paused ? paused.Date.AddHours(8.5) : paused.Date.AddDays(1).AddHours(8.5);
			Assert.Equal(new[] { first, first.AddDays(1), first.AddDays(2) }.Select(d => d.ToString("yyyy-MM-dd HH:mm")), morning);
			Assert.Single(Pushes("Your heroes miss you. Come back and play!"));
			// AP 10 of 34 at 180 s a point: full in 72 min, unless that falls in the quiet hours
			DateTime full = paused.AddSeconds(24 * 180);
			var abp = Pushes("Your AP and BP are full!");
			// Hours 8 through 22 inclusive allow the reminder, so a full time of 22:45 expects one
			// and 23:10 expects none; ±2 minutes covers the gap between taking paused and the
			// pause itself.
			if (full.Hour >= 8 && full.Hour <= 22) Assert.InRange((DateTime.Parse(Assert.Single(abp)) - full).TotalMinutes, -2, 2);
			else Assert.Empty(abp);
		}
	}

	[Fact]
	public void FullBarsOrAPlayerStillInTheFirstTimeExperienceGetNoFullBarsReminder()
	{
		using (var game = new GameSession("veteran")) {
			game.CloseLoginReward();
			game.Do("pause", "resume");
			Assert.Empty(Pushes("Your AP and BP are full!"));
			// Four is the three morning reminders plus the 24-hour one, with nothing for the bars.
			Assert.Equal(4, PushMgr.localPushes.Count);
		}
		using (var game = new GameSession("fresh-device")) {
			game.Do("pause", "resume");
			Assert.Empty(Pushes("Your AP and BP are full!"));
			Assert.Equal(4, PushMgr.localPushes.Count);
		}
	}

	static AudioSource Sound(string eventName)
	{
		var fabric = GameObject.Find("Fabric").transform;
		for (int i = 0; i < fabric.childCount; i++)
			if (fabric.GetChild(i).name == eventName) return fabric.GetChild(i).GetComponent<AudioSource>();
		return null;
	}

	[Fact]
	public void MusicFollowsTheStatesAndTheSettingsTurnMusicAndEffectsOffAndOn()
	{
		// a new process: no music or ambience of an earlier game is still set
		foreach (var f in new[] { "bgEventName", "ambEventName" })
			typeof(SoundHelper).GetField(f, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
		using (var game = new GameSession("veteran")) {
			game.CloseLoginReward();
			Assert.False(Sound("MUS/Loading").isPlaying);
			Assert.True(Sound("MUS/Home/Dwarf").isPlaying);
			Assert.True(Sound("AMB/Home/Human").isPlaying);
			game.Do("click Settings", "wait 1", "click MusicOff", "click SFXOff");
			Assert.False(Sound("MUS/Home/Dwarf").isPlaying);
			Assert.False(Sound("AMB/Home/Human").isPlaying);
			// With effects off, going home and back to settings must log no sound at all.
			Assert.DoesNotContain("Play Sound", Logged(() => game.Do("click GoChrome", "wait 1", "click Settings", "wait 1")));
			game.Do("click MusicOn", "click SFXOn");
			Assert.True(Sound("MUS/Home/Dwarf").isPlaying);
			Assert.True(Sound("AMB/Home/Human").isPlaying);
			// Once effects are back on, the tap on GoChrome logs its button sound.
			Assert.Contains("Play Sound: UI/Button/Tap", Logged(() => game.Do("click GoChrome", "wait 1")));
		}
	}

	[Fact]
	public void LoginReportsToTheAnalyticsStandInsAndTheServerBiLogAndTheThirdHomeVisitShowsAnAd()
	{
		GameSession game = null;
		// The session is built inside Logged so its constructor's log lines are captured too,
		// which is why game is assigned from the lambda.
		string log = Logged(() => { game = new GameSession(); game.Login("veteran"); });
		using (game) {
			Assert.Contains("[KADS] InitMAT", log);
			Assert.Contains("[KADS] StartNewRelic", log);
			Assert.Contains("[ADX] signup 10001", log);
			Assert.Contains("[KADS] Nanigans na10001 install main", log);
			Assert.Contains("[OL] LinkDevice na10001-192", log);
			Assert.Contains("[GameServer] custom Login Successfully", log);
			game.CloseLoginReward();
			// Two trips from settings back home, after the arrival at login, make the third home
			// visit.
			log = Logged(() => game.Do("click Settings", "wait 1", "click GoChrome", "wait 1", "click Settings", "wait 1", "click GoChrome", "wait 1"));
			Assert.Contains("[KADS] Chartboost", log);
			// A restart and second login log a returning visit and no new signup.
			log = Logged(() => { AppMgr.RestartGame(true); game.Do("wait 2"); game.Login("veteran"); });
			Assert.Contains("[KADS] Nanigans na10001 visit dau", log);
			Assert.DoesNotContain("[ADX] signup", log);
		}
	}

	class Faulty : MonoBehaviour
	{
		/// <summary>
		/// Throws on Start, the first frame after the component is added.
		/// </summary>
		void Start() { throw new InvalidOperationException("faulty script"); }
	}

	[Fact]
	public void AnUnhandledExceptionIsReportedWithClientErrorAndLeadsToTheRestartDialog()
	{
		using (var game = new GameSession("veteran")) {
			game.CloseLoginReward();
			string log = Logged(() => { new GameObject("faulty").AddComponent<Faulty>(); game.Do("wait 2"); });
			Assert.Contains("[GameServer] clientError 100: InvalidOperationException: faulty script", log);
			Assert.Contains("stack: confirmDialoge", game.States);
			Assert.Contains("\"An error occurred. The game will restart.\"", game.Screens);
			// A second exception while the restart dialog is up produces no second report.
			log = Logged(() => { new GameObject("faulty2").AddComponent<Faulty>(); game.Do("wait 1"); });
			Assert.DoesNotContain("clientError", log);
			game.Do("click ButtonOK", "wait 2");
			Assert.Contains("stack: selectserver", game.States);
		}
	}
}
