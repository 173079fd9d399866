using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Xunit;

// the first-time experience of a new player (story, race, guided steps, offline replay, broken FTE)
public class JobsFteTests
{
	/// <summary>
	/// Five taps through the story pages, then a wait for the race choice.
	/// </summary>
	static readonly string[] Story = { "click StoryBoard", "click StoryBoard", "click StoryBoard", "click StoryBoard", "click StoryBoard", "wait 1" };

	[Fact]
	public void ANewPlayerGoesFromTheStoryThroughTheGuidedStepsToHome()
	{
		using (var game = new GameSession("greenhorn"))
		{
			Assert.Contains("stack: StoryBoard", game.States);
			game.Do(Story);
			Assert.Contains("RaceName (UILabel) \"Elf\"", game.Screens);
			game.Do("click Elf", "wait 1", "click Confirm", "wait 4");
			Assert.Contains("stack: chrome", game.States);
			Assert.Contains("ID_GuideMsg (UILabel) \"Tap Quest to start your adventure.\"", game.Screens);
			// quest map, city, level, five moves (two card drops), the boss
			game.Do("click ID_ClickArea", "wait 3", "click ID_ClickArea", "wait 3", "click ID_ClickArea", "wait 3", "click ID_ClickArea", "wait 6",
				"click ID_ClickArea", "wait 4", "click Card", "wait 3", "click ID_ClickArea", "wait 5", "click ID_ClickArea", "wait 5", "click Card", "wait 3",
				"click ID_ClickArea", "wait 6");
			Assert.Contains("stack: Versus, questexplore", game.States);
			game.Do("click ID_ClickArea", "wait 8");
			// No raw skill key may show in place of a name.
			Assert.DoesNotContain("skill.name.0", game.Screens);
			game.Do("click ID_Skip", "wait 8");
			Assert.Contains("stack: PVEResult", game.States);
			Assert.Contains("ResultLable (UILabel) \"Victory\"", game.Screens);
			// home, the gift summon and its card
			game.Do("click ID_ClickArea", "wait 4", "click ID_ClickArea", "wait 3", "click ID_ClickArea", "wait 10");
			Assert.Contains("stack: CardProfile, summon", game.States);
			Assert.Contains("Name (UILabel) \"Stonebeard\"", game.Screens);
			// party: the new card into the party, then enhance
			game.Do("click Close", "wait 3", "click ID_ClickArea", "wait 3", "click ID_ClickArea", "wait 3",
				"drag DeckColumn[1] 360 0", "wait 2", "drag CardList[0] -197 -44", "wait 2");
			Assert.Contains("ID_GuideMsg (UILabel) \"Tap Back to save your party.\"", game.Screens);
			game.Do("click ID_ClickArea", "wait 3");
			// Relies on the dump's newline-and-indent layout: the card must sit under [0][1].
			Assert.Contains("[0][1] (UIPanel)\n        border (UISpriteSliced)\n        Card (UITexture) texture=24005", game.Screens); // the saved party
			game.Do("click ID_ClickArea", "wait 4", "drag CardList[0] 313 247", "wait 2", "drag CardList[0] 313 247", "wait 2", "click ID_ClickArea", "wait 6");
			Assert.Contains("stack: enhanceResult", game.States);
			Assert.Contains("EnhanceResult_OldHp (UILabel) \"650\"", game.Screens); // the Captain, CardList[0]
			game.Do("click ID_ClickArea", "wait 3");
			Assert.Contains("ID_GuideMsg (UILabel) \"Well done! Enjoy the game.\"", game.Screens);
			// The FTE flag stays set until the last guide message is tapped away.
			Assert.True(GameStateFTE.IsInFte);
			game.Do("click ID_ClickArea", "wait 3");
			Assert.False(GameStateFTE.IsInFte);
			Assert.DoesNotContain("FTEGuide", game.Screens);
			// completeFTE{race}: the server keeps the race and what the replayed steps gave (level 2, 7 cards), and sends them back
			Assert.Equal(4, PlayerInfoUtil.race);
			Assert.Equal(2, PlayerInfoUtil.level);
			Assert.Equal(7, PlayerInfoUtil.currCardCount);
		}
	}

	[Fact]
	public void CancelingTheRaceGoesBackAndARestartInTheMiddleBeginsTheStoryAgain()
	{
		using (var game = new GameSession("greenhorn"))
		{
			game.Do(Story);
			game.Do("click Human", "wait 1", "click Cancel", "wait 1");
			Assert.Contains("stack: FactionSelect", game.States);
			Assert.DoesNotContain("CardDesc", game.Screens);
			game.Do("click Human", "wait 1", "click Confirm", "wait 4", "click ID_ClickArea", "wait 3");
			Assert.Contains("stack: questmain", game.States);
			AppMgr.RestartGame(true);
			game.Do("wait 2");
			game.Login("greenhorn");
			Assert.Contains("stack: StoryBoard", game.States);
		}
	}

	// an fte_ account runs the steps online: the server finishes each step a request carries and keeps the committed one for a restart
	[Fact]
	public void OnlineTheServerFinishesEveryStepAndARestartResumesAfterTheCommittedOne()
	{
		// Whatever the online run leaves in m_bOffline, finally sets it back to true so later
		// tests run offline.
		try {
			using (var game = new GameSession("fte_abe"))
			{
				game.Do(Story);
				game.Do("click Elf", "wait 1", "click Confirm", "wait 4", "click ID_ClickArea", "wait 3", "click ID_ClickArea", "wait 3", "click ID_ClickArea", "wait 3");
				Assert.Contains("ID_GuideMsg (UILabel) \"Tap Go to explore.\"", game.Screens);
				game.Do("click ID_ClickArea", "wait 6");
				AppMgr.RestartGame(true);
				game.Do("wait 2");
				game.Login("fte_abe");
				Assert.Contains("stack: chrome", game.States);
				Assert.DoesNotContain("FTEGuide", game.Screens);
			}
		} finally { GameStateFTE.m_bOffline = true; }
	}

	// every step the server finishes (needServer) is finished by the offline replay of each race, before the step's own events
	[Theory]
	[InlineData(1)]
	[InlineData(2)]
	[InlineData(3)]
	[InlineData(4)]
	public void EachRaceReplaysEveryServerStep(int race)
	{
		// Each race has its own config file in the test output folder.
		var vo = JsonConvert.DeserializeObject<FTEStageListVO>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources/config/responeJson" + race + ".txt")));
		foreach (int step in new[] { 50, 60, 70, 80, 90, 100, 110, 120, 150, 210, 250 })
		{
			// The first event of every listed step must finish that same step.
			var first = vo.GetMsg(1, step)[0];
			Assert.Equal("fteStepFinish", (string)first["id"]);
			Assert.Equal(step, (int)first["data"]["fteStep"]);
		}
		// Step 1 must carry the chosen race in playerInfoUpdate.
		Assert.Equal(race, (int)vo.GetMsg(1, 1).First(m => (string)m["id"] == "playerInfoUpdate")["data"]["race"]);
		// Step 150 must hold the gacha that gives the gift card.
		Assert.Contains(vo.GetMsg(1, 150), m => (string)m["id"] == "doGacha");
	}
}
