/*
 * Walks the quest flow from home: the map of cities, a city's levels, exploring the first level
 * step by step, the boss list and the level-up screens. AtQuestMap and InFirstLevel hold the
 * shared setup, so each test starts from a fixed screen for its account. Screen changes that
 * follow server replies or animations are met with fixed waits, or polled with WaitFor until the
 * expected stack appears.
 */
using Xunit;

// quest map, exploring a level, boss list, level-up popup, stat points
public class JobsQuestTests
{
	// logged in, the daily reward closed, at the quest map
	static GameSession AtQuestMap(string mobileId)
	{
		var game = new GameSession(mobileId);
		// Menu_List[1] on home opens questmain.
		game.CloseLoginReward(); game.Do("click Menu_List[1]", "wait 2");
		return game;
	}

	// the map's first city, then its first level
	static GameSession InFirstLevel(string mobileId)
	{
		var game = AtQuestMap(mobileId);
		// response_area without an index taps the first city, Greenfield; quest_level_1_1_0 is its
		// first level, and the longer wait lets the explore screen load.
		game.Do("click response_area", "wait 2", "click quest_level_1_1_0", "wait 3");
		return game;
	}

	[Fact]
	public void QuestMapShowsTheCitiesAndATappedCityItsLevels()
	{
		using (var game = AtQuestMap("veteran"))
		{
			Assert.Contains("stack: questmain", game.States);
			Assert.Contains("city_item_label (UILabel) \"Greenfield\"", game.Screens);
			Assert.Contains("city_item_label (UILabel) \"Darkwood\"", game.Screens);
			game.Do("click response_area", "wait 2");
			var s = game.Screens;
			// No card from this city is collected yet (0 of 3), and each step of Forest Path costs
			// 3 AP, shown as -3.
			Assert.Contains("qt_card_collection (UILabel) \"0/3\"", s);
			Assert.Contains("cityitem_areaname (UILabel) \"Forest Path\"", s);
			Assert.Contains("cityitem_cost (UILabel) \"-3\"", s);
			Assert.Contains("cityitem_bossname (UILabel) \"Goblin Chief\"", s);
			// Darkwood stays locked until Greenfield is done: a notice, no area request
			game.Do("click Menu_List[2]", "wait 1", "click response_area 2", "wait 1");
			Assert.Contains("stack: confirmDialoge, questmain", game.States);
			Assert.Contains("\"Locked\"", game.Screens);
		}
	}

	[Fact]
	public void ExploringSpendsApAndPlaysTheTalkAndTheCardDrop()
	{
		using (var game = InFirstLevel("veteran"))
		{
			Assert.Contains("stack: questexplore", game.States);
			Assert.Contains("qe_level_name (UILabel) \"Forest Path\"", game.Screens);
			// The first explore step plays the level's talk before anything else.
			game.Do("click Menu_List[0]", "wait 4");
			Assert.Contains("stack: questdialog, questexplore", game.States);
			Assert.Contains("Stay close, recruit!", game.Screens);
			// After the talk closes, the next step yields a card drop; WaitFor polls until the
			// reward screen is on the stack, and the Screens dump is the failure message.
			game.Do("click qd_ok", "wait 2", "click Menu_List[0]");
			Assert.True(game.WaitFor(g => g.States.Contains("stack: cardreward, questexplore")), game.Screens);
			Assert.Contains("card_bossname (UILabel) \"Footman\"", game.Screens);
			game.Do("wait 2", "click Panel", "wait 1");
			var s = game.Screens;
			// Two steps at 3 AP each take veteran from 30 to 24; after two steps progress is 50%,
			// matching the 25% per step seen with broke.
			Assert.Contains("APText (UILabel) \"24/30\"", s);
			Assert.Contains("ql_exploer_progtext (UILabel) \"50%\"", s);
			Assert.Contains("goldNum (UILabel) \"8100\"", s);
		}
	}

