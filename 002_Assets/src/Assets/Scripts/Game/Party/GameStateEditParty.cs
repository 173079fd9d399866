/*
 * Runs the party-editing screen, where the player moves cards between a pool of cards not in the
 * deck and three deck columns (squads), and holds that party's data in PartyData. On entry the
 * state registers its data stores, fills them from DeckProxy, then builds the screen and links its
 * nodes to those stores, so the stores must exist and hold data before InitScreen runs. Drag
 * handlers change the current DeckColumnData and the pool list, then republish both stores,
 * recalculate squad info, save through DeckProxy and rebuild the top info. The fields columnIndex,
 * prop and desc carry the selected column and sort order between handlers.
 */
using System.Collections.Generic;

using ZENLANIX.State;
using ZENLANIX.UI;
using UnityEngine;

/// <summary>
/// Game state whose data stores are keyed by the constants below; each store is created in
/// RegisterDataStore on entry and deleted in UnRegisterDataStore on leave.
/// </summary>
public class GameStateEditParty : GameStateBaseParty
{

	public const string StateName = "EditParty";

	/// <summary>
	/// Store keys shared by the publishers in this class and the data links bound in InitScreen; a
	/// link and its publisher must use the same key.
	/// </summary>
	public const string DataStore_DeckTopInfo = "DataStore_DeckTopInfo";
	public const string DataStore_SacrificeCards = "DataStore_SacrificeCards";
	public const string DataStore_DeckColumnInfo = "DataStore_DeckColumnInfo";
	public const string DataStore_SquadInfo = "DataStore_SquadInfo";

    /// <summary>
    /// Static, so the setting set through AddRigidbody applies to every instance; when true, each
    /// drag start also calls SetCursorRigidbody on the cursor.
    /// </summary>
    private static bool addRigidbody = true;

    public override string id
    {
        get { return StateName; }
    }

    public override void Initialize()
    {
    }

    public override void Dispose()
    {
        base.Dispose();
    }

    /// <summary>
    /// Must run before InitDataStore, which fetches these stores by key and writes into them.
    /// </summary>
    void RegisterDataStore()
    {
		CreateDataStoreClass<List<SortOptionItemDataLink.SortOptionItem>>("DataStore_SortOptions");
        CreateDataStoreClass<DataList<DeckItemVO>>(DataStore_SacrificeCards);
        CreateDataStoreClass<DeckTopInfoDataLink.DeckTopInfoData>(DataStore_DeckTopInfo);
        CreateDataStoreClass<DeckColumnData>(DataStore_DeckColumnInfo);
        CreateDataStoreClass<SquadInfoData>(DataStore_SquadInfo);
    }

    void UnRegisterDataStore()
    {
        DeleteDataStore(DataStore_SacrificeCards);
        DeleteDataStore(DataStore_DeckTopInfo);
        DeleteDataStore(DataStore_DeckColumnInfo);
        DeleteDataStore(DataStore_SquadInfo);
		DeleteDataStore("DataStore_SortOptions");
    }

	/// <summary>
	/// Sort options are written last; the other three steps each publish their own store.
	/// </summary>
	private void InitDataStore()
	{
		SetTopInfo();
		InitSacrificeCards();
		InitPartyData();
		GameState.GetDataStore ("DataStore_SortOptions").SetValue (string.Empty, SortOptionItemDataLink.GetSortOptions());
	}

    /// <summary>
    /// Created once per state object and kept across later entries; only its card table and squad
    /// info are refreshed on each entry.
    /// </summary>
    PartyData partyData = null;
	/// <summary>
	/// Reloads the table from DeckProxy even when Init already set it, recalculates squad info for
	/// every column and resets the view to column 0.
	/// </summary>
	private void InitPartyData()
	{
		if (partyData == null) 
		{
			partyData = new PartyData ();		
			partyData.Init ();
		}

		partyData.cardTableData = DeckProxy.GetInstance ().GetDeckTableData ();
		partyData.SetSquadInfo (partyData.cardTableData.tableData);
		columnIndex = 0;
		InitColumnData ();
	}

    DeckColumnData deckColumnData = null;
    SquadInfoData squadInfoData = null;
    int columnIndex = 0;
    DeckColumnDataLink deckColumnDataLink;

