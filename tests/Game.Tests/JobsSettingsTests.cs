/*
 * Checks the achievement list, sound settings, language choice and help screen from veteran's
 * home. Ach cuts the Screens dump into one chunk per achievement row, so an assertion about one
 * title cannot match text from another row. Printed redirects Console.Out around a command to
 * capture the OpenURL lines the game prints. Sound and language choices are read back from
 * PlayerPrefs as well as from the screen.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

// achievements, settings, language, help
public class JobsSettingsTests
{
	static GameSession Home()
	{
		var game = new GameSession("veteran");
		game.CloseLoginReward();
		return game;
	}

	/// <summary>
	/// Splitting on ac_itemroot[ gives one chunk per row plus the text before the first row; it
	/// returns the chunk naming the title, or an empty string when none does, so Contains on a
	/// missing row fails.
	/// </summary>
	static string Ach(string screens, string title)
	{
		foreach (var b in screens.Split("ac_itemroot[")) if (b.Contains("ach_titles (UILabel) \"" + title + "\"")) return b;
		return "";
	}

	/// <summary>
	/// The previous writer is restored in finally, so a failing command does not leave later output
	/// going into this buffer.
	/// </summary>
	static string Printed(GameSession game, params string[] commands)
	{
		var old = Console.Out; var out_ = new StringWriter();
		Console.SetOut(out_);
		try { game.Do(commands); } finally { Console.SetOut(old); }
		return out_.ToString();
	}

	[Fact]
	public void CompleteAchievementsAreClaimedOnceAndAnUnfinishedOneIsNot()
	{
		using (var game = Home()) {
			game.Do("click Achievement", "wait 2");
			var list = game.Screens;
			Assert.StartsWith("stack: archievement", game.States);
			Assert.Contains("ach_progressText (UILabel) \"5/5\"", Ach(list, "Collector"));
			Assert.Contains("\"Claim\"", Ach(list, "Collector"));
			Assert.Contains("\"Claim\"", Ach(list, "Adventurer"));
			Assert.Contains("ach_progressText (UILabel) \"0/3\"", Ach(list, "Boss Hunter"));
			Assert.Contains("\"Rewards\"", Ach(list, "Boss Hunter"));

			// Boss Hunter is at 0 of 3, so its button in row 3 grants nothing: gems stay 500 and
			// it still reads Rewards.
			game.Do("click ach_buttons 3", "wait 2");
			Assert.Contains("CurGems (UILabel) \"500\"", game.Screens);
			Assert.Contains("\"Rewards\"", Ach(game.Screens, "Boss Hunter"));

			// Both claims tap row 1: claimed rows move below unfinished ones, so the second
			// complete achievement moves up to row 1 and Boss Hunter ends up first.
			game.Do("click ach_buttons 1", "wait 2", "click ach_buttons 1", "wait 2");
			var after = game.Screens;
			// The two claims raise gems from 500 to 510 and leave two rows masked as complete.
			Assert.Contains("CurGems (UILabel) \"510\"", after);
			Assert.DoesNotContain("\"Claim\"", after);
			Assert.Contains("\"Boss Hunter\"", after.Split("ac_itemroot[")[1]);
			Assert.Equal(2, after.Split("ach_completeMask").Length - 1);
		}
	}

	[Fact]
	public void SettingsKeepSoundChoicesAndOpenTheLinksAndEntries()
	{
		using (var game = Home()) {
			game.Do("click Settings", "wait 1", "click MusicOff", "click SFXOff");
			// Each GetInt default is the opposite of the expected value, so a choice that was
			// never stored fails the check.
			Assert.Equal(0, PlayerPrefs.GetInt("music", 1));
			Assert.Equal(0, PlayerPrefs.GetInt("sfx", 1));
			Assert.False(SoundHelper.isMusicOn);
			// Leaving and reopening Settings shows the Off buttons selected, restored from the
			// stored choices.
			game.Do("click GoChrome", "wait 1", "click Settings", "wait 1");
			Assert.Contains("MusicOffSel", game.Screens);
			Assert.Contains("SFXOffSel", game.Screens);
			Assert.DoesNotContain("MusicOnSel", game.Screens);
			game.Do("click MusicOn");
			Assert.Equal(1, PlayerPrefs.GetInt("music", 0));

			// Privacy and TermService print an OpenURL line, which Printed returns.
			Assert.Contains("[OpenURL] https://privacy.example/mobile/app/en/privacy-policy.html", Printed(game, "click Privacy"));
			Assert.Contains("[OpenURL] https://publisher.example/terms-of-service", Printed(game, "click TermService"));
			game.Do("click ID_Help", "wait 1");
			Assert.StartsWith("stack: help, Settings", game.States);
			// Menu_Desc 1 backs out of help to Settings before Language is opened.
			game.Do("click Menu_Desc 1", "wait 1", "click ID_Language", "wait 1");
			Assert.StartsWith("stack: Language, Settings", game.States);
		}
	}

	[Fact]
	public void ChoosingALanguageSavesItAndRestartsWithItsStrings()
	{
		using (var game = Home()) {
			game.Do("click Settings", "wait 1", "click ID_Language", "wait 1");
			Assert.Contains("LangName (UILabel) \"Français\"", game.Screens);
			game.Do("click Menu_Desc 1", "wait 1");
			Assert.StartsWith("stack: Settings", game.States);

			// gridLang[1] picks French, and Menu_Desc 1 then asks to confirm the restart.
			game.Do("click ID_Language", "wait 1", "click gridLang[1]", "click Menu_Desc 1", "wait 1");
			Assert.Contains("Change the language and restart?", game.Screens);
			// appLang is stored before the dialog is confirmed.
			Assert.Equal("fr", PlayerPrefs.GetString("appLang"));
			// Confirming restarts the game at server selection, so the test logs in again before
			// checking the French labels.
			game.Do("click ButtonOK", "wait 3");
			Assert.StartsWith("stack: selectserver", game.States);
			game.Login("veteran");
			game.Do("click Settings", "wait 1");
			Assert.Contains("Title_Setting (UILabel) \"Paramètres\"", game.Screens);
			Assert.Contains("Menu_Desc (UILabel) \"Retour\"", game.Screens);
		}
	}

	[Fact]
	public void HelpListsTopicsShowsOneAndOpensSupport()
	{
		using (var game = Home()) {
			game.Do("click Settings", "wait 1", "click ID_Help", "wait 1");
			var help = game.Screens;
			Assert.Contains("TitleClone (UILabel) \"Basics\"", help);
			Assert.Contains("TitleClone (UILabel) \"Support\"", help);
			Assert.Contains("ContentLabel (UILabel) \"Explore quests to earn cards, build your party and fight bosses.\"", help);
			// Btn 2 opens the second topic, Battles.
			game.Do("click Btn 2", "wait 1");
			Assert.Contains("TitleLabel (UILabel) \"Battles\"", game.Screens);
			// Btn 4 opens the support page, with a data query in its URL.
			Assert.Contains("[OpenURL] http://support.example/?data=", Printed(game, "click Btn 4", "wait 1"));
			// close leaves help and returns straight to chrome.
			game.Do("click close", "wait 2");
			Assert.StartsWith("stack: chrome", game.States);
		}
	}
}
