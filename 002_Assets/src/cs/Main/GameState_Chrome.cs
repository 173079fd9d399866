/*
 * Runs the home screen state. On entry it fills a leaders data store, loads the homepage scene,
 * builds the main screen, wires its buttons, AP/BP bars and mail badge, and sets up the bottom
 * menu and chat. Most handlers play a tap sound and switch or push a state. Arena and guild send
 * server requests, and OnNetEvent picks the next state from the replies. While shown, OnUpdate
 * sends updateSeed at most once every 90 seconds. OnLeave tears these down again.
 */
using System;
using System.Collections.Generic;
using ZENLANIX;
using ZENLANIX.State;
using ZENLANIX.UI;
using ZENLANIX.Net;
using ZENLANIX.Scene;
using FC.DS;
using UnityEngine;
using Time = UnityEngine.Time;
using Newtonsoft.Json.Linq;

class GameStateChrome : GameState {
	public const string StateName = "chrome";

    public const string DataStoreLeaders = "DataStoreLeaders";

    /// <summary>
    /// Wrapper that gives the leaders store a root object, so paths like "leaders[0]", used by the
    /// portrait link and the scene figures, resolve against this list.
    /// </summary>
    public class Leaders
    {
        public List<DeckItemVO> leaders = new List<DeckItemVO>();
    }

    /// <summary>
    /// Set from the playerinfo store on entry and overwritten from PlayerInfoUtil's real-time
    /// values whenever a bar is clicked.
    /// </summary>
    private float curApNum, curBpNum, maxApNum, maxBpNum;

    /// <summary>
    /// Counts entries made outside FTE; it is an instance field, so it is kept on this state object
    /// across entries.
    /// </summary>
    private int enterCount = 0;

    private UINode settingNode = null;
    private UINode noticeNode = null;
    private UINode inventoryNode = null;
    private UINode mailNode = null;
    private UINode achievementNode = null;
    private UINode beginnerOfferNode = null;
    /// <summary>
    /// Static, so the beginner offer popup is raised at most once across all entries of this state,
    /// not once per entry.
    /// </summary>
    private static bool beginnerOfferHaveShowed = false;

    private LoginMessageDataLink m_LoginMessageDataLink;
    private UINode m_MailTip;
    private UINode m_CountNode;

    public override string id {
        get {
            return StateName;
        }
    }

	public override void Initialize() {
        // UpdateCount is registered once here rather than in OnEnter, and it returns early while
        // m_MailTip is still null.
        Facade.Instance.emitter.On("Mail_UpdateAllUnReadcount", UpdateCount);
    }

    public override void Dispose() {
        base.Dispose();
    }

    /// <summary>
    /// Static and far in the past, so the first ReqUpdateSeed call always passes the 90-second
    /// check; being static, the throttle is shared by all instances.
    /// </summary>
    private static float m_updateSeedTime = -100000000;
    public override void OnUpdate()
    {
        if (isShow)
        {
            ReqUpdateSeed();
        }
    }

    private void ReqUpdateSeed()
    {
        if (GameStateFTE.IsInFte)
        {
            return;
        }
        // Throttles by real time. If the last request went out at 100 s, a call at 150 s returns
        // here (50 < 90) and a call at 190 s sends.
        if (Time.realtimeSinceStartup - m_updateSeedTime < 90)
        {
            return;
        }
        // The timestamp is taken before sending, so a request that fails still counts toward the
        // 90-second wait. Retry is off and no callback is passed.
        m_updateSeedTime = Time.realtimeSinceStartup;
        Request r = GetRequest("updateSeed");
        r.needRetry = false;
        // The highest known mail and attachment ids are sent along, with maxId fixed at 0.
        r.AddData("mailMaxId", MailManager.Instance.GetMaxID(GameStateMail.ECheckType.Messages));
        r.AddData("attachmentMaxId", MailManager.Instance.GetMaxID(GameStateMail.ECheckType.Attachment));
        r.AddData("maxId", 0);
        SendRequest(r, null);
    }

