/*
 * Runs the guild screen as a game state with four tabs: a main overview, a member list, a guild
 * leaderboard and an options page. Entering the state registers three data stores, builds the
 * screen and fills the main tab from the GuildVO passed in. Switching tabs hides every page, shows
 * the chosen one and sends a GuildService request. OnNetEvent parses each reply and writes list
 * items into the data stores, which are linked to UI grids. Leaving the options tab sends any
 * edited join type, rank titles or description back to the server, and leave, disband and
 * undisband each go through their own request and reply.
 */
using FC.DS;
using ZENLANIX.Net;
using ZENLANIX.State;
using ZENLANIX.UI;
using Newtonsoft.Json.Linq;
using UnityEngine;
using ZENLANIX;
using JSON = FC.JSON;
using Debug = FC.Debug;

class GameStateGuildMain : GameState
{
    #region State Key

    /// <summary>
    /// Key this state is registered and looked up under; the id property returns it.
    /// </summary>
    public const string StateName = "GuildMain";

    #endregion

    #region Datastore Key

    /// <summary>
    /// Data store names shared by registerDataStore, unregisterDataStore and the page fill methods,
    /// so every user must spell each key the same way.
    /// </summary>
    public const string DataStore_GuildEvents = "DataStoreGuildEvents";
    public const string DataStore_GuildMembers = "DataStoreGuildMembers";
    public const string DataStore_GuildLeaderBoard = "DataStore_GuildLeaderBoard";

    #endregion

    #region Constant Value

    /// <summary>
    /// Leaderboard page size: each lookupGuild request asks for this many guilds, and a page of at
    /// least this many earns a show-more row.
    /// </summary>
    public const int LOOKUP_COUNT = 16;
    public const int DEFAULT_SERRCH_TYPE = 1; // All Guilds 
    /// <summary>
    /// Multiplier on LOOKUP_COUNT that caps the leaderboard: show-more rows stop once 50 × 16 = 800
    /// entries are loaded.
    /// </summary>
    public const int SEEMORE_COUNT = 50;

    #endregion

    /// <summary>
    /// Snapshot of the option values as last loaded or saved; saveOptionsSetting compares
    /// curSetting against it to decide whether a saveOption request is needed.
    /// </summary>
    private OptionsSetting preSetting = new OptionsSetting();
    /// <summary>
    /// Option values read back from the option page labels when the player leaves that tab.
    /// </summary>
    private OptionsSetting curSetting = new OptionsSetting();

    /// <summary>
    /// Guild returned by the latest getGuild reply on the main tab, or the object passed to
    /// OnEnter; its guildInfo.id supplies the guildId for the members request.
    /// </summary>
    private GuildVO guildData;
    private GuildMembersVO membersData;
    private GuildLookupVO leaderBoardData;
    /// <summary>
    /// Filled by a getGuild reply that arrives while the options tab is open; its id and
    /// disbandExpireTime are read later by saveOptionsSetting and the disband dialog.
    /// </summary>
    private GuildOptionVO optionData;
    
    private GuildDisbandVO disbandData;
    private GuildUndisbandVO undisbandData;
    
    /// <summary>
    /// Member type from the latest getMembers reply.
    /// </summary>
    private int myMemberType;

    /// <summary>
    /// Description as last loaded or sent, used to tell whether the player edited op_descValue
    /// before leaving the options tab.
    /// </summary>
    private string op_descCache = string.Empty;

    // ItemList Data for LeaderBoard
    private GuildItemDataList leaderItemList;
    /// <summary>
    /// Integer values match the joinType numbers checked in setJoinTypeContent and sent back in
    /// saveOption as (int)curJoinType.
    /// </summary>
    private enum JoinType:int
    {
        ANY = 1,
        APPROVAL = 2,
        INVITE = 3,
    }
    /// <summary>
    /// Join type currently shown on the options page; setJoinTypeContent sets it, and
    /// updateCurOptionsSetting reads it.
    /// </summary>
    private JoinType curJoinType = JoinType.ANY;
    #region UI Content Define

    /// <summary>
    /// Tab identifiers; curPageType holds one of them and also decides which page a getGuild reply
    /// is parsed for.
    /// </summary>
    private enum PageType : int
    {
        MAIN = 0,
        MEMBER = 1,
        LEADER = 2,
        OPTIONS = 3,
    }

    //CheckBtn UI
    private UINode mainCheckBtn;
    private UINode membersCheckBtn;
    private UINode leaderCheckBtn;
    private UINode optionsCheckBtn;

    //Page Root Node
    private UINode mainPage;
    private UINode membersPage;
    private UINode leaderPage;
    private UINode optionsPage;

    //Main Page UI
    private UILabel titleGuildName;
    private UIGrid eventList;
    private UIPanel eventPanel;
    private UILabel leaderValue;
    private UILabel rankValue;
    private UILabel mightValue;
    private UILabel membersValue;
    private UILabel giftLvValue;
    private UILabel announceValue;
    private UIProgressBar levelBar;
    private UILabel levelValue;
    private UILabel mightStateValue;

    // Member Page UI
    private UILabel mem_leaderValue;
    private UILabel mem_membersValue;
    private UIPanel memberPanel;
    private UIGrid memberList;

