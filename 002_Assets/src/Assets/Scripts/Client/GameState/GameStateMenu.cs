/*
 * Shows the side menu screen whose entries come from a MenuData object kept in the "MenuList" data
 * store, and turns entry clicks into state changes or requests. Initialize creates the store and
 * subscribes to state-activation and sound events. OnEnter builds the screen once, stores any
 * MenuData passed in, binds the list and the gem buttons, pushes the screen on layer 15 and sizes
 * the row spacing to the screen height. The Soda node's visibility is refreshed every update and
 * on each state activation, but only while the screen is entered, because OnLeave drops the node
 * reference.
 */
using ZENLANIX;
using FC.DS;
using ZENLANIX.State;
using ZENLANIX.UI;

using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

//////////////////////////////////////////////////////////////////////////
/// States
/// 
public class GameStateMenu : GameState
{
    public const string StateName = "menu";

    /// <summary>
    /// These constants feed the row spacing formula in OnEnter: spacing = 0.2 × (screen height −
    /// 85) − 95 × 1.15.
    /// </summary>
    private const float ItemHeightPercent = 0.2f;
    private const float FixHeight = 85f;
    private const float MenuItemHeight = 95f;
    private const float ScaleFactor = 1.15f;

    private const int UILayer = 15;

    /// <summary>
    /// One menu row; text already holds the localized string because AddMenuItem passes its key
    /// through StringUtil.GetString, and cb, when set, takes precedence over commonAction in
    /// OnClickMenu.
    /// </summary>
    public class MenuDataItem
    {
        public String spriteName;
        public String text;
        public bool disable;
        public bool effect;
        public String commonAction;
        public ZENLANIX.Action<MenuDataItem> cb;
    }

    public class MenuData
    {
        public bool bShowBuyGems;
        public List<MenuDataItem> options = new List<MenuDataItem>();

        public void AddMenuItem(String spriteName, String text, String commonAction = null, ZENLANIX.Action<MenuDataItem> callBack = null
            , bool disable = false, bool effect = false)
        {
            MenuDataItem menuDataItem = new MenuDataItem();
            menuDataItem.spriteName = spriteName;
            menuDataItem.text = StringUtil.GetString(text);
            menuDataItem.disable = disable;
            menuDataItem.cb = callBack;
            menuDataItem.commonAction = commonAction;
            menuDataItem.effect = effect;

            options.Add(menuDataItem);
        }

        public void ClearMenu()
        {
            options.Clear();
        }

    }

    public const string DataStore_Menulist = "MenuList";
    private bool isScreenCreated = false;

    ZENLANIX.UI.UIScreen menu = null;
    UINode sodaNode = null;

    public override string id
    {
        get { return StateName; }
    }

    public override bool IsStatic
    {
        get
        {
            return true;
        }
    }

    public override void Initialize()
    {
        // OnEnter writes to this same store key, and the list link reads its "options" list.
        this.CreateDataStoreClass<MenuData>(DataStore_Menulist);
        // These subscriptions last for the object's life; OnStateActive does nothing after OnLeave
        // because sodaNode is then null.
        Facade.Instance.stateManager.emitter.On<string>("EventStateActive", OnStateActive);
        Facade.Instance.emitter.On<string>("PlaySFX", OnPlaySFX);
    }

    public override bool OnNetEvent(string id, JToken data)
    {
        return false;
    }


    protected override void OnEnter(object data)
    {
        // The screen is created only on the first entry and reused afterwards.
        if (!isScreenCreated)
        {
            menu = CreateScreen(StateName);
            isScreenCreated = true;
        }

        // Any other argument, including null, leaves the previously stored menu in place, though
        // ProcessBuyGemsBtn below then hides the BuyGems button.
        if (data is MenuData)
        {
            GetDataStore(DataStore_Menulist).SetValue(string.Empty, data);
        }

        UINode gridMenu_list = menu.GetUINode("Menu_List");
        UICustomListLink l = UICustomListLink.Link<DataLinkMenuItem>(gridMenu_list, DataStore_Menulist, "options");
        // Clicks on bound rows arrive here as the row's MenuDataItem.
        l.actions.On<MenuDataItem>("OnClick", OnClickMenu);
        ProcessBuyGemsBtn(menu, data as MenuData);

        this.PushScreen(menu, UILayer);

        #region 屏幕适配动态调整菜单栏的高度
        UIGrid grid = gridMenu_list as UIGrid;
        float screenHeight = menu.size.y;
        // For a 1136-unit tall screen: 0.2 × (1136 − 85) − 109.25 = 100.95; below about 631 units
        // of height the result turns negative.
        float height_ = ItemHeightPercent * (screenHeight - FixHeight) - MenuItemHeight * ScaleFactor;
        grid.spacing = new Vector2(grid.spacing.x, height_);
        #endregion

        sodaNode = menu.GetUINode("Soda");
        if (sodaNode != null)
        {
            UIEventListener.Get(sodaNode.gameObject).onClick = OnSodaClick;
        }
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        UpdateSoda();
    }

