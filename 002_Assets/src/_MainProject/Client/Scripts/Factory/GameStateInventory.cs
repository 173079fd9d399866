/*
 * Runs an inventory screen with two tabs. The item tab is bound to the "inventory_items" store,
 * which this state fills itself, and the card tab is bound to the "giftbox" store. On enter it
 * asks the server for the private inventory. ApplyData then turns the "getPrivateInventory" reply
 * into one entry per slot, using the per-item stack limits that ApplyItemStack reads from "gds",
 * and pads the list with empty slots up to the slot count. InventoryDataListLink binds the scroll
 * grid and passes cell clicks and drags back to the state, which fills the selection panel,
 * enables the use or collect button and, for gifts, ticks a countdown each second in OnUpdate.
 * InventoryInfoDataLink shows AP, BP and the bag count string the state provides.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using ZENLANIX;
using FC.DS;
using ZENLANIX.Net;
using ZENLANIX.State;
using ZENLANIX.UI;
using Newtonsoft.Json;
using UnityEngine;

public class GameInventoryState : GameState
{
    public const string StateName = "inventory";
    private const string DataStore_Inventory = "inventory";
    private const string DataStore_Inventory_Items = "inventory_items";

    /// <summary>
    /// Gift lifetime in seconds. OnItemClick computes the remaining time as this minus the seconds
    /// since the gift's getTime.
    /// </summary>
    public const int Time_Delete = 604800;//7 DAYS

    /// <summary>
    /// The string passed to OnEnter. "fromShop" makes the back button return to the shop; null or
    /// any other value returns to "chrome".
    /// </summary>
    private string mFromWhat;

    InventoryDataListLink mItemList;
    InventoryInfoDataLink mPlayerInfo;
    private bool mCanUnLock = true;
    /// <summary>
    /// Parent of the item grid. OnItemDrag sends drag deltas here as an "OnDrag" message so that
    /// dragging a cell scrolls the panel.
    /// </summary>
    UINode mDragPanel;
    UINode mSelectItem;
    UIScrollGrid mItemRoot;
    UIButtonSliced mButtonUse;
    UILabel mUseText;
    UIButtonSliced mItemButton;
    UIButtonSliced mCardButton;

    /// <summary>
    /// Maps itemId from the "gds" item array to its stack limit and its inventoryUse flag. It is
    /// cleared and refilled by ApplyItemStack. A repeated itemId in that array makes Dictionary.Add
    /// throw, and nothing here catches it.
    /// </summary>
    private Dictionary<int, ItemInfo> mItemStackDic = new Dictionary<int, ItemInfo>();

    private int mCurrentItemNumber;     //current item count
    private int mCurrentMaxItemNumber;  //max item count
    private int LastMaxItemNumber;
    private int mUnLockType;
    private int mUnLockMoney;
    private UILabel mItemName;
    private UILabel mItemDesc;
    private int mCurrentItemID;
    private int mCurrentGiftGid;
    /// <summary>
    /// Index of the highlighted cell. It is -1 after the selection is cleared and 0 after a tab
    /// switch. The list link reads it through currentSelect to decide which cell gets the ring.
    /// </summary>
    private int mCurrentSelectIndex;

    private int mCurrentCardNumber;
    private int mMaxCardNumber;

    private UILabel hourLabel;
    private UILabel minuteLabel;
    private UILabel secondLabel;
    private UINode mCardTimeNode;
    /// <summary>
    /// Seconds left for the selected gift. OnUpdate counts it down once a second while it is above
    /// zero.
    /// </summary>
    private int mCardLeftTime;

    private enum CurrentTab
    {
        CT_ITEM = 0,
        CT_CARD
    }
    private CurrentTab mCurrentTab;
    /// <summary>
    /// Per-item data taken from "gds": the largest count one slot may hold, and whether the item
    /// can be used from the inventory.
    /// </summary>
    public struct ItemInfo
    {
        public int stack;
        public bool canUse;
    }

    InventoryItemDataLink mLastClickNode;
    /// <summary>
    /// realtimeSinceStartup of the last countdown tick. Setting it to 0 makes the next OnUpdate
    /// tick at once.
    /// </summary>
    float mLastUpdateTime = 0;

    public override string id
    {
        get
        {
            return StateName;
        }
    }

    static Dictionary<string, int> gp;

    /// <summary>
    /// Bag text for the active tab, as count/limit. For example, 12 item slots used out of 30 gives
    /// "12/30", and 3 gifts with maxGift 50 gives "3/50".
    /// </summary>
    public string inverntoryInfo
    {
        get
        {
            if (mCurrentTab == CurrentTab.CT_CARD)
            {
                return mCurrentCardNumber + "/" + mMaxCardNumber;
            }
            else
            {
                return mCurrentItemNumber + "/" + mCurrentMaxItemNumber;
            }
        }
    }

    public int currentSelect
    {
        get { return mCurrentSelectIndex; }
    }

    /// <summary>
    /// The inventory request is sent first, and its reply arrives through OnNetEvent.
    /// ApplyItemStack runs last. Whenever ApplyData runs while mItemStackDic is still empty, every
    /// asset stays in a single slot, because its stack limit reads as 0.
    /// </summary>
    protected override void OnEnter(object data)
    {
        SendRequestMsg();
        mCurrentTab = CurrentTab.CT_ITEM;
        UIScreen screen = CreateScreen(id);
        UINode go = screen.GetUINode("iv_home");
        UIEventListener.Get(go.gameObject).onClick = OnClickHome;
        go = screen.GetUINode("iv_use_button");
        UIEventListener.Get(go.gameObject).onClick = OnUseClick;
        mButtonUse = go as UIButtonSliced;
        // The use button stays locked until OnItemClick selects an item that OnlyCanUse allows.
        mButtonUse.lockDisable = true;
        mUseText = screen.GetUINode("iv_use_text") as UILabel;
        mUseText.text = StringUtil.GetString("sidebar.inventory.use", string.Empty);
        go = screen.GetUINode("iv_info_gold");
        UIGeneralNodeLink.Link(go, "playerinfo", "gold");
        go = screen.GetUINode("iv_info");
        // Binds to the whole "playerinfo" store (empty path), so InventoryInfoDataLink receives
        // the full object and can read maxAP and maxBP.
        mPlayerInfo = InventoryInfoDataLink.Link(go, "playerinfo", string.Empty);
        mPlayerInfo.parent = this;
        go = screen.GetUINode("iv_item_root");
        mItemList = InventoryDataListLink.Link(go, DataStore_Inventory_Items, "items");
        mItemRoot = go as UIScrollGrid;
        mItemList.parent = this;
        mItemDesc = screen.GetUINode("iv_select_intro") as UILabel;
        mItemName = screen.GetUINode("iv_select_name") as UILabel;
        hourLabel = screen.GetUINode("HourValue") as UILabel;
        minuteLabel = screen.GetUINode("MinuteValue") as UILabel;
        secondLabel = screen.GetUINode("SecondValue") as UILabel;
        mCardTimeNode = screen.GetUINode("iv_select_cardtime");
        UIScrollBar bar = screen.GetUINode("iv_scroll_bar") as UIScrollBar;
        // The scroll bar follows the item grid, and the grid's parent becomes the drag panel.
        bar.SetDocumentTarget(go);
        mDragPanel = go.parent;
        mItemButton = screen.GetUINode("item_tab_btn") as UIButtonSliced;
        UIEventListener.Get(mItemButton.gameObject).onClick = this.OnItemButtonClick;
        mItemButton.SetChecked(true);
        mCardButton = screen.GetUINode("card_tab_btn") as UIButtonSliced;
        UIEventListener.Get(mCardButton.gameObject).onClick = this.OnCardButtonClick;
        go = screen.GetUINode("iv_select_item");
        mSelectItem = go;
        // The selection preview stays hidden until a valid cell is clicked.
        go.gameObject.SetActive(false);
        mCurrentSelectIndex = 0;
        mLastClickNode = null;

        // Anything that is not a string becomes null here, which OnReturnClick treats as a return
        // to "chrome".
        mFromWhat = data as string;

        OnMenuChange();
        PushScreen(screen, 10);
        ApplyItemStack();
    }

    protected override void OnLeave()
    {
        // Removes the screen layer that OnEnter pushed with the same value 10.
        PopScreen(10);
    }

    protected override void OnPaused()
    {
    }

    /// <summary>
    /// Rebuilds the tab-specific menu when this state comes back on top, since other states may
    /// have replaced the menu.
    /// </summary>
    protected override void OnContinued(string prevID)
    {
        this.OnMenuChange();
    }

    public override void Initialize()
    {
        // Creates the store that ApplyData writes and that the item grid reads, so it exists
        // before the first reply.
        CreateDataStoreJson(DataStore_Inventory_Items);
    }

    /// <summary>
    /// Returns true for the three ids this state handles. "unLockInventorySlots" is acknowledged
    /// with no further work. Any other id returns false.
    /// </summary>
    public override bool OnNetEvent(string id, JToken data)
    {
        switch (id)
        {
            case "getPrivateInventory":
                {
                    ApplyData(data);
                    return true;
                }
            case "unLockInventorySlots":
                {
                    return true;
                }
            case "giftUpdate":
                {
                    OnGiftBoxChange();
                    return true;
                }
        }
        return false;
    }

    /// <summary>
    /// The menu state is disabled before it is activated again, so the new MenuData replaces the
    /// old menu. This item-tab version has only a back entry.
    /// </summary>
    private void SetMenu()
    {
        GameState.DisableState("menu");
        GameStateMenu.MenuData menuData = new GameStateMenu.MenuData();
        menuData.AddMenuItem("back", "sidebar.common.back", null, OnReturnClick);
        menuData.bShowBuyGems = true;
        GameState.ActiveState("menu", menuData);
        GameState.ActiveState("Background", "Art/Common/background/common_bg");
    }

    private void SetMenu2()
    {
        GameState.DisableState("menu");
        GameStateMenu.MenuData menuData = new GameStateMenu.MenuData();
        // The card tab adds a collect-all entry in front of back.
        menuData.AddMenuItem("recent", "sidebar.giftBox.collect", null, OnCollectAll);
        menuData.AddMenuItem("back", "sidebar.common.back", null, OnReturnClick);
        menuData.bShowBuyGems = true;
        GameState.ActiveState("menu", menuData);
        GameState.ActiveState("Background", "Art/Common/background/common_bg");
    }

    /// <summary>
    /// A click on the tab that is already active does nothing. Otherwise the checked states, the
    /// menu and the grid binding all switch to items.
    /// </summary>
    private void OnItemButtonClick(GameObject go)
    {
        if (mCurrentTab == CurrentTab.CT_ITEM)
            return;
        mItemButton.SetChecked(true);
        mCardButton.SetChecked(false);
        this.mCurrentTab = CurrentTab.CT_ITEM;
        OnMenuChange();
        OnTabItem();
    }

    private void OnCardButtonClick(GameObject go)
    {
        if (mCurrentTab == CurrentTab.CT_CARD)
            return;
        mItemButton.SetChecked(false);
        mCardButton.SetChecked(true);
        this.mCurrentTab = CurrentTab.CT_CARD;
        OnMenuChange();
        OnTabCard();
    }

    private void OnTabItem()
    {
        // Clears the selection first, which sets the index to -1. It is then set to 0 so that the
        // first cell shows the ring when the grid relinks.
        OnItemClick(-1, null);
        this.mLastClickNode = null;
        // -1 is stored but not sent to the grid, because SetDataCount only pushes counts of 0 or
        // more. Together with useDataStoreCount, this lets the base list take its count from the
        // store.
        mItemList.SetDataCount(-1);
        this.mCurrentSelectIndex = 0;
        mItemList.useDataStoreCount = true;

        this.mItemRoot.focus = 0;
        // Link reuses the existing component, so mItemList stays the same object and is only
        // rebound to the item store.
        InventoryDataListLink.Link(mItemRoot, DataStore_Inventory_Items, "items");

        mUseText.text = StringUtil.GetString("sidebar.inventory.use", string.Empty);

        if (mPlayerInfo != null)
            mPlayerInfo.Sync();
    }

    /// <summary>
    /// Switches the grid to the gift store. With useDataStoreCount off, store changes re-apply
    /// mItemCount, so the grid keeps maxGift cells however many gifts exist.
    /// </summary>
    private void OnTabCard()
    {
        OnItemClick(-1, null);
        this.mLastClickNode = null;
        this.mCurrentSelectIndex = 0;
        mItemList.useDataStoreCount = false;
        this.mItemRoot.focus = 0;
        // Setting 0 first, then forcing maxGift below, makes the grid redraw even when the count
        // is unchanged.
        mItemList.SetDataCount(0);
        InventoryDataListLink.Link(mItemRoot, "giftbox", "gifts");

        mUseText.text = StringUtil.GetString("sidebar.inventory.collect", string.Empty);
        mButtonUse.lockDisable = false;
        // If the giftbox store holds no object, the card counts keep their earlier values and the
        // button stays unlocked.
        JToken token = GetDataStore("giftbox").GetValue(string.Empty) as JToken;
        if (token != null)
        {
            mMaxCardNumber = token.Value<int>("maxGift");
            mItemList.SetDataCount(mMaxCardNumber, true);
            JArray array = token.SelectToken("gifts") as JArray;
            if (array != null)
            {
                mCurrentCardNumber = array.Count;
            }
            if (mPlayerInfo != null)
                mPlayerInfo.Sync();
            // With no gifts, the selection is cleared again and the collect button is locked.
            if (mCurrentCardNumber <= 0)
            {
                OnItemClick(-1, null);
                mButtonUse.lockDisable = true;
            }
        }
    }

    void OnReturnClick(GameStateMenu.MenuDataItem obj)
    {
        // Ignores the back entry while another state is above this one.
        if (!isMyInTop())
        {
            return;
        }
        if (string.IsNullOrEmpty(mFromWhat))
        {
            GotoState("chrome");
        }
        else if (mFromWhat == "fromShop")
        {
            GotoState("shop");
        }
        else
        {
            GotoState("chrome");
        }
    }

    void OnRecentClick(GameStateMenu.MenuDataItem obj)
    {
    }

    void OnCollectAll(GameStateMenu.MenuDataItem obj)
    {
        // Collecting is refused with a dialog while the deck has no free card position.
        if (DeckProxy.GetInstance().CardsPositionFull())
        {
            string msg = StringUtil.GetString("inventory.hero.full");
            ConfirmDialogeData data = new ConfirmDialogeData(msg, string.Empty, ConfirmDialogeData.ButtonFlag.OK);
            Facade.Instance.stateManager.PushState("confirmDialoge", data);
            return;
        }
        // receiveAllGifts is sent only when the gift count from the store is above zero.
        if (mCurrentCardNumber > 0)
        {
            Request request = GetRequest("receiveAllGifts");
            if (request != null)
            {
                SendRequest(request);
            }
        }
        else
        {
            ZENLANIX.Debug.LogError("no card collect!!");
        }
    }

    private void OnUseClick(GameObject go)
    {
        // A locked button ignores clicks even though the listener stays attached.
        if (mButtonUse == null || mButtonUse.lockDisable)
            return;
        if (mCurrentTab == CurrentTab.CT_ITEM)
        {
            // The use sound plays before CanItemUse, so it also plays when the use is refused.
            PlayInventorySFX(0, mCurrentItemID);
            if (CanItemUse(mCurrentItemID))
            {
                Request request = GetRequest("inventoryUse");
                if (request != null)
                {
                    // The item id is sent as a string. On the card tab the gift gid is sent the
                    // same way.
                    request.AddData("itemId", mCurrentItemID.ToString());
                    SendRequest(request);
                }
            }
        }
        else
        {
            // Receiving a single gift is blocked by the same full-deck check as collect-all.
            if (DeckProxy.GetInstance().CardsPositionFull())
            {
                string msg = StringUtil.GetString("inventory.hero.full");
                ConfirmDialogeData data = new ConfirmDialogeData(msg, string.Empty, ConfirmDialogeData.ButtonFlag.OK);
                Facade.Instance.stateManager.PushState("confirmDialoge", data);
                return;
            }
            Request request = GetRequest("receiveGift");
            if (request != null)
            {
                request.AddData("giftGid", mCurrentGiftGid.ToString());
                SendRequest(request);
            }
        }
    }

    void OnConfimUnLockClick(bool ok)
    {
        if (ok)
        {
            // Sent only when the dialog returns ok.
            Request request = GetRequest("unLockInventorySlots");

            SendRequest(request, null);
        }

    }

    /// <summary>
    /// AP and mana items are allowed only while the current value is below its maximum; at the
    /// maximum a dialog is shown and false is returned. For example, curAP 20 with maxAP 20
    /// refuses. If "playerinfo" is missing, the check falls through to the inventoryUse flag. Ids
    /// absent from mItemStackDic return false.
    /// </summary>
    bool CanItemUse(int id)
    {
        if (id == (int)BBGProto.E_ITEM_TYPE.IT_AP)
        {
            DataStoreJson playerInfo = Facade.Instance.dataStoreManager.GetDataStore("playerinfo") as DataStoreJson;
            if (playerInfo != null)
            {
                int curAP = playerInfo.GetValue<int>("curAP");
                int maxAP = playerInfo.GetValue<int>("maxAP");
                if (curAP < maxAP)
                {
                    return true;
                }
                else
                {
                    string msg = StringUtil.GetString("inventory.stamina.full");
                    ConfirmDialogeData data = new ConfirmDialogeData(msg, string.Empty, ConfirmDialogeData.ButtonFlag.OK);
                    Facade.Instance.stateManager.PushState("confirmDialoge", data);
                    return false;
                }
            }
        }
        if (id == (int)BBGProto.E_ITEM_TYPE.IT_MANA)
        {
            DataStoreJson playerInfo = Facade.Instance.dataStoreManager.GetDataStore("playerinfo") as DataStoreJson;
            if (playerInfo != null)
            {
                int curBP = playerInfo.GetValue<int>("curBP");
                int maxBP = playerInfo.GetValue<int>("maxBP");
                if (curBP < maxBP)
                {
                    return true;
                }
                else
                {
                    string msg = StringUtil.GetString("inventory.energy.full");
                    ConfirmDialogeData data = new ConfirmDialogeData(msg, string.Empty, ConfirmDialogeData.ButtonFlag.OK);
                    Facade.Instance.stateManager.PushState("confirmDialoge", data);
                    return false;
                }
            }
        }

        if (mItemStackDic.ContainsKey(id))
            return mItemStackDic[id].canUse;

        return false;
    }


    /// <summary>
    /// Only the inventoryUse flag is checked, with no AP or mana check and no dialog. OnItemClick
    /// uses it to decide whether the button unlocks.
    /// </summary>
    bool OnlyCanUse(int id)
    {
        if (mItemStackDic.ContainsKey(id))
            return mItemStackDic[id].canUse;

        return false;
    }

    private void OnClickHome(GameObject go)
    {
        GotoState("chrome");
    }

    /// <summary>
    /// Static, so it can be called without this state being active. The reply is handled in
    /// OnNetEvent.
    /// </summary>
    public static void SendRequestMsg()
    {
        Request request = GetRequest("getPrivateInventory");
        if (request != null)
        {
            SendRequest(request);
        }
    }

    /// <summary>
    /// Does nothing while the screen is hidden. It refreshes the gift count from the store, and on
    /// the card tab it clears the selection when the list is empty.
    /// </summary>
    void OnGiftBoxChange()
    {
        if (isShow)
        {
            JToken token = GetDataStore("giftbox").GetValue(string.Empty) as JToken;
            if (token != null)
            {
                JArray array = token.SelectToken("gifts") as JArray;
                if (array != null)
                {
                    mCurrentCardNumber = array.Count;
                }
                if (mCurrentTab == CurrentTab.CT_CARD)
                {
                    if (mCurrentCardNumber <= 0 && mButtonUse != null)
                    {
                        OnItemClick(-1, null);
                        mButtonUse.lockDisable = true;
                    }
                    if (mMaxCardNumber > 0)
                    {
                        // This call is not forced, so the grid redraws only if mItemCount differs
                        // from mMaxCardNumber.
                        mItemList.SetDataCount(mMaxCardNumber);
                    }
                }
            }
        }
    }

    void ApplyItemStack()
    {
        // "gds" is read into a fresh dictionary. If the store or its "item" array is missing, the
        // dictionary stays empty.
        DataStore ds = GetDataStore("gds");
        mItemStackDic.Clear();
        if (ds != null)
        {
            JArray array = ds.GetValue("item") as JArray;
            if (array != null)
            {
                int count = array.Count;
                for (int i = 0; i < count; ++i)
                {
                    int itemID = array[i].Value<int>("itemId");
                    ItemInfo tmp;
                    tmp.stack = array[i].Value<int>("stack");
                    tmp.canUse = array[i].Value<bool>("inventoryUse");
                    mItemStackDic.Add(itemID, tmp);
                }
            }
        }
    }

    /// <summary>
    /// Each asset becomes one or more slot entries. For example, count 25 with stack 10 gives two
    /// entries of 10 and one of 5, which uses 3 slots. When the count is at most the stack, or the
    /// stack is 0 (an unknown id or missing "gds" data), the asset stays one entry. Empty entries
    /// are then added up to the slot limit.
    /// </summary>
    void ApplyData(JToken data)
    {
        try
        {
            if (data == null)
            {
                return;
            }
            JArray array = data.SelectToken("assets") as JArray;
            JArray array1 = data.SelectToken("slotDetail") as JArray;
            // The slot limit comes from the first "slotDetail" entry. If that is missing, the
            // error is logged and the previous limit is kept.
            if (array1 != null && array1.Count > 0)
            {
                mCurrentMaxItemNumber = array1[0].Value<int>("slotNum");
            }
            else
            {
                ZENLANIX.Debug.LogError("Inventory not valid server data!!");
            }
            LastMaxItemNumber = mCurrentMaxItemNumber;

            int type;
            // The list is built as text with single-quoted JSON. Every entry ends with a comma,
            // including the last one before the closing bracket.
            string jsonStr = "{'items':[";
            string item;
            int count = array.Count;

            mCurrentItemNumber = 0;
            for (int i = 0; i < count; ++i)
            {
                type = array[i].Value<int>("type");
                int itemID = array[i].Value<int>("subType");
                int itemCount = array[i].Value<int>("count");
                int itemStack = 0;
                if (mItemStackDic.ContainsKey(itemID))
                {
                    itemStack = mItemStackDic[itemID].stack;
                }
                // An unsplit asset keeps its full original JSON, while split entries carry only
                // type, subType and count.
                item = array[i].ToString() + ",";
                if (itemCount > itemStack && itemStack != 0)
                {
                    item = string.Empty;
                    int leftCount = itemCount / itemStack;
                    for (int j = 0; j < leftCount; ++j)
                    {
                        item += buildItem(type, itemID, itemStack);
                        mCurrentItemNumber++;
                    }
                    int count1 = itemCount % itemStack;
                    if (count1 > 0)
                    {
                        item += buildItem(type, itemID, count1);
                        mCurrentItemNumber++;
                    }
                }
                else
                {
                    mCurrentItemNumber++;
                }
                jsonStr += item;
            }
            // A selection index past the new item count falls back to the first cell.
            if (mCurrentSelectIndex > mCurrentItemNumber)
            {
                mCurrentSelectIndex = 0;
            }
            string empty = buildItem(-1, -1, -1);
            // Pads with empty entries of type -1. For example, 3 used slots with a limit of 30
            // adds 27 entries. No padding is added when the used count reaches or passes the
            // limit.
            for (int i = mCurrentItemNumber; i < mCurrentMaxItemNumber; ++i)
            {
                jsonStr += empty;
            }
            jsonStr += "]}";
            JToken inventoryItem = JSON.ParseObject(jsonStr) as JToken;
            GetDataStore(DataStore_Inventory_Items).SetValue(string.Empty, inventoryItem);
            // The bag label is refreshed only while the screen is showing.
            if (mPlayerInfo != null && isShow)
            {
                mPlayerInfo.SetBagInfo(inverntoryInfo);
            }
        }
        catch (Exception e)
        {
            ZENLANIX.Debug.LogError("GameInventoryState errormsg is " + e.Message + " stack is " + e.StackTrace);
        }
    }

    /// <summary>
    /// Returns one list entry with all three values quoted as strings and a trailing comma. For
    /// example, (2, 5, 10) gives {'type':'2','subType':'5','count':'10'}, and the empty slot is
    /// (-1, -1, -1).
    /// </summary>
    string buildItem(int p1, int p2, int p3)
    {
        string item = string.Empty;
        item += "{'type':'";
        item += p1.ToString();
        item += "','subType':'";
        item += p2.ToString();
        item += "','count':'";
        item += p3.ToString();
        item += "'},";
        return item;
    }

    /// <summary>
    /// Does nothing while the screen is hidden. Otherwise it sets the menu that matches the active
    /// tab.
    /// </summary>
    void OnMenuChange()
    {
        if (isShow)
        {
            if (this.mCurrentTab == CurrentTab.CT_CARD)
            {
                SetMenu2();
            }
            else
            {
                SetMenu();
            }
        }
    }

    public void OnItemDrag(Vector2 delta)
    {
        if (mDragPanel != null)
        {
            mDragPanel.SendMessage("OnDrag", delta);
        }
    }

    /// <summary>
    /// A null node or a negative index clears the selection panel, ids and index, then hides the
    /// panel and gift timer and locks the button. Otherwise the ring moves to the clicked node and
    /// the panel is filled from it.
    /// </summary>
    public void OnItemClick(int index, InventoryItemDataLink node)
    {
        if (node == null || index < 0)
        {
            mItemDesc.text = "";
            mItemName.text = "";
            mCurrentItemID = -1;
            mCurrentGiftGid = -1;
            mCurrentSelectIndex = -1;
            mSelectItem.gameObject.SetActive(false);
            mButtonUse.lockDisable = true;
            mCardTimeNode.gameObject.SetActive(false);
            return;
        }
        // The select sound plays only when moving from one selected cell to a different one, not
        // on the first click or a repeat click.
        if (mLastClickNode != null && mLastClickNode != node)
        {
            PlayInventorySFX(1, node.itemId);
        }
        if (mLastClickNode != node)
        {
            if (mLastClickNode != null)
            {
                mLastClickNode.ShowRing(false);
            }
            mLastClickNode = node;
            if (mLastClickNode != null)
            {
                mLastClickNode.ShowRing(true);
            }
        }

        mItemDesc.text = node.itemDes;
        mItemName.text = node.itemName;
        mCurrentItemID = node.itemId;
        mCurrentGiftGid = node.giftGid;
        mCurrentSelectIndex = node.index;
        mSelectItem.gameObject.SetActive(true);
        if (mCurrentTab == CurrentTab.CT_ITEM)
        {
            // The item preview is bound to the same slot in the item store that the grid cell
            // shows.
            CommonItemDataLink.Link(mSelectItem, DataStore_Inventory_Items, "items[" + index + "]", false);
            if (OnlyCanUse(mCurrentItemID))
            {
                mButtonUse.lockDisable = false;
            }
            else
            {
                mButtonUse.lockDisable = true;
            }
            mCardTimeNode.gameObject.SetActive(false);
        }
        else
        {
            mCardTimeNode.gameObject.SetActive(true);
            // For example, a gift received 100 seconds ago gives 604800 - 100 = 604700 seconds
            // left. A gift past its lifetime shows 0, and the countdown stays stopped because
            // OnUpdate needs a positive value.
            mCardLeftTime = Time_Delete - (int)(ZENLANIX.Time.Now - node.getTime);
            if (mCardLeftTime < 0)
            {
                SetDownCounting(0);
                mCardLeftTime = 0;
            }
            mLastUpdateTime = 0;
            CommonItemDataLink.Link(mSelectItem, "giftbox", "gifts[" + index + "]", false);
        }
    }

    /// <summary>
    /// ts2HSMWithUnit is called with "," as the separator, and the result is split into hour,
    /// minute and second labels. Fewer than three parts leaves the labels unchanged.
    /// </summary>
    void SetDownCounting(int timeLeft)
    {
        string countingString = GlobalInfoUtil.ts2HSMWithUnit(timeLeft, ",", false);
        string[] temp = countingString.Split(",".ToCharArray());
        if(temp.Length >= 3)
        {
            hourLabel.SetData(temp[0]);
            minuteLabel.SetData(temp[1]);
            secondLabel.SetData(temp[2]);
        }
    }

    public override void OnUpdate()
    {
        // Ticks at most once per real-time second while the screen is showing and time remains.
        // The post-decrement shows the value before it drops, so a start of 3 shows 3, 2 and then
        // 1, after which the count is 0 and the ticking stops.
        if (mCardLeftTime > 0 && isShow && ZENLANIX.Time.realtimeSinceStartup - mLastUpdateTime > 1.0f)
        {
            mLastUpdateTime = ZENLANIX.Time.realtimeSinceStartup;
            SetDownCounting(mCardLeftTime--);
        }
    }

    /// <summary>
    /// Operation 0 picks a use sound and 1 picks a select sound. Ids above 1000 count as chests,
    /// and the known item types get their own folders. Any other operation leaves the path empty
    /// before the sound is played.
    /// </summary>
    public static void PlayInventorySFX(int operation, int item)
    {
        string sfxPath = string.Empty;
        if (operation == 0)
        {
            if (item > 1000)
            {
                sfxPath = "UI/Inventory/Chest/Use";
            }
            else if (item == (int)BBGProto.E_ITEM_TYPE.IT_GOLD)
            {
                sfxPath = "UI/Inventory/GoldPack/Use";
            }
            else if (item == (int)BBGProto.E_ITEM_TYPE.IT_MANA)
            {
                sfxPath = "UI/Inventory/Mana/Use";
            }
            else if (item == (int)BBGProto.E_ITEM_TYPE.IT_AP)
            {
                sfxPath = "UI/Inventory/Potion/Use";
            }
            else if (item == (int)BBGProto.E_ITEM_TYPE.IT_EXP)
            {
                sfxPath = "UI/Inventory/Other/Use";
            }
            else if (item == (int)BBGProto.E_ITEM_TYPE.IT_SUMMON)
            {
                sfxPath = "UI/Inventory/SummonStone/Use";
            }
            else if (item == (int)BBGProto.E_ITEM_TYPE.IT_SPACE)
            {
                sfxPath = "UI/Inventory/Other/Use";
            }
            else
            {
                sfxPath = "UI/Inventory/Other/Use";
            }
        }
        else if (operation == 1)
        {
            if (item > 1000)
            {
                sfxPath = "UI/Inventory/Chest/Select";
            }
            else if (item == (int)BBGProto.E_ITEM_TYPE.IT_GOLD)
            {
                sfxPath = "UI/Inventory/GoldPack/Select";
            }
            else if (item == (int)BBGProto.E_ITEM_TYPE.IT_MANA)
            {
                sfxPath = "UI/Inventory/Mana/Select";
            }
            else if (item == (int)BBGProto.E_ITEM_TYPE.IT_AP)
            {
                sfxPath = "UI/Inventory/Potion/Select";
            }
            else if (item == (int)BBGProto.E_ITEM_TYPE.IT_EXP)
            {
                sfxPath = "UI/Inventory/Other/Select";
            }
            else if (item == (int)BBGProto.E_ITEM_TYPE.IT_SUMMON)
            {
                sfxPath = "UI/Inventory/SummonStone/Select";
            }
            else if (item == (int)BBGProto.E_ITEM_TYPE.IT_SPACE)
            {
                sfxPath = "UI/Inventory/Other/Select";
            }
            else
            {
                sfxPath = "UI/Inventory/Other/Select";
            }
        }
        SoundHelper.PlaySFX(sfxPath, 1);
    }
}
/// <summary>
/// List link for the scroll grid. It binds each cell to one array entry and forwards cell clicks
/// and drags to GameInventoryState. Its count comes either from the store or from a value set
/// through SetDataCount.
/// </summary>
public class InventoryDataListLink : UIGeneralListLink
{
    GameInventoryState mParent;
    /// <summary>
    /// -1 means no count has been set, and SetDataCount never sends it to the grid.
    /// </summary>
    int mItemCount = -1;
    private bool mUseDataStoreCount = true;
    public bool useDataStoreCount
    {
        get { return mUseDataStoreCount; }
        set { mUseDataStoreCount = value; }
    }

    public GameInventoryState parent
    {
        set { mParent = value; }
    }

    int mSelectIndex;
    public int currentSelect
    {
        get { return mParent != null ? mParent.currentSelect : 0; }
    }

    /// <summary>
    /// Store changes resize the grid from the store only in store-count mode. Otherwise the fixed
    /// count is re-applied.
    /// </summary>
    public override void OnDataChanged(DataStore ds)
    {
        if (mUseDataStoreCount)
            base.OnDataChanged(ds: ds);
        else
            SetDataCount(mItemCount);
    }

    /// <summary>
    /// Does nothing unless the count changed or force is set. The UINode is looked up lazily, and
    /// the call stops if none exists. Negative counts are stored but not sent to the grid.
    /// </summary>
    public void SetDataCount(int count, bool force = false)
    {
        if (mItemCount != count || force)
        {
            if (node_ == null)
                node_ = gameObject.GetComponent<UINode>();
            if (node_ == null)
                return;

            mItemCount = (int)count;
            if (count >= 0)
                node_.SetData((int)count);
        }
    }

    /// <summary>
    /// Reuses the component already on the node or adds one, then sets the store and path and syncs
    /// at once.
    /// </summary>
    public static InventoryDataListLink Link(UINode go, string dsID, string path)
    {
        InventoryDataListLink link = go.GetComponent<InventoryDataListLink>();
        if (link == null) link = go.gameObject.AddComponent<InventoryDataListLink>();
        link.dataStoreID = dsID;
        link.dataPath = path;
        link.Sync();
        return link;
    }

    public override void LinkListItem(UINode go, int index)
    {
        // Each cell is bound to path[index] in the current store, for example "items[4]" or
        // "gifts[4]".
        InventoryItemDataLink link = InventoryItemDataLink.LinkMe(go, dataStoreID, dataPath + "[" + index + "]", index);
        link.parent = this;
        link.index = index;
        link.showSignWhenNoting = true;
        // Only the cell whose index equals the state's selection index shows the ring. With the
        // index at -1, no cell does.
        if (currentSelect == index)
            link.ShowRing(true);
        else
            link.ShowRing(false);
        link.Sync();
    }


    /// <summary>
    /// Ignored when no parent state has been set.
    /// </summary>
    public void OnItemClick(int index, InventoryItemDataLink node)
    {
        if (mParent != null)
            mParent.OnItemClick(index, node);
    }

    public void SetItemCount(int count)
    {
    }

    public void OnItemDrag(Vector2 delta)
    {
        mParent.OnItemDrag(delta);
    }

    public void SetSelectIndex(int index)
    {
        mSelectIndex = index;
    }
}

/// <summary>
/// Fills the AP, BP and bag labels under the player info node.
/// </summary>
public class InventoryInfoDataLink : UIDataLink
{
    UILabel mAP;
    UILabel mBP;
    UILabel mBag;
    GameInventoryState mParent;

    public GameInventoryState parent
    {
        set { mParent = value; }
    }

    /// <summary>
    /// Current AP and BP come from PlayerInfoUtil's real-time values, and the maximums come from
    /// the bound object. Any exception, such as missing data or no parent, is swallowed and the
    /// labels keep their text.
    /// </summary>
    public override void OnDataChanged(object data)
    {
        try
        {
            JObject info = data as JObject;
            int curAP = PlayerInfoUtil.curRealTimeAP;
            int maxAP = info.Value<int>("maxAP");
            int curBP = PlayerInfoUtil.curRealTimeBP;
            int maxBP = info.Value<int>("maxBP");
            mAP.text = curAP.ToString() + "/" + maxAP.ToString();
            mBP.text = curBP.ToString() + "/" + maxBP.ToString();
            mBag.text = mParent.inverntoryInfo;
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Finds the three labels under the node each time it links, then binds and syncs.
    /// </summary>
    public static InventoryInfoDataLink Link(UINode go, string dsID, string path)
    {
        InventoryInfoDataLink link = go.GetComponent<InventoryInfoDataLink>();
        if (link == null) link = go.gameObject.AddComponent<InventoryInfoDataLink>();
        link.mAP = go.GetUINode("iv_info_ap") as UILabel;
        link.mBP = go.GetUINode("iv_info_bp") as UILabel;
        link.mBag = go.GetUINode("iv_info_size") as UILabel;
        link.dataStoreID = dsID;
        link.dataPath = path;
        link.Sync();
        return link;
    }

    /// <summary>
    /// Lets the state refresh only the bag count without waiting for a playerinfo change.
    /// </summary>
    public void SetBagInfo(string info)
    {
        mBag.text = info;
    }
}