    // LeaderBoard Page UI
    private UIScrollList LeaderBoardList;
    private UILabel LeaderPage_RankValue;

    // Option Page UI
    private UISprite checkBox_Type1;
    private UISprite checkBox_Type2;
    private UISprite checkBox_Type3;
    
    private UILabel op_leaderValue;
	private UILabel op_officerValue;
	private UILabel op_memberValue;
	private UILabel op_descValue;
    
	private UIInput op_leaderInput;
	private UIInput op_officerInput;
	private UIInput op_memInput;
	private UIInput op_descInput;
	
	private UILabel op_GuildOptionBtnLabel;
    private UINode op_leaveGuildBtn;
    private UINode op_disbandPanelNode;
    private UINode op_unDisbandPanelNode;
    private UINode op_unDisbandGuildBtn;
    private UILabel op_unDisbandGuildBtnLabel;
    //Page State Indecate
    private PageType curPageType;

    /// <summary>
    /// Overlay screen kept by ShowMask when it pushes "ScreenMask".
    /// </summary>
    private UIScreen backMaskScreen;

	#endregion

    // constructor
    public GameStateGuildMain()
    {
    }

    // override
    public override string id
    {
        get { return StateName; }
    }
    
    public override void Initialize() { }
    public override void Dispose()
    {
        base.Dispose();
    }

    // on enter state stack.
    protected override void OnEnter(object data)
    {
        //-- init datasource/ data ITEM value
        guildData = data as GuildVO;
        // When the passed object is not a GuildVO, the `as` cast yields null and the state asks to
        // be popped.
        if (guildData == null)
        {
            Debug.LogWarning("The guildData is null! Cann't enter GuildGate!");
            PopState();
        }

        // Registered before any content is set, because setMainPageContent fetches the events
        // store by key and would find nothing otherwise.
        registerDataStore();

        UIScreen screen = CreateScreen(StateName);
        if (screen==null)
        {
            return;
        }

        // Main starts active, so the first tab click on Main does nothing and a later getGuild
        // reply is read as main page data.
        curPageType = PageType.MAIN;

        // A fresh list per entry, so leaderboard rows from an earlier visit do not carry over.
        leaderItemList = new GuildItemDataList();

        // Node lookups must come first, since setMainPageContent writes straight into the labels
        // and grid they find.
        initUIElement(screen);
        setMainPageContent(guildData);
        PushScreen(screen, 10);
    }

    // on exit state stack.
    protected override void OnLeave()
    {
        // Drops the accumulated leaderboard rows, then removes the screen pushed at depth 10 in
        // OnEnter and deletes the data stores.
        leaderItemList.list.Clear();

        PopScreen(10);
        unregisterDataStore();
    }
    
