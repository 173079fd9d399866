/*
 * Drives the party screen state. On entry it registers four data stores, fills them from DeckProxy
 * through a cached PartyData, then builds the screen and binds each UI node to a store or a
 * handler. Dragging and dropping a card rewrites the table order in DeckProxy and refreshes the
 * squad summaries. The home, back, upgrade, save-slot and party-type exits all go through
 * SaveDeck, with the next step passed as a callback. The stores exist only between OnEnter and
 * OnLeave, so the screen links work only while this state is entered.
 */
using System.Collections.Generic;
using UnityEngine;
using ZENLANIX.State;
using FC.DS;
using ZENLANIX.UI;
using ZENLANIX.Net;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Text;
using System;

public class GameStateParty : GameStateBaseParty
{
	public const string StateName = "MainParty";

	public const string DataStore_PartyTeamBonus = "DataStore_PartyTeamBouns";

	public const string DataStore_PartyTableData = "DataStore_PartyTableData";

	public const string DataStore_PartySquadInfoData = "DataStore_PartySquadInfoData";

	public const string DataStore_DeckTopInfo = "DataStore_DeckTopInfo";

	/// <summary>
	/// Created on the first InitDataStore call and refilled on later calls, so switching party type
	/// reuses the same object.
	/// </summary>
	PartyData partyData;
	DeckTableDataLink deckTableDataLink;
	DeckTopInfoDataLink.DeckTopInfoData deckTopInfoData;

	/// <summary>
	/// Holds the quest and arena switch buttons at indices 0 and 1, in the order SetButtonState
	/// compares against the party type value.
	/// </summary>
	UIButtonSliced[] buttons;

	UIButtonSliced[] buttonsSliceSprites;
	
	public override string id {
		get {
			return StateName;
		}
	}

	public override void Initialize()
	{
	}
	
	public override void Dispose ()
	{
		base.Dispose ();
	}
	
	void RegisterDataStore()
	{
		CreateDataStoreClass<List<ComboItemVO>>(DataStore_PartyTeamBonus);
		CreateDataStoreClass<DeckTableData> (DataStore_PartyTableData);
		CreateDataStoreClass<List<SquadInfoData>> (DataStore_PartySquadInfoData);
		CreateDataStoreClass<DeckTopInfoDataLink.DeckTopInfoData> (DataStore_DeckTopInfo);
	}

	void UnRegisterDataStore()
	{
		DeleteDataStore (DataStore_PartyTeamBonus);
		DeleteDataStore (DataStore_PartyTableData);
		DeleteDataStore (DataStore_PartySquadInfoData);
		DeleteDataStore (DataStore_DeckTopInfo);
	}
	
	/// <summary>
	/// When resetData is true, DeckProxy is reinitialized for the given type first; otherwise its
	/// current table is reused. The squad info and team bonuses are derived from cardTableData, so
	/// the table has to be assigned before SetSquadInfo runs. All three stores are republished, and
	/// then the top info is replaced.
	/// </summary>
	void InitDataStore(bool resetData,DeckProxy.PartyType type = DeckProxy.PartyType.QUEST)
	{
		//初始化数据结构, resetData为是否刷新
		if (resetData) {
			DeckProxy.GetInstance ().InitData (type);
		}
		
		if (partyData == null) {
			partyData = new PartyData();
			partyData.Init(); 
		}
		
		partyData.cardTableData = DeckProxy.GetInstance ().GetDeckTableData ();
		partyData.SetSquadInfo (partyData.cardTableData.tableData);
		partyData.SetTeamBonus(resetData);
		
		GameState.GetDataStore(DataStore_PartySquadInfoData).SetValue (string.Empty, partyData.squadInfoList);
		GameState.GetDataStore (DataStore_PartyTableData).SetValue (string.Empty, partyData.cardTableData);
		GameState.GetDataStore (DataStore_PartyTeamBonus).SetValue (string.Empty, partyData.teamBonuses);
		SetTopInfo ();
	}
	
	/// <summary>
	/// Publishes a newly constructed top info object on every InitDataStore call instead of
	/// updating the previous one.
	/// </summary>
	void SetTopInfo()
	{
		deckTopInfoData = new DeckTopInfoDataLink.DeckTopInfoData ();
		GameState.GetDataStore (DataStore_DeckTopInfo).SetValue (string.Empty, deckTopInfoData);
	}
	
	/// <summary>
	/// Both null data and data that casts to null fall back to a default PartyParam. The stores are
	/// registered and filled before CreateScreen and InitScreen, because the links made in
	/// InitScreen bind to those store ids.
	/// </summary>
	protected override void OnEnter (object data)
	{
		PartyParam param = null;
		if(data != null)
		{
			param = ( PartyParam )data;
		}
		
		if(param == null)
		{
			param = new PartyParam();
		}
		
		RegisterDataStore ();
		InitDataStore (param.resetData, param.curPartyType);
		party = CreateScreen (id);
		InitScreen (party);
		PushScreen (party);
	}
	
