/*
 * Drives the party screens and checks them against what the server keeps. ServerState posts a
 * fresh login for the account and returns the raw reply, whose deck and nProfile fields show
 * whether a save reached the server. AtParty opens MainParty from home. EditParty and the preset
 * screen are entered from MainParty's menu and return to it on save. Cards move by drag commands
 * with screen offsets, so those offsets are tied to the current layout.
 */
using System.Net.Http;
using System.Text;
using Xunit;

// view or switch party, edit party (drag through UICursor, sort, setDeck), party presets
public class JobsPartyTests
{
	// a player at MainParty (home menu entry 3)
	static GameSession AtParty(string mobileId)
	{
		var game = new GameSession(mobileId);
		// Menu_List[2] on home opens MainParty; the same index on MainParty opens the presets,
		// which later tests rely on.
		game.CloseLoginReward(); game.Do("click Menu_List[2]", "wait 2");
		return game;
	}

	// what the server stand-in keeps: the events of a fresh login of that account
	static string ServerState(GameSession game, string mobileId)
	{
		// Unlike the mail helper, this sends a form with an explicit urlencoded content type; the
		// reply's events include the stored deck.
		using (var h = new HttpClient(new HttpClientHandler { UseProxy = false }))
			return h.PostAsync(game.server.Url + "/cardserver/public/login", new StringContent("gameVersion=1.0.0&mobileId=" + mobileId, Encoding.UTF8, "application/x-www-form-urlencoded")).Result.Content.ReadAsStringAsync().Result;
	}

	[Fact]
	public void MainPartyShowsSquadsTotalsTeamBonusAndTheSaveGate()
	{
		using (var game = AtParty("veteran"))
		{
			var s = game.Screens;
			Assert.Contains("stack: MainParty, chrome", game.States);
			// veteran's squad costs 14 of a 15 BP limit and has 1870 HP in total.
			Assert.Contains("TotalCost (UILabel) \"14/15\"", s);
			Assert.Contains("Hp (UILabel) \"1870\"", s);
			Assert.Contains("MainParty_DeckTable[0][2] (UIPanel)", s);
			Assert.Contains("lockTip (UILabel) \"Unlocks at level 10\"", s);
			// ComboPanel 5 opens the fifth bonus entry, Full Squad Bonus, in the TeamBonus state.
			game.Do("click ComboPanel 5", "wait 1");
			Assert.Contains("stack: TeamBonus, MainParty", game.States);
			Assert.Contains("name (UILabel) \"Full Squad Bonus\"", game.Screens);
			// Presets need level 10, so for veteran Menu_List[2] only shows the lock notice over
			// MainParty.
			game.Do("click close", "wait 1", "click Menu_List[2]", "wait 2");
			Assert.Contains("stack: confirmDialoge, MainParty", game.States);
			Assert.Contains("\"Unlocks at level 10\"", game.Screens);
		}
	}

	[Fact]
	public void EditPartySortsDragsCardsBetweenListAndSquadAndSavesTheDeck()
	{
		using (var game = AtParty("veteran"))
		{
			// The second Menu_List[0], now inside EditParty, opens the sort menu, and
			// sortOptionItem 2 gives the card order asserted below.
			game.Do("click Menu_List[0]", "wait 2", "click Menu_List[0]", "click sortOptionItem 2", "wait 1");
			Assert.Contains("static: menu, Background, UICursor", game.States);
			Assert.Contains("CardList[0] (UITexture) texture=13001\n      CardList[1] (UITexture) texture=11001\n      CardList[2] (UITexture) texture=11001\n      CardList[3] (UITexture) texture=12001", game.Screens);
			// the Ranger out of the squad, Archer and a Footman in: a full squad of cost 15
			game.Do("drag DeckColumn[2] 360 85", "wait 1", "drag CardList[4] -722 -88", "wait 1", "drag CardList[2] -512 -88", "wait 1");
			var s = game.Screens;
			Assert.Contains("TotalCost (UILabel) \"15/15\"", s);
			// The Footman lands in DeckColumn[3], the fourth slot.
			Assert.Contains("DeckColumn[3] (UIPanel)\n      border (UISpriteSliced)\n      Card (UITexture) texture=11001", s);
			game.Do("click ComboPanel", "wait 1");
			Assert.Contains("stack: ComboInfo, EditParty", game.States);
			Assert.Contains("name (UILabel) \"Shield Brothers\"", game.Screens);
			game.Do("click close", "wait 1", "click Menu_List[1]", "wait 2");
			Assert.Contains("stack: MainParty, chrome", game.States);
			Assert.Contains("TotalCost (UILabel) \"15/15\"", game.Screens);
			// The saved deck starts 1,2,4,5 where it held 1,2,3: card 3, the Ranger, left and
			// cards 4 and 5 joined, with -1 marking empty slots.
			Assert.Contains("\"deck\":[1,2,4,5,-1,", ServerState(game, "veteran"));
		}
	}