    // on recv net event.
    public override bool OnNetEvent(string id, JToken data)
    {
        // Returns true for every guild reply id listed here, even when the parsed data is ignored,
        // and false for any other id so it is not counted as handled.
        switch (id)
        {
            #region GuildMainPage / GuildOptionPage -> GetGuild

            // Main and options tabs both send getGuild, so the reply is parsed according to the
            // tab open when it arrives; with members or leaderboard open it is dropped.
            case "GuildService.getGuild":
            {
                // A status of 1 refreshes the main tab and replaces guildData; any other status
                // pops the whole state.
                if (curPageType == PageType.MAIN)
                {//-- enter main page.
                    GuildVO vo = JSON.ParseObject<GuildVO>(data.ToString());
                    if (vo != null)
                    {
                        if (vo.status == 1)
                        {
                            guildData = vo;
                            setMainPageContent(vo);
                        }
                        else
                        {
                            PopState();
                        }
                    }
                    else
                    {
                        Debug.LogWarning("the guildVO data is null.. From GameStateGuildMain..");
                    }
                }
                else if (curPageType == PageType.OPTIONS)
                {
                    // Stores the reply as GuildOptionVO; status 1 fills the options page, and any
                    // other status pops the state.
                    optionData = JSON.ParseObject<GuildOptionVO>(data.ToString());
                    if (optionData != null)
                    {
                        if (optionData.status == 1)
                        {
                            setOptionPageContent();
                        }
                        else
                        {
                            PopState();
                        }

                    }
                    else
                    {
                        Debug.LogWarning("the guildOption data is null.. From GameStateGuildMain..");
                    }
                }
            }
                break;

            #endregion

            #region GuildMemberPage -> GuildMembers

            // Status 1 fills the member list; any other status pops the state; a reply that does
            // not parse only logs a warning.
            case "GuildService.getMembers":
            {
                membersData = JSON.ParseObject<GuildMembersVO>(data.ToString());
                if (membersData != null)
                {
                    if (membersData.status == 1)
                    {
                        setMembersPageContent();
                    }
                    else
                    {
                        PopState();
                    }
                }
                else
                {
                    Debug.LogWarning("the GuildMembers data is null.. From GameStateGuildMain..");
                }
            }
                break;

            #endregion

            #region GuildLeaderBoardPage -> GuildLookup

            // Status 1 appends or replaces leaderboard rows (see setLeaderBoardPageContent); any
            // other status pops the state.
            case "GuildService.lookupGuild":
            {
                leaderBoardData = JSON.ParseObject<GuildLookupVO>(data.ToString());
                if (leaderBoardData != null)
                {
                    if (leaderBoardData.status == 1)
                    {
                        setLeaderBoardPageContent();
                    }
                    else
                    {
                        PopState();
                    }
                }
                else
                {
                    Debug.LogWarning("the GuildLeaderBoard data is null.. From GameStateGuildMain..");
                }
            }
                break;

            #endregion

            #region Option Page 

            // Any leave reply closes the guild screen; the reply data is not read.
            case "GuildService.leave":
                {
                    PopState();
                }
                break;
            // The reply's memberType is checked before the panels are toggled; with member type 1
            // the disband panel is hidden and the undisband panel shown.
            case "GuildService.disband":
                {
                    disbandData = JSON.ParseObject<GuildDisbandVO>(data.ToString());
                    if (disbandData != null)
                    {
                        if (disbandData.guildInfo.memberType == 1)
                        {
                            op_disbandPanelNode.gameObject.SetActive(false);
                            op_unDisbandPanelNode.gameObject.SetActive(true);
                        }
                    }
                    else
                    {
                        Debug.LogWarning("the GuildDisband data is null.. From GameStateGuildMain..");
                    }
                }
                break;
            // Mirror of the disband case: with member type 1 the disband panel comes back and the
            // undisband panel is hidden.
            case "GuildService.undisband":
                {
                    undisbandData = JSON.ParseObject<GuildUndisbandVO>(data.ToString());
                    if (undisbandData != null)
                    {
                        if (undisbandData.guildInfo.memberType == 1)
                        {
                            op_disbandPanelNode.gameObject.SetActive(true);
                            op_unDisbandPanelNode.gameObject.SetActive(false);
                        }
                    }
                    else
                    {
                        Debug.LogWarning("the GuildUnDisband data is null.. From GameStateGuildMain..");
                    }
                }
                break;
		// Only a status of 0 pops the state; other statuses leave the screen as it is.
		case "GuildService.saveOption":
				{
					GuildOptionVO vo = JSON.ParseObject<GuildOptionVO>(data.ToString());
					if (vo != null)
					{
						if (vo.status == 0)
						{
							PopState();
						}
					}
					else
					{
						Debug.LogWarning("the option data is null.. From GameStateGuildMain..");
					}

				}
				break;
            #endregion
            // Unknown ids are reported as unhandled.
            default:
                return false;
            }
        return true;
    }

    // Show Mask
    void ShowMask(bool show)
    {
        // Shows or removes the "ScreenMask" overlay at the same depth 10 used by the guild screen;
        // removal goes by name, not through backMaskScreen.
        if (show)
        {
            backMaskScreen = CreateScreen("ScreenMask");
            PushScreen(backMaskScreen, 10);
        }
        else { RemoveScreen("ScreenMask", 10); }
    }

    // --------------------- UI Data Source & Data Record --------------
    #region UIDatasource

    /// <summary>
    /// for register the Data Store Event.
    /// </summary>
    void registerDataStore()
    {
        // Creates one store per list: events for the main tab, members for the members tab and
        // guild rows for the leaderboard; unregisterDataStore deletes the same keys.
        CreateDataStoreClass<GuildEventItemList>(DataStore_GuildEvents);
        CreateDataStoreClass<GuildMemberItemList>(DataStore_GuildMembers);
        CreateDataStoreClass<GuildItemDataList>(DataStore_GuildLeaderBoard);
    }
    
    /// <summary>
    /// for delete data store when it leaves the state
    /// </summary>
    void unregisterDataStore()
    {
        DeleteDataStore(DataStore_GuildEvents);
        DeleteDataStore(DataStore_GuildMembers);
        DeleteDataStore(DataStore_GuildLeaderBoard);
    }
    #endregion

    #region 	-------- Event Layer of UI --------
    
