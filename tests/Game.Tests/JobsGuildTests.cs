/*
 * Walks the guild screens of one session from the home menu. Home logs in, closes the daily reward
 * and opens menu entry 6, which shows the gate for a player without a guild and the guild's main
 * page for a member. One test creates a guild, goes through its crest, members, leaderboard and
 * options pages, and starts and cancels a disband. Another joins a guild from the list and leaves
 * it. The theories check that a blank or taken name is refused with a dialog and that two accounts
 * cannot reach the main page by creating. Every step waits a fixed time before reading the state
 * stack or the screen dump.
 */
using Xunit;

// guild gate, create, crest, join, main page, members, leaderboard, options, leave, disband
public class JobsGuildTests
{
	static GameSession Home(string mobileId)
	{
		var game = new GameSession(mobileId);
		// Entry 6 of the home menu opens the guild section; the other entries are reached the same
		// way by index.
		game.CloseLoginReward(); game.Do("click Menu_Desc 6", "wait 2");
		return game;
	}

	[Fact]
	public void CreateAGuildThenRunItFromItsPages()
	{
		using (var game = Home("veteran")) {
			Assert.StartsWith("stack: GuildGate, chrome", game.States);
			// Both text fields are filled before the second CreateBtn, which submits the form.
			game.Do("click CreateBtn", "wait 1", "type NameTextBg Iron_Wolves", "type DescTextBg We hunt bosses", "click CreateBtn", "wait 2");
			Assert.StartsWith("stack: GuildEditCrest, chrome", game.States);
			// Saving the default crest completes creation and lands on the main page.
			game.Do("click SaveBtn", "wait 2");
			Assert.StartsWith("stack: GuildMain, chrome", game.States);
			var main = game.Screens;
			Assert.Contains("Title_GuildName (UILabel) \"Iron_Wolves\"", main);
			Assert.Contains("LeaderValue (UILabel) \"Veteran\"", main);
			Assert.Contains("AnnounceLabel (UILabel) \"We hunt bosses\"", main);
			// The guild's activity log records the creation under the leader's name.
			Assert.Contains("Veteran created the guild.", main);

			game.Do("click MembersBtn", "wait 2");
			Assert.Contains("Mem_MemberValue (UILabel) \"1/20\"", game.Screens);
			Assert.Contains("titleValue (UILabel) \"Leader\"", game.Screens);
			game.Do("click LeaderBtn", "wait 2");
			Assert.Contains("name (UILabel) \"Fellowship\"", game.Screens);
			Assert.Contains("name (UILabel) \"Iron_Wolves\"", game.Screens);

			// Changes typed on the options page are saved by leaving it through MainBtn, which
			// also adds a log entry.
			game.Do("click OptionsBtn", "wait 2", "type op_officer_bg Captain", "type op_DescValue Bosses every night", "click MainBtn", "wait 2");
			Assert.Contains("AnnounceLabel (UILabel) \"Bosses every night\"", game.Screens);
			Assert.Contains("Veteran changed the description.", game.Screens);
			// Reopening options reads the saved officer title back from the server.
			game.Do("click MembersBtn", "wait 2", "click OptionsBtn", "wait 2");
			Assert.Contains("Op_OfficerValue (UILabel) \"Captain\"", game.Screens);

			game.Do("click op_DisbandBtn", "wait 1");
			Assert.Contains("Disband the guild? It closes after 24 hours.", game.Screens);
			game.Do("click ButtonOK", "wait 2");
			// While a disband is pending, the options button turns into its cancel.
			Assert.Contains("UnGuildOptionBtnLabel (UILabel) \"Cancel Disband\"", game.Screens);
			game.Do("click op_UnDisbandBtn", "wait 2");
			Assert.Contains("GuildOptionBtnLabel (UILabel) \"Disband\"", game.Screens);

			// Leaving the guild pages and coming back through entry 6 goes straight to the main
			// page, since the player now belongs to a guild.
			game.Do("click Menu_Desc 1", "wait 2", "click close", "wait 2", "click Menu_Desc 6", "wait 2");
			Assert.StartsWith("stack: GuildMain, chrome", game.States);
		}
	}

	[Fact]
	public void JoinAGuildFromTheListThenLeaveIt()
	{
		using (var game = Home("tired")) {
			game.Do("click JoinBtn", "wait 2");
			Assert.StartsWith("stack: GuildJoin, chrome", game.States);
			var list = game.Screens;
			Assert.Contains("name (UILabel) \"Fellowship\"", list);
			Assert.Contains("name (UILabel) \"Night_Watch\"", list);
			game.Do("click NormalPal 1", "wait 1");
			Assert.Contains("value_leader (UILabel) \"Bot Brandt\"", game.Screens);
			game.Do("click JoinBtn", "wait 2");
			Assert.StartsWith("stack: GuildMain, chrome", game.States);
			// Joining adds this player to a one-member guild, giving 2/20.
			Assert.Contains("MemberValue (UILabel) \"2/20\"", game.Screens);
			Assert.Contains("Tired joined the guild.", game.Screens);

			game.Do("click OptionsBtn", "wait 2");
			Assert.Contains("GuildOptionBtnLabel (UILabel) \"Leave\"", game.Screens);
			// For a member the same button leaves, after the confirm dialog, and returns to home.
			game.Do("click op_DisbandBtn", "wait 1", "click ButtonOK", "wait 2");
			Assert.StartsWith("stack: chrome", game.States);
			game.Do("click Menu_Desc 6", "wait 2");
			Assert.StartsWith("stack: GuildGate, chrome", game.States);
		}
	}

	[Theory]
	[InlineData("veteran", "", "3-16 letters, digits or _")]
	[InlineData("veteran", "Fellowship", "That guild name is already taken.")]
	public void ABadOrTakenGuildNameIsRefused(string mobileId, string name, string says)
	{
		using (var game = Home(mobileId)) {
			game.Do("click CreateBtn", "wait 1", "type NameTextBg " + name, "click CreateBtn", "wait 2");
			// A refused name opens a dialog over the create page; OK closes it and keeps the form.
			Assert.StartsWith("stack: confirmDialoge, GuildCreate, chrome", game.States);
			Assert.Contains(says, game.Screens);
			game.Do("click ButtonOK", "wait 1");
			Assert.StartsWith("stack: GuildCreate, chrome", game.States);
		}
	}

	[Theory]
	[InlineData("tired", "stack: GuildCreate, chrome")]
	[InlineData("broke", "stack: GuildGate, chrome")]
	public void CreatingNeedsTheLevelAndTheGold(string mobileId, string stays)
	{
		using (var game = Home(mobileId)) {
			game.Do("click CreateBtn", "wait 1", "type NameTextBg Poor_Guild", "click CreateBtn", "wait 2");
			// One account stays on the create page and the other is left at the gate; neither
			// reaches the main page.
			Assert.StartsWith(stays, game.States);
			Assert.DoesNotContain("GuildMain", game.States);
		}
	}
}
