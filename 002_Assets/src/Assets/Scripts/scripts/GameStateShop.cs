/*
 * Runs the shop screen. OnEnter binds the gem count to the playerinfo store, wires three buttons
 * and sends the payouts request; the gem-shop button plays a sound and sends the request again.
 * OnShow sets the side menu and the background each time the state is shown. Inventory goes to the
 * inventory state with "fromShop" as its data, and close goes to chrome.
 */
using UnityEngine;
using ZENLANIX.State;
using ZENLANIX.UI;

/// <summary>
/// The gem shop: asks the server for the gem packages ("payouts", which PaymentState shows over it)
/// and leads to the inventory (whose back button returns here).
/// </summary>
public class GameStateShop : GameState
{
	public const string StateName = "shop";

	public override string id { get { return StateName; } }

	protected override void OnEnter(object data)
	{
		UIScreen screen = CreateScreen(StateName);
		UIGeneralNodeLink.Link(screen.GetUINode("CurGems"), "playerinfo", "gems");
		UIEventListener.Get(screen.GetUINode("GemShop").gameObject).onClick = OnGemShop;
		UIEventListener.Get(screen.GetUINode("Inventory").gameObject).onClick = OnInventory;
		UIEventListener.Get(screen.GetUINode("close").gameObject).onClick = OnClose;
		PushScreen(screen);
		RequestPayouts();
	}

	protected override void OnShow()
	{
		GameStateMenu.MenuData menu = new GameStateMenu.MenuData();
		menu.AddMenuItem("inventory", "sidebar.chrome.inventory", "GotoInventory", null);
		menu.AddMenuItem("back", "sidebar.common.back", "GotoChrome", null);
		GameState.ActiveState("menu", menu);
		GameState.ActiveState("Background", "Art/Common/background/common_bg");
	}

	protected override void OnLeave()
	{
		PopScreen();
	}

	void RequestPayouts()
	{
		// The request is built under GameStatePayouts.StateName.
		SendRequest(GetRequest(GameStatePayouts.StateName));
	}

	void OnGemShop(GameObject obj)
	{
		SoundHelper.PlaySFX(SoundName.UI_BuyGem);
		RequestPayouts();
	}

	void OnInventory(GameObject obj)
	{
		GameState.GotoState(GameInventoryState.StateName, "fromShop");
	}

	void OnClose(GameObject obj)
	{
		GameState.GotoState("chrome", null, true);
	}
}