    /// <summary>
    /// init Ui element by the given name.
    /// </summary>
    /// <param name="root"></param>
    void initUIElement(UIScreen root)
    {
        //Page btn UI
        mainCheckBtn = root.GetUINode("MainCheckBtn");
        // Each lookup goes by node name in the screen prefab; an `as` cast gives null when the
        // node has a different UI type.
        membersCheckBtn = root.GetUINode("MembersCheckBtn");
        leaderCheckBtn = root.GetUINode("LeaderCheckBtn");
        optionsCheckBtn = root.GetUINode("OptionsCheckBtn");

        //Page UI
        mainPage = root.GetUINode("MainPage");
        membersPage = root.GetUINode("MembersPage");
        leaderPage = root.GetUINode("LeaderPage");
        optionsPage = root.GetUINode("OptionsPage");

        //Main Page UI
        titleGuildName = root.GetUINode("Title_GuildName") as UILabel;
        eventList = root.GetUINode("EventList") as UIGrid;
        eventPanel = root.GetUINode("EventPanel") as UIPanel;

        leaderValue = root.GetUINode("LeaderValue") as UILabel;
        rankValue = root.GetUINode("RankValue") as UILabel;
        mightValue = root.GetUINode("MightValue") as UILabel;
        membersValue = root.GetUINode("MemberValue") as UILabel;
        giftLvValue = root.GetUINode("GiftLvValue") as UILabel;
        announceValue = root.GetUINode("AnnounceLabel") as UILabel;
        levelBar = root.GetUINode("levelExpBar") as UIProgressBar;
        levelValue = root.GetUINode("GuildLevelValue") as UILabel;
        mightStateValue = root.GetUINode("MightStateValue") as UILabel;

        //Member Page UI
        mem_leaderValue = root.GetUINode("Mem_LeaderValue") as UILabel;
        mem_membersValue = root.GetUINode("Mem_MemberValue") as UILabel;
        memberPanel = root.GetUINode("ContentPanal_Member") as UIPanel;
        memberList = root.GetUINode("GuildMemberList") as UIGrid;

        //LeaderBoard Page UI
        LeaderBoardList = root.GetUINode("LeaderBoardItemList") as UIScrollList;
        
        LeaderPage_RankValue = root.GetUINode("LeaderPage_RankValue") as UILabel;

        //Option Page UI
        checkBox_Type1 = root.GetUINode("Type1_Check") as UISprite;
        checkBox_Type2 = root.GetUINode("Type2_Check") as UISprite;
        checkBox_Type3 = root.GetUINode("Type3_Check") as UISprite;

        op_leaderValue = root.GetUINode("Op_LeaderValue") as UILabel;
        op_officerValue = root.GetUINode("Op_OfficerValue") as UILabel;
        op_memberValue = root.GetUINode("Op_MemValue") as UILabel;
        op_descValue = root.GetUINode("op_DescValue") as UILabel;
        
        // The input components sit on the background nodes, except for the description, whose
        // UIInput is on the label itself.
        op_leaderInput = root.GetUINode("op_leader_bg").GetComponent<UIInput>();
        op_officerInput = root.GetUINode("op_officer_bg").GetComponent<UIInput>();
        op_memInput = root.GetUINode("op_mem_bg").GetComponent<UIInput>();
        // Called on op_descValue, so the "op_DescValue" node must be a UILabel or this line
        // throws.
        op_descInput = op_descValue.GetComponent<UIInput>();

        op_GuildOptionBtnLabel = root.GetUINode("GuildOptionBtnLabel") as UILabel;

        op_leaveGuildBtn = root.GetUINode("op_DisbandBtn");
        op_disbandPanelNode = root.GetUINode("DisbandPanel");
        op_unDisbandPanelNode = root.GetUINode("UnDisbandPanel");
        op_unDisbandGuildBtn = root.GetUINode("op_UnDisbandBtn");
        op_unDisbandGuildBtnLabel = root.GetUINode("UnGuildOptionBtnLabel") as UILabel;
		//---Add Event---
		
		//Check Btn Event
		UINode btnMain = root.GetUINode("MainBtn");
		// Only tab buttons and the invite button are wired here; the option page buttons are wired
		// in setOptionPageContent, because their handlers depend on member type.
		UIEventListener.Get(btnMain.gameObject).onClick = onClickMainBtn;
		
		UINode btnMember = root.GetUINode("MembersBtn");
		UIEventListener.Get(btnMember.gameObject).onClick = onClickMemberBtn;
		
		UINode btnLeader = root.GetUINode("LeaderBtn");
		UIEventListener.Get(btnLeader.gameObject).onClick = onClickLeaderBoardBtn;
		
		UINode btnOption = root.GetUINode("OptionsBtn");
		UIEventListener.Get(btnOption.gameObject).onClick = onClickOptionsBtn;
		
		//Member Page Event
		UINode btnInvite = root.GetUINode("InviteBtn");
		UIEventListener.Get(btnInvite.gameObject).onClick = onClickInviteBtn;
    }
	
	/// <summary>
	/// Reset Ui State
	/// </summary>
	void resetUIState()
	{
		// Runs before the caller changes curPageType, so leaving the options tab still sees
		// OPTIONS and saves the edits; after that, every tab marker and page is hidden for the
		// caller to reactivate one.
		if (curPageType == PageType.OPTIONS) saveOptionsSetting();
		//btn switch
		mainCheckBtn.gameObject.SetActive(false);
		membersCheckBtn.gameObject.SetActive(false);
		leaderCheckBtn.gameObject.SetActive(false);
		optionsCheckBtn.gameObject.SetActive(false);
		mainPage.gameObject.SetActive(false);
		membersPage.gameObject.SetActive(false);
		leaderPage.gameObject.SetActive(false);
		optionsPage.gameObject.SetActive(false);
	}
	
	#endregion
	
	#region 	-------- Concrete ClickEvent Layer of UI ----------
	
	/// <summary>
    /// main page tab click.
    /// </summary>
    void onClickMainBtn(GameObject obj)
    {
        // Clicking the active tab does nothing, which avoids another request and, on the options
        // tab, another save.
        if(curPageType != PageType.MAIN)
		{
			resetUIState();
			
			curPageType = PageType.MAIN;
			mainCheckBtn.gameObject.SetActive(true);
			mainPage.gameObject.SetActive(true);
			onOpenMainPage();
		}
    }

