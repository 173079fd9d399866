/*
 * Drives a named account through scripted clicks and waits, then checks the widget dump in Screens
 * and the state stack in States. Each test first closes the daily login reward so it does not
 * cover home. Each then covers one flow: using an inventory item, the gift box, splitting stacks
 * over cells, the AP and BP bar prompts, or viewing and renaming a profile. Screens is a string
 * snapshot, so it is read again after every Do that changes the screen.
 */
using Xunit;

// inventory and gift box, using or buying a consumable, the player profile and rename
public class JobsItemsTests
{

	[Fact]
	public void InventoryUsesAnItemAndTheGiftBoxCountsDownAndCollectsAll()
	{
		// The account tired starts at 10 of 34 AP and keeps an AP Potion in the first item cell,
		// which the use step below relies on.
		using (var game = new GameSession("tired")) {
			game.CloseLoginReward();
			game.Do("click Chrome_Inventory", "wait 2", "click iv_item_root[1]", "wait 1");
			var s = game.Screens;
			Assert.Contains("stack: inventory", game.States);
			Assert.Contains("iv_info_ap (UILabel) \"10/34\"", s);
			Assert.Contains("iv_select_name (UILabel) \"AP Potion\"", s);
			// Using the potion fills AP to its maximum, taking 10/34 to 34/34.
			game.Do("click iv_use_button", "wait 2");
			Assert.Contains("iv_info_ap (UILabel) \"34/34\"", game.Screens);

			// card_tab_btn switches to the gift box tab; its first gift is a Ranger card with 167
			// hours left on its countdown.
			game.Do("click card_tab_btn", "wait 1", "click iv_item_root[1]", "wait 2");
			s = game.Screens;
			Assert.Contains("iv_select_name (UILabel) \"Ranger\"", s);
			Assert.Contains("HourValue (UILabel) \"167H\"", s);
			Assert.Contains("CurGems (UILabel) \"100\"", s);
			// Menu_Desc 1 here collects all gifts at once: gems go from 100 to 105 and the X5
			// stack leaves the list.
			game.Do("click Menu_Desc 1", "wait 2");
			s = game.Screens;
			Assert.Contains("CurGems (UILabel) \"105\"", s);
			Assert.DoesNotContain("itemNum (UILabel) \"X5\"", s);
		}
	}

	[Fact]
	public void ItemsAboveTheirStackSizeFillOneCellPerStack()
	{
		// captain holds more of some items than one cell's stack size, so one item type fills
		// several cells; six of the twenty cells are in use.
		using (var game = new GameSession("captain")) {
			game.CloseLoginReward();
			game.Do("click Chrome_Inventory", "wait 2");
			var s = game.Screens;
			Assert.Contains("iv_info_size (UILabel) \"6/20\"", s);
			Assert.Contains("itemNum (UILabel) \"X9\"", s);
			Assert.Contains("itemNum (UILabel) \"X3\"", s);
			// Cells are numbered from 0, so twenty cells end at iv_item_root[19]; a root at index
			// 20 would be a cell too many.
			Assert.Contains("iv_item_root[19]", s);
			Assert.DoesNotContain("iv_item_root[20]", s);
		}
	}

	[Fact]
	public void ACardGiftIsRefusedWhileTheCardStorageIsFull()
	{
		using (var game = new GameSession("broke")) {
			game.CloseLoginReward();
			// broke's card storage is full, so using a card gift brings up a notice over the
			// inventory instead of adding a card.
			game.Do("click Chrome_Inventory", "wait 2", "click card_tab_btn", "wait 1", "click iv_item_root[1]", "wait 1", "click iv_use_button", "wait 1");
			Assert.Contains("stack: confirmDialoge, inventory", game.States);
			Assert.Contains("\"Your card storage is full.\"", game.Screens);
			// Collect-all is refused with the same notice, so a full storage blocks both ways of
			// taking a card gift.
			game.Do("click ButtonOK", "wait 1", "click Menu_Desc 1", "wait 1");
			Assert.Contains("\"Your card storage is full.\"", game.Screens);
		}
	}

