/*
 * Shows one card's profile as a popup over the current state. OnEnter takes a CardProfileData and
 * puts the card and its combo list into two data stores. The portrait and the combo list are bound
 * to those stores by name, while the text nodes are filled directly from the card. A combo row's
 * view event pushes the combo-info state on top of this one. The close button pops this state and,
 * when nothing is left on the stack, goes to the chrome state. OnLeave pops the popup only when
 * OnEnter got far enough to push one.
 */
using UnityEngine;
using ZENLANIX.State;
using ZENLANIX.UI;

/// <summary>
/// A card's profile: picture, name, stars, level, HP/ATK, its skill and the combos it takes part in.
/// </summary>
public class GameStateCardProfile : GameState
{
	public const string StateName = "CardProfile";
	public const string DataStore_CardProfile = "DataStore_CardProfile";
	public const string DataStore_CardProfileCombos = "DataStore_CardProfileCombos";

	private CardProfileData profile;

	public override string id { get { return StateName; } }
	public override bool HidePrevious { get { return false; } }

	public static void ShowCardProfile(CardProfileData data)
	{
		GameState.PushState(StateName, data);
	}

	// replaces the top state (the summon animation) by the profile
	public static void ShowCardProfile_Goto(CardProfileData data)
	{
		GameState.GotoState(StateName, data);
	}

	public override void Initialize()
	{
		CreateDataStoreClass<DeckItemVO>(DataStore_CardProfile);
		CreateDataStoreClass<ComboItemList>(DataStore_CardProfileCombos);
	}

	protected override void OnEnter(object data)
	{
		profile = data as CardProfileData;
		// Without a card, no screen is built or pushed; OnLeave checks the same condition before
		// popping.
		if (profile == null || profile.item == null)
			return;
		DeckItemVO card = profile.item;
		GameState.GetDataStore(DataStore_CardProfile).SetValue(string.Empty, card);
		ComboItemList combos = new ComboItemList();
		var list = DeckProxy.GetInstance().GetComboListByCardID(card.id);
		// A card with no combos keeps an empty list, which later turns on the NoCombo node.
		if (list != null)
			combos.list.AddRange(list);
		GameState.GetDataStore(DataStore_CardProfileCombos).SetValue(string.Empty, combos);

		UIScreen screen = CreateScreen(StateName);
		UIReference portrait = screen.GetUINode("Portrait") as UIReference;
		UIDataLinkPortrait.Link(portrait.refObject, DataStore_CardProfile, string.Empty);
		if (profile.isAnimationEnable)
		{
			// With animation on, the portrait starts fully transparent and fades to white over
			// half a second.
			portrait.refObject.color = new Color(1f, 1f, 1f, 0f);
			UITweenColor.Begin(portrait.refObject.gameObject, 0.5f, Color.white);
		}

		screen.GetUINode("Name").SetData(StringUtil.GetString("card.name." + card.id));
		(screen.GetUINode("Stars") as UIGrid).count = card.star;
		screen.GetUINode("Level").SetData(StringUtil.GetString("common.lv") + card.level + "/" + card.maxLevel);
		screen.GetUINode("HP").SetData(card.HP);
		screen.GetUINode("ATK").SetData(card.ATK);
		screen.GetUINode("SkillName").SetData(StringUtil.GetString("skill.name." + card.skillId));
		screen.GetUINode("SkillDesc").SetData(StringUtil.GetString("skill.effect." + card.skillId));

		UICustomListLink comboLink = UICustomListLink.Link<ProfileComboItemDataLink>(screen.GetUINode("ComboList"), DataStore_CardProfileCombos, "list");
		comboLink.actions.On<ComboItemVO>(ProfileComboItemDataLink.Event_ClickViewCombo, OnViewCombo);
		screen.GetUINode("NoCombo").gameObject.SetActive(combos.list.Count == 0);

		UIEventListener.Get(screen.GetUINode("Close").gameObject).onClick = OnClose;
		PushScreen(screen, UIManager.ScreenGroup_Popup);
	}

	protected override void OnLeave()
	{
		if (profile != null && profile.item != null)
			PopScreen(UIManager.ScreenGroup_Popup);
		profile = null;
	}

	void OnViewCombo(ComboItemVO vo)
	{
		if (vo == null)
			return;
		// The flag is cleared so that the combo popup opened from here has no full-screen tap area
		// and its cards do not open another profile.
		GameStateComboInfo.isScreenClick = false;
		GameState.PushState(GameStateComboInfo.StateName, vo);
	}

	void OnClose(GameObject obj)
	{
		SoundHelper.PlaySFX("UI/Button/Tap");
		PopState();
		// If popping left no state on the stack, chrome is entered so there is still a state to
		// show.
		if (string.IsNullOrEmpty(GetTopStateName()))
			GameState.GotoState("chrome", null, true);
	}
}