    /// <summary>
    /// Returns true when the event is handled here. globalInfoUpdate only toggles the offer button
    /// and returns false, as do unknown ids.
    /// </summary>
    public override bool OnNetEvent(string id, JToken data)
    {
        switch (id)
        {
            // Reply to the request sent by GotoArena; the parsed arena data is fixed up before the
            // arena lobby state receives it.
            case "getBigArena":
                {
                    BigArenaVO vo = JSON.ParseObject<BigArenaVO>(data.ToString());
                    vo.FixData();
                    GotoState("arenaLobby", vo);
                    return true;
                }
            case "getMsg":
                {               
                    // The static update runs even when no login message link exists; only
                    // refreshing the shown info needs the link.
                    LoginMessageDataLink.UpdateSysMsg(data);
                    if(null != m_LoginMessageDataLink)
                    {
                        m_LoginMessageDataLink.RefreshInfo();
                    }
                    return true;
                }
            case "globalInfoUpdate":
                {
                    if ( beginnerOfferNode != null )
                    {
                        bool haveBeginOffer = GlobalInfoUtil.haveBeginOffer;
                        beginnerOfferNode.gameObject.SetActive(haveBeginOffer);
                    }
                    return false;
                }
            case "getGuild":
                {
                    // Reply to GotoGuild's request: a status of 1 opens the guild main state, and
                    // any other status opens the guild gate.
                    var vo = JSON.ParseObject<GuildVO>( data.ToString() );
                    if (vo.status != 1)
                    {
                        PushState("GuildGate", vo);
                    }
                    else PushState("GuildMain", vo);
                    return true;
                }
        }

        return false;
    }

    private void InitDataStore()
    {
        Leaders data = new Leaders();
        // Deck data for the quest party is initialised before its leaders are read. The leaders
        // are then stored under DataStoreLeaders, which the leader portrait and the scene's
        // ChromeController read and OnLeave deletes.
        DeckProxy.GetInstance().InitData(DeckProxy.PartyType.QUEST);
        data.leaders = DeckProxy.GetInstance().GetAllLeader();

        var ds = CreateDataStoreClass<Leaders>(DataStoreLeaders);
        ds.SetValue(string.Empty, data);
    }