    /// <summary>
    /// Publishes the column and squad data for columnIndex; called on entry and after each column
    /// switch so the linked UI follows the selection.
    /// </summary>
    void InitColumnData()
    {
        deckColumnData = partyData.GetDeckColunmData(columnIndex);
        squadInfoData = partyData.GetSquadInfoData(columnIndex);
        GameState.GetDataStore(DataStore_DeckColumnInfo).SetValue(string.Empty, deckColumnData);
        GameState.GetDataStore(DataStore_SquadInfo).SetValue(string.Empty, squadInfoData);
    }

    /// <summary>
    /// The pool list. prop and desc hold the last sort chosen; an empty prop means the default,
    /// star descending.
    /// </summary>
    DataList<DeckItemVO> sacrificeCards = new DataList<DeckItemVO>();
    string prop = string.Empty;
    bool desc = true;
    /// <summary>
    /// The pool is filled with DeckProxy's cards that are not in the deck for the current party
    /// type, then sorted with the saved order or the default.
    /// </summary>
    void InitSacrificeCards()
    {
        if (sacrificeCards != null)
        {
            sacrificeCards.Clear();
        }

        sacrificeCards.list = DeckProxy.GetInstance().GetCardsNotInDeck(DeckProxy.GetInstance().GetCurPartyType());
        if (string.IsNullOrEmpty(prop))
            SetSacrificeCards("star", true);
        else
            SetSacrificeCards(prop, desc);
    }

    /// <summary>
    /// Sorts in place, republishes the pool and resets the scroll panel. The null check is needed
    /// because on entry this runs from InitDataStore before InitScreen sets cardListDragPanel.
    /// </summary>
    protected void SetSacrificeCards(string propStr, bool isDesc)
    {
        DeckProxy.GetInstance().TwiceSort2(sacrificeCards.list, propStr, isDesc);
        GameState.GetDataStore(DataStore_SacrificeCards).SetValue(string.Empty, sacrificeCards);
        if(cardListDragPanel != null)
            cardListDragPanel.Reset();
    }

    /// <summary>
    /// A fresh DeckTopInfoData is published each call, so the top panel is rebuilt after every deck
    /// change.
    /// </summary>
    void SetTopInfo()
    {
        deckTopInfoData = new DeckTopInfoDataLink.DeckTopInfoData();
        GameState.GetDataStore(DataStore_DeckTopInfo).SetValue(string.Empty, deckTopInfoData);
    }

    DeckTopInfoDataLink.DeckTopInfoData deckTopInfoData;

    /// <summary>
    /// Clearing prop returns the pool to the default sort on every entry. Order matters: stores,
    /// then data, then the screen linked to them, then the cursor state the drag handlers use.
    /// </summary>
    protected override void OnEnter(object data)
    {
        prop = string.Empty;

        RegisterDataStore();
        InitDataStore();
        party = CreateScreen(id);
        InitScreen(party);
        PushScreen(party);

        uiCursor = GetState("UICursor") as GameStateUICursor;
    }

    /// <summary>
    /// Multi-touch is off while this screen shows, so one finger drives a drag; OnLeave turns it
    /// back on.
    /// </summary>
    protected override void OnShow()
    {
        base.OnShow();
        SetMenuAndBg();
		UnityEngine.Input.multiTouchEnabled = false;
    }

    UIPanel cardListDragPanel;

    List<UINode> buttonNode;

    UINode eventHander = null;
    GameStateUICursor uiCursor = null;