    /// <summary>
    /// member page tab click.
    /// </summary>
    void onClickMemberBtn(GameObject obj)
    {
        if (curPageType != PageType.MEMBER)
		{
			resetUIState();
			
			curPageType = PageType.MEMBER;
			membersCheckBtn.gameObject.SetActive(true);
			membersPage.gameObject.SetActive(true);
			onOpenMembersPage();
		}
    }

    /// <summary>
    /// Leader board page tab click.
    /// </summary>
    void onClickLeaderBoardBtn(GameObject obj)
    {
		if(curPageType != PageType.LEADER)
		{
			resetUIState();
			
			curPageType = PageType.LEADER;
			leaderCheckBtn.gameObject.SetActive(true);
			leaderPage.gameObject.SetActive(true);
			onOpenLeaderBoardPage();
		}
    }
	
    /// <summary>
    /// option page tab click.
    /// </summary>
    void onClickOptionsBtn(GameObject obj)
    {
		if(curPageType != PageType.OPTIONS)
		{
			resetUIState();
			
			curPageType = PageType.OPTIONS;
			optionsCheckBtn.gameObject.SetActive(true);
			optionsPage.gameObject.SetActive(true);
			onOpenOptionPage();
		}
    }
	
	void onClickInviteBtn(GameObject obj)
	{
	
	}

    #endregion
    
    #region 	-------- Data Record and Refresh UI Data Only --------
	