	[Fact]
	public void TooLittleApForAStepOpensTheApPotionPromptInstead()
	{
		using (var game = InFirstLevel("broke"))
		{
			// broke's first step uses up its AP, leaving 0.
			game.Do("click Menu_List[0]", "wait 4", "click qd_ok", "wait 2");
			Assert.Contains("APText (UILabel) \"0/", game.Screens);
			// A step without enough AP is not taken: the potion prompt opens and progress stays at
			// 25%.
			game.Do("click Menu_List[0]", "wait 1");
			Assert.Contains("stack: UserItemPrompt, questexplore", game.States);
			Assert.Contains("ItemName (UILabel) \"AP Potion\"", game.Screens);
			Assert.Contains("ql_exploer_progtext (UILabel) \"25%\"", game.Screens);
		}
	}

	[Fact]
	public void BossListShowsTheTimedBossAndLeadsToTheVersusScreen()
	{
		using (var game = AtQuestMap("veteran"))
		{
			// On questmain, Menu_List[1] opens the boss list over the map.
			game.Do("click Menu_List[1]", "wait 2");
			Assert.Contains("stack: bosslist, questmain", game.States);
			var s = game.Screens;
			Assert.Contains("boss_bossname (UILabel) \"Goblin Chief\"", s);
			Assert.Contains("boss_levelValue (UILabel) \"8\"", s);
			// The timer is matched only up to hours and minutes, because its seconds keep changing
			// while the test runs.
			Assert.Contains("boss_time (UITimer) \"23:59:", s);
			// boss_battle opens the Versus screen on top of the list, showing the boss's HP.
			game.Do("click boss_battle", "wait 2");
			Assert.Contains("stack: Versus, bosslist, questmain", game.States);
			Assert.Contains("ID_HP_Enemy (UILabel) \"4080\"", game.Screens);
		}
	}

	[Fact]
	public void ALevelGainedShowsTheLevelUpPopupThenThePointsAreAllocated()
	{
		using (var game = InFirstLevel("climber"))
		{
			// climber gains a level from the first step, and the level-up popup appears once the
			// talk is closed.
			game.Do("click Menu_List[0]", "wait 4", "click qd_ok");
			Assert.True(game.WaitFor(g => g.States.Contains("stack: levelup, questexplore")), game.Screens);
			game.Do("wait 4");
			var s = game.Screens;
			Assert.Contains("lv_level_text (UILabel) \"7\"", s);
			// Level 7 brings 3 stat points and an X5 item reward.
			Assert.Contains("lv_tianfu_text (UILabel) \"3\"", s);
			Assert.Contains("itemNum (UILabel) \"X5\"", s);
			game.Do("click lv_main", "wait 1");
			Assert.Contains("stack: playeraddpoint, questexplore", game.States);
			Assert.Contains("ps_avalible_point (UILabel) \"3\"", game.Screens);
			// no more points than there are
			game.Do("click ps_ap_add", "click ps_ap_add", "click ps_bp_add", "click ps_bp_add", "wait 1");
			s = game.Screens;
			// Four clicks meet three points: both AP clicks count, one BP click counts and the
			// second is ignored; ps_ap_add feeds ps_stamina_addpoint and ps_bp_add feeds
			// ps_mana_addpoint.
			Assert.Contains("ps_stamina_addpoint (UILabel) \"2\"", s);
			Assert.Contains("ps_mana_addpoint (UILabel) \"1\"", s);
			Assert.Contains("ps_avalible_point (UILabel) \"0\"", s);
			game.Do("click ps_save", "wait 2");
			Assert.Contains("stack: questexplore", game.States);
			// Saving returns to exploring with both bars at their new maximums, 32 AP and 16 BP.
			Assert.Contains("APText (UILabel) \"32/32\"", game.Screens);
			Assert.Contains("BpTxt (UILabel) \"16/16\"", game.Screens);
		}
	}
}
