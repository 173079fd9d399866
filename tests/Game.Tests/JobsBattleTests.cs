/*
 * Drives battles through a booted GameSession: a PvE boss fight, the PvP arena with its ladder and
 * rewards, and a battle started from a debug menu. The helpers build on one another: each logs in,
 * closes the daily reward popups, and walks menus to a starting screen. Each returns the session
 * for a using block to dispose. Assertions read UI labels from Screens and the state stack from
 * States.
 */
using Xunit;

// PvE battle, the PvP arena, the debug self battle
public class JobsBattleTests
{
	/// <summary>
	/// The caller owns the returned session and must dispose it.
	/// </summary>
	static GameSession AtHome(string mobileId)
	{
		var game = new GameSession(mobileId);
		game.CloseLoginReward();
		return game;
	}

	// quest map, boss list, the boss's versus screen
	static GameSession AtBossVersus(string mobileId)
	{
		var game = AtHome(mobileId);
		// The first index of Menu_List is clicked twice because each tap opens the next screen
		// down.
		game.Do("click Menu_List[1]", "wait 2", "click Menu_List[1]", "wait 2", "click boss_battle", "wait 2");
		return game;
	}

	// the arena lobby, then its arena's room
	static GameSession InArenaRoom()
	{
		var game = AtHome("veteran");
		// Always veteran, the account whose tickets and points the arena tests expect.
		game.Do("click Menu_List[3]", "wait 2", "click EnterSmallArena", "wait 2");
		return game;
	}

	[Fact]
	public void BossBattlePlaysTheServersRoundsAndShowsTheRewards()
	{
		using (var game = AtBossVersus("veteran"))
		{
			// The versus screen shows the party's HP before the fight.
			Assert.Contains("ID_HP_Self (UILabel) \"1870\"", game.Screens);
			game.Do("click Menu_List[0]", "wait 3");
			Assert.Contains("stack: Battle, bosslist, questmain", game.States);
			var s = game.Screens;
			Assert.Contains("ID_HpNum (UILabel) \"1870\"", s);
			Assert.Contains("ID_HpNum (UILabel) \"4080\"", s);
			Assert.Contains("Portrait (UITexture) texture=31001", s); // the boss team's portrait
			// Waits until a skill name is shown, so at least one round has played before Skip; on
			// failure the message is the screen text.
			Assert.True(game.WaitFor(g => g.Screens.Contains("ID_SkillName (UILabel) \"Strike\"")), game.Screens);
			game.Do("click ID_Skip", "wait 3");
			Assert.Contains("stack: PVEResult, bosslist, questmain", game.States);
			s = game.Screens;
			Assert.Contains("ResultLable (UILabel) \"Victory\"", s);
			Assert.Contains("ExpValue (UILabel) \"80\"", s);
			Assert.Contains("GoldValue (UILabel) \"200\"", s);
			// the beaten boss leaves the list; the special one left asks for a rating when beaten
			game.Do("click Menu_List[1]", "wait 2");
			Assert.Contains("stack: bosslist, questmain", game.States);
			Assert.DoesNotContain("boss_levelValue (UILabel) \"8\"", game.Screens);
			Assert.Contains("boss_list_avtar (UITexture) texture=31001", game.Screens);
			game.Do("click boss_battle", "wait 2", "click Menu_List[0]", "wait 3", "click ID_Skip", "wait 4");
			Assert.Contains("stack: AppIRater, PVEResult", game.States);
		}
	}

	[Fact]
	public void TooLittleBpForABossBattleOpensTheBpPotionPrompt()
	{
		using (var game = AtBossVersus("broke"))
		{
			game.Do("click Menu_List[0]", "wait 2");
			// The "broke" account lacks BP, so the potion prompt opens over the versus screen
			// instead of a battle.
			Assert.Contains("stack: UserItemPrompt, Versus", game.States);
			Assert.Contains("ItemName (UILabel) \"BP Potion\"", game.Screens);
		}
	}