	/// <summary>
	/// Sends getGuild with no parameters; the reply is routed by curPageType, which the click
	/// handler has already set to MAIN.
	/// </summary>
	void onOpenMainPage()
    {
        Request req = GetRequest("GuildService.getGuild");
        if (req != null)
        {
            SendRequest(req);
        }
    }
    /// <summary>
    /// Asks for the first page of eight members of the guild in guildData.
    /// </summary>
    void onOpenMembersPage()
    {
        Request req = GetRequest("GuildService.getMembers");
        if (req != null)
        {
            req.AddData("guildId", guildData.guildInfo.id.ToString());
            req.AddData("page", "0");
            req.AddData("count", "8");

            SendRequest(req);
        }
    }
    /// <summary>
    /// Requests the first leaderboard page of LOOKUP_COUNT guilds with an empty name prefix and
    /// search type 1, so the reply starts a new list.
    /// </summary>
    void onOpenLeaderBoardPage()
    {
        Request req = GetRequest("GuildService.lookupGuild");
        if (req != null)
        {
            req.AddData("prefix", string.Empty);
            req.AddData("page", 0);
            req.AddData("count", LOOKUP_COUNT);
            req.AddData("searchType", DEFAULT_SERRCH_TYPE);
            SendRequest(req);
        }
    }
	/// <summary>
	/// Same request as the main tab; the reply becomes option data because curPageType is already
	/// OPTIONS when it arrives.
	/// </summary>
	void onOpenOptionPage()
	{
		Request req = GetRequest("GuildService.getGuild");
        if (req != null)
        {
            SendRequest(req);
        }
	}
	/// <summary>
	/// Fills the main tab labels, the level bar and the event grid from one GuildVO; a null
	/// argument leaves the tab unchanged.
	/// </summary>
	void setMainPageContent(GuildVO data)
	{
		if (data == null)
		{
			return;
		}
		
		titleGuildName.SetData(data.guildInfo.name);
		leaderValue.SetData(data.guildInfo.leader);
		rankValue.SetData(data.guildInfo.rank.ToString());
		mightValue.SetData(data.guildInfo.mights.ToString());
		membersValue.SetData(data.guildInfo.members + "/" + data.guildInfo.maxMember);
		giftLvValue.SetData(data.guildInfo.giftLevel.ToString());

        // A null or empty announcement is replaced by the localized "guild.main.announcement"
        // text.
        if (data.guildInfo.announcement!=null && data.guildInfo.announcement.Length>0)
        {
            announceValue.SetData(data.guildInfo.announcement);
        }
        else
        {
            string info = StringUtil.GetString("guild.main.announcement", new object[] { });
            announceValue.SetData(info);
        }
		

        //levalup content
        levelValue.SetData("LV" + data.guildInfo.level.ToString());

        // Below max level the bar shows current over required mights; at max level the text is
        // blank and the bar is full.
        if (data.guildInfo.level < data.guildInfo.maxLevel)
        {
            mightStateValue.SetData(data.guildInfo.curMights + "/" + data.guildInfo.maxMights);
            // The float cast avoids integer division: curMights 300 and maxMights 1200 give 0.25
            // rather than 0.
            float progress = (float)data.guildInfo.curMights / data.guildInfo.maxMights;
            levelBar.SetProgress(progress);
        }
        else
        {
            mightStateValue.SetData(string.Empty);
            levelBar.SetProgress(1);
        }

        //Event Items
        GuildEventItemList items = new GuildEventItemList();
        // Flattens the nested event groups into one list, dropping null entries and type 8 events.
        foreach (GuildEvents events in data.guildInfo.guildEvents)
        {
            foreach (GuildEvent evn in events.events)
            {
                if (evn != null)
                {
                    if (evn.type == 8) // DisbandEvent
                    {
                        continue;
                    }
                    items.list.Add(evn);
                }
            }
        }

        // A new list is written on every call, so the grid shows only the latest reply's events.
        DataStore ds = GameState.GetDataStore(DataStore_GuildEvents);
        ds.SetValue("list", items.list);

        UICustomListLink.Link<GuildEventItemDataLink>(eventList, DataStore_GuildEvents, "list");
	}
    /// <summary>
    /// Fills the members tab from membersData; called only after a status 1 getMembers reply, and a
    /// null value leaves the tab unchanged.
    /// </summary>
    void setMembersPageContent()
	{
		if (membersData == null)
		{
			return;
		}

	    // The officer count over the officer cap goes into the Mem_LeaderValue label.
	    myMemberType = membersData.guildInfo.memberType;
        
        string titleString = membersData.guildInfo.officers + "/" + membersData.guildInfo.maxOfficer;
		mem_leaderValue.SetData(titleString);
		mem_membersValue.SetData(membersData.guildInfo.members + "/" + membersData.guildInfo.maxMember);

        //Member Items
        GuildMemberItemList items = new GuildMemberItemList();
        // Each row carries the guild's three rank aliases, so the row item can name the member's
        // rank with the guild's own titles.
        foreach (GuildMemberVO member in membersData.allMembers)
        {
            GuildMemberItemData data = new GuildMemberItemData();
            data.member = member;
            data.leaderAlias = membersData.guildInfo.leaderAlias;
            data.memberAlias = membersData.guildInfo.memberAlias;
            data.officerAlias = membersData.guildInfo.officerAlias;

            items.list.Add(data);
        }

        DataStore ds = GameState.GetDataStore(DataStore_GuildMembers);
        ds.SetValue("list", items.list);
        UICustomListLink.Link<GuildMemberItemDataLink>(memberList, DataStore_GuildMembers, "list");
    }
	/// <summary>
	/// Builds leaderboard rows across pages in leaderItemList, with one optional show-more row at
	/// the end.
	/// </summary>
	void setLeaderBoardPageContent()
	{
		if (leaderBoardData == null)
		{
			return;
		}
		
        LeaderPage_RankValue.SetData(leaderBoardData.guildInfo.rank.ToString());

        int count = 0;

        // nextPage equal to 1 starts a fresh list (the first page from onOpenLeaderBoardPage); any
        // other value appends to the rows already loaded.
        if (leaderBoardData.nextPage == 1)
        {
            leaderItemList.list.Clear();
            LeaderBoardList.count = 0;
            count = 0;
        }
        else
        {
            // Drops the last entry before appending, so a show-more row added by the previous call
            // does not stay between pages.
            count = leaderItemList.list.Count;
            if (count > 0)
            {
                leaderItemList.list.RemoveAt(count - 1);
            }
        }

        foreach (GuildItem item in leaderBoardData.guilds)
        {
            GuildItemData data = new GuildItemData();
            data.item = item;
            leaderItemList.list.Add(data);
        }
        
        // Example: a first page of 16 guilds gives 16 rows, 16 ≥ 16 and < 800, so a show-more row
        // makes 17; the next page removes it, adds 16 to reach 32 and appends it again. A first
        // page of 10 gets no show-more row.
        count = leaderItemList.list.Count;
        if (count >= LOOKUP_COUNT && count < SEEMORE_COUNT * LOOKUP_COUNT)
        {
            GuildItemData data = new GuildItemData();
            data.showMore = true;
            leaderItemList.list.Add(data);
        }

        DataStore ds = GameState.GetDataStore(DataStore_GuildLeaderBoard);
        ds.SetValue("list", leaderItemList.list);
        UICustomListLink.Link<GuildLeaderBoardItemDataLink>(LeaderBoardList, DataStore_GuildLeaderBoard, "list");
	}