	protected override void OnEnter(System.Object data)
	{
        // The leaders store must exist before the portrait link below and the scene callback read
        // it.
        InitDataStore();

        SoundHelper.PlayDefaultBG();

        // Called directly, so a seed request goes out on entry unless one was sent in the last 90
        // seconds or FTE is active.
        ReqUpdateSeed();

        GameStateLoading.progress = 1;
        GameStateLoading.smooth = 2;

        // Scene loading runs as a coroutine; OnSceneStart adds the 3D leader figures when it
        // finishes, separately from the screen built below.
        Coroutines.Run(LoadScene("homepage", OnSceneStart));

        UIScreen main = CreateScreen(StateName);

        UINode levelNode = main.GetUINode("Level");
        UIGeneralNodeLink.Link(levelNode, "playerinfo", "level");

        settingNode = main.GetUINode("Settings");
        UIEventListener.Get(settingNode.gameObject).onClick = OnClickSettings;
        UIEventListener.Get(settingNode.gameObject).onPress = OnPressSetting;

        noticeNode = main.GetUINode( "NOTICE" );
        UIEventListener.Get(noticeNode.gameObject).onClick = OnClickNotice;
        UIEventListener.Get(noticeNode.gameObject).onPress = OnPressNotice;

        achievementNode = main.GetUINode("Achievement");
        UIEventListener.Get(achievementNode.gameObject).onClick = OnClickAchievement;
        UIEventListener.Get(achievementNode.gameObject).onPress = OnPressAchievement;

       beginnerOfferNode = main.GetUINode("BeginnerOffer");
       // The offer button gets a click handler only when an offer exists at entry; later
       // globalInfoUpdate events just show or hide it.
       if ( GlobalInfoUtil.haveBeginOffer )
        {
            beginnerOfferNode.gameObject.SetActive(true);
            UIEventListener.Get(beginnerOfferNode.gameObject).onClick = OnClickBeginnerOffer;
        }
        else
        {
            beginnerOfferNode.gameObject.SetActive(false);
        }

        // The playerinfo root object supplies the initial AP and BP values here, and the ApBpBar
        // link binds to the same root through an empty path.
        DataStoreJson dsPlayer = Facade.Instance.dataStoreManager.GetDataStore("playerinfo") as DataStoreJson;
        m_MailTip = main.GetUINode("mailTip");
        if( null != m_MailTip )
        {
            m_CountNode = m_MailTip.GetUINode( "MailCount" );
        }
        // Sets the mail badge once on entry; after that, mail events update it through the handler
        // registered in Initialize.
        UpdateCount();
        // Progress Bar:Ap and Bp
        UIProgressBar apProgressBar = main.GetUINode("ApBar") as UIProgressBar;
        JObject apData = dsPlayer.GetValue(string.Empty) as JObject;

        curApNum = (float)apData.Value<float>("curAP");
        maxApNum = (float)apData.Value<float>("maxAP");

        UIProgressBar bpProgressBar = main.GetUINode("BpBar") as UIProgressBar;
         
        curBpNum = (float)apData.Value<float>("curBP");
        maxBpNum = (float)apData.Value<float>("maxBP");

        UINode apbp = main.GetUINode("ApBpBar");
        ChromeApBpDataLink.Link(apbp, "playerinfo", string.Empty, true);

        UINode profilePart = main.GetUINode("ProfilePart");
        UIEventListener nodeListener = UIEventListener.Get(profilePart.gameObject);
        nodeListener.onClick = GoToPlayerInfoState;

        nodeListener = UIEventListener.Get(apProgressBar.gameObject);
        nodeListener.onClick = OnClickApBar;
        nodeListener = UIEventListener.Get(bpProgressBar.gameObject);
        nodeListener.onClick = OnClickBpBar;

        inventoryNode = main.GetUINode("Chrome_Inventory");
        UIEventListener.Get(inventoryNode.gameObject).onClick = OnClickInventory;
        UIEventListener.Get(inventoryNode.gameObject).onPress = OnPressInventory;  

        UIReference reference = main.GetUINode("LeaderCard") as UIReference;
        UINode leaderContainer = reference.refObject;
        UIDataLinkPortrait.Link(leaderContainer, DataStoreLeaders, "leaders[0]");

        mailNode = main.GetUINode("MAIL");
        UIEventListener.Get(mailNode.gameObject).onClick = OnClickMail;
        UIEventListener.Get(mailNode.gameObject).onPress = OnPressMail;

        UIReference rf = main.GetUINode("LoginMessageIReference") as UIReference;
        m_LoginMessageDataLink = LoginMessageDataLink.Link(rf.refObject);

        // The menu is set before the screen is pushed, and the beginner offer check waits a frame
        // so it runs after the push.
        SetMenu();
        PushScreen( main );
        Coroutines.NextFrame(CheckLoginRewardAndBeginnerOffer);
        SoundHelper.PlayAMB("AMB/Home/Human");

	 	//  Chartboost Ads 广告逻辑
        if (!GameStateFTE.IsInFte)
        {
            enterCount++;
        }
        // The counter only grows outside FTE, and the ad call fires only on the entry where it
        // equals exactly 3; later entries push it past 3.
        if (enterCount == 3)
        {
            ValnoVia.ADS.KADS.Chartboost();
        }
	}

	private void CheckLoginRewardAndBeginnerOffer()
	{
        // Needs an offer, no active FTE and no earlier showing in this run; the flag is set after
        // CheckBeginnerOffer is called.
        if (GlobalInfoUtil.haveBeginOffer == true && GameStateFTE.IsInFte == false && beginnerOfferHaveShowed == false)
        {
            GameStateBeginnerOffer state = Facade.Instance.stateManager.GetState("BeginnerOffer") as GameStateBeginnerOffer;
            state.CheckBeginnerOffer();

            beginnerOfferHaveShowed = true;
        }
	}

    private void UpdateCount()
    {
        if (null == m_MailTip)
        {
            return;
        }
        int iCount = MailManager.Instance.GetAllUnreadCount();

        // A zero or negative count hides the badge; otherwise the badge is shown with a one-second
        // ping-pong scale pulse toward 0.9.
        if (iCount <= 0)
        {
            UIHelper.Visiable(m_MailTip, false);
            return;
        }
        
        UIHelper.Visiable(m_MailTip, true);
        Vector2 size = new Vector2(0.9f, 0.9f);
        UITweenScale ts = UITweenScale.Begin(m_MailTip.gameObject, 1.0f, size);
        ts.style = UITweener.Style.PingPong;

        // Counts 1 to 9 show as digits and anything larger as "9+", so 12 unread mails display
        // "9+".
        m_CountNode.SetData((iCount <= 9) ? iCount.ToString() : "9+");
    }