	[Fact]
	public void ArenaRivalBattleSpendsATicketAndScoresPoints()
	{
		using (var game = InArenaRoom())
		{
			Assert.Contains("stack: smallArena", game.States);
			Assert.Contains("ArenaName (UILabel) \"Bronze Arena\"", game.Screens);
			Assert.Contains("TicketValue (UILabel) \"3\"", game.Screens);
			game.Do("click BattleBtn", "wait 2");
			Assert.Contains("ID_Name_Enemy (UILabel) \"Captain\"", game.Screens);
			game.Do("click Menu_List[0]", "wait 3", "click ID_Skip", "wait 3");
			Assert.Contains("stack: PVPResult, smallArena", game.States);
			Assert.Contains("ResultLable (UILabel) \"Victory\"", game.Screens);
			// A win scores 12 points and uses one of three tickets, as the room shows afterwards.
			Assert.Contains("TotalPointsValue (UILabel) \"12\"", game.Screens);
			game.Do("click Menu_List[1]", "wait 2");
			var s = game.Screens;
			Assert.Contains("TicketValue (UILabel) \"2\"", s);
			Assert.Contains("VictoryValue (UILabel) \"1\"", s);
			Assert.Contains("MightValue (UILabel) \"12\"", s);
			// the ladder, and a player on it
			game.Do("click Menu_List[1]", "wait 2");
			Assert.Contains("stack: PVPRanking, smallArena", game.States);
			Assert.Contains("PlayerName (UILabel) \"Bot Greta\"", game.Screens);
			game.Do("click VewPlayer", "wait 2");
			Assert.Contains("stack: playerInfo, PVPRanking, smallArena", game.States);
			Assert.Contains("PalyerInfo_Name (UILabel) \"Bot Greta\"", game.Screens);
		}
	}

	[Fact]
	public void ArenaRewardsAndARefreshForGems()
	{
		using (var game = InArenaRoom())
		{
			game.Do("click Menu_List[0]", "wait 2");
			Assert.Contains("stack: PVPReward, smallArena", game.States);
			// Neither reward has been collected yet.
			Assert.Contains("TabNoticeTitle (UILabel) \"Collected 0/2\"", game.Screens);
			game.Do("click TabRank", "wait 1");
			Assert.Contains("RankTip (UILabel) \"Rank 1-1\"", game.Screens);
			game.Do("click CloseBtn", "wait 1", "click Menu_List[2]", "wait 1");
			Assert.Contains("stack: SmallArenaRefresh, smallArena", game.States);
			Assert.Contains("GemNum (UILabel) \"5\"", game.Screens);
			game.Do("click Refresh", "wait 2");
			Assert.Contains("stack: smallArena", game.States);
			// The refresh costs the 5 gems shown: 500 becomes 495.
			Assert.Contains("CurGems (UILabel) \"495\"", game.Screens);
			game.Do("click AddStreak1Day", "wait 1", "click BuyOrUseBtn", "wait 3");
			// Only the prefix is checked, because the seconds depend on how long the test has run.
			Assert.Contains("StreakTimer (UILabel) \"0 days 23:59:", game.Screens);
		}
	}

	[Fact]
	public void TheDebugSelfBattleMenuActionPlaysTheTwoPartiesBattle()
	{
		using (var game = AtHome("veteran"))
		{
			// Builds a menu whose single item runs the SelfBattle action, then opens the "menu"
			// state with it directly; its first item starts a battle between the two parties.
			var menu = new GameStateMenu.MenuData();
			menu.AddMenuItem("self", "sidebar.boss.battle", "SelfBattle", null);
			ZENLANIX.State.GameState.ActiveState("menu", menu);
			game.Do("wait 1", "click Menu_List[0]", "wait 3");
			Assert.Contains("stack: Battle", game.States);
			Assert.Contains("ID_HpNum (UILabel) \"1870\"", game.Screens);
		}
	}
}