    protected override void OnLeave() 
    {
        // Clearing the reference makes UpdateSoda do nothing until the next OnEnter looks the node
        // up again.
        sodaNode = null;
        this.ClearScreenGroup(UILayer);
    }

    /// <summary>
    /// Shows or hides the pressed object's child named "Effect" for as long as the press lasts;
    /// objects without that child are ignored.
    /// </summary>
    public void OnPressedMenu(GameObject obj, bool on)
    {
        GameObject eff = Util.GetObject(obj, "Effect");
        if (eff != null)
        {
            eff.SetActive(on);
        }
    }

    public void OnClickMenu(MenuDataItem item)
    {
        // The tap sound plays before the null check, so it sounds even for a null item.
        SoundHelper.PlaySFX(SoundName.UI_Sidebar_Tap);

        if (item == null)
            return;

        if (item.cb != null)
        {
            item.cb(item);
            return;
        }

        // A null or unlisted action matches no case and does nothing, as does GotoRewards;
        // GotoUpgrade and GotoEnhanceCard lead to the same state.
        switch (item.commonAction)
        {
            case "GotoChrome":
                GotoState(GameStateChrome.StateName, null, true);
                break;
            case "GotoSummon":
                GotoState(GameStateSummon.StateName);
                break;
            case "GotoQuest":
                GotoState(QuestMainState.StateName);
                break;
            case "GotoUpgrade":
                GotoState(GameStateEnhanceCard.StateName);
                break;
            case "GotoSellCard":
                GotoState(GameStateSellCard.StateName);
                break;
            case "GotoEvolveCard":
                GotoState(GameStateEvolveCard.StateName);
                break;
            case "GotoEnhanceCard":
                GotoState(GameStateEnhanceCard.StateName);
                break;
            case "GotoShop":
                GotoState(GameStateShop.StateName);
                break;
            case "GotoLanguage":
                PushState(GameStateLanguage.StateName);
                break;
            case "GotoPoints":
                PushState(PointApplyState.StateName);
                break;
            case "GotoParty":
                PushState(GameStateParty.StateName, new GameStateBaseParty.PartyParam(DeckProxy.PartyType.QUEST));
                break;
            case "GotoPartyEdit":
                GotoState(GameStateEditParty.StateName);
                break;
            case "GotoPartySave":
                GotoState(GameStateSaveParty.StateName);
                break;
            case "GotoRewards":
                break;
            case "GotoHelp":
                PushState(GameStateHelp.StateName);
                break;
            case "GotoInventory":
                GotoState(GameInventoryState.StateName,"fromShop");
                break;
            case "PopState":
                this.PopState();
                break;
            case "SelfBattle":
                // Sends the request named selfBattle without changing state.
                ZENLANIX.Net.Request req = GameState.GetRequest("selfBattle");
                SendRequest(req);
                break;
        }
    }

    /// <summary>
    /// Binds the CurGems node to playerinfo.gems and shows BuyGems only when the passed MenuData
    /// asks for it; the click handler is assigned rather than added, so re-entering doesn't stack
    /// handlers.
    /// </summary>
    private void ProcessBuyGemsBtn(ZENLANIX.UI.UIScreen screen, MenuData data)
    {
        UINode curGmesNode = screen.GetUINode("CurGems");
        UIGeneralNodeLink.Link(curGmesNode, "playerinfo", "gems");

        UINode buyGemsNode = screen.GetUINode("BuyGems");
        buyGemsNode.gameObject.SetActive(data != null && data.bShowBuyGems);

        UIEventListener listener = UIEventListener.Get(buyGemsNode.gameObject);
        listener.onClick = OnBuyGems;
    }

    private void OnBuyGems(GameObject obj)
    {
        // Buying gems is ignored while a quest event command is pending and QuestExplore is the
        // top state.
        if (QuestEventMgr.Instance.HasCommand() 
            && GetTopStateName() == QuestExplore.StateName)
        {
            return;
        }

        ZENLANIX.Net.Request payouts = GetRequest(GameStatePayouts.StateName);
        SendRequest(payouts);
        SoundHelper.PlaySFX(SoundName.UI_BuyGem);
    }

    private void OnPlaySFX(String name)
    {
        SoundHelper.PlaySFX(name);
    }

    private void OnStateActive(String id)
    {
        UpdateSoda();
    }

    private void OnSodaClick(GameObject go)
    {
        SODAImpl.Instance.OnBombClick();
    }

    private void UpdateSoda()
    {
        if (sodaNode != null)
        {
            // The node is visible only when the SODA bomb is flagged visible and the chrome state
            // is on top.
            sodaNode.gameObject.SetActive(SODAImpl.Instance.bombVisual && Facade.Instance.stateManager.GetTopStateName() == GameStateChrome.StateName);
        }
    }
}
