/*
 * Drives a GameSession through the summon screen with scripted clicks and waits, then checks the
 * state stack and label text after each step. AtSummon logs in the veteran account, closes the
 * login reward and opens summon. Each test owns its session through using, so the session is
 * disposed when the test ends. Do takes commands such as click with a node id and slot, or wait
 * with a count. States and Screens are text dumps that the assertions search for substrings.
 */
using Xunit;

// summon cards (gacha), the summon animation and its result, the card profile
public class JobsSummonTests
{
	// veteran (500 gems, 200 friend points, 1 summon stone, 7 cards) at the summon screen
	static GameSession AtSummon()
	{
		var game = new GameSession("veteran");
		game.CloseLoginReward(); game.Do("click Menu_Desc 1", "wait 2");
		return game;
	}

	[Fact]
	public void TenFriendSummonsListTheCardsAndACardOpensItsProfile()
	{
		using (var game = AtSummon())
		{
			var s = game.Screens;
			Assert.Contains("stack: summon", game.States);
			Assert.Contains("ID_Name (UILabel) \"Friend Summon\"", s);
			Assert.Contains("ID_Name (UILabel) \"Premium Summon\"", s);
			Assert.Contains("ID_Cost (UILabel) \"300\"", s);
			// Slot 1 is the friend summon, which runs an animation and then lists its cards
			// instead of opening one profile.
			game.Do("click Do_Summon 1", "wait 1");
			Assert.Contains("stack: summonAnimation, summon", game.States);
			// The animation state stays on the stack until enough waits have passed; 16 is the
			// count used here to reach summonResult.
			game.Do("wait 16");
			Assert.Contains("stack: summonResult, summon", game.States);
			Assert.Contains("ID_Title (UILabel) \"You summoned 10 cards\"", game.Screens);
			game.Do("click Summon_CardList[0]", "wait 1");
			Assert.Contains("stack: CardProfile, summonResult", game.States);
			Assert.Contains("Level (UILabel) \"Lv.1/", game.Screens);
			game.Do("click Close", "wait 1", "click Menu_Desc 1", "wait 1");
			s = game.Screens;
			Assert.Contains("ID_Charm (UILabel) \"0\"", s);
			// 17/70 is the veteran's 7 cards plus the 10 just summoned, against a limit of 70.
			Assert.Contains("ID_Card (UILabel) \"17/70\"", s);
			// no friend points left: the prompt, no request
			game.Do("click Do_Summon 1", "wait 1");
			Assert.Contains("stack: confirmDialoge, summon", game.States);
			Assert.Contains("Not enough friend points", game.Screens);
		}
	}

	[Fact]
	public void OneCardShowsItsProfileAndShortGemsOrStonesLeadToTheOffers()
	{
		using (var game = AtSummon())
		{
			// Slot 2 is the premium summon, which yields one card and opens its profile directly
			// over summon without a result list.
			game.Do("click Do_Summon 2", "wait 4");
			Assert.Contains("stack: CardProfile, summon", game.States);
			Assert.Contains("SkillName (UILabel)", game.Screens);
			game.Do("click Close", "wait 1");
			// 500 gems less one premium summon leaves 200, so the premium cost is 300 and the next
			// premium summon cannot be paid, which opens the payment offer.
			Assert.Contains("CurGems (UILabel) \"200\"", game.Screens);
			game.Do("click Do_Summon 2", "wait 2");
			Assert.Contains("stack: payment, summon", game.States);
			game.Do("click pm_close", "wait 1");
			// Slot 3 spends the single summon stone: 7 cards plus the premium card plus this one
			// give 9/70.
			game.Do("click Do_Summon 3", "wait 4", "click Close", "wait 1");
			Assert.Contains("ID_SummonStone (UILabel) \"0\"", game.Screens);
			Assert.Contains("ID_Card (UILabel) \"9/70\"", game.Screens);
			// With no stones left, the item prompt for Summon Stone appears instead of a summon.
			game.Do("click Do_Summon 3", "wait 1");
			Assert.Contains("stack: UserItemPrompt, summon", game.States);
			Assert.Contains("ItemName (UILabel) \"Summon Stone\"", game.Screens);
		}
	}

	[Fact]
	public void APartyCardOpensItsProfile()
	{
		using (var game = new GameSession("veteran"))
		{
			// Menu_Desc 3 opens the party screen, and DeckTable[0][1] is the second card of the
			// first deck, identified below by portrait texture and HP.
			game.CloseLoginReward(); game.Do("click Menu_Desc 3", "wait 2", "click MainParty_DeckTable[0][1]", "wait 1");
			Assert.Contains("stack: CardProfile, MainParty", game.States);
			var s = game.Screens;
			Assert.Contains("Portrait (UITexture) texture=24005", s);
			Assert.Contains("HP (UILabel) \"800\"", s);
			game.Do("click Close", "wait 1");
			// Closing pops the profile, leaving MainParty alone on the stack.
			Assert.Contains("stack: MainParty", game.States);
		}
	}
}