	protected override void OnShow ()
	{
		base.OnShow ();
		SetMenuAndBg ();
	}

	/// <summary>
	/// The quest and arena button nodes carry the click handlers, while the separately looked-up
	/// "quest" and "arena" sprite nodes carry the highlight that SetButtonState changes.
	/// </summary>
	void InitScreen(UIScreen screen)
	{
		// card table
		UINode tableNode = screen.GetUINode ("MainParty_DeckTable");
		deckTableDataLink = DeckTableDataLink.Link (tableNode, DataStore_PartyTableData, "tableData", "");
		deckTableDataLink.actions.On<GameObject>("Event_OnClickCard", ShowCardDetail);
		deckTableDataLink.actions.On<GameObject> ("Event_OnDragStartCard", OnDragStartColumn);
		deckTableDataLink.actions.On<GameObject> ("Event_OnDropCard", OnDropColumn);
		deckTableDataLink.actions.On<GameObject,Vector2> ("Event_OnDragingCard", OnDragingColumn);
		
		// squad list
		UINode squadNode = screen.GetUINode ("SquadInfoList");
		UICustomListLink squadListLink = UICustomListLink.Link<SquadInfoDataLink>(squadNode,DataStore_PartySquadInfoData,"");

		// top
		UINode topInfoNode = screen.GetUINode ("TopPanel");
		var topInfoLink = DeckTopInfoDataLink.Link (topInfoNode, DataStore_DeckTopInfo, "", DeckTopInfoDataLink.TopInfoType.PARTY);

		// home button
		UINode homeButton = screen.GetUINode ("Home");
		UIEventListener.Get(homeButton.gameObject).onClick = SaveDeckGoToChrome;
		
		// buff list
		UINode buffNode = screen.GetUINode ("TeamBuff");
		UICustomListLink buffListLink = UICustomListLink.Link<ComboItemDatalink> (buffNode, DataStore_PartyTeamBonus, "");

		// quest switch button
		var questButton = screen.GetUINode ("questButton") as UIButtonSliced;
		var questButtonSprite = screen.GetUINode ("quest") as UIButtonSliced;
		UIEventListener.Get(questButton.gameObject).onClick = SaveDeckShowQuestParty;
		
		// arena switch button
		var arenaButton = screen.GetUINode ("arenaButton") as UIButtonSliced;
		var arenaButtonSprite = screen.GetUINode ("arena") as UIButtonSliced;
		UIEventListener.Get(arenaButton.gameObject).onClick = SaveDeckShowArenaParty;

		buttons = new UIButtonSliced[2];
		buttons [0] = questButton;
		buttons [1] = arenaButton;

		buttonsSliceSprites = new UIButtonSliced[2];
		buttonsSliceSprites [0] = questButtonSprite;
		buttonsSliceSprites [1] = arenaButtonSprite;

		SetButtonState ();
	}

	// set party switch button state
	void SetButtonState()
	{
		for(int i=0,iMax = 2;i<iMax;i++)
		{
			// The slot whose index equals the current party type's integer value gets the hover
			// slice, and the other slot gets the disabled slice. For example, with a type value of
			// 1 the arena sprite is highlighted and the quest sprite is dimmed.
			if(i == (int)DeckProxy.GetInstance().GetCurPartyType())
			{
				buttonsSliceSprites[i].slicedData = buttonsSliceSprites[i].hoverSliceData;
			}
			else
			{
				buttonsSliceSprites [i].slicedData = buttonsSliceSprites [i].disableSliceData;
			}
		}
	}

	
	protected override void OnLeave ()
	{
		UnRegisterDataStore ();
		ClearScreens ();
	}
	
	/// <summary>
	/// Runs on every OnShow, so the menu is rebuilt each time this screen is shown again. The edit
	/// entry names a target state, while upgrade, save and back carry callbacks that save the deck
	/// first.
	/// </summary>
	void SetMenuAndBg()
	{
		GameStateMenu.MenuData data = new GameStateMenu.MenuData ();
		data.AddMenuItem ("editParty","deck.editButton.text","GotoPartyEdit");
		data.AddMenuItem ("upgrade","sidebar.chrome.upgrade",string.Empty,SaveDeckGotoUpgrade);
		data.AddMenuItem ("saveParty","sidebar.deck.save",string.Empty,SaveDeckGoToSaveParty);
		data.AddMenuItem ("back", "sidebar.common.back",string.Empty , Back);
		data.bShowBuyGems = true;
		
		GameState.ActiveState ("menu", data);
	}
	
	public void OnDragStartColumn(GameObject go)
	{
		// The drag and drop handlers get the column link back from the listener's parameter, and
		// they ignore any object that has no link.
		DeckColumnItemDataLink link = UIEventListener.Get (go).parameter as DeckColumnItemDataLink;
		
		if (link != null) {
			SoundHelper.PlaySFX("UI/Piece/PickUp",1);
			link.OnDragStartColumn();
			
		}
	}
	