    // menu button on bottom
    private void SetMenu()
    {
        GameStateMenu.MenuData buttons = new GameStateMenu.MenuData();
        // Each item passes either a string as its fourth argument or a method of this class as its
        // fifth, with null for the other; arena and guild go through GotoArena and GotoGuild.
        buttons.AddMenuItem("summon", "sidebar.chrome.summon", "GotoSummon", null);
        buttons.AddMenuItem("quest", "sidebar.chrome.quest", "GotoQuest", null);
        buttons.AddMenuItem("party", "sidebar.chrome.party", "GotoParty", null);
        buttons.AddMenuItem("arena", "sidebar.chrome.arena", null, GotoArena);
        buttons.AddMenuItem("shop", "sidebar.chrome.shop", "GotoShop", null);
        buttons.AddMenuItem("guild", "sidebar.chrome.guild", null, GotoGuild);
        buttons.bShowBuyGems = true;
        // Also called from OnContinued, so the menu, background and chat states are restored when
        // this state resumes.
        GameState.ActiveState("menu", buttons);
        GameState.DisableState("Background");
        GameState.ActiveState("ChatDialoge", null);
    }

	protected override void OnLeave()
	{
        // Undoes OnEnter: the scene, screen, menu, chat state and leaders store created there are
        // released.
        UnloadScene("homepage");
        PopScreen();
        GameState.DisableState("menu");
        GameState.DisableState("ChatDialoge");
        DeleteDataStore(DataStoreLeaders);
	}

    private void OnSceneStart(SceneController sc)
    {
        ZENLANIX.Debug.Log("Loading chrome scene ok");
        ChromeController chromeController = sc.gameObject.AddComponent<ChromeController>();
        // The leaders store is looked up by name at load time, so it must still exist when the
        // coroutine finishes.
        chromeController.InitChrome(sc, GetDataStore(DataStoreLeaders));
        
        sc.gameObject.AddComponent<ScreenLayerSwing>();
    }

    // menu resumes
    protected override void OnContinued(string prevID)
    {
        SetMenu();
    }

    // profile part, goto playerInfoState
    private void GoToPlayerInfoState( GameObject obj )
    {
        SoundHelper.PlaySFX("UI/Button/Tap");
        PlayerInfo chromeInfo = new PlayerInfo();
        //cannot use back bottom
        chromeInfo.useSpecialBack = false;
        GotoState("playerInfo", chromeInfo);
    }

    private void OnClickApBar(GameObject obj)
    {
        SoundHelper.PlaySFX("UI/Button/Tap");
        // Uses PlayerInfoUtil's real-time AP rather than the values read on entry. Below max, an
        // item prompt is pushed; at or above max, a notice dialog is shown instead.
        curApNum = PlayerInfoUtil.curRealTimeAP;
        maxApNum = PlayerInfoUtil.maxAP;
        if (curApNum < maxApNum)
        {
            UseItemConfirmingData perData = new UseItemConfirmingData(2, "", 1, true, null, UseItemConfirmingData.UserItemType.NormalType);
            PushState("UserItemPrompt", perData);
        }
        else
        {
            string title = StringUtil.GetString("chrome.stamina.confirmation");
            ConfirmDialogeData data = new ConfirmDialogeData(title, string.Empty, ConfirmDialogeData.ButtonFlag.OK, null);
            PushState("confirmDialoge", data);
        }
    }

    private void OnClickBpBar(GameObject obj)
    {
        SoundHelper.PlaySFX("UI/Button/Tap");
        // Same flow as OnClickApBar, but for BP, with 1 instead of 2 as the first
        // UseItemConfirmingData argument.
        curBpNum = PlayerInfoUtil.curRealTimeBP;
        maxBpNum = PlayerInfoUtil.maxBP;
        if (curBpNum < maxBpNum)
        {
            UseItemConfirmingData perData = new UseItemConfirmingData(1, "", 1, true, null, UseItemConfirmingData.UserItemType.NormalType);
            PushState("UserItemPrompt", perData);
        }
        else
        {
            string title = StringUtil.GetString("chrome.mana.confirmation");
            ConfirmDialogeData data = new ConfirmDialogeData(title, string.Empty, ConfirmDialogeData.ButtonFlag.OK, null);
            PushState("confirmDialoge", data);
        }
    }