    /// <summary>
    /// Binds each screen node to its store and routes the column and pool drag events to the
    /// handlers below.
    /// </summary>
    private void InitScreen(UIScreen screen)
    {
        var topPanel = screen.GetUINode("TopPanel");
        // The returned link is not kept; the node stays bound to DataStore_DeckTopInfo.
        var deckTopInfoDataLink = DeckTopInfoDataLink.Link(topPanel, DataStore_DeckTopInfo, string.Empty, DeckTopInfoDataLink.TopInfoType.PARTY);

        var home = screen.GetUINode("Home");
        var homeListener = ZENLANIX.UI.UIEventListener.Get(home.cachedGameObject);
        homeListener.onClick = SaveDeckGoToChrome;

        var squadInfoNode = screen.GetUINode("SquadInfo");
        var squadInfoDataLink = SquadInfoDataLink.Link(squadInfoNode, DataStore_SquadInfo, string.Empty, true);

        var deckColumn = screen.GetUINode("DeckColumn");
		deckColumnDataLink = DeckColumnDataLink.Link(deckColumn, DataStore_DeckColumnInfo, "itemDatas", string.Empty, columnIndex, true);
        deckColumnDataLink.actions.On<GameObject>("Event_OnClickCard", ShowColumnCardDetail);
        deckColumnDataLink.actions.On<GameObject>("Event_OnDragStartCard", OnDragStartCard);
        deckColumnDataLink.actions.On<GameObject>("Event_OnDropCard", OnDropCard);
        deckColumnDataLink.actions.On<GameObject, UnityEngine.Vector2>("Event_OnDragingCard", OnDragingCard);

        // Three column buttons, named Column0 to Column2. A locked squad gets the disable look, no
        // click and a lock icon in place of its index; the loop then marks button 0 as selected,
        // matching columnIndex 0 set in InitPartyData.
        buttonNode = new List<UINode>();
        for (int i = 0; i < 3; i++)
        {
            var tempNode = screen.GetUINode("Column" + i);
            var tempListener =ZENLANIX.UI.UIEventListener.Get(tempNode.cachedGameObject);
            tempListener.onClick = SwitchColumn;
            buttonNode.Add(tempNode);

            if (!DeckProxy.GetInstance().IsSquadLocked(i))
            {           
                tempNode.SetData("normal");
                tempNode.click = true;
                screen.GetUINode("buttonLock" + i).cachedGameObject.SetActive(false);
                screen.GetUINode("buttonIndex" + i).cachedGameObject.SetActive(true);
            }
            else
            {
                tempNode.SetData("disable");
                tempNode.click = false;
                screen.GetUINode("buttonLock" + i).cachedGameObject.SetActive(true);
                screen.GetUINode("buttonIndex" + i).cachedGameObject.SetActive(false);
            }

            if (i == 0)
                tempNode.SetData("selected");
        }

		var cardList = screen.GetUINode("CardList");
		// The pool list is bound to the list member of the pool store; its cards raise the X-named
		// drag events, which keeps them apart from column card events.
		var cardListDataLink = UICustomListLink.Link<UIDataLinkPortrait>(cardList, DataStore_SacrificeCards, "list");
        cardListDataLink.actions.On<GameObject>("Event_OnClickCard", ShowCardDetail);
        cardListDataLink.actions.On<GameObject>("Event_OnDragXStartCard", OnDragStartSacrificeCards);
        cardListDataLink.actions.On<GameObject>("Event_OnDropXCard", OnDropSacrificeCards);
        cardListDataLink.actions.On<GameObject>("Event_OnDragingXCard", OnDragingSacrificeCard);

        UIScrollBar scrollbar = screen.GetUINode("uiCardListScrollBar") as UIScrollBar;
        scrollbar.SetDocumentTarget(cardList);
        // Kept so SetSacrificeCards can reset the list panel after each re-sort.
        cardListDragPanel = cardList.parent as UIPanel;

        var sortOptions = screen.GetUINode("sortOptions");
        var sortDataLink = UICustomListLink.Link<SortOptionItemDataLink>(sortOptions, "DataStore_SortOptions", string.Empty);
        sortDataLink.actions.On<SortOptionItemDataLink>("Event_ItemClick", SortList);

        // The sort menu starts hidden; Sort toggles it.
        sortPanel = screen.GetUINode("sortSelect");
        sortPanel.cachedGameObject.SetActive(false);
    }

    UINode sortPanel = null;
    /// <summary>
    /// The column index comes from the last character of the button id, so Column2 gives 2. A
    /// failed parse sets columnIndex to 0; a missing UINode keeps the old value.
    /// </summary>
    void SwitchColumn(GameObject indexObj)
    {
        SoundHelper.PlaySFX("UI/Button/Tap");
        UINode un = indexObj.GetComponent<UINode>();
        if (un != null)
        {
            char[] cs = un.id.ToCharArray();
            int.TryParse(cs[cs.Length - 1].ToString(), out columnIndex);
        }

        InitColumnData();

        // Every button is redrawn: the chosen one as selected, the others as disable or normal by
        // their lock state.
        for (int i=0,count=buttonNode.Count;i<count;i++ )
        {
            if (i == columnIndex)
                buttonNode[i].SetData("selected");
            else if (DeckProxy.GetInstance().IsSquadLocked(i))
                buttonNode[i].SetData("disable");
            else
                buttonNode[i].SetData("normal");
        }      
    }