	/// <summary>
	/// Fills the options page from optionData, enables editing and sets button actions by member
	/// type, then takes the snapshot that later saves are compared with.
	/// </summary>
	void setOptionPageContent()
	{
        if (optionData == null)
        {
            return;
        }

        // Must run before the snapshot below, which reads curJoinType.
        setJoinTypeContent(optionData.guildInfo.joinType);

		// An empty alias falls back to the localized default title, so the labels, and then the
		// snapshot, hold the displayed text rather than the raw alias.
		string titleLeaderStr = (optionData.guildInfo.leaderAlias.Length>0) ? optionData.guildInfo.leaderAlias : StringUtil.GetString("guild.title.leader");
		op_leaderValue.SetData(titleLeaderStr);

        titleLeaderStr = (optionData.guildInfo.officerAlias.Length > 0) ? optionData.guildInfo.officerAlias : StringUtil.GetString("guild.title.officer");
		op_officerValue.SetData(titleLeaderStr);

        titleLeaderStr = (optionData.guildInfo.memberAlias.Length > 0) ? optionData.guildInfo.memberAlias : StringUtil.GetString("guild.title.member");
		op_memberValue.SetData(titleLeaderStr);

		op_descValue.SetData(optionData.guildInfo.desc);
        op_descCache = optionData.guildInfo.desc;
        // Only member type 1 can edit the description and titles; for every other type the inputs
        // are disabled, the description is greyed and the button becomes a leave button.
        if (optionData.guildInfo.memberType == 1)
        {//-- leader
            Color HighlightLabelColor = new Color(0.996f, 0.945f, 0.831f, 1f);
            op_descValue.color = HighlightLabelColor;

            op_descInput.enabled = true;
            op_leaderInput.enabled = true;
            op_officerInput.enabled = true;
            op_memInput.enabled = true;

            op_GuildOptionBtnLabel.SetData(StringUtil.GetString("guild.options.disband"));
            op_unDisbandGuildBtnLabel.SetData(StringUtil.GetString("guild.options.unDisband"));
            // guildStatus 1 shows the disband panel; any other value shows the undisband panel.
            if (optionData.guildInfo.guildStatus == 1)
            {
                op_disbandPanelNode.gameObject.SetActive(true);
                op_unDisbandPanelNode.gameObject.SetActive(false);
            }
            else
            {
                op_disbandPanelNode.gameObject.SetActive(false);
                op_unDisbandPanelNode.gameObject.SetActive(true);
            }

            //Add Event
            UIEventListener.Get(op_unDisbandGuildBtn.gameObject).onClick = onClickUnDisbandGuildBtn;
            UIEventListener.Get(op_leaveGuildBtn.gameObject).onClick = onClickDisbandGuildBtn;
        }
        else
        {//-- member or officer
            op_descValue.color = Color.grey;

            op_descInput.enabled = false;
            op_leaderInput.enabled = false;
            op_officerInput.enabled = false;
            op_memInput.enabled = false;

            op_GuildOptionBtnLabel.SetData(StringUtil.GetString("guild.options.leave"));
			//Add Event
			UIEventListener.Get(op_leaveGuildBtn.gameObject).onClick = onClickLeaveGuildBtn;
        }
        //Cache Data
        preSetting.joinType = (int)curJoinType;
        // Read from the labels after they are filled, so unchanged default titles equal the
        // snapshot and cause no saveOption request.
        preSetting.leaderAlias = op_leaderValue.text;
        preSetting.officerAlias = op_officerValue.text;
        preSetting.memberAlias = op_memberValue.text;

        // curSetting starts equal to preSetting; updateCurOptionsSetting overwrites it from the
        // labels when the tab is left.
        curSetting.joinType = preSetting.joinType;
        curSetting.leaderAlias = preSetting.leaderAlias;
        curSetting.officerAlias = preSetting.officerAlias;
        curSetting.memberAlias = preSetting.memberAlias;

        //Add Event
		if (optionData.guildInfo.memberType == 1)
		{
			// Setting onClick replaces the handler set earlier, so the button runs disband for
			// member type 1 and leave for all other types.
			UIEventListener.Get(op_leaveGuildBtn.gameObject).onClick = onClickDisbandGuildBtn;
		}
		else
		{
			UIEventListener.Get(op_leaveGuildBtn.gameObject).onClick = onClickLeaveGuildBtn;
		}
		
	}
	
	/// <summary>
	/// Maps the server join type to curJoinType and shows only the matching check box in blue; a
	/// value outside 1–3 leaves both unchanged.
	/// </summary>
	void setJoinTypeContent(int joinType)
	{
		if (joinType == 1)
		{	//Any
            curJoinType = JoinType.ANY;
			checkBox_Type1.color = Color.blue;
            checkBox_Type1.gameObject.SetActive(true);
            checkBox_Type2.gameObject.SetActive(false);
            checkBox_Type3.gameObject.SetActive(false);
		}
		else if (joinType == 2)
		{	//Approval
            curJoinType = JoinType.APPROVAL;
			checkBox_Type2.color = Color.blue;
            checkBox_Type2.gameObject.SetActive(true);
            checkBox_Type1.gameObject.SetActive(false);
            checkBox_Type3.gameObject.SetActive(false);
		}
		else if (joinType == 3)
		{	//Invite
            curJoinType = JoinType.INVITE;
			checkBox_Type3.color = Color.blue;
            checkBox_Type3.gameObject.SetActive(true);
            checkBox_Type1.gameObject.SetActive(false);
            checkBox_Type2.gameObject.SetActive(false);
		}
	}
    
    #endregion