    private void OnClickInventory(GameObject go)
    {
        SoundHelper.PlaySFX("UI/Button/Tap");
        GotoState("inventory", "fromChrome");
    }

    public static void GetLoginReward()
    {
    }

    public void GotoArena(GameStateMenu.MenuDataItem item)
    {
        // arena is locked when arenaLock == 0
        DataStore dataStore = GameState.GetDataStore("playerinfo");
        JObject data = dataStore.GetValue(string.Empty) as JObject;
        int lock_ = data.Value<int>("arenaLock");
        if (lock_ == 0)
        {
            string detail = StringUtil.GetString("pvp.locked.tip");
            ConfirmDialogeData confirm_data = new ConfirmDialogeData(detail, "Failed", ConfirmDialogeData.ButtonFlag.OK, null);
            GameState.PushState("confirmDialoge", confirm_data);
            return;
        }
        // The reply is handled in OnNetEvent under getBigArena, which moves to the arena lobby.
        Request r = GetRequest("getBigArena");
        SendRequest(r);
    }

    //beginner offer
    private void OnClickBeginnerOffer( GameObject obj )
    {
        // The offer is checked again on click, since the handler attached at entry stays in place
        // after the offer is gone.
        if ( GlobalInfoUtil.haveBeginOffer == true )
        {
            SoundHelper.PlaySFX("UI/Button/Tap");

            // The BeginnerOffer state is told to show the offer freely before it is pushed.
            GameStateBeginnerOffer state = Facade.Instance.stateManager.GetState("BeginnerOffer") as GameStateBeginnerOffer;
            state.ShowBeginnerOfferFreely();
            
            PushState("BeginnerOffer", null);
        }
    }

    //公共信息
    private void OnClickNotice(GameObject obj)
    {
        SoundHelper.PlaySFX("UI/Button/Tap");
        if (null != m_LoginMessageDataLink)
        {
            m_LoginMessageDataLink.UpdateVisiable();
        }
    }

    // 系统信件
    private void OnClickMail(GameObject obj)
    {
        SoundHelper.PlaySFX("UI/Button/Tap");
        GotoState("mail");
    }

    // settings
    private void OnClickSettings(GameObject obj)
    {
        SoundHelper.PlaySFX("UI/Button/Tap");
        GotoState("Settings");
    }

    // Achievement
    private void OnClickAchievement(GameObject obj)
    {
        SoundHelper.PlaySFX("UI/Button/Tap");
        GotoState("archievement");   
    }

    // Functions about press node

    private void OnPressSetting(GameObject obj, bool pressed)
    {
        // Pressed buttons shrink to 1.1 and return to 1.2 on release; the other press handlers
        // below do the same for their own nodes.
        if (pressed)
        {
            settingNode.scaleSize = new Vector2(1.1f, 1.1f);
        }
        else
        {
            settingNode.scaleSize = new Vector2(1.2f, 1.2f);
        }
    }

    private void OnPressMail(GameObject obj, bool pressed)
    {
        if (pressed)
        {
            mailNode.scaleSize = new Vector2(1.1f, 1.1f);
        }
        else
        {
            mailNode.scaleSize = new Vector2(1.2f, 1.2f);
        }
    }

    private void OnPressNotice(GameObject obj, bool pressed)
    {
        if (pressed)
        {
            noticeNode.scaleSize = new Vector2(1.1f, 1.1f);
        }
        else
        {
            noticeNode.scaleSize = new Vector2(1.2f, 1.2f);
        }
    }

    private void OnPressInventory(GameObject obj, bool pressed)
    {
        if (pressed)
        {
            inventoryNode.scaleSize = new Vector2(1.1f, 1.1f);
        }
        else
        {
            inventoryNode.scaleSize = new Vector2(1.2f, 1.2f);
        }
    }    

    private void OnPressAchievement(GameObject obj, bool pressed)
    {
        if (pressed)
        {
            achievementNode.scaleSize = new Vector2(1.1f, 1.1f);
        }
        else
        {
            achievementNode.scaleSize = new Vector2(1.2f, 1.2f);
        }
    }

    public void GotoGuild(GameStateMenu.MenuDataItem item)
    {
        // send a request to server
        Request r = GetRequest("getGuild");
        // The request is sent only when GetRequest returns one; the reply is handled in OnNetEvent
        // under getGuild.
        if (r != null)
        {
            SendRequest(r);
        }
    }
}
