/*
 * Runs the small arena screen, built from the FightingRoomVO passed to OnEnter. It shows the
 * arena's stats, streak and period countdowns, the arena party's totals and a grid of rivals. Each
 * rival's leader card goes into its own indexed data store, and the rival list goes into a shared
 * store that the grid is linked to. Server replies to "enterSmallArena" and "refreshSmallArena"
 * replace fightingRoomData and redraw the middle panel, the rivals and the top info, while
 * "getArenaRankList" opens the ranking state. The left menu opens the rewards, ladder and refresh
 * states or goes back to the arena list. On returning from another state, OnContinued rebuilds the
 * menu and asks the server for the arena again.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;
using ZENLANIX;
using Net = ZENLANIX.Net;
using ZENLANIX.UI;
using ZENLANIX.State;
using FC.DS;


/// <summary>
/// State small arena.
/// </summary>
public class GameStateSmallArena : GameState
{
	public const string StateName = "smallArena";

	private const int ArenaScreenGroup = 10;

	/// <summary>
	/// Name of the shared store holding the rival list that the grid links to.
	/// </summary>
	public string DataStore_ArenaRivals = "DataStoreArenaRivals";
	
	/// <summary>
	/// Prefix for one store per rival, for example "DataStoreRivalCards0" for the first rival, each
	/// holding that rival's leader card.
	/// </summary>
	public string DataStore_RivalCards = "DataStoreRivalCards"; 	// special for deck, not from server

	private FightingRoomVO fightingRoomData;
	/// <summary>
	/// Taken from the entry data and written back into every parsed reply's smallArena.bigArena, so
	/// later requests keep sending the same id.
	/// </summary>
	private int bigArenaID = 0;

	/// <summary>
	/// Highest number of rival card stores created so far; UnregisterDataStore deletes indexes 0 up
	/// to this value minus one.
	/// </summary>
	private int rivalCardDsNum = 0;
	private UIGrid rivalList;
	
	private UISpriteAtlas deckRankSprite;	
	private UILabel deckATK;
	private UILabel deckHP;
	private UILabel ticketNum;
	private UILabel deckRankLabel;

	// middle panel
	private UILabel arenaName;
	private UILabel mightValue;
	private UILabel rankValue;
	private UILabel victoryValue;
	private UILabel defeatValue;
	private UILabel streakValue;
	private UILabel streakBonus;
	private UILabel periodValue;
	private UILabel streakTimer;
	/// <summary>
	/// go_timer belongs to the streak timer label, while period_Timer is added to the period label
	/// in OnEnter.
	/// </summary>
	private DownCounting go_timer;
	private DownCounting period_Timer;

    /// <summary>
    /// The name of the state.
    /// </summary>
    public override string id { get { return StateName; } }

	public override void Initialize()
	{
	}

	public override void Dispose()
	{
		base.Dispose();
	}

	/// <summary>
	/// Raises the net event event.
	/// </summary>
	/// <returns><c>true</c>, if net event was raised, <c>false</c> otherwise.</returns>
	/// <param name="id">Identifier.</param>
	/// <param name="data">Data.</param>
	public override bool OnNetEvent(string id, JToken data)
	{
		// The three handled ids return true; any other id returns false.
		switch (id)
		{
		case "getArenaRankList":
		{
			ArenaRankingListVO newRankList = ZENLANIX.JSON.ParseObject<ArenaRankingListVO>(data.ToString());
			// The parsed list is adjusted by mergeSelfData before the ranking state receives it.
			newRankList.mergeSelfData();
			
			// show ranking list
			PushState("PVPRanking", newRankList);
			return true;
		}
		case "refreshSmallArena":
		{
			// The reply replaces the whole room, so the rivals and panel are rebuilt from the new
			// data; the smallArena fix-ups run only when parsing gave a non-null object.
			fightingRoomData = ZENLANIX.JSON.ParseObject<FightingRoomVO>(data.ToString());
			if (null != fightingRoomData)
			{
				fightingRoomData.FixData();
				fightingRoomData.smallArena.bigArena = bigArenaID;
			}
			SetMiddlePanelContent();
			
			SetAllRivals();
			ShowTopInfo();
			return true;
		}
		case "enterSmallArena":
		{
			// This reply is parsed and used without a null check, and it also makes the rival list
			// visible again.
			fightingRoomData = ZENLANIX.JSON.ParseObject<FightingRoomVO>(data.ToString());
			fightingRoomData.FixData();
			fightingRoomData.smallArena.bigArena = bigArenaID;
			
			SetMiddlePanelContent();
			ShowRivalList(true);
			
			SetAllRivals();
			ShowTopInfo();
			
			return true;
		}
		}

		return false;
	}

	protected override void OnEnter(object data)
	{
		//play bg music
		SoundHelper.SaveCurrentBG();          // save current bg music first
		// The current music is saved first, and OnLeave restores the default music.
		SoundHelper.PlayBG("MUS/Guild/BossBattle", true);  // set bg to arena music

		fightingRoomData = data as FightingRoomVO;
		// data must be a non-null FightingRoomVO, because its smallArena is read right away.
		bigArenaID = fightingRoomData.smallArena.bigArena;
		RegisterDataStore();

        var dataScreen = CreateScreen(StateName);
		SetMenuAndBg();
        PushScreen(dataScreen, ArenaScreenGroup);

		arenaName = dataScreen.GetUINode("ArenaName") as UILabel;
		mightValue = dataScreen.GetUINode("MightValue") as UILabel;
		rankValue = dataScreen.GetUINode("RankValue") as UILabel;
		victoryValue = dataScreen.GetUINode("VictoryValue") as UILabel;
		defeatValue = dataScreen.GetUINode("DefeatValue") as UILabel;
		streakValue = dataScreen.GetUINode("StreakValue") as UILabel;
		streakBonus = dataScreen.GetUINode("StreakBonus") as UILabel;
		periodValue = dataScreen.GetUINode("PeroidValue") as UILabel;
		streakTimer = dataScreen.GetUINode("StreakTimer") as UILabel;
		deckRankLabel = dataScreen.GetUINode("PartyRankLabel") as UILabel;
		// Both timers feed the beat handlers below, which rewrite their labels.
		go_timer = streakTimer.GetComponent<DownCounting>();

		go_timer.updateHandler += OnChainTimerBeat;
		// A new DownCounting component is added to the period label each time this runs.
		period_Timer = periodValue.gameObject.AddComponent<DownCounting>();
		period_Timer.updateHandler += OnPeriodTimerBeat;

		// Called only after every label it writes and both timers have been assigned above.
		SetMiddlePanelContent();

		deckRankSprite = dataScreen.GetUINode("RankValueIcon") as UISpriteAtlas;
		deckHP = dataScreen.GetUINode("HpValue") as UILabel;
		deckATK = dataScreen.GetUINode("AtkValue") as UILabel;
		ticketNum = dataScreen.GetUINode("TicketValue") as UILabel;
		ShowTopInfo();

		rivalList = dataScreen.GetUINode("RivalList") as UIGrid;
		ShowRivalList(true);
		SetAllRivals();

		//ui
		var goHomeBtn = dataScreen.GetUINode("GoHomeBtn");
		var uIEventListener = UIEventListener.Get(goHomeBtn.gameObject);
		uIEventListener.onClick = OnGotoChrome;

		var addStreakBtn = dataScreen.GetUINode("AddStreak1Day");
		uIEventListener = UIEventListener.Get(addStreakBtn.gameObject);
		uIEventListener.onClick = OnClickAddStreakOneDay;
	}

	void SetMenuAndBg()
	{
		// create dynamic left menu
		GameStateMenu.MenuData menuData = new GameStateMenu.MenuData();
		menuData.AddMenuItem("arena_reward", "sidebar.arena.rewards", null, GotoRewardsDialog);
		menuData.AddMenuItem("ladder", "sidebar.arena.ladder", null, GetRankingData);
		menuData.AddMenuItem("refresh", "sidebar.arena.refresh", null, OnGotoRefreshPrompt);
		menuData.AddMenuItem("back", "sidebar.common.back", null, GotoArena);
		menuData.bShowBuyGems = true;
		ActiveState("menu", menuData);

		//background
        ActiveState("Background", "Art/Common/background/common_bg_arena");
	}

	void ShowTopInfo()
	{
		// update party stars and HP and ATK

		int hp = DeckProxy.GetInstance().GetSumByProperty("HP", DeckProxy.PartyType.ARENA);
		int atk = DeckProxy.GetInstance().GetSumByProperty("ATK", DeckProxy.PartyType.ARENA);

		deckRankSprite.spriteName = DeckProxy.GetInstance().GetDeckRankByStar(DeckProxy.PartyType.ARENA);

		// show deck hp
		deckHP.SetData(hp);

		// show deck atk
		deckATK.SetData(atk);

		// show usable ticket number
		ItemData ticketData = ItemUtil.GetItemData((int)ItemType.Ticket);
		ticketNum.SetData(ticketData.itemCount);
	}

	// dispose
	/// <summary>
	/// Ons the leave.
	/// </summary>
	protected override void OnLeave()
	{
		//return music
		SoundHelper.PlayDefaultBG();  //set the bga music back to its default music asset

		// Removes the arena screen group pushed in OnEnter, then deletes the data stores this
		// state created.
		base.PopScreen(ArenaScreenGroup);
		UnregisterDataStore();

		DisableState("menu");
	}

	protected override void OnContinued(string prevID)
	{
		// The menu and music are restored because other states pushed on top may have replaced
		// them.
		SetMenuAndBg();

		//bg music
		SoundHelper.PlayBG("MUS/Guild/BossBattle", true);  // play bg arena music

		// Asks the server for fresh arena data; the reply is handled by the "enterSmallArena" case
		// in OnNetEvent.
		if(fightingRoomData != null)
		{
			//load arena bg
			Net.Request request = GetRequest("enterSmallArena");
			request.AddData("bigArena", bigArenaID);
			request.AddData("childArena", fightingRoomData.smallArena.childId);
			SendRequest(request);
		}
	}

	void DestroyAllRivals()
	{
		if(null == rivalList)
		{
			return;
		}
		
		// Setting the grid count to zero empties it before CreateAllRivals links the new list.
		rivalList.count = 0;
	}
	
	void CreateAllRivals()
	{
		if (null == fightingRoomData)
		{
			return;
		}

		int i = 0;
		ArenaRivalItemList rivalsList = new ArenaRivalItemList();
		foreach (ArenaRivalItemVO item in fightingRoomData.rivals)
		{
			string dsString = DataStore_RivalCards + i.ToString();
			DataStore ds = GetDataStore(dsString);
			// Stores are kept from earlier builds, so one is created only when this index has none
			// yet.
			if (null == ds)
			{
				CreateDataStoreClass<DeckItemVO>(dsString); 
			}
			
			DeckItemVO cardData = GDSUtil.GetCard(item.leader);
			ds = GetDataStore(dsString);
			// The leader card is written as the store's root value under the empty key.
			ds.SetValue(string.Empty, cardData);

			i++;
			// Links the rival item to its card store; this name is set on the client, not read
			// from the server.
			item.dsName = dsString;              // special for deck, not from server
			rivalsList.list.Add(item);
		}
		
		// Keeps the highest count; for example 5 rivals followed by a refresh with 3 leaves 5, so
		// stores 3 and 4 stay until the state is left.
		if(i > rivalCardDsNum)
		{
			rivalCardDsNum = i;
		}
		
		// init datastore value according to the bigArenaData data structure
		InitDataStore(rivalsList);
		
		// link the data
		UICustomListLink listLink = UICustomListLink.Link<ArenaRivalItemDataLink>(rivalList, DataStore_ArenaRivals, "list");
		// A battle click in any rival item calls OnBattle with that item's string argument.
		listLink.actions.On<string>("ClickBattle", OnBattle);
	}

	// show all rivals
	void SetAllRivals()
	{
		DestroyAllRivals();
		CreateAllRivals();
	}

	//datastore
	void RegisterDataStore()
	{
		CreateDataStoreClass<ArenaRivalItemList>(DataStore_ArenaRivals);
	}
	
	void UnregisterDataStore()
	{
		DeleteDataStore(DataStore_ArenaRivals);
		for (int i = 0; i < rivalCardDsNum; ++i)
		{
			DeleteDataStore(DataStore_RivalCards + i.ToString());
		}
	}
	
	void InitDataStore(ArenaRivalItemList rivalsList)
	{
		DataStore ds = GetDataStore(DataStore_ArenaRivals);
		// The linked grid reads this "list" value.
		ds.SetValue("list", rivalsList.list);
	}	

	/// <summary>
	/// Show ranking list
	/// </summary>
	/// <param name="item"></param>
	void GetRankingData(GameStateMenu.MenuDataItem item)
	{
		if(fightingRoomData == null) return;

		// send request, get ranking list
		Net.Request request = GetRequest("getArenaRankList");
		// The reply, "getArenaRankList", pushes the ranking state from OnNetEvent.
		request.AddData("bigArena", fightingRoomData.smallArena.bigArena);
		request.AddData("childArena", fightingRoomData.smallArena.childId);
		SendRequest(request);
	}

	/// <summary>
	/// Shows the rewards dialog.
	/// </summary>
	/// <param name="item">Item.</param>
	void GotoRewardsDialog(GameStateMenu.MenuDataItem item)
	{
		// Hands the smallArena part to the rewards dialog, which needs a SmallArenaVO.
		PushState(GameStatePVPRewardDialog.StateName, fightingRoomData.smallArena);
	}

	/// <summary>
	/// Refresh Arena.
	/// </summary>
	/// <param name="item">Item.</param>
	void OnGotoRefreshPrompt(GameStateMenu.MenuDataItem item)
	{
		if(fightingRoomData == null) return;

		// The refresh dialog opens only when canRefresh equals 1; otherwise the menu item does
		// nothing.
		if(fightingRoomData.smallArena.canRefresh == 1)
		{
			PushState(GameStateSmallArenaRefresh.StateName, fightingRoomData.smallArena);
		}
	}

	/// <summary>
	/// Sets the middle panel content.
	/// </summary>
	void SetMiddlePanelContent()
	{
		if (fightingRoomData == null)
		{
			return;
		}

		SmallArenaVO arenaData = fightingRoomData.smallArena;
		arenaName.SetData(arenaData.name);
		mightValue.SetData(arenaData.points);
		// A negative rank is shown as 0.
		rankValue.SetData(Mathf.Max(0, arenaData.rank));
		victoryValue.SetData(arenaData.win);
		defeatValue.SetData(arenaData.fail);

		string streak = StringUtil.GetString("Arena.streak") + " " + arenaData.streak;
		streakValue.SetData(streak);
		// A streak bonus of 15 is shown as "+15%".
		streakBonus.SetData("+" + arenaData.streakBonus + "%");
		string period = DownCounting.FormatDowncount(arenaData.downCount);
		periodValue.SetData(period);

		string deckRank = StringUtil.GetString("common.deckRank");
		deckRankLabel.SetData(deckRank);

		period_Timer.gameObject.SetActive(true);
		// The period countdown restarts from the server's downCount value each time the panel is
		// refreshed.
		period_Timer.timeSecs = arenaData.downCount;

		// Shows or hides the streak timer based on chainEnd.
		OnUsingItem(arenaData.chainEnd);
	}


	/// <summary>
	/// battle with rival
	/// </summary>
	/// <param name="opponentPlayerID"></param>
	public void OnBattle(string opponentPlayerID)
	{
		if(fightingRoomData == null)
		{
			return;
		}

		SoundHelper.PlaySFX("UI/Button/Tap");
		// The arena ids are passed to the versus battle as strings.
		string bigArenaIdString = fightingRoomData.smallArena.bigArena.ToString();
		string childArenaIdString = fightingRoomData.smallArena.childId.ToString();

		GameStateVersus.BattleVersusPVP(opponentPlayerID, bigArenaIdString, childArenaIdString);
	}

	/// <summary>
	/// Adds the streak.
	/// </summary>
	void OnClickAddStreakOneDay(GameObject obj)
	{
		SoundHelper.PlaySFX("UI/Button/Tap");
		// pop up confirm dialog to seek permition
		UseItemConfirmingData itemData = new UseItemConfirmingData(
			(int)ItemType.ArenaOneDay, string.Empty, 1, true,
			(ok) =>
		{
			// Only a confirmed use reloads the arena, so the new chain end comes back through the
			// "enterSmallArena" reply.
			if (ok && fightingRoomData != null) 
			{
				// refresh small arena and update chain etc
				Net.Request request = GetRequest("enterSmallArena");
				request.AddData("bigArena", bigArenaID);
				request.AddData("childArena", fightingRoomData.smallArena.childId);
				SendRequest(request);
			}
		}
		);
		// Set on the data before the item prompt state is pushed with it.
		itemData.bForceConfirm = true;

		PushState("UserItemPrompt", itemData);
	}
	
	public void OnChainTimerBeat(object sender,SimpleEventArgs args)
	{
		_UpdateTimer();
		// Once the streak countdown reaches zero, OnUsingItem(0) hides its label.
		if(go_timer.timeSecs == 0)
		{
			OnUsingItem(0);
		}
	}
	
	public void OnPeriodTimerBeat(object sender,SimpleEventArgs args)
	{
		if(null != period_Timer)
		{
			// The period label shows the day-aware format on beats, while SetMiddlePanelContent
			// writes FormatDowncount at first.
			periodValue.SetData(period_Timer.GetFormatTimerWithDay());
		}
	}
	
	private void _UpdateTimer()
	{
		if(null != streakTimer)
		{
			streakTimer.SetData(go_timer.GetFormatTimerWithDay());
			// Red when fewer than 3600 remain, so 3599 shows red and 3600 shows cyan.
			streakTimer.color = go_timer.timeSecs < 3600? Color.red : Color.cyan;
		}
	}
	
	public void OnUsingItem(int chainEnd)
	{
		// A chainEnd of zero or less hides the streak timer and leaves go_timer unchanged.
		bool bShowTimer = chainEnd > 0;
		streakTimer.gameObject.SetActive(bShowTimer);
		if(bShowTimer)
		{
			go_timer.timeSecs = chainEnd;
			_UpdateTimer();
		}
	}

	void ShowRivalList(bool beShow)
	{
		if(rivalList)
		{
			rivalList.gameObject.SetActive(beShow);
		}
	}

	void GotoArena(GameStateMenu.MenuDataItem item)
	{
		DataStore ds = GetDataStore("playerinfo");
		JObject playerInfo = ds.GetValue(string.Empty) as JObject;
		// An arenaLock of 0 shows the locked warning; any other value requests "getBigArena".
		int arenaLock = playerInfo.Value<int>("arenaLock");
		if(arenaLock == 0)
		{
			string warningArenaInfo = StringUtil.GetString("pvp.locked.tip");
			ConfirmDialogeData data = new ConfirmDialogeData(warningArenaInfo, "Failed", ConfirmDialogeData.ButtonFlag.OK, null);
			PushState("confirmDialoge", data);
		}
		else
		{
			// arena info
			Net.Request request = GetRequest("getBigArena");
			SendRequest(request);
		}
	}

	void OnGotoChrome(GameObject obj)
	{
		SoundHelper.PlaySFX("UI/Button/Tap");
		// The home button leaves for the "chrome" state through GotoState.
		GotoState("chrome");
	}
};
