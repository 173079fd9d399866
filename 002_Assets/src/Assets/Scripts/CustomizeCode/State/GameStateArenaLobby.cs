/*
 * Runs the lobby screen for one big arena, which is passed in on entry. It lists that arena's
 * child arenas under two tabs, an active tab (active or unopened arenas) and an expired tab, and
 * shows the selected child's top reward card, entry requirements and opening countdown. OnEnter
 * looks up the screen's nodes and wires the click handlers, then CreateArenaEntranceList selects
 * the first listed child, and that flows through OnArenaSelected into ShowSmallArenaInfo and
 * updateStatus. The tab flag and curSmallArena are shared by the handlers: the enter button sends
 * enterSmallArena only while the active tab is shown and a child is selected, and OnNetEvent turns
 * the reply into a move to the smallArena state.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json.Linq;
using ZENLANIX.UI;
using Debug = FC.Debug;
using ZENLANIX;
using FC.DS;
using ZENLANIX.Net;
using ZENLANIX.State;

public class GameStateArenaLobby : GameState
{
    public const string StateName = "arenaLobby";
    /// <summary>
    /// Names of the two data stores; they are the keys used to create, fill, link and delete the
    /// stores, so each must match across those calls.
    /// </summary>
    public string DataStore_ArenaEntances = "DataStoreArenaEntances";
    public string DataStore_TopCard = "DataStoreTopCard";
    private BigArenaVO bigArenaData;
    private UIGrid arenaEntranceList;
    private SmallArenaVO curSmallArena;
    private UINode preOpenPanel;
    private UILabel openDownCounting;
    private DownCounting go_timer;

    private List<UILabel> reqLabels;
    private UILabel req1;
    private UILabel req2;
    private UILabel req3;

    private UINode ActiveBackTex;
    private UINode ActiveCheckTex;
    private UINode ExpiredBackTex;
    private UINode ExpiredCheckTex;
    private UINode EnterCheckTex;

    private UIPanel enterSmallArena;
    private UINode enterBackTex;

    /// <summary>
    /// True while the active tab is shown; OnClickEnterSmallArena refuses to enter when it is
    /// false, and the tab handlers use it to ignore clicks on the tab that is already selected.
    /// </summary>
    private bool activeArenaListSelected = true;

    //Top Info
    private UISpriteAtlas deckRankSprite;

    private UILabel deckATK;
    private UILabel deckHP;
    private UILabel ticketNum;

    private UINode topCardNode;  
    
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
    /// Returns true only for replies this state handles, so other events go back to the caller
    /// unhandled.
    /// </summary>
    public override bool OnNetEvent(string id, JToken data)
    {
        switch(id)
        { 
            case "enterSmallArena":
            {
                FightingRoomVO room = JSON.ParseObject<FightingRoomVO>(data.ToString());
                room.FixData();
                // The room's small arena is stamped with this lobby's big arena id before the
                // state switch.
                room.smallArena.bigArena = bigArenaData.bigArenaId;
                GameState.GotoState("smallArena", room, false);
                return true;
            }
        }
        
        return false;
    }

    protected override void OnEnter(object data)
    {
        // A payload that is not a BigArenaVO leaves bigArenaData null, and CreateArenaEntranceList
        // then returns without building any list.
        bigArenaData = data as BigArenaVO;

        UIScreen root = CreateScreen(StateName);
        if (root == null)
        {
            return;
        }

        // The stores must exist before CreateArenaEntranceList writes the entry list and before
        // ShowTopCard writes the card.
        RegisterDataStore();

        arenaEntranceList = root.GetUINode("ArenaList") as UIGrid;

        preOpenPanel = root.GetUINode("PreOpenPanel");
        openDownCounting = root.GetUINode("DownCountLabel") as UILabel;
        go_timer = openDownCounting.GetComponent<DownCounting>();
        // OnTimerTick reads curSmallArena on every tick, so a child must already be selected while
        // the timer is running.
        go_timer.updateHandler += OnTimerTick;

        // Order matters: ShowRequirements fills these labels by index 0 to 2, and they appear in
        // that order.
        reqLabels = new List<UILabel>();
        req1 = root.GetUINode("req1") as UILabel;
        req2 = root.GetUINode("req2") as UILabel;
        req3 = root.GetUINode("req3") as UILabel;
        reqLabels.Add(req1);
        reqLabels.Add(req2);
        reqLabels.Add(req3);

        //Setup Button
        UINode enterDataLoader = root.GetUINode("EnterSmallArena");
        enterSmallArena = enterDataLoader as UIPanel;
        UIEventListener listener = UIEventListener.Get(enterDataLoader.gameObject);
        listener.onClick = OnClickEnterSmallArena;

        UINode enterBackNode = root.GetUINode("EnterBackTex");
        enterBackTex = enterBackNode;

        UINode activeBtn = root.GetUINode("ActivePanel");
        listener = UIEventListener.Get(activeBtn.gameObject);
        listener.onClick = OnClickActveArenaList;

        UINode expiredBtn = root.GetUINode("ExpiredPanel");
        listener = UIEventListener.Get(expiredBtn.gameObject);
        listener.onClick = OnClickExpiredArenaList;

        UINode rewardBtn = root.GetUINode("MoreRewards");
        listener = UIEventListener.Get(rewardBtn.gameObject);
        listener.onClick = OnClickReward;

        UINode homeBtn = root.GetUINode("GoHomeBtn");
        listener = UIEventListener.Get(homeBtn.gameObject);
        listener.onClick = OnGotoChrome;
      
        UIReference cardNode = root.GetUINode("TopCard") as UIReference;
        topCardNode = cardNode.refObject;

        ActiveBackTex = root.GetUINode("ActiveBackTex");
        ActiveCheckTex = root.GetUINode("ActiveCheckTex");
        ExpiredBackTex = root.GetUINode("ExpiredBackTex");
        ExpiredCheckTex = root.GetUINode("ExpiredCheckTex");
        EnterCheckTex = root.GetUINode("EnterCheck");

        //Setup Topbar
        deckRankSprite = root.GetUINode("RankValueIcon") as UISpriteAtlas;
        deckHP = root.GetUINode("HpValue") as UILabel;
        deckATK = root.GetUINode("AtkValue") as UILabel;
        ticketNum = root.GetUINode("TicketValue") as UILabel;

        // This puts the two tabs into the same layout that OnClickActveArenaList sets.
        activeArenaListSelected = true;
        ActiveBackTex.gameObject.SetActive(false);
        ActiveCheckTex.gameObject.SetActive(true);
        ExpiredBackTex.gameObject.SetActive(true);
        ExpiredCheckTex.gameObject.SetActive(false);

        // Builds the active tab and selects its first entry, so the requirements, top card and
        // status are already filled when the screen is pushed.
        CreateArenaEntranceList(true);
        fixHardCodeStr(root,"PartyRankLabel","common.deckRank");
        fixHardCodeStr(root,"ActiveListLabel","arena.activelist");
        fixHardCodeStr(root,"ExpiredListLabel","arena.expirelist");
        fixHardCodeStr(root,"moreLabel","arena.more");
        fixHardCodeStr(root,"TopRewards","arena.topreward");
        fixHardCodeStr(root,"requirementLabel","Arena.listItem.requirements");
        fixHardCodeStr(root,"EnterLabel","Arena.listItem.enter");
        fixHardCodeStr(root,"ArenaNameLabel","arena.namelist");
        ShowTopInfo();
        SetMenuAndBg();
        // Pushed into screen group 10, which OnLeave pops.
        PushScreen(root, 10);
    }
    /// <summary>
    /// Sets the label at nodePath to the localized string for keyStr.
    /// </summary>
    private void fixHardCodeStr(UINode root,string nodePath,string keyStr)
    {
        UILabel targetLabel = root.GetUINode(nodePath) as UILabel;
        string targetStr = StringUtil.GetString(keyStr);
        targetLabel.SetData(targetStr);
    }

    private void ShowTopInfo()
    {
        // The top bar shows sums over the ARENA party: total HP, total ATK and a rank sprite
        // chosen from its stars.
        int hp = DeckProxy.GetInstance().GetSumByProperty("HP", DeckProxy.PartyType.ARENA);
        int atk = DeckProxy.GetInstance().GetSumByProperty("ATK", DeckProxy.PartyType.ARENA);
        deckRankSprite.spriteName = DeckProxy.GetInstance().GetDeckRankByStar(DeckProxy.PartyType.ARENA);
        deckHP.SetData(hp);
        deckATK.SetData(atk);
        ItemData ticket = ItemUtil.GetItemData(3);
        ticketNum.SetData(ticket.itemCount);
    }

    protected override void OnLeave()
    {       
        base.PopScreen(10);
        UnRegisterDataStore();
        // Turns off the menu state that SetMenuAndBg switched on.
        DisableState("menu");
    }

    protected override void OnContinued( string prevID )
    {
        // When control comes back to this state, the menu and arena background are set up again as
        // on entry.
        SetMenuAndBg();
    }

    private void SetMenuAndBg()
    {
        // add the end of the dialog package back button
        GameStateMenu.MenuData data = new GameStateMenu.MenuData();
        // The menu's back entry is tied to the GotoChrome action.
        data.AddMenuItem("back", "sidebar.common.back", "GotoChrome");
        data.bShowBuyGems = true;
        GameState.ActiveState("menu", data);
        GameState.ActiveState("Background", "Art/Common/background/common_bg_arena");       
    }

    private void OnClickEnterSmallArena(GameObject obj)
    {
        if (!activeArenaListSelected)
        {
            return;
        }

        if(curSmallArena != null)
        {
            SoundHelper.PlaySFX("UI/Button/Tap", 1);
            // The reply comes back through OnNetEvent under the same id.
            Request request = GetRequest("enterSmallArena");

            request.AddData("bigArena", curSmallArena.bigArena);
            request.AddData("childArena", curSmallArena.childId);
            SendRequest(request,null);
        }
    }

    /// <summary>
    /// Empties the grid and hides every requirement label and the pre-open panel before the other
    /// tab's list is built.
    /// </summary>
    private void ClearArenaEntranceList()
    {
        _destroyAllArenaEntrance();
        foreach(UILabel req in reqLabels)
        {
            req.gameObject.SetActive(false);
        }

        if(preOpenPanel)
        {
            preOpenPanel.gameObject.SetActive(false);
        }
    }

    private void _destroyAllArenaEntrance()
    {
        if (arenaEntranceList == null)
        {
            return;
        }

        // Resets the grid's item count to zero; a grid that was never found is skipped.
        arenaEntranceList.count = 0;
    }

    /// <summary>
    /// Keeps children whose status lies strictly between None and Complete. Of those, Active and
    /// Unopened go to the active tab and every other one goes to the expired tab. If no child
    /// matches, curSmallArena keeps its earlier value.
    /// </summary>
    private void CreateArenaEntranceList(bool isActivedList)
    {
        if (bigArenaData == null)
        {
            return;
        }

        ArenaEntranceDataList dataList = new ArenaEntranceDataList();

        // Used as a flag: 0 until the first matching entry has been highlighted and selected.
        int isHighLight = 0;
        foreach (SmallArenaVO data in bigArenaData.children)
        {
            if (data.arenaStatus <= (int)SmallArenaVO.ArenaStatus.None 
                || data.arenaStatus >= (int)SmallArenaVO.ArenaStatus.Complete)
            {
                continue;
            }

            bool isCurActivedList = 
                data.arenaStatus == (int)SmallArenaVO.ArenaStatus.Active 
                || data.arenaStatus == (int)SmallArenaVO.ArenaStatus.Unopened;

            if (isCurActivedList != isActivedList)
            {
                continue;
            }

            ArenaEntranceData sdata = InitArenaEntranceData(data);
            if (isHighLight == 0)
            {
                sdata.showMask = true;
                isHighLight = 1;

                // This runs before the new list is bound to the grid at the end of the method, so
                // the showMask field is what carries the highlight into the new row.
                OnArenaSelected(sdata.smallArenaID);
            }
         
            dataList.list.Add(sdata);
        }

        InitDataStore(dataList);

        // Binds the grid rows to the store's list; a row's ClickArenaEntry action passes its child
        // id to OnArenaSelected.
        UICustomListLink link = UICustomListLink.Link<ArenaEntryItemDataLink>(arenaEntranceList, DataStore_ArenaEntances, "list");      
        link.actions.On<int>("ClickArenaEntry", OnArenaSelected);

    }

    /// <summary>
    /// downCount is in seconds and is shown as days plus the localized day word, then HH:MM.
    /// Seconds are dropped. For example, 93784 gives 1 day, (93784/3600)%24 = 2 and (93784/60)%60 =
    /// 3, so the text is "1&lt;day&gt; 02:03".
    /// </summary>
    private ArenaEntranceData InitArenaEntranceData(SmallArenaVO data)
    {
        ArenaEntranceData sdata = new ArenaEntranceData();

        sdata.arenaName = data.name;
        sdata.playerCount = data.playerCount.ToString();
        int leftTime = data.downCount;
        string leftDay = (leftTime/(3600*24)) + StringUtil.GetString("arena.listitem.downcount.day");

        string sHours = _getFormatString((leftTime / (3600)) % 24);
        string sMinute = _getFormatString((leftTime / 60) % 60);
        sdata.downCount = leftDay + " " + sHours + ":" + sMinute;
        sdata.smallArenaID = data.childId;
        return sdata;
    }

    /// <summary>
    /// Values under 10 get a leading zero, so 2 becomes "02" and 15 stays "15".
    /// </summary>
    private string _getFormatString(int t)
    {
        if (t >= 10)
        {
            return t.ToString();
        }
        else
        {
            return "0" + t.ToString();
        }
    }

    private void RegisterDataStore()
    {
        CreateDataStoreClass<ArenaEntranceDataList>(DataStore_ArenaEntances); 
        CreateDataStoreClass<DeckItemVO>(DataStore_TopCard);           
    }

    private void UnRegisterDataStore()
    {
        DeleteDataStore(DataStore_ArenaEntances);
        DeleteDataStore(DataStore_TopCard);
    }

    private void InitDataStore(ArenaEntranceDataList dataList)
    {
        DataStore store = GetDataStore(DataStore_ArenaEntances);
        store.SetValue("list", dataList.list);
    }

    /// <summary>
    /// Called by list row clicks and by CreateArenaEntranceList. It finds the child by id, turns on
    /// the mask only for entry items whose id matches, then refreshes the info panel.
    /// </summary>
    public void OnArenaSelected(int id)
    {
        curSmallArena = GetCurSelectedSmallArena(id);

        ArenaEntryItemDataLink[] entryItems = arenaEntranceList.GetComponentsInChildren<ArenaEntryItemDataLink>();
        for(int i = 0 ; i< entryItems.Length;i++)
        {
            entryItems[i].EnableSelectedMask(entryItems[i].smallArenaID == id);
        }

        ShowSmallArenaInfo(curSmallArena);
    }

    /// <summary>
    /// Linear search that returns the first child with this id, or null when none matches.
    /// </summary>
    private SmallArenaVO GetCurSelectedSmallArena(int id)
    {
        foreach (SmallArenaVO data in bigArenaData.children)
        {
            if (data.childId == id)
            {
                return data;
            }
        }
        
        return null;
    }

    private void ShowSmallArenaInfo(SmallArenaVO smallArena)
    {
        ShowTopCard(smallArena);
        ShowRequirements(smallArena);     
        // For status 3, the timer is loaded with startDownCount and the label is filled at once,
        // without waiting for the first tick.
        if(curSmallArena.arenaStatus == 3)
        {          
            go_timer.timeSecs = curSmallArena.startDownCount;
            openDownCounting.text = go_timer.GetFormatTimer();        
        }
        updateStatus();
    }

    /// <summary>
    /// Finds the first content item's card in the first rank reward and in the first might reward.
    /// When both exist, the might card wins because it is checked second.
    /// </summary>
    private void ShowTopCard(SmallArenaVO smallArena)
    {
        DeckItemVO topcard = null;

        if (smallArena.rewards != null &&
            smallArena.rewards.rank != null &&
            smallArena.rewards.rank.Length > 0 &&
            smallArena.rewards.rank[0].content != null &&
            smallArena.rewards.rank[0].content[0].extra != null)
        {
            topcard = smallArena.rewards.rank[0].content[0].extra;
        }

        if (smallArena.rewards != null &&
            smallArena.rewards.might != null &&
            smallArena.rewards.might.Length > 0 &&
            smallArena.rewards.might[0].content != null &&
            smallArena.rewards.might[0].content[0].extra != null)
        {
            topcard = smallArena.rewards.might[0].content[0].extra;
        }

        if (topcard != null&&topCardNode != null)
        {
            topCardNode.gameObject.SetActive(true);

            DataStore dataStore = GetDataStore(DataStore_TopCard);
            // The card is stored at the store's root (empty key), and the node is linked to that
            // root; clicking the card opens its details.
            dataStore.SetValue(string.Empty, topcard);

            UIDataLinkFigure link = UIDataLinkFigure.Link(topCardNode, DataStore_TopCard, string.Empty);
            link.actions.On<GameObject>("Event_OnClickCard", ShowCardDetail);
        }
        else
        {
            topCardNode.gameObject.SetActive(false);
        }
    }

    private void ShowCardDetail(GameObject obj)
    {
        // The card comes from the parameter on the clicked object's listener; a non-card parameter
        // opens nothing.
        DeckItemVO deckItem = UIEventListener.Get(obj).parameter as DeckItemVO;
        if (deckItem != null)
        {          
            Debug.Log ( "ShowCardDetail  " + deckItem.gid + deckItem.name);
            CardProfileData data = new CardProfileData ();
            data.item = deckItem;
            GameState.PushState ( "CardProfile", data );
        }
    }

    private void OnClickReward(GameObject obj)
    {
        if (curSmallArena != null)
        {
            // Opens the reward state for the selected child; the tap sound plays even when no
            // child is selected.
            GameState.PushState ( "PVPReward", curSmallArena );
        }
        SoundHelper.PlaySFX("UI/Button/Tap", 1);
    }

    /// <summary>
    /// Hides all three labels, then walks up to three limit entries. Only recognized types take a
    /// label, and they fill labels in order without gaps. For example, limits [Level, Unknown,
    /// Star] fill req1 and req2 and leave req3 hidden. A Clan limit shows only when min is 1 or 2.
    /// Locked requirements are drawn in dark red, others in black.
    /// </summary>
    private void ShowRequirements(SmallArenaVO smallArena)
    {
        int count = 0;
        for (int i = 0; i < 3; ++i)
        {
            reqLabels[i].gameObject.SetActive(false);

            if(i >= smallArena.limit.Length)
            {
                continue;
            }

            ArenaReqVO req = smallArena.limit[i];
            string keyStr = null;

            if(req.type == "Clan")
            {
                keyStr = req.min == 1 ? "Arena.req.clan.camelot" : (req.min == 2 ? "Arena.req.clan.druid" : null);
            }
            else if(req.type == "Level")
            {
                keyStr = "Arena.req.level";
            }
            else if(req.type == "Cost")
            {
                keyStr = "Arena.req.cost";
            }
            else if(req.type == "Star")
            {
                keyStr = "Arena.req.star";
            }

            if(!string.IsNullOrEmpty(keyStr))
            {
                UILabel label = reqLabels[count++];
                label.SetData(StringUtil.GetString(keyStr, req.min, req.max));
                label.gameObject.SetActive(true);
                label.color = req.locked ? new Color(0.5f, 0f, 0f) : Color.black;
            }
        }
    }

    /// <summary>
    /// An unopened child hides the enter area and shows the pre-open countdown. Any other child
    /// shows the enter area, and it can be clicked unless isForbidden returns true.
    /// </summary>
    private void updateStatus ()
    {
        if(curSmallArena.arenaStatus == (int)SmallArenaVO.ArenaStatus.Unopened)
        {
            enterBackTex.gameObject.SetActive ( false);
            preOpenPanel.gameObject.SetActive ( true);
        }
        else
        {
            if (curSmallArena.isForbidden())
            {
                enterSmallArena.click = false;
                EnterCheckTex.gameObject.SetActive(false);
            }
            else 
            {
                enterSmallArena.click = true;
                EnterCheckTex.gameObject.SetActive(true);
            } 

            enterBackTex.gameObject.SetActive ( true);
            preOpenPanel.gameObject.SetActive ( false);
        }
    }


    private void OnClickActveArenaList(GameObject obj)
    {
        if(activeArenaListSelected)
        {
            return;
        }

        activeArenaListSelected = true;

        ActiveBackTex.gameObject.SetActive(false);
        ActiveCheckTex.gameObject.SetActive(true);
        ExpiredBackTex.gameObject.SetActive(true);
        ExpiredCheckTex.gameObject.SetActive(false);
        // When the tab's list selects an entry, updateStatus, reached through
        // CreateArenaEntranceList, sets this texture again from the selected child.
        EnterCheckTex.gameObject.SetActive(true);

        ClearArenaEntranceList();
        CreateArenaEntranceList(true);

        SoundHelper.PlaySFX("UI/Button/Tap", 1);
    }

    private void OnClickExpiredArenaList(GameObject obj)
    {
        if(!activeArenaListSelected)
        {
            return ;
        }

        activeArenaListSelected = false;

        ActiveBackTex.gameObject.SetActive(true);
        ActiveCheckTex.gameObject.SetActive(false);
        ExpiredBackTex.gameObject.SetActive(false);
        ExpiredCheckTex.gameObject.SetActive(true);
        EnterCheckTex.gameObject.SetActive(false);

        ClearArenaEntranceList();
        CreateArenaEntranceList(false);

        SoundHelper.PlaySFX("UI/Button/Tap", 1);
    }

    /// <summary>
    /// Acts only while the selected child is unopened. The remaining seconds are written back into
    /// startDownCount, which ShowSmallArenaInfo uses to load the timer. At zero the status becomes
    /// 1 and the enter area is refreshed.
    /// </summary>
    private void OnTimerTick(object sender, SimpleEventArgs args)
    {
        if (curSmallArena.arenaStatus != (int)SmallArenaVO.ArenaStatus.Unopened)
        {
            return;
        }

        openDownCounting.text = go_timer.GetFormatTimer();
        curSmallArena.startDownCount = go_timer.timeSecs;

        if(go_timer.timeSecs == 0)
        {
            curSmallArena.arenaStatus = 1;
            updateStatus();
        }
    }

    private void OnGotoChrome(GameObject obj)
    {
        SoundHelper.PlaySFX("UI/Button/Tap", 1);
        // The home button goes to the chrome state with null data.
        GameState.GotoState("chrome",null,true);
    }
}
