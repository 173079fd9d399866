/*
 * Runs the card-evolve screen. The player drags a base card and then a second card from a
 * scrolling card list into two slots, sees a predicted HP/ATK result and cost, and presses a
 * button that sends both card gids to the server. All slot state lives in one EvolveData instance,
 * which is republished to the DataStore_EvolveDetail store after every change. The candidate list
 * lives in the inherited sacrificeCards store. OnEnter must register the stores before
 * InitDataStore writes to them, and a cardEvolve reply moves on to the evolveAnimation state,
 * carrying the new card and both cards that were used.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using ZENLANIX.State;
using ZENLANIX.UI;

public class GameStateEvolveCard : GameStateUpgradeBaseState
{
    #region Properties
    /// <summary>
    /// State id used for the id property, for the screen created in OnEnter and for the network
    /// request sent by Evolve.
    /// </summary>
    public const string StateName = "evolveCard";
    /// <summary>
    /// Key of the store that the EvolveDataLink binds to; every write replaces the whole EvolveData
    /// object under the empty-string path.
    /// </summary>
    public const string DataStore_EvolveDetail = "DataStore_EvolveDetail";

    public override string id
    {
        get
        {
            return GameStateEvolveCard.StateName;
        }
    }

    /// <summary>
    /// Slot model bound to the evolve screen. baseCard and selectedCard are created with the
    /// object, and this class only ever changes their card. newCard holds a preview that carries
    /// only the HP and ATK set by CalcEvolveValue, and cost stays 0 whenever either slot is empty.
    /// </summary>
    public class EvolveData
    {
        public EvolveCardData baseCard = new EvolveCardData();
        public EvolveCardData selectedCard = new EvolveCardData();
        public DeckItemVO newCard = null;
        public int cost = 0;
    }

    /// <summary>
    /// Wraps one slot's card and keeps its two display strings in step with it, so the labels are
    /// recomputed only when card is assigned.
    /// </summary>
    public class EvolveCardData
    {
        public string lv;
        public string exp;

        private DeckItemVO card_;

        public DeckItemVO card
        {
            // Assigning null resets both labels to their localized prefix followed by " -". For a
            // card at level 3 of maxLevel 10, lv becomes the prefix plus "3/10" and exp becomes
            // the prefix plus "+5%"; a card whose level equals maxLevel shows "+10%" instead.
            set
            {
                card_ = value;
                if (card_ == null)
                {
                    lv = StringUtil.GetString("common.lv");
                    lv += " -";
                    exp = StringUtil.GetString("common.exp");
                    exp += " -";
                }
                else
                {
                    lv = StringUtil.GetString("common.lv") + card_.level + "/" + card_.maxLevel;
                    int expNum;
                    if(card_.level != card_.maxLevel)
                    {
                        expNum = 5;
                    }
                    else
                    {
                        expNum = 10;
                    }
                    exp = StringUtil.GetString("common.exp");
                    exp += "+" + expNum + "%";
                }
            }
            get
            {
                return card_;
            }
        }
    }

    #endregion

    #region Local Members

    /// <summary>
    /// One instance reused while the state is active: its fields are reset in place rather than
    /// replaced, and every SetValue in this class passes this same object.
    /// </summary>
    EvolveData evolveData = new EvolveData();
    /// <summary>
    /// Evolve button found in OnEnter; SelectCard enables it only when both slots hold a card, and
    /// the other paths disable it.
    /// </summary>
    UISpriteSliced evolve;

    #endregion

    #region Public Methods

    public override void Initialize()
    {

    }

    /// <summary>
    /// Resets the screen to an empty state: it reloads every card from DeckProxy, clears both
    /// slots, the preview and the cost, and republishes the detail store. Because the base slot is
    /// now empty, GetSacrificeCards asks DeckProxy for candidates with null. The new list is handed
    /// to SetSacrificeCards with prop and desc when prop is set, or with prop_default and true
    /// otherwise.
    /// </summary>
    void InitDataStore()
    {
        base.InitDataStore();
        allData = DeckProxy.GetInstance().GetAllCards();
        evolveData.baseCard.card = null;
        evolveData.selectedCard.card = null;
        evolveData.newCard = null;
        evolveData.cost = 0;
        GameState.GetDataStore(DataStore_EvolveDetail).SetValue(string.Empty, evolveData);
        sacrificeCards.list = GetSacrificeCards();
        if (string.IsNullOrEmpty(prop))
        {
            SetSacrificeCards(prop_default, true);
        }
        else
        {
            SetSacrificeCards(prop, desc);
        }
    }

    #endregion

    #region  Protected Methods

    /// <summary>
    /// Order matters here: stores are registered before InitDataStore writes to them, and the links
    /// are created afterwards, so they bind to stores that already hold the reset data. The card
    /// list supports click for details and drag into the slots; each slot supports click and
    /// dragging back out.
    /// </summary>
    protected override void OnEnter(object data)
    {
        base.OnEnter(data);
        RegisterDataStore();
        InitDataStore();
        UIScreen uiScreen = CreateScreen(StateName);
        UINode cardList = uiScreen.GetUINode("CardList");
        UICustomListLink portraitLink = UICustomListLink.Link<UIDataLinkPortrait>(cardList, DataStore_SacrificeCards, "list");
        portraitLink.actions.On<GameObject>("Event_OnClickCard", this.ShowCardDetail);
        portraitLink.actions.On<GameObject>("Event_OnDragXStartCard", this.OnDragStartSacrificeCards);
        portraitLink.actions.On<GameObject>("Event_OnDropXCard", this.OnDropSacrificeCards);
        UIScrollBar scrollBar = uiScreen.GetUINode("uiCardListScrollBar") as UIScrollBar;
        scrollBar.SetDocumentTarget(cardList);

        EvolveDataLink link = EvolveDataLink.Link(uiScreen, DataStore_EvolveDetail, string.Empty);
        link.baseCardInfoLink.actions.On<GameObject>("Event_OnClickCard", ShowCardDetail);
        link.baseCardInfoLink.actions.On<GameObject>("Event_OnDragStartCard", OnDragStartBaseCard);
        link.baseCardInfoLink.actions.On<GameObject>("Event_OnDropCard", OnDropBaseCard);
        link.selectCardInfoLink.actions.On<GameObject>("Event_OnClickCard", ShowCardDetail);
        link.selectCardInfoLink.actions.On<GameObject>("Event_OnDragStartCard", OnDragStartSelectedCard);
        link.selectCardInfoLink.actions.On<GameObject>("Event_OnDropCard", OnDropSelectedCard);

        // The button is wired with onClick and disabled after InitScreen, so a fresh screen starts
        // with it off until SelectCard fills both slots.
        evolve = uiScreen.GetUINode("EvolveCard_Evolve") as UISpriteSliced;
        UIEventListener.Get(evolve.gameObject).onClick = Evolve;

        InitScreen(uiScreen);
        SetButtonEnable(evolve, false);
        PushScreen(uiScreen, 10);
    }

    /// <summary>
    /// Rebuilds the side menu every time the state is shown, offering sort, jumps to the enhance
    /// and sell screens, and back, and sets the shared background.
    /// </summary>
    protected override void OnShow()
    {
        GameStateMenu.MenuData menuData = new GameStateMenu.MenuData();
        menuData.AddMenuItem("sort", "sidebar.upgrade.sort", string.Empty, Sort);
        menuData.AddMenuItem("enhance", "sidebar.upgrade.enhance", string.Empty, PushEnhance);
        menuData.AddMenuItem("sell", "sidebar.upgrade.sell", string.Empty, PushSell);
        menuData.AddMenuItem("back", "sidebar.common.back", string.Empty, Back);
        menuData.bShowBuyGems = true;
        GameState.ActiveState("menu", menuData);
        GameState.ActiveState("Background", "Art/Common/background/common_bg");
        base.OnShow();
    }

    /// <summary>
    /// Drag-start handlers only play a sound and set the cursor; the slot logic runs on drop. A
    /// drop from the card list goes to SelectCard, and a drop from either slot goes to that slot's
    /// Abandoned method.
    /// </summary>
    void OnDragStartSacrificeCards(GameObject obj)
    {
        SoundHelper.PlaySFX("UI/Piece/PickUp", 1);
        SetCursor(obj);
    }

    void OnDropSacrificeCards(GameObject obj)
    {
        SoundHelper.PlaySFX("UI/Piece/Place", 1);
        SelectCard(obj);
        ClearCursor(obj);
    }

    void OnDragStartBaseCard(GameObject obj)
    {
        SoundHelper.PlaySFX("UI/Piece/PickUp", 1);
        SetCursor(obj);
    }

    void OnDropBaseCard(GameObject obj)
    {
        SoundHelper.PlaySFX("UI/Piece/Place", 1);
        AbandonedBaseCard(obj);
        ClearCursor(obj);
    }

    void OnDragStartSelectedCard(GameObject obj)
    {
        SoundHelper.PlaySFX("UI/Piece/PickUp", 1);
        SetCursor(obj);
    }

    void OnDropSelectedCard(GameObject obj)
    {
        SoundHelper.PlaySFX("UI/Piece/Place", 1);
        AbandonedSelectedCard(obj);
        ClearCursor(obj);
    }

    #endregion

    #region  Data Store Logic

    /// <summary>
    /// Adds, removes or clears a card in the candidate list, matching by gid. ADD skips a card
    /// whose gid is already listed. DELETE removes the listed entry with the same gid, which need
    /// not be the same object. With update left true, the list is passed back to SetSacrificeCards
    /// after the change.
    /// </summary>
    void UpdateData(ListOption option, DeckItemVO vo = null, bool update = true)
    {
        DeckItemVO result = null;
        if(sacrificeCards == null)
        {
            return;
        }
        if (vo != null)
        {
            result = GetDeckItemVO(sacrificeCards, vo.gid);
        }

        switch (option)
        {
            case ListOption.ADD:
                if (result == null)
                {
                    sacrificeCards.Add(vo);
                }
                break;
            case ListOption.DELETE:
                if (result != null)
                {
                    sacrificeCards.Delete(result);
                }
                break;
            case ListOption.CLEAR:
                sacrificeCards.Clear();
                break;
        }
        if(update)
        {
            if(string.IsNullOrEmpty(prop))
            {
                SetSacrificeCards(prop_default, false);
            }
            else
            {
                SetSacrificeCards(prop,desc);
            }
        }

    }

    #endregion
    #region Datastore
    /// <summary>
    /// Creates the candidate list store and the detail store on top of the base stores;
    /// UnRegisterDataStore deletes the same two keys when OnLeave runs.
    /// </summary>
    void RegisterDataStore()
    {
        base.RegisterDataStore();
        CreateDataStoreClass<DataList<DeckItemVO>>(DataStore_SacrificeCards);
        CreateDataStoreClass<EvolveData>(DataStore_EvolveDetail);
    }

    void UnRegisterDataStore()
    {
        base.UnRegisterDataStore();
        DeleteDataStore(DataStore_SacrificeCards);
        DeleteDataStore(DataStore_EvolveDetail);
    }
    #endregion
    #region Local Logic

    /// <summary>
    /// Dropping the base card out of its slot empties the whole screen through InitDataStore,
    /// because the candidate list depends on the base card. Nothing happens when InCollision()
    /// reports true.
    /// </summary>
    void AbandonedBaseCard(GameObject obj)
    {
        if (InCollision())
        {
            return;
        }
        DeckItemVO tmpVO = UIEventListener.Get(obj).parameter as DeckItemVO;
        InitDataStore();
        SetButtonEnable(evolve, false);
    }

    /// <summary>
    /// Dropping the second card out of its slot returns it to the candidate list and clears the
    /// preview and cost, while the base card stays in place. Nothing happens when InCollision()
    /// reports true.
    /// </summary>
    void AbandonedSelectedCard(GameObject obj)
    {
        if (InCollision())
        {
            return;
        }
        DeckItemVO tmpVO = UIEventListener.Get(obj).parameter as DeckItemVO;
        UpdateData(ListOption.ADD, tmpVO);
        evolveData.selectedCard.card = null;
        evolveData.newCard = null;
        evolveData.cost = 0;
        GameState.GetDataStore(DataStore_EvolveDetail).SetValue(string.Empty, evolveData);
        SetButtonEnable(evolve, false);
    }

    /// <summary>
    /// Runs only when InCollision() reports true. The first card dropped becomes the base, and the
    /// list is rebuilt with that card's evolve candidates. Any later drop fills the second slot: a
    /// card already there goes back to the list, the new one is removed from it, and the preview
    /// and cost are recomputed. Example: with base A and selected B, dropping C re-adds B to the
    /// list and makes C the selected card.
    /// </summary>
    void SelectCard(GameObject obj)
    {
        if (!InCollision())
        {
            return;
        }
        DeckItemVO tmpVO = UIEventListener.Get(obj).parameter as DeckItemVO;
        if (evolveData.baseCard.card == null)
        {
            evolveData.baseCard.card = tmpVO;
            evolveData.selectedCard.card = null;
            evolveData.newCard = null;
            evolveData.cost = 0;
            // The list is replaced rather than edited, because the candidates depend on which base
            // card was chosen.
            sacrificeCards.list = GetSacrificeCards();
            if(string.IsNullOrEmpty(prop))
            {
                SetSacrificeCards(prop_default, false);
            }
            else
            {
                SetSacrificeCards(prop, desc);
            }
        }
        else
        {
            if (evolveData.selectedCard.card != null)
            {
                // update is false here because the DELETE call below refreshes the list once for
                // both changes.
                UpdateData(ListOption.ADD, evolveData.selectedCard.card, false);
            }
            evolveData.selectedCard.card = tmpVO;
            evolveData.newCard = CalcEvolveValue(evolveData.baseCard.card, evolveData.selectedCard.card);
            evolveData.cost = CalcTotalCost();
            UpdateData(ListOption.DELETE, tmpVO);
        }
        GameState.GetDataStore(DataStore_EvolveDetail).SetValue(string.Empty, evolveData);
        if (evolveData.baseCard.card != null && evolveData.selectedCard.card != null)
        {
            SetButtonEnable(evolve, true);
        }
        else
        {
            SetButtonEnable(evolve, false);
        }
    }

    /// <summary>
    /// Sends the base card's gid as father and the second card's gid as mother; the result comes
    /// back through OnNetEvent under cardEvolve. If either slot is empty, it returns before any
    /// sound or request.
    /// </summary>
    void Evolve(GameObject obj)
    {
        if (evolveData.baseCard.card == null || evolveData.selectedCard.card == null)
        {
            return;
        }
        SoundHelper.PlaySFX("UI/Evolve/Button", 1);
        ZENLANIX.Net.Request request = GameState.GetRequest(StateName);
        request.AddData("father", evolveData.baseCard.card.gid);
        request.AddData("mother", evolveData.selectedCard.card.gid);
        GameState.SendRequest(request);
    }
    #endregion

    #region Public Methods

    /// <summary>
    /// Deletes this state's stores, then closes its screens and calls the base.
    /// </summary>
    protected override void OnLeave()
    {
        UnRegisterDataStore();
        ClearScreens();
        base.OnLeave();
    }

    /// <summary>
    /// Handles only cardEvolve. When the reply holds a newCard that parses, it builds
    /// EvolveResultData from it and the current base and second cards, then moves to
    /// evolveAnimation. A reply without newCard, or one that parses to null, leaves the screen as
    /// it is. Every cardEvolve reply counts as handled, and other ids return false.
    /// </summary>
    public override bool OnNetEvent(string id, JToken data)
    {
        switch (id)
        {
            case "cardEvolve":
                JObject obj = data as JObject;
                if(obj.Property("newCard") != null)
                {                    
                       JToken token;
                       DeckItemVO newCard;
                       if (!obj.TryGetValue("newCard", out token))
                       {
                           ZENLANIX.Debug.Log(" evolve failed ");
                           return true;
                       }
                       newCard = ZENLANIX.JSON.ParseObject<DeckItemVO>(token.ToString());
                        if (newCard != null)
                        {
                            GameStateEvolveResult.EvolveResultData resultData = new GameStateEvolveResult.EvolveResultData(newCard, evolveData.baseCard.card, evolveData.selectedCard.card);
                            GameState.GotoState("evolveAnimation", resultData, false);
                            ZENLANIX.Debug.Log(" evolve suc,newCard.gid: " + newCard.gid + " newCard.id " + newCard.id);
                        }
                }
                return true;
            default:
                return false;
        }
    }  

    /// <summary>
    /// With a base card, asks DeckProxy for the cards that can be used with it. Without one it
    /// passes null, which InitDataStore relies on to fill the list before any base is chosen.
    /// </summary>
    List<DeckItemVO> GetSacrificeCards()
    {
        if (evolveData.baseCard != null && evolveData.baseCard.card != null)
        {
            return DeckProxy.GetInstance().GetEvolveCards(evolveData.baseCard.card);
        }
        else
        {
            return DeckProxy.GetInstance().GetEvolveCards(null);
        }
    }

    /// <summary>
    /// Builds the preview result. Each card adds a share of its HP and ATK, 10% at max level and 5%
    /// below it, truncated to int. The stats of the next evolve card for the base card's id are
    /// added when GDSUtil finds one. Example: a base with HP 1000 below max level gives 50, and a
    /// second card with HP 800 at max level gives 80, so HP is 130 plus the next card's HP. Only HP
    /// and ATK are set on the returned object.
    /// </summary>
    DeckItemVO CalcEvolveValue(DeckItemVO baseCard, DeckItemVO sacrifice)
    {
        DeckItemVO vo = new DeckItemVO();
        float baseRate = 1;
        float sacrificeRate = 1;
        if (baseCard.level == baseCard.maxLevel)
        {
            baseRate = 0.1f;
        }
        else
        {
            baseRate = 0.05f;
        }
        int HP = (int)(baseRate * baseCard.HP);
        int ATK = (int)(baseRate * baseCard.ATK);

        if (sacrifice.level == sacrifice.maxLevel)
        {
            sacrificeRate = 0.1f;
        }
        else
        {
            sacrificeRate = 0.05f;
        }
        HP += (int)(sacrificeRate * sacrifice.HP);
        ATK += (int)(sacrificeRate * sacrifice.ATK);
        GDS_CardVO nextEvolveGDSCard = GDSUtil.gds_GetNextEvolveCard(baseCard.id);
        if (nextEvolveGDSCard != null)
        {
            HP += nextEvolveGDSCard.HP;
            ATK += nextEvolveGDSCard.ATK;
        }
        vo.HP = HP;
        vo.ATK = ATK;
        return vo;
    }

    /// <summary>
    /// Returns 0 while either slot is empty; otherwise the cost comes entirely from
    /// GDSUtil.gds_CalcEvolveCost for the two cards.
    /// </summary>
    public int CalcTotalCost()
    {
        if (evolveData.baseCard.card == null)
        {
            return 0;
        }
        if (evolveData.selectedCard.card == null)
        {
            return 0;
        }
        int cost = GDSUtil.gds_CalcEvolveCost(evolveData.baseCard.card, evolveData.selectedCard.card);
        return cost;
    }
    #endregion
}
