/*
 * Shows one combo as a popup. OnEnter stores the ComboItemVO in a data store, which the bonus link
 * and the card list read by name. It then sets the rarity sprite and wires both close nodes to pop
 * the state. The static isScreenClick is set by whoever opens the popup. It decides whether the
 * full-screen tap area is shown and whether tapping a card pushes that card's profile.
 */
using UnityEngine;
using ZENLANIX.State;
using ZENLANIX.UI;

/// <summary>
/// A combo's details (icon, name, condition, effect) and the cards that make it.
/// </summary>
public class GameStateComboInfo : GameState
{
	public const string StateName = "ComboInfo";
	public const string DataStore_ComboInfo = "DataStore_ComboInfo";

	// opened from a screen (party) rather than from a card profile: a tap anywhere closes it and its cards open their profile
	public static bool isScreenClick = true;

	ComboItemVO comboVO;

	public override string id { get { return StateName; } }
	public override bool HidePrevious { get { return false; } }

	public override void Initialize()
	{
		CreateDataStoreClass<ComboItemVO>(DataStore_ComboInfo);
	}

	protected override void OnEnter(object data)
	{
		comboVO = data as ComboItemVO;
		if (comboVO == null)
			return;
		GameState.GetDataStore(DataStore_ComboInfo).SetValue(string.Empty, comboVO);

		UIScreen screen = CreateScreen(StateName);
		TeamBonusDataLink.Link(screen, DataStore_ComboInfo, string.Empty);
		UISpriteAtlas rarity = screen.GetUINode("rarity") as UISpriteAtlas;
		rarity.SetData(comboVO.rarity);
		UICustomListLink cards = UICustomListLink.Link<UIDataLinkPortrait>(screen.GetUINode("ComboCards"), DataStore_ComboInfo, "deckItems");
		cards.actions.On<GameObject>("Event_OnClickCard", ShowCardDetail);

		UINode screenClick = screen.GetUINode("ScreenClick");
		screenClick.gameObject.SetActive(isScreenClick);
		UIEventListener.Get(screenClick.gameObject).onClick = Close;
		UIEventListener.Get(screen.GetUINode("close").gameObject).onClick = Close;
		PushScreen(screen, UIManager.ScreenGroup_Popup);
	}

	protected override void OnLeave()
	{
		// The screen is popped only if OnEnter passed its null check and pushed one.
		if (comboVO != null)
			PopScreen(UIManager.ScreenGroup_Popup);
		comboVO = null;
	}

	/// <summary>
	/// Only the store is rewritten here; the rarity sprite set in OnEnter is not redone.
	/// </summary>
	public void ResetData(ComboItemVO data)
	{
		if (data == null)
			return;
		comboVO = data;
		GameState.GetDataStore(DataStore_ComboInfo).SetValue(string.Empty, comboVO);
	}

	void ShowCardDetail(GameObject obj)
	{
		DeckItemVO vo = UIEventListener.Get(obj).parameter as DeckItemVO;
		if (vo != null && isScreenClick)
			GameStateCardProfile.ShowCardProfile(new CardProfileData() { item = vo });
	}

	void Close(GameObject obj)
	{
		PopState();
	}
}
