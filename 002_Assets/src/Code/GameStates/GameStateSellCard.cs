/*
 * Runs the card-sell screen. Cards that are in no deck are listed, and the player drags up to nine
 * of them into a selection area while a running gold total updates. Pressing sell sends their gids
 * as one comma-separated string. Cards move between two DataList instances, the inherited
 * candidate list and the local selectedCards, and each change is pushed to its store; the gold
 * total lives in rewardGold and its own store. A cardSell reply rebuilds everything through
 * InitDataStore and shows the gold earned.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using ZENLANIX.State;
using ZENLANIX.UI;

public class GameStateSellCard : GameStateUpgradeBaseState
{
    #region Properties
    public const string StateName = "sellCard";
    public const string DataStore_SellCards = "DataStoreSellCards";
    public const string DataStore_RewardGold = "DataStoreRewardGold";
    /// <summary>
    /// Cap on selected cards, also used as the number of background slots in cardBgGrid.
    /// </summary>
    protected const int maxCount = 9;
    /// <summary>
    /// Sum of the gold values of the selected cards. SelectCard adds a card's gold and
    /// AbandonedCard subtracts it, both through UpdateRewardGold.
    /// </summary>
    private int rewardGold = 0;

    public override string id
    {
        get
        {
            return GameStateSellCard.StateName;
        }
    }

    #endregion

    #region Local Members

    /// <summary>
    /// Cards chosen for sale, bound to the selection area through DataStoreSellCards.
    /// </summary>
    DataList<DeckItemVO> selectedCards = new DataList<DeckItemVO>();
    UISpriteSliced sell;

    #endregion

    #region Public Methods

    public override void Initialize()
    {

    }

    #endregion

    #region  Protected Methods
    /// <summary>
    /// Registers the selection, candidate and gold stores on top of the base ones; OnEnter calls
    /// this before InitDataStore writes to them.
    /// </summary>
    void RegisterDataStore()
    {
        base.RegisterDataStore();
        CreateDataStoreClass<DataList<DeckItemVO>>(DataStore_SellCards);
        CreateDataStoreClass<DataList<DeckItemVO>>(DataStore_SacrificeCards);
        CreateDataStoreClass<int>(DataStore_RewardGold);
    }

    void UnRegisterDataStore()
    {
        base.UnRegisterDataStore();
        DeleteDataStore(DataStore_SellCards);
        DeleteDataStore(DataStore_SacrificeCards);
        DeleteDataStore(DataStore_RewardGold);
    }

    /// <summary>
    /// Returns the screen to its empty state: reloads all cards from DeckProxy, empties both lists,
    /// sets the gold to zero and fills the candidate list with cards in no deck. It runs on entry
    /// and again after each successful sale.
    /// </summary>
    void InitDataStore()
    {
        base.InitDataStore();
        allData = DeckProxy.GetInstance().GetAllCards();
        UpdateData(selectedCards, ListOption.CLEAR);
        UpdateData(sacrificeCards, ListOption.CLEAR);
        UpdateRewardGold(0);
        sacrificeCards.list = GetCanSellCard();
        if (string.IsNullOrEmpty(prop))
        {
            SetSacrificeCards(prop_default, false);
        }
        else
        {
            SetSacrificeCards(prop, desc);
        }
    }

    /// <summary>
    /// Stores are registered and filled before the screen and its links are created. The candidate
    /// list supports click and drag into the selection, and the selection list supports click and
    /// drag back out.
    /// </summary>
    protected override void OnEnter(object data)
    {
        base.OnEnter(data);
        RegisterDataStore();
        InitDataStore();
        UIScreen uiScreen = CreateScreen(StateName);

        UINode cardList = uiScreen.GetUINode("CardList");
        UICustomListLink portraitLink = UICustomListLink.Link<UIDataLinkPortrait>(cardList, DataStore_SacrificeCards, "list");
        //Support click
        portraitLink.actions.On<GameObject>("Event_OnClickCard", this.ShowCardDetail);
        //support drag for pc
        portraitLink.actions.On<GameObject>("Event_OnDragXStartCard", this.OnDragStartSacrificeCards);
        portraitLink.actions.On<GameObject>("Event_OnDropXCard", this.OnDropSacrificeCards);
        //support scroll
        UIScrollBar scrollBar = uiScreen.GetUINode("uiCardListScrollBar") as UIScrollBar;
        scrollBar.SetDocumentTarget(cardList);

        UINode selectedCardList = uiScreen.GetUINode("SellCard_SelectedCardList");
        UICustomListLink selectedLink = UICustomListLink.Link<UIDataLinkPortrait>(selectedCardList, DataStore_SellCards, "list");
        //support drag
        selectedLink.actions.On<GameObject>("Event_OnClickCard", this.ShowCardDetail);
        selectedLink.actions.On<GameObject>("Event_OnDragStartCard", this.OnDragStartSelectedCards);
        selectedLink.actions.On<GameObject>("Event_OnDropCard", this.OnDropSelectedCards);

        // The grid is optional; when present it shows maxCount slots.
        UIGrid grid = uiScreen.GetUINode("cardBgGrid") as UIGrid;
        if(grid != null)
        {
            grid.count = maxCount;
        }

        // Sell starts disabled after InitScreen, and SelectCard and AbandonedCard enable it only
        // while at least one card is selected.
        sell = uiScreen.GetUINode("SellCard_Sell") as UISpriteSliced;
        UIEventListener.Get(sell.gameObject).onClick = Sell;

        UINode rewardNode = uiScreen.GetUINode("SellCard_RewardGold");
        UIGeneralNodeLink.Link(rewardNode, DataStore_RewardGold, string.Empty);
        InitScreen(uiScreen);
        SetButtonEnable(sell, false);
        PushScreen(uiScreen, 10);
    }

    protected override void OnShow()
    {
        GameStateMenu.MenuData menuData = new GameStateMenu.MenuData();
        menuData.AddMenuItem("sort", "sidebar.upgrade.sort", string.Empty, Sort);
        menuData.AddMenuItem("enhance", "sidebar.upgrade.enhance", string.Empty, PushEnhance);
        menuData.AddMenuItem("evolve", "sidebar.upgrade.evolve", string.Empty, PushEvolve);
        menuData.AddMenuItem("back", "sidebar.common.back", string.Empty, Back);
        menuData.bShowBuyGems = true;
        GameState.ActiveState("menu", menuData);
        GameState.ActiveState("Background", "Art/Common/background/common_bg");
        base.OnShow();
    }

    #region Drag
    /// <summary>
    /// Drag-start handlers only play a sound and set the cursor. The list changes happen on drop:
    /// SelectCard handles drops from the candidate list and AbandonedCard handles drops from the
    /// selection.
    /// </summary>
    void OnDragStartSacrificeCards(GameObject obj)
    {
        SoundHelper.PlaySFX("UI/Piece/PickUp", 1);
        SetCursor(obj);
        ZENLANIX.Debug.Log("OnDragStartSacrificeCards card gid " );
    }

    void OnDropSacrificeCards(GameObject obj)
    {
        SoundHelper.PlaySFX("UI/Piece/Place", 1);
        SelectCard(obj);
        ClearCursor(obj);
        ZENLANIX.Debug.Log("OnDropSacrificeCards card gid " );
    }

    void OnDragStartSelectedCards(GameObject obj)
    {
        SoundHelper.PlaySFX("UI/Piece/PickUp", 1);
        SetCursor(obj);
        ZENLANIX.Debug.Log("OnDragStartSelectedCards card gid " );
    }

    void OnDropSelectedCards(GameObject obj)
    {
        SoundHelper.PlaySFX("UI/Piece/Place", 1);
        AbandonedCard(obj);
        ClearCursor(obj);
        ZENLANIX.Debug.Log("OnDropSelectedCards card gid " );
    }
    #endregion

    #endregion

    #region Local Logic
    /// <summary>
    /// Writes both the field and its store, so the displayed total follows every change made
    /// through here.
    /// </summary>
    void UpdateRewardGold(int gold)
    {
        rewardGold = gold;
        GameState.GetDataStore(DataStore_RewardGold).SetValue(string.Empty, rewardGold);
    }

    /// <summary>
    /// Adds, removes or clears a card in list, matching by gid. An ADD of a gid already listed
    /// changes nothing, and neither does a DELETE of one that is not listed. Afterwards it
    /// publishes by reference: the selection is written to DataStoreSellCards, the candidate list
    /// goes through SetSacrificeCards, and any other list is not published.
    /// </summary>
    void UpdateData(DataList<DeckItemVO> list, ListOption option, DeckItemVO vo = null)
    {
        DeckItemVO result = null;
        if(list == null)
        {
            return;
        }
        if (vo != null)
        {
            result = GetDeckItemVO(list, vo.gid);
        }

        switch (option)
        {
            case ListOption.ADD:
                if (result == null)
                {
                    list.Add(vo);
                }
                break;
            case ListOption.DELETE:
                if (result != null)
                {
                    list.Delete(result);
                }
                break;
            case ListOption.CLEAR:
                list.Clear();
                break;
        }
        if (list == selectedCards)
        {
            GameState.GetDataStore(DataStore_SellCards).SetValue(string.Empty, selectedCards);
        }
        else if (list == sacrificeCards)
        {
            if (string.IsNullOrEmpty(prop))
            {
                SetSacrificeCards(prop_default, false);
            }
            else
            {
                SetSacrificeCards(prop, desc);
            }
        }
    }

    /// <summary>
    /// Does nothing when the selection is empty. Otherwise it collects each selected card's gid in
    /// list order and sends them under cards; the lists and gold are reset only when the cardSell
    /// reply arrives.
    /// </summary>
    void Sell(GameObject obj)
    {
        if (selectedCards == null || selectedCards.list == null || selectedCards.list.Count <= 0)
        {
            return;
        }
        List<int> cards = new List<int>();
        foreach (var vo in selectedCards.list)
        {
            cards.Add(vo.gid);
            ZENLANIX.Debug.Log("sell cards.gid  " + vo.gid);
        }
        ZENLANIX.Net.Request request = GameState.GetRequest(StateName);
        request.AddData("cards", IntArrayToStr(cards));
        GameState.SendRequest(request);
        ZENLANIX.Debug.Log("sell cards.Count  " + cards.Count);
    }

    /// <summary>
    /// Joins the numbers with commas and no trailing separator: [12, 7, 33] becomes "12,7,33", a
    /// single item gets no comma, and an empty list gives an empty string.
    /// </summary>
    string IntArrayToStr(List<int> arr)
    {
        string result = string.Empty;
        int i = 0, count = arr.Count;
        for (; i < count; i++)
        {
            result += arr[i];
            if (i != count - 1)
            {
                result += ",";
            }
        }
        return result;
    }
    #endregion

    #region Public Methods

    protected override void OnLeave()
    {
        UnRegisterDataStore();
        ClearScreens();
        base.OnLeave();
    }

    public override void OnUpdate()
    {

    }

    /// <summary>
    /// Handles only cardSell. When addGold is in the reply, the whole screen is reset and a dialog
    /// shows the amount formatted into the upgrade.Sell.succeed text. Whether addGold is present or
    /// not, the sell button is disabled, the sell sound plays and the event counts as handled.
    /// </summary>
    public override bool OnNetEvent(string id, JToken data)
    {
        switch (id)
        {
            case "cardSell":
                JObject obj = data as JObject;
                if (obj.Property("addGold") != null)
                {
                    int addGold = obj.Value<int>("addGold");
                    InitDataStore();
                    string message = string.Format(StringUtil.GetString("upgrade.Sell.succeed"), addGold);
                    ConfirmDialogeData confirmDialogeData = new ConfirmDialogeData(message, "Tip", ConfirmDialogeData.ButtonFlag.OK);
                    GameState.PushState("confirmDialoge", confirmDialogeData);
                    ZENLANIX.Debug.Log(" sell card gold  " + addGold);
                }
                SetButtonEnable(sell, false);
                SoundHelper.PlaySFX("SFX/Piece/Sell", 1);
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Moves a dropped card from the selection back to the candidate list and subtracts its gold,
    /// then enables the button only if any card is still selected. Nothing happens when
    /// InCollision() reports true.
    /// </summary>
    public void AbandonedCard(GameObject obj)
    {
        if (InCollision())
        {
            return;
        }
        DeckItemVO tmpVO = UIEventListener.Get(obj).parameter as DeckItemVO;
        UpdateData(sacrificeCards, ListOption.ADD, tmpVO);
        UpdateData(selectedCards, ListOption.DELETE, tmpVO);
        UpdateRewardGold(rewardGold - tmpVO.gold);
        if (selectedCards != null && selectedCards.list != null && selectedCards.list.Count > 0)
        {
            SetButtonEnable(sell, true);
        }
        else
        {
            SetButtonEnable(sell, false);
        }
        ZENLANIX.Debug.Log("AbandonedCard card gid " + tmpVO.gid);
    }

    /// <summary>
    /// Moves a dropped candidate into the selection and adds its gold; it runs only when
    /// InCollision() reports true. With maxCount cards already selected, a full-list dialog is
    /// shown and nothing changes, so a tenth card is refused.
    /// </summary>
    public void SelectCard(GameObject obj)
    {
        if (!InCollision())
        {
            return;
        }
        DeckItemVO tmpVO = UIEventListener.Get(obj).parameter as DeckItemVO;
        if (selectedCards != null && selectedCards.list != null && selectedCards.list.Count >= maxCount)
        {
            string message = StringUtil.GetString("deck.editTip.full");
            ConfirmDialogeData confirmDialogeData = new ConfirmDialogeData(message, string.Empty, ConfirmDialogeData.ButtonFlag.OK);
            GameState.PushState("confirmDialoge", confirmDialogeData);
            return;
        }
        UpdateData(selectedCards, ListOption.ADD, tmpVO);
        UpdateData(sacrificeCards, ListOption.DELETE, tmpVO);
        UpdateRewardGold(rewardGold + tmpVO.gold);
        if (selectedCards != null && selectedCards.list != null && selectedCards.list.Count > 0)
        {
            SetButtonEnable(sell, true);
        }
        else
        {
            SetButtonEnable(sell, false);
        }
        ZENLANIX.Debug.Log("Click card gid " + tmpVO.gid);
    }
    /// <summary>
    /// Keeps the cards from allData for which InAllDeck reports false, in allData's order.
    /// </summary>
    List<DeckItemVO> GetCanSellCard()
    {
        List<DeckItemVO> lst = new List<DeckItemVO>();
        foreach(DeckItemVO vo in allData)
        {
            if(!DeckProxy.GetInstance().InAllDeck(vo.gid))
            {
                lst.Add(vo);
            }
        }
        return lst;
    }
    #endregion
}