	[Fact]
	public void EditPartyRefusesADuplicateCardAndAPartyOverItsCost()
	{
		using (var game = AtParty("veteran"))
		{
			// CardList[0] is already in the squad, so dropping it on a slot is refused with a
			// notice.
			game.Do("click Menu_List[0]", "wait 2", "drag CardList[0] -307 -88", "wait 1");
			Assert.Contains("\"This card is already in the party.\"", game.Screens);
			// After the notice, Column1 is tapped and CardList[1] dropped, raising the cost to 17
			// of 15; the edit screen allows this, but saving does not.
			game.Do("click ButtonOK", "wait 1", "click Column1", "wait 1", "drag CardList[1] -422 -88", "wait 1");
			Assert.Contains("TotalCost (UILabel) \"17/15\"", game.Screens);
			game.Do("click Menu_List[1]", "wait 2");
			Assert.Contains("stack: confirmDialoge, EditParty", game.States);
			Assert.Contains("\"The party cost exceeds your maximum BP.\"", game.Screens);
			// The server deck still reads 1,2,3, so the refused save sent nothing.
			Assert.Contains("\"deck\":[1,2,3,-1,", ServerState(game, "veteran"));
		}
	}

	[Fact]
	public void SavePartyNamesSavesAndLoadsAPresetAndBuysSlotsWithGems()
	{
		using (var game = AtParty("captain"))
		{
			// captain may open presets: a slot is selected, named Alpha and saved with the current
			// squad.
			game.Do("click Menu_List[2]", "wait 2", "click optionList[1]", "click EditDeckName 2", "type input 2 Alpha", "click Save", "wait 2");
			Assert.Contains("stack: MainParty, chrome", game.States);
			// take the Ranger out, then load the preset again
			game.Do("click Menu_List[0]", "wait 2", "drag DeckColumn[2] 360 85", "wait 1", "click Menu_List[1]", "wait 2");
			// Dropping the Ranger lowers the cost from 14 to 10 of captain's 19, so the Ranger
			// costs 4.
			Assert.Contains("TotalCost (UILabel) \"10/19\"", game.Screens);
			game.Do("click Menu_List[2]", "wait 2");
			Assert.Contains("PartyName (UILabel) \"Alpha\"\n        HP (UILabel) \"1870\"", game.Screens);
			game.Do("click optionList[1]", "click Load", "wait 2");
			// Loading Alpha restores the saved squad and its cost of 14.
			Assert.Contains("TotalCost (UILabel) \"14/19\"", game.Screens);
			// Confirming optionList[3] buys a slot with gems, giving 4 of 6 slots.
			game.Do("click Menu_List[2]", "wait 2", "click optionList[3]", "wait 1", "click ButtonOK", "wait 2");
			Assert.Contains("tip (UILabel) \"4 / 6\"", game.Screens);
			game.Do("click optionList[4]", "wait 1", "click ButtonOK", "wait 2");
			Assert.Contains("\"Not enough gems.\"", game.Screens);
			// The second purchase fails for lack of gems, and the server's nProfile stays at 4.
			Assert.Contains("\"nProfile\":4", ServerState(game, "captain"));
		}
	}
}
