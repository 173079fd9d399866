/*
 * Exercises the card upgrade screens (enhance, evolve and sell) through a GameSession, checking
 * the state stack and label text. For selling, it also calls the server's HTTP API directly.
 * AtUpgrade logs in a given account and opens Party and then its Upgrade entry to reach
 * enhanceCard; it can also switch tab through the menu list. Cards are picked by dragging the
 * first list entry onto a fixed screen point, so repeating the same drag on CardList[0] picks
 * successive cards.
 */
using System.Net.Http;
using System.Text;
using Xunit;

// enhance, evolve and sell cards (GameStateUpgradeBaseState and its three states)
public class JobsUpgradeTests
{
	// a player at enhanceCard (home: Party, then its menu's Upgrade); tab 0 stays there, else the menu entry (1 evolve, 2 sell)
	static GameSession AtUpgrade(string mobileId, int tab = 0)
	{
		var game = new GameSession(mobileId);
		game.CloseLoginReward(); game.Do("click Menu_List[2]", "wait 2", "click Menu_List[1]", "wait 2");
		if (tab > 0) game.Do("click Menu_List[" + tab + "]", "wait 2");
		return game;
	}

	[Fact]
	public void EnhanceFeedsTwoCardsToTheBaseCardAndShowsOldAndNewStats()
	{
		using (var game = AtUpgrade("veteran"))
		{
			Assert.Contains("stack: enhanceCard, chrome", game.States);
			// the Captain as base card, then two Footmen (cards in no squad) as fodder
			game.Do("drag CardList[0] 313 247", "wait 1", "drag CardList[0] 313 247", "wait 1", "drag CardList[0] 313 247", "wait 1");
			var s = game.Screens;
			Assert.Contains("EnhanceCard_SelectedCardList[1] (UITexture) texture=11001", s);
			// 240 is the gold cost shown for this base card once both fodder cards are placed.
			Assert.Contains("EnhanceCard_BaseCardDetailGold (UILabel) \"240\"", s);
			game.Do("click EnhanceCard_Enhance", "wait 1");
			Assert.Contains("stack: enhanceAnimation", game.States);
			game.Do("wait 7");
			// After the animation, enhanceResult replaces it on the stack, above chrome.
			Assert.Contains("stack: enhanceResult, chrome", game.States);
			s = game.Screens;
			Assert.Contains("EnhanceResult_OldLv (UILabel) \"1\"", s);
			Assert.Contains("EnhanceResult_NewLv (UILabel) \"2\"", s);
			Assert.Contains("EnhanceResult_NewHp (UILabel) \"715\"", s);
			game.Do("click Menu_List[0]", "wait 2");
			Assert.Contains("stack: enhanceCard", game.States);
			// The fed cards are used up, so after returning to enhanceCard the list no longer
			// reaches a sixth entry.
			Assert.DoesNotContain("CardList[5]", game.Screens);
		}
	}

	[Fact]
	public void EvolveMergesTwoCopiesIntoTheNextCard()
	{
		using (var game = AtUpgrade("veteran", 1))
		{
			Assert.Contains("stack: evolveCard, chrome", game.States);
			game.Do("drag CardList[0] 343 247", "wait 1", "drag CardList[0] 343 247", "wait 1");
			// With two copies dragged in, the evolve cost shown is 1050 gold.
			Assert.Contains("EvolveCard_Cost (UILabel) \"1050\"", game.Screens);
			game.Do("click EvolveCard_Evolve", "wait 1");
			Assert.Contains("stack: evolveAnimation", game.States);
			game.Do("wait 7");
			Assert.Contains("evolveResult, chrome", game.States);
			var s = game.Screens;
			Assert.Contains("EvolveResult_NewEvolveLevel (UILabel) \"1\"", s);
			Assert.Contains("EvolveResult_NewHp (UILabel) \"500\"", s);
			Assert.Contains("EvolveResult_FinalHp (UILabel) \"542\"", s);
		}
	}

	[Fact]
	public void SellSellsCardsThatAreInNoSquadForGold()
	{
		using (var game = AtUpgrade("veteran", 2))
		{
			Assert.Contains("stack: sellCard, chrome", game.States);
			// only the four cards outside the squads are listed
			Assert.DoesNotContain("texture=14005", game.Screens);
			game.Do("drag CardList[0] 273 157", "wait 1", "drag CardList[0] 273 157", "wait 1", "drag CardList[0] 273 157", "wait 1");
			Assert.Contains("SellCard_RewardGold (UILabel) \"550\"", game.Screens);
			game.Do("click SellCard_Sell", "wait 2");
			// The sale opens a dialog quoting the same 550 gold total that was shown before
			// selling.
			Assert.Contains("\"Sold for 550 gold.\"", game.Screens);
			game.Do("click ButtonOK", "wait 1");
			var s = game.Screens;
			// Three of the four listed cards were sold, so exactly one remains, at index 0.
			Assert.Contains("CardList[0] (UITexture) texture=13001", s);
			Assert.DoesNotContain("CardList[1]", s);
			// a card in a squad is refused by the server too
			using (var h = new HttpClient(new HttpClientHandler { UseProxy = false }))
			{
				var r = h.PostAsync(game.server.Url + "/cardserver/public/sellCard", new StringContent("gameVersion=1.0.0&mobileId=veteran&cards=1", Encoding.UTF8, "application/x-www-form-urlencoded")).Result.Content.ReadAsStringAsync().Result;
				// code 4 is the refusal returned here, and the login response that follows must
				// still report 8550 gold, unchanged by the refused request.
				Assert.Contains("\"code\":4", r);
				r = h.PostAsync(game.server.Url + "/cardserver/public/login", new StringContent("gameVersion=1.0.0&mobileId=veteran", Encoding.UTF8, "application/x-www-form-urlencoded")).Result.Content.ReadAsStringAsync().Result;
				Assert.Contains("\"gold\":8550", r);
			}
		}
	}

	[Fact]
	public void EvolveWithTooLittleGoldIsRefused()
	{
		// The thrifty account cannot pay for the evolve, so the same steps end in a confirm dialog
		// over evolveCard instead of the animation.
		using (var game = AtUpgrade("thrifty", 1))
		{
			game.Do("drag CardList[0] 343 247", "wait 1", "drag CardList[0] 343 247", "wait 1", "click EvolveCard_Evolve", "wait 2");
			Assert.Contains("stack: confirmDialoge, evolveCard", game.States);
			Assert.Contains("\"Not enough gold.\"", game.Screens);
		}
	}
}
