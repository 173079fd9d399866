/*
 * Holds what the enhance, evolve and sell states share. OnEnter finds the cursor state, and OnShow
 * and OnLeave turn it on and off along with this state. A subclass calls RegisterDataStore,
 * InitDataStore and InitScreen to set up the sort options and screen nodes. It calls
 * SetSacrificeCards to sort and publish its card list, and SetCursor and ClearCursor around a
 * drag, with InCollision testing the drop area. The menu handlers switch among the three states or
 * go back to chrome.
 */
using UnityEngine;
using System.Collections.Generic;
using ZENLANIX.State;
using ZENLANIX.UI;

/// <summary>
/// Base of enhanceCard, evolveCard and sellCard: the card list to drag from, its sort options, the drag cursor,
/// the drop area ("DropArea") and the side menu's tabs.
/// </summary>
public abstract class GameStateUpgradeBaseState : GameState
{
    public const string DataStore_SacrificeCards = "DataStore_SacrificeCards";
    public const string DataStore_SortOptions = SortOptionItemDataLink.DataStore_SortOptions;

    protected DeckItemVO[] allData;
    protected DataList<DeckItemVO> sacrificeCards = new DataList<DeckItemVO>();
    protected string prop = string.Empty;
    /// <summary>
    /// This is the sort key used when the chosen option has an empty prop.
    /// </summary>
    protected string prop_default = "star";
    protected bool desc = true;

    private GameStateUICursor uiCursor;
    private UINode dropArea;
    private UINode sortPanel;
    private UIPanel cardListDragPanel;
    private UINode eventHandler;

    protected override void OnEnter(object data)
    {
        // The cursor state is looked up once on enter; InCollision, SetCursor and ClearCursor skip
        // it while it is null.
        uiCursor = GetState(GameStateUICursor.StateName) as GameStateUICursor;
    }

    protected override void OnShow()
    {
        GameState.ActiveState(GameStateUICursor.StateName, null);
    }

    protected override void OnLeave()
    {
        GameState.DisableState(GameStateUICursor.StateName);
    }

    protected void RegisterDataStore()
    {
        CreateDataStoreClass<List<SortOptionItemDataLink.SortOptionItem>>(DataStore_SortOptions);
    }

    protected void UnRegisterDataStore()
    {
        DeleteDataStore(DataStore_SortOptions);
    }

    // also re-reads the cards from the "card" store, which enhance/evolve/sell replies change
    protected void InitDataStore()
    {
        DeckProxy.GetInstance().InitData(DeckProxy.GetInstance().GetCurPartyType());
        GameState.GetDataStore(DataStore_SortOptions).SetValue(string.Empty, SortOptionItemDataLink.GetSortOptions());
    }

    protected void InitScreen(UIScreen screen)
    {
        dropArea = screen.GetUINode("DropArea");
        UINode cardList = screen.GetUINode("CardList");
        // The drag panel is the card list's parent, when that parent is a UIPanel; otherwise no
        // panel reset happens.
        cardListDragPanel = cardList != null ? cardList.parent as UIPanel : null;

        UINode sortOptions = screen.GetUINode("sortOptions");
        UICustomListLink sortLink = UICustomListLink.Link<SortOptionItemDataLink>(sortOptions, DataStore_SortOptions, string.Empty);
        sortLink.actions.On<SortOptionItemDataLink>(SortOptionItemDataLink.Event_ItemClick, SortList);
        sortPanel = screen.GetUINode("sortSelect");
        sortPanel.gameObject.SetActive(false);
    }

    protected void SetSacrificeCards(string propStr, bool isDesc)
    {
        // The list is sorted in place before being stored, and the drag panel is reset afterwards.
        DeckProxy.GetInstance().TwiceSort2(sacrificeCards.list, propStr, isDesc);
        GameState.GetDataStore(DataStore_SacrificeCards).SetValue(string.Empty, sacrificeCards);
        if (cardListDragPanel != null)
            cardListDragPanel.Reset();
    }

    protected DeckItemVO GetDeckItemVO(DataList<DeckItemVO> list, int gid)
    {
        // Returns the first card with that gid, or null when none matches or the list is null.
        return list == null ? null : list.list.Find(x => x != null && x.gid == gid);
    }

    protected void SetButtonEnable(UISpriteSliced button, bool enable)
    {
        if (button == null)
            return;
        // A UIButtonSliced is switched through isEnabled; any other sliced sprite only has its
        // click flag set.
        UIButtonSliced b = button as UIButtonSliced;
        if (b != null)
            b.isEnabled = enable;
        else
            button.click = enable;
    }

    // the dragged card is over the drop area
    protected bool InCollision()
    {
        return uiCursor != null && dropArea != null && uiCursor.UICursorInCollisionArea(dropArea.gameObject);
    }

    protected void SetCursor(GameObject obj)
    {
        UINode un = obj.GetComponent<UINode>();
        DeckItemVO vo = UIEventListener.Get(obj).parameter as DeckItemVO;
        if (un == null || vo == null || uiCursor == null)
            return;
        DataLinkCardBase comp = obj.GetComponent<DataLinkCardBase>();
        // The picked card is drawn at half alpha while its copy follows the pointer.
        if (comp != null)
            comp.SetAlpha(0.5f);
        // The node's eventHandler is saved and cleared for the drag and restored by ClearCursor.
        // Only one handler is kept, so ClearCursor must run before the next SetCursor.
        eventHandler = un.eventHandler;
        un.eventHandler = null;
        uiCursor.SetCardCursor(vo);
        uiCursor.SetCursorRigidbody();
    }

    protected void ClearCursor(GameObject obj)
    {
        UINode un = obj.GetComponent<UINode>();
        if (un == null)
            return;
        un.eventHandler = eventHandler;
        if (uiCursor != null)
            uiCursor.ClearCursor();
        DataLinkCardBase comp = obj.GetComponent<DataLinkCardBase>();
        if (comp != null)
            comp.SetAlpha(1.0f);
    }

    protected void ShowCardDetail(GameObject obj)
    {
        DeckItemVO vo = UIEventListener.Get(obj).parameter as DeckItemVO;
        if (vo != null)
            GameState.PushState(GameStateCardProfile.StateName, new CardProfileData() { item = vo });
    }

    void SortList(SortOptionItemDataLink item)
    {
        if (item == null || item.data == null)
            return;
        prop = item.data.prop;
        desc = item.data.isDesc;
        // For example, an option with prop "" and isDesc false sorts by star in ascending order.
        SetSacrificeCards(string.IsNullOrEmpty(prop) ? prop_default : prop, desc);
        // Sort with no item toggles the sort panel, here closing it after a choice.
        Sort(null);
    }

    protected void Sort(GameStateMenu.MenuDataItem item)
    {
        // The toggle reads activeInHierarchy, so a panel under an inactive parent counts as hidden
        // and is set active.
        sortPanel.gameObject.SetActive(!sortPanel.gameObject.activeInHierarchy);
    }

    protected void PushEnhance(GameStateMenu.MenuDataItem item)
    {
        GameState.GotoState(GameStateEnhanceCard.StateName);
    }

    protected void PushEvolve(GameStateMenu.MenuDataItem item)
    {
        GameState.GotoState(GameStateEvolveCard.StateName);
    }

    protected void PushSell(GameStateMenu.MenuDataItem item)
    {
        GameState.GotoState(GameStateSellCard.StateName);
    }

    protected void Back(GameStateMenu.MenuDataItem item)
    {
        GameState.GotoState(GameStateChrome.StateName, null, true);
    }
}