	public void OnDropColumn (GameObject go)
	{
		DeckColumnItemDataLink link = UIEventListener.Get (go).parameter as DeckColumnItemDataLink;
		if (link == null) {
			return;
		}
		SoundHelper.PlaySFX("UI/Piece/Place",1);
		link.OnDropColumn();
		// Only a completed drop calls SwitchColumn, so drag start and drag move leave DeckProxy
		// unchanged.
		SwitchColumn ();
		
	}
	
	/// <summary>
	/// Copies the card of every slot, in the order GetSlots returns them, into DeckProxy as the new
	/// table. It then recomputes the squad summaries from the columns and republishes only the
	/// squad store.
	/// </summary>
	void SwitchColumn()
	{
		List<DeckColumnItemDataLink> list = deckTableDataLink.GetSlots ();
		List<DeckItemVO> lisActualL = new List<DeckItemVO> ();
		for (int i = 0, len = list.Count; i < len; i++) {
			lisActualL.Add(list[i].GetData().cardData);
		}
		DeckProxy.GetInstance ().InitTableData (lisActualL);
		
		partyData.SetSquadInfo (deckTableDataLink.GetDeckColumnDataList());
		GameState.GetDataStore (DataStore_PartySquadInfoData).SetValue (string.Empty, partyData.squadInfoList);
	}
	
	void Back(GameStateMenu.MenuDataItem item)
	{
		SaveDeck (Pop);
	}
	
	/// <summary>
	/// After popping, goes to chrome when the revealed state is chrome or when no state name is
	/// left.
	/// </summary>
	void Pop()
	{
		PopState ();
		if (GetTopStateName ().Equals ("chrome") || string.IsNullOrEmpty(GetTopStateName())) {
			GotoChrome ();	
		}
	}
	
	void SaveDeckGoToSaveParty(GameStateMenu.MenuDataItem item)
	{
		SaveDeck (GoToSaveParty);
	}
	
	/// <summary>
	/// Opens the save slots only if GDSUtil allows it. Otherwise it shows an OK-only dialog whose
	/// text is filled in with the level returned by gds_CanSavePartyLevel.
	/// </summary>
	void GoToSaveParty()
	{
		bool show = GDSUtil.gds_CanSaveParty ();
		if (show) {
			GameState.GotoState(GameStateSaveParty.StateName);
		} else {
			int level = GDSUtil.gds_CanSavePartyLevel();
			string infoString = StringUtil.GetString("common.unlock.info",level);
			
			ConfirmDialogeData data = new ConfirmDialogeData(infoString,string.Empty,ConfirmDialogeData.ButtonFlag.OK);
			GameState.PushState("confirmDialoge",data);
		}
	}
	
	void SaveDeckGoToChrome(GameObject obj)
	{
		SoundHelper.PlaySFX ("UI/Button/Tap",1);
		SaveDeck (GotoChrome);
	}
	
	void SaveDeckGotoUpgrade(GameStateMenu.MenuDataItem item)
	{
		SaveDeck (GoToUpgrade);
	}
	
	void GoToUpgrade()
	{
		GameState.GotoState ("enhanceCard");
	}
	
	/// <summary>
	/// The reload for the other party type is handed to SaveDeck as its callback rather than run
	/// here, and the tap sound plays after that call.
	/// </summary>
	void SaveDeckShowQuestParty(GameObject obj)
	{
		SaveDeck (ShowQuestParty);
		SoundHelper.PlaySFX("UI/Button/Tap",1);
	}

	void ShowQuestParty()
	{
		// Passes resetData as true so that DeckProxy is reinitialized for the chosen type, then
		// moves the highlight to the matching switch.
		InitDataStore (true, DeckProxy.PartyType.QUEST);
		SetButtonState ();
	}
	
	void ShowArenaParty()
	{
		InitDataStore (true, DeckProxy.PartyType.ARENA);
		SetButtonState ();
	}
	
	void SaveDeckShowArenaParty(GameObject obj)
	{
		SaveDeck (ShowArenaParty);
		SoundHelper.PlaySFX("UI/Button/Tap",1);
	}
	
	public void OnDragingColumn(GameObject go,Vector2 delta)
	{
		DeckColumnItemDataLink link = UIEventListener.Get (go).parameter as DeckColumnItemDataLink;
		if (link == null) {
			return;
		}
		link.OnDragingColumn (delta);
	}
	
	public void ShowCardDetail(GameObject go)
	{
		DeckColumnItemDataLink link = UIEventListener.Get (go).parameter as DeckColumnItemDataLink;
		// Opens the card profile only when the link, its data and its card are all present, so
		// clicking an empty slot does nothing.
		if (link != null && link.GetData() != null && link.GetData ().cardData != null) {
			GameStateCardProfile.ShowCardProfile (new CardProfileData () { item = link.GetData().cardData });
		}
	}
}