    #region Save and Delete
    /// <summary>
    /// Accepts a title only if every character passes char.IsLetter, so "Elder" passes and "Elder
    /// 2" fails on the space and the digit; a null name throws on ToCharArray.
    /// </summary>
    public static bool IsValidGuildTitleName(string name)
    {
        char[] chars = name.ToCharArray();
        foreach(char c in chars)
        {
            if (!char.IsLetter(c))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Copies the join type and the three title labels into curSetting, the values
    /// saveOptionsSetting validates.
    /// </summary>
    private void updateCurOptionsSetting()
    {
        curSetting.joinType = (int)curJoinType;
        curSetting.leaderAlias = op_leaderValue.text;
        curSetting.officerAlias = op_officerValue.text;
        curSetting.memberAlias = op_memberValue.text;
    }
	/// <summary>
	/// Called from resetUIState when the options tab is left; checks and sends the title and
	/// join-type changes, then sends the description on its own path.
	/// </summary>
	void saveOptionsSetting()
	{
        updateCurOptionsSetting();

        // Trimmed before validation, so "Chief " becomes "Chief" and passes the letter check.
        curSetting.leaderAlias = curSetting.leaderAlias.Trim();
        curSetting.officerAlias = curSetting.officerAlias.Trim();
        curSetting.memberAlias = curSetting.memberAlias.Trim();

        // Any title with a non-letter opens an OK-only error dialog and skips saveOption; the
        // description below is still checked.
        if (!IsValidGuildTitleName(curSetting.leaderAlias) 
            || !IsValidGuildTitleName(curSetting.officerAlias)
            || !IsValidGuildTitleName(curSetting.memberAlias))
        {
            string errorInfo = StringUtil.GetString("guild.options.guildTitleError");
            ConfirmDialogeData vo = new ConfirmDialogeData(errorInfo, string.Empty, ConfirmDialogeData.ButtonFlag.OK, null);
            GameState.PushState("confirmDialoge", vo);
        }
        else if (curSetting.leaderAlias == curSetting.officerAlias
            || curSetting.officerAlias == curSetting.leaderAlias
            || curSetting.leaderAlias == curSetting.memberAlias
            || curSetting.officerAlias == curSetting.memberAlias)
        {
            // Two equal titles are rejected the same way, so every rank keeps a distinct name.
            string errorInfo = StringUtil.GetString("guild.options.guildTitleDup");
            ConfirmDialogeData vo = new ConfirmDialogeData(errorInfo, string.Empty, ConfirmDialogeData.ButtonFlag.OK, null);
            GameState.PushState("confirmDialoge", vo);
        }
        else if (!curSetting.IsEqual(preSetting))
        {
            // Sent only when curSetting.IsEqual(preSetting) is false, after
            // preSetting.Clone(curSetting) is called, so an untouched page sends nothing.
            preSetting.Clone(curSetting);
            Request req = GameState.GetRequest("GuildService.saveOption");
            req.AddData("joinType", curSetting.joinType.ToString());
            req.AddData("leaderAlias", curSetting.leaderAlias);
            req.AddData("officerAlias", curSetting.officerAlias);
            req.AddData("memberAlias", curSetting.memberAlias);
            GameState.SendRequest(req);
        }

		//Save Desc
		if(op_descCache != op_descValue.text)
		{
			// The description is compared with op_descCache and sent by editDesc whether or not
			// the titles passed, using the guild id from optionData.
			op_descCache = op_descValue.text;
			Request req = GameState.GetRequest("GuildService.editDesc");
			req.AddData("guildId", optionData.guildInfo.id.ToString());
			req.AddData("desc", op_descValue.text);
			GameState.SendRequest(req);
		}
	}

    /// <summary>
    ///  Confirm leave Guild
    /// </summary>
    /// <param name="obj"></param>
    void onClickLeaveGuildBtn(GameObject obj)
    {
        // Opens a confirmation dialog; confirmLeaveGuild receives the answer.
        string content = StringUtil.GetString("guild.confirm.leave");
        string title = StringUtil.GetString("guild.options.leave");
        ConfirmDialogeData data = new ConfirmDialogeData(content, title, ConfirmDialogeData.ButtonFlag.OK ,confirmLeaveGuild);
        GameState.PushState("confirmDialoge", data);
    }

    /// <summary>
    /// Only a yes sends the leave request; its reply pops the state in OnNetEvent.
    /// </summary>
    void confirmLeaveGuild(bool yes)
    {
        if (yes == true)
        {
            //-- leave Guild.
            Request req = GameState.GetRequest("GuildService.leave");
            GameState.SendRequest(req);
        }
        else
        {
            //-- cancel popup
        }
    }

    /// <summary>
    ///  Confirm disband Guild
    /// </summary>
    /// <param name="obj"></param>
    void onClickDisbandGuildBtn(GameObject obj)
    {
        // The dialog text is formatted with disbandExpireTime from the latest option data; a yes
        // in confirmDisbandGuild sends the disband request.
        string content = StringUtil.GetString("guild.confirm.disband", optionData.guildInfo.disbandExpireTime);
        string title = StringUtil.GetString("guild.options.disband");
        ConfirmDialogeData data = new ConfirmDialogeData(content, title, ConfirmDialogeData.ButtonFlag.OK, confirmDisbandGuild);
        GameState.PushState("confirmDialoge", data);
    }

    void confirmDisbandGuild(bool yes)
    {
        if (yes == true)
        {
            //-- disband Guild.
            Request req = GameState.GetRequest("GuildService.disband");
            GameState.SendRequest(req);
        }
        else
        {
            //-- cancel popup
        }
    }
    /// <summary>
    /// Undisband disband Guild
    /// </summary>
    /// <param name="obj"></param>
    void onClickUnDisbandGuildBtn(GameObject obj)
    {
        // Sent at once with no dialog; OnNetEvent swaps the panels when the reply comes back.
        Request req = GameState.GetRequest("GuildService.undisband");
        GameState.SendRequest(req);
    }

    #endregion


}