    /// <summary>
    /// Skips cards already in the pool by gid, so a card is not listed twice.
    /// </summary>
    void AddSacrificeCard(DeckItemVO vo)
    {
        if (IsSacrificeCard(vo))
            return;

        sacrificeCards.list.Add(vo);
    }

    /// <summary>
    /// Removes the first entry with the same gid; the break ends the loop right after Remove,
    /// before the enumerator moves on.
    /// </summary>
    void DeleteSacrificeCard(DeckItemVO vo)
    {
        foreach(DeckItemVO tempVO in sacrificeCards.list)
        {
            if(tempVO.gid == vo.gid)
            {
                sacrificeCards.list.Remove(tempVO);
                break;
            }
        }
    }

    /// <summary>
    /// Only positive gids match, so a card with gid 0 or less is never seen as already in the pool
    /// and can be added more than once.
    /// </summary>
    bool IsSacrificeCard(DeckItemVO vo)
    {
        foreach(DeckItemVO tempVO in sacrificeCards.list)
        {
            if (tempVO.gid == vo.gid && vo.gid > 0)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Undoes OnEnter and OnShow: stores deleted, screens cleared, cursor state disabled and
    /// multi-touch restored.
    /// </summary>
    protected override void OnLeave()
    {
        UnRegisterDataStore();
        ClearScreens();
        ZENLANIX.State.GameState.DisableState("UICursor");
		UnityEngine.Input.multiTouchEnabled  =true;
    }

    /// <summary>
    /// The menu shows a sort item that toggles the sort panel and a back item that saves before
    /// leaving; the UICursor state is activated here for the drag cursor.
    /// </summary>
    void SetMenuAndBg()
    {
		GameStateMenu.MenuData menuData = new GameStateMenu.MenuData ();
		menuData.AddMenuItem("sort", "sidebar.upgrade.sort", string.Empty, this.Sort, false, false);
		menuData.AddMenuItem("back", "sidebar.common.back", string.Empty, SaveDeckGoToParty, false, false);
		menuData.bShowBuyGems = true;
        GameState.ActiveState("menu", menuData);

        GameState.ActiveState("UICursor", null);
    }

    /// <summary>
    /// Home button: hands GotoChrome to SaveDeck.
    /// </summary>
    void SaveDeckGoToChrome(GameObject obj)
    {
        SoundHelper.PlaySFX("UI/Button/Tap");
        SaveDeck(GotoChrome);
    }

    void SaveDeckGoToParty(GameStateMenu.MenuDataItem item)
    {
        SaveDeck(GoToParty);
    }

    /// <summary>
    /// Updates the item list of DeckProxy's deck table after each change.
    /// </summary>
    void SaveParty()
    {
        DeckProxy.GetInstance().GetDeckTableData().UpdateItemList();
    }


    /// <summary>
    /// Opens the card profile only when the clicked slot holds a card; empty slots do nothing.
    /// </summary>
    void ShowColumnCardDetail(GameObject obj)
    {
        
        var comp = UIEventListener.Get(obj).parameter as DeckColumnItemDataLink;
        if (comp != null && comp.GetData() != null && comp.GetData().cardData != null)
        {
            ZENLANIX.Debug.Log("ShowColumnCardDetail  " + comp.GetData().cardData.gid + comp.GetData().cardData.name);
            var vo = new CardProfileData();
            vo.item = comp.GetData().cardData;
            ZENLANIX.State.GameState.PushState("CardProfile", vo);
        }
    }


    /// <summary>
    /// Only a slot holding a card can be dragged. The cursor takes the card and the source slot
    /// fades to half alpha until OnDropCard restores it.
    /// </summary>
    public void OnDragStartCard(GameObject go)
    {

		var comp = UIEventListener.Get(go).parameter as DeckColumnItemDataLink;
		if (comp != null && comp.GetData() != null && comp.GetData().cardData != null)
		{
            SoundHelper.PlaySFX("UI/Piece/PickUp");
            uiCursor.SetCardCursor(comp.GetData().cardData);
            deckColumnDataLink.ShowHighLight(true);
            if (addRigidbody)
                uiCursor.SetCursorRigidbody();
            comp.SetAlpha(0.5f);
            ZENLANIX.Debug.Log("OnDragStartCard  " + comp.GetData().cardData.gid + comp.GetData().cardData.name);
        }
    }

    /// <summary>
    /// When neither ReplaceData succeeds nor the cursor lies over the column area, the card leaves
    /// the deck: it goes back to the pool, the pool is re-sorted and the slot reset. Either way the
    /// column is then republished, squad info recalculated, the party saved and the top info
    /// rebuilt.
    /// </summary>
    public void OnDropCard(GameObject go)
    {
		var comp = UIEventListener.Get(go).parameter as DeckColumnItemDataLink;
        if (comp != null && comp.GetData() != null && comp.GetData().cardData != null)
		{
            SoundHelper.PlaySFX("UI/Piece/Place");
            comp.SetAlpha(1);

            if (!deckColumnData.ReplaceData(comp.GetData()) && !uiCursor.UICursorInCollisionArea(deckColumnDataLink.GetCollisionAreaObj()))
            {
                AddSacrificeCard(comp.GetData().cardData);
                if (string.IsNullOrEmpty(prop))
                    SetSacrificeCards("star", true);
                else
                    SetSacrificeCards(prop, desc);
                deckColumnData.ResetColumnItemData(comp.GetData());
				SendEvent("FTE_Event_Msg", "DropToList");
            }
            deckColumnData.ResetColumnState();
            GameState.GetDataStore(DataStore_DeckColumnInfo).SetValue(string.Empty, deckColumnData);
            squadInfoData = partyData.GetSquadInfoData(columnIndex, true);
            GameState.GetDataStore(DataStore_SquadInfo).SetValue(string.Empty, squadInfoData);
            SaveParty();
            SetTopInfo();
            uiCursor.ClearCursor();
            deckColumnDataLink.ShowHighLight(false);
 
            ZENLANIX.Debug.Log("OnDropCard  ");
        }
    }


    /// <summary>
    /// Picks the target slot by overlap. Example: areas 10, 30 and 30 give maxArea 30, so both
    /// slots of area 30 that are in collision are marked for replacement and the one of 10 is
    /// cleared. Slots not in collision keep their state.
    /// </summary>
    public void OnDragingCard(GameObject go,Vector2 delta)
    {
		var comp = UIEventListener.Get(go).parameter as DeckColumnItemDataLink;

        if (comp != null && comp.GetData() != null && comp.GetData().cardData != null)
        {
            float maxArea = 0;
            List<DeckColumnItemDataLink> list = deckColumnDataLink.GetItems();
            foreach (DeckColumnItemDataLink temp in list)
            {
                if (maxArea < temp.GetData().collisionArea)
                    maxArea = temp.GetData().collisionArea;
            }

            foreach (DeckColumnItemDataLink temp in list)
            {
                if (temp.IsInCollision())
                {
                    if (maxArea <= temp.GetData().collisionArea)
                    {
                        temp.GetData().isReplaceSelected = true;
                        temp.ShowHighLight(true);
                    }
                    else
                    {
                        temp.GetData().isReplaceSelected = false;
                        temp.ShowHighLight(false);
                    }
                }
                
            }
        }
    }

    /// <summary>
    /// SetCursor stores the node's event handler so ClearCursor can restore it. A special card
    /// marks and highlights every slot of the column at once.
    /// </summary>
    void OnDragStartSacrificeCards(GameObject obj)
    {
		var vo = UIEventListener.Get(obj).parameter as DeckItemVO;
		if (vo != null)
		{
			SoundHelper.PlaySFX("UI/Piece/PickUp");
			SetCursor(obj, vo);
			deckColumnDataLink.ShowHighLight(true);
			if (vo.IsSpecialCard())
			{
				List<DeckColumnItemDataLink> list = deckColumnDataLink.GetItems();
				foreach (DeckColumnItemDataLink temp in list)
				{
					temp.GetData().isAddSelected = true;
					temp.ShowHighLight(true);
				}
			}
		}

		ZENLANIX.Debug.Log("OnDragStartSacrificeCards card gid ");
    }
	/// <summary>
	/// As in OnDragingCard but it sets isAddSelected, and for a special card every slot stays
	/// selected whatever the overlap.
	/// </summary>
	public void OnDragingSacrificeCard(GameObject obj)
	{
		var vo = UIEventListener.Get(obj).parameter as DeckItemVO;
		if (vo == null) return;
		float maxArea = 0;
		List<DeckColumnItemDataLink> list = deckColumnDataLink.GetItems();
		foreach (DeckColumnItemDataLink temp in list)
		{
			if (maxArea < temp.GetData().collisionArea)
				maxArea = temp.GetData().collisionArea;
		}
		
		foreach (DeckColumnItemDataLink temp in list)
		{
			if(vo.IsSpecialCard())
			{
				temp.GetData().isAddSelected = true;
				temp.ShowHighLight (true);
			}
			else if (temp.IsInCollision())
			{
				if (maxArea <= temp.GetData().collisionArea)
				{
					temp.GetData().isAddSelected = true;
					temp.ShowHighLight (true);
				}
				else
				{
					temp.GetData().isAddSelected = false;
					temp.ShowHighLight(false);
				}
			}
		}
	}

    /// <summary>
    /// A drop outside the column area only undoes the drag. Inside, the drop is refused with an OK
    /// dialog when DeckProxy reports the card's baseId as duplicated or the column has no available
    /// slot.
    /// </summary>
    void OnDropSacrificeCards(GameObject obj)
    {
        var vo = UIEventListener.Get(obj).parameter as DeckItemVO;
        if (vo == null)
            return;

        if (!uiCursor.UICursorInCollisionArea(deckColumnDataLink.GetCollisionAreaObj()))
        {
			if(vo.IsSpecialCard())
			{
				List<DeckColumnItemDataLink> list = deckColumnDataLink.GetItems();
				foreach (DeckColumnItemDataLink temp in list)
				{
					temp.GetData().isAddSelected = false;
					temp.ShowHighLight (false);
				}
			}
            ClearCursor(obj);
            deckColumnDataLink.ShowHighLight(false);
        }
        else
        {
            ClearCursor(obj);
            deckColumnDataLink.ShowHighLight(false);

            if (DeckProxy.GetInstance().IsDuplicated(vo.baseId))
            {
                SoundHelper.PlaySFX("UI/Error");
                deckColumnData.ResetColumnState();
                GameState.GetDataStore(DataStore_DeckColumnInfo).SetValue(string.Empty, deckColumnData);

                string strDuplicated = StringUtil.GetString("deck.editTip.duplicated");
                ConfirmDialogeData confirmDuplicated = new ConfirmDialogeData(strDuplicated, "Tip", ConfirmDialogeData.ButtonFlag.OK, null, false, 0);
                GameState.PushState("confirmDialoge", confirmDuplicated);
                return;
            }

            // GetAvailableSlot gives the slot the card will take; a slot that already holds a card
            // sends that card back to the pool.
            var item = deckColumnData.GetAvailableSlot();
            if (item == null)
            {
                SoundHelper.PlaySFX("UI/Error");
                deckColumnData.ResetColumnState();
                GameState.GetDataStore(DataStore_DeckColumnInfo).SetValue(string.Empty, deckColumnData);
                
                string str10 = StringUtil.GetString("deck.editTip.full");// "小队满了，请拖拽到想替换的卡牌位置上"
                ConfirmDialogeData confirmData10 = new ConfirmDialogeData(str10, "Tip", ConfirmDialogeData.ButtonFlag.OK, null, false, 0);
                GameState.PushState("confirmDialoge", confirmData10);
                return;
            }
            
            
			// A special card is refused when some column is already special and this one is not.
			// Otherwise it empties the whole column, moving every card it held back to the pool.
			if(vo.IsSpecialCard())
			{
                //特殊卡片超过
				if(partyData.GetSpecialColumnCount() >= 1 && !deckColumnData.IsSpecialColumn())
				{
                    SoundHelper.PlaySFX("UI/Error");
                    deckColumnData.ResetColumnState();
                    GameState.GetDataStore(DataStore_DeckColumnInfo).SetValue(string.Empty, deckColumnData);

					string str = StringUtil.GetString("deck.editTip.full");
					ConfirmDialogeData confirmData = new ConfirmDialogeData(str, "Tip", ConfirmDialogeData.ButtonFlag.OK, null, false, 0);
					GameState.PushState("confirmDialoge", confirmData);
					return;
				}
				foreach(DeckColumnItemData tempData in deckColumnData.GetDeckColumnItemDatas())
				{
					AddSacrificeCard(tempData.cardData);
                    tempData.cardData = null;
				}
			}
            else if (item != null && item.cardData != null )
            {
                AddSacrificeCard(item.cardData);
            }

            // The card is placed before it leaves the pool, then the column, squad info and pool
            // are republished and the party saved.
            SoundHelper.PlaySFX("UI/Piece/Place");
            item.SetData(vo);

            DeleteSacrificeCard(vo);
            deckColumnData.ResetColumnState();
			GameState.GetDataStore(DataStore_DeckColumnInfo).SetValue(string.Empty, deckColumnData);

            squadInfoData = partyData.GetSquadInfoData(columnIndex, true);
            GameState.GetDataStore(DataStore_SquadInfo).SetValue(string.Empty, squadInfoData);

            if (string.IsNullOrEmpty(prop))
                SetSacrificeCards("star", true);
            else
                SetSacrificeCards(prop, desc);
            SaveParty();
            SetTopInfo();

            ZENLANIX.Debug.Log("OnDropSacrificeCards card gid ");
            SendEvent("FTE_Event_Msg", "DropToDeck");
        }
    }

    /// <summary>
    /// Pool cards open the same profile state as column cards, with the pool item as data.
    /// </summary>
    void ShowCardDetail(GameObject obj)
    {
        var vo = UIEventListener.Get(obj).parameter as DeckItemVO;
        if (vo != null)
        {
            ZENLANIX.Debug.Log("ShowCardDetail  " + vo.gid + vo.name);
            var param = new CardProfileData();
            param.item = vo;
            ZENLANIX.State.GameState.PushState("CardProfile", param);
        }
    }

	/// <summary>
	/// Restores the handler saved by SetCursor; eventHander holds one handler, so each SetCursor
	/// must be matched by this call before the next drag starts.
	/// </summary>
	protected void ClearCursor(GameObject obj)
	{
		UINode un = obj.GetComponent<UINode>();
		if (un == null)
			return;

		un.eventHandler = eventHander;
		uiCursor.ClearCursor();
		{
			DataLinkCardBase comp = obj.GetComponent<DataLinkCardBase>();
			if (comp != null)
				comp.SetAlpha(1.0f);
		}
	}

	/// <summary>
	/// Nulling the node's handler while the card is on the cursor stops the node from handling its
	/// own events until ClearCursor puts the handler back.
	/// </summary>
	protected void SetCursor(GameObject obj, DeckItemVO vo)
	{
		UINode un = obj.GetComponent<UINode>();
		if (un == null)
			return;
		
		{
			DataLinkCardBase comp = obj.GetComponent<DataLinkCardBase>();
			if (comp != null)
				comp.SetAlpha(0.5f);
		}
	
		eventHander = un.eventHandler;
		un.eventHandler = null;//this operation will disable the un...
		uiCursor.SetCardCursor(vo);
        if (addRigidbody)
            uiCursor.SetCursorRigidbody();
	}

    public static void AddRigidbody(bool add)
    {
        addRigidbody = add;
    }

    /// <summary>
    /// Saves the chosen property and direction so later re-sorts reuse them, then sorts and
    /// publishes the pool. Sort(null) toggles the panel, which hides it when it was open.
    /// </summary>
    void SortList(SortOptionItemDataLink item)
    {
        if (item != null && item.data != null)
        {
            prop = item.data.prop;
            desc = item.data.isDesc;
            item.ReSort(sacrificeCards.list);
            if (string.IsNullOrEmpty(prop))
                SetSacrificeCards("star", true);
            else
                SetSacrificeCards(prop, desc);
            Sort(null);
        }
    }

	void Sort(GameStateMenu.MenuDataItem item)
    {
        sortPanel.cachedGameObject.SetActive(!sortPanel.cachedGameObject.activeInHierarchy);
    }
}

/// <summary>
/// 此类包含了一支队伍的数据
/// </summary>
public class PartyData
{
	//存放卡牌的ID序列
	public DeckTableData cardTableData;
	//存放整个队伍的团队加成信息
	public List<SquadInfoData> squadInfoList;
	//存放整个队伍的光环加成信息
    public List<ComboItemVO> teamBonuses;
	
	/// <summary>
	/// Empty constructor; Init must be called before the other members are used.
	/// </summary>
	public PartyData() {
	}

	/// <summary>
	/// Builds three squad info entries, one per column.
	/// </summary>
	public void Init()
	{
		cardTableData = DeckProxy.GetInstance().GetDeckTableData();
		squadInfoList = new List<SquadInfoData>();
		for (int i=0;i<3;i++)
		{
			squadInfoList.Add(new SquadInfoData());
		}
	}

    /// <summary>
    /// Returns null when the table is missing or index is at or past the column count.
    /// </summary>
    public DeckColumnData GetDeckColunmData(int index)
    {
        if (cardTableData != null && cardTableData.tableData != null && index < cardTableData.tableData.Count)
            return cardTableData.tableData[index];
        return null;
    }

    public void SetDeckColumnData(int index, DeckColumnData data)
    {
        if (cardTableData != null && cardTableData.tableData != null && index < cardTableData.tableData.Count)
            cardTableData.tableData[index] = data;
    }

    /// <summary>
    /// Writes only when index is below the squad count; other indexes are ignored.
    /// </summary>
    public void SetSquadInfoData(int index, SquadInfoData data)
    {
        if (squadInfoList != null && index < squadInfoList.Count)
            squadInfoList[index] = data;
    }

    /// <summary>
    /// With calculate set, the entry is recomputed from the column with the same index before it is
    /// returned.
    /// </summary>
    public SquadInfoData GetSquadInfoData(int index, bool calculate=false)
    {
        if (squadInfoList != null && index < squadInfoList.Count)
        {
            if (calculate)
                squadInfoList[index].Calculate(cardTableData.tableData[index], index);
            return squadInfoList[index];
        }
        return null;
    }

    /// <summary>
    /// Recalculates one squad entry per column, so data must not have more entries than
    /// squadInfoList, which Init fills with three.
    /// </summary>
    public void SetSquadInfo(List<DeckColumnData> data)
    {
        for(int i=0,count=data.Count;i<count;i++)
        {
            squadInfoList[i].Calculate(data[i], i);
        }
    }

    //返回卡牌数据列表_DeckItemVO，目前只考虑gid
    public List<DeckItemVO> GetDeckItemList()
    {
        // Flattens the columns in order; slots whose cardData is null add null entries.
        List<DeckItemVO> list = new List<DeckItemVO>();
        foreach (var temp in cardTableData.tableData)
        {
            foreach (var temp1 in temp.itemDatas)
            {
                list.Add(temp1.cardData);
            }
        }
        return list;
    }

    //返回特殊列数量
    public int GetSpecialColumnCount()
    {  
		// Zero when no table is loaded.
		int specialColumnCount = 0;
		if (cardTableData != null)
			specialColumnCount = cardTableData.GetSpecialColumnCount();
        return specialColumnCount;
    }

    //根据团队加成计算出的光环
    //因为可能会改动团队加成，所以加这个函数
    //
    //reset : 重新计算
    public void SetTeamBonus(bool reset)
    {
		// Built once and reused until reset is true.
		if (teamBonuses == null || reset)
		{
			teamBonuses = new List<ComboItemVO>();
			var proxy = DeckProxy.GetInstance();
			var list = new List<SkillVO>();

            list.Add(proxy.CaculateSkillByStar());
            list.Add(proxy.CaculateSkillByLevel());
            list.Add(proxy.CaculateSkillByATK());
            list.Add(proxy.CaculateSkillByHp());
            list.Add(proxy.CaculateSkillByTeamFull());
            list.Add(proxy.CaculateSkillByEvolveLevel());
			// Six calculated skills become six bonuses in the same order. A null result gets a
			// placeholder with skillId 100 plus its index, so a null ATK result at index 2 gets
			// skillId and skillImg 102 and type Teambuff.
			for (int i = 0, iLength = list.Count; i < iLength; i++)
			{
				ComboItemVO temp = new ComboItemVO();
				if (list[i] == null)
				{
					list[i] = new SkillVO();
					list[i].skillId = 100 + i;
					list[i].skillImg = list[i].skillId;
					list[i].skillType = "Teambuff";
				}
				temp.skill = list[i].skillId;
				temp.rarity = list[i].rarity;
				temp.skillVo = list[i];

				teamBonuses.Add(temp);
			}
		}
    }
}