	[Fact]
	public void TheApBarPromptUsesAPotionAndAFullBarOnlyTellsSo()
	{
		using (var game = new GameSession("tired")) {
			game.CloseLoginReward();
			// Tapping the AP bar opens the item prompt over chrome; tired owns a potion, so the
			// button reads Use rather than a buy label.
			game.Do("click ApBar", "wait 1");
			var s = game.Screens;
			Assert.Contains("stack: UserItemPrompt, chrome", game.States);
			Assert.Contains("ItemName (UILabel) \"AP Potion\"", s);
			Assert.Contains("BuyStr (UILabel) \"Use\"", s);
			game.Do("click BuyOrUseBtn", "wait 2");
			// After use the prompt closes and the bar shows full AP; a second tap then only raises
			// a notice and opens no prompt.
			Assert.Contains("stack: chrome", game.States);
			Assert.Contains("ApValue (UILabel) \"34/34\"", game.Screens);
			game.Do("click ApBar", "wait 1");
			Assert.Contains("stack: confirmDialoge, chrome", game.States);
			Assert.Contains("\"Your AP is full.\"", game.Screens);
		}
	}

	[Fact]
	public void BuyingAPotionWithoutTheGemsOpensTheGemShop()
	{
		using (var game = new GameSession("broke")) {
			game.CloseLoginReward();
			// broke has 5 gems and the BP potion costs 10, so Buy and Use cannot pay and the gem
			// shop opens instead, still showing 5.
			game.Do("click BpBar", "wait 1");
			var s = game.Screens;
			Assert.Contains("BuyButtonText (UILabel) \"Buy and Use\"", s);
			Assert.Contains("ItemPrice (UILabel) \"10\"", s);
			game.Do("click BuyOrUseBtn", "wait 2");
			Assert.Contains("stack: payment, chrome", game.States);
			Assert.Contains("pm_gem_num (UILabel) \"5\"", game.Screens);
		}
	}

	[Fact]
	public void TheProfileShowsOwnStatsAndARenameScrollChangesTheName()
	{
		using (var game = new GameSession("tired")) {
			game.CloseLoginReward();
			game.Do("click ProfilePart", "wait 2");
			var s = game.Screens;
			Assert.Contains("stack: playerInfo", game.States);
			// PalyerInfo_Name is the widget name as the game spells it; assertions must match it
			// letter for letter.
			Assert.Contains("PalyerInfo_Name (UILabel) \"Tired\"", s);
			Assert.Contains("PlayerInfo_Level (UILabel) \"8\"", s);
			Assert.Contains("ApValue (UILabel) \"10/34\"", s);
			Assert.Contains("PlayerInfo_UCC (UILabel) \"3\"", s);
			// Typing a new name opens the item prompt for a Rename Scroll, and the name only
			// changes once BuyOrUseBtn spends it.
			game.Do("click NameEditBtn", "type ForInput Sleepy", "wait 1");
			Assert.Contains("ItemName (UILabel) \"Rename Scroll\"", game.Screens);
			game.Do("click BuyOrUseBtn", "wait 2");
			Assert.Contains("stack: playerInfo", game.States);
			Assert.Contains("PalyerInfo_Name (UILabel) \"Sleepy\"", game.Screens);
		}
	}

	[Fact]
	public void AnotherPlayersProfileComesFromTheServerAndCannotBeRenamed()
	{
		using (var game = new GameSession("veteran")) {
			game.CloseLoginReward();
			// Menu_Desc 4 opens the arena, Menu_Desc 2 its ranking, and VewPlayer 1 the first
			// listed player, whose profile the server supplies.
			game.Do("click Menu_Desc 4", "wait 2", "click EnterSmallArena", "wait 2", "click Menu_Desc 2", "wait 2", "click VewPlayer 1", "wait 2");
			var s = game.Screens;
			Assert.Contains("stack: playerInfo, PVPRanking", game.States);
			Assert.Contains("PalyerInfo_Name (UILabel) \"Bot Greta\"", s);
			Assert.Contains("PlayerInfo_Level (UILabel) \"9\"", s);
			game.Do("click NameEditBtn", "wait 1");
			// On another player's profile the edit button opens no input, so Do returns the
			// message that no ForInput field is active instead of typing.
			Assert.Equal("no active input ForInput", game.Do("type ForInput Greta").Trim());
			game.Do("click Menu_Desc 1", "wait 1");
			Assert.Contains("stack: PVPRanking", game.States);
		}
	}

	[Fact]
	public void AnEmptyNameIsRefusedAndKeepsTheOldName()
	{
		using (var game = new GameSession("tired")) {
			game.CloseLoginReward();
			// The typed text is only spaces, so the name is blank; it is refused with Invalid
			// request. and the label keeps Tired.
			game.Do("click ProfilePart", "wait 2", "click NameEditBtn", "type ForInput  ", "wait 1", "click BuyOrUseBtn", "wait 2");
			var s = game.Screens;
			Assert.Contains("\"Invalid request.\"", s);
			Assert.Contains("PalyerInfo_Name (UILabel) \"Tired\"", s);
		}
	}
}
