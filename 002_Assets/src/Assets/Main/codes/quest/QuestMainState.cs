/*
 * Runs the quest map screen as a game state. Initialize creates the areaUpdate store. OnEnter
 * builds the screen, hooks pinch zoom to the quest panel, binds the map list, area, level, reward
 * and player-info links, pushes the screen, and chooses the starting step. Network events are
 * handled only while the static mInStack flag is set. They move mStep among showing all maps, one
 * map and exploring, and refresh the area store. The back menu item walks mStep back one level at
 * a time. Delayed coroutines recheck mInStack so they do nothing after the state has been left.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ZENLANIX;
using FC.DS;
using ZENLANIX.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ZENLANIX.UI;
using ZENLANIX.State;

using DataDictionary = System.Collections.Generic.Dictionary<string, object>;
using DataList = System.Collections.Generic.List<object>;

class QuestMainState : GameState
{
    public const string StateName = "questmain";
    public const string Area_Data_Store_Name = "areaUpdate";

    /// <summary>
    /// Divisor turning a pinch delta into a relative scale change. For example, delta 200 at pixel
    /// density 1 gives 200 / 1 / 1000 = 0.2, so the map grows by 20%.
    /// </summary>
    private const int mScale_Speed = 1000;

    private UIScreen questmain;
    private UINode mAreaNode;
    private UINode mLevelNode;
    private UIDragPanel mQuestPanelNode;

    private Vector2 mCenterPos = Vector2.zero;

    public override string id { get { return StateName; } }

    /// <summary>
    /// Static, so the level id sent with the last online questEnter request is still available to
    /// other code.
    /// </summary>
    private static string mCurrentExploreLevel;
    public static string currentExploreLevel { get { return mCurrentExploreLevel;}}
    
    /// <summary>
    /// Static flag, true from the end of OnEnter until OnLeave. OnNetEvent and the coroutines check
    /// it.
    /// </summary>
    private static bool mInStack;
    private bool mFromQuestExploer;

    private QuestMainDataLink mMainDataLink;
    private QuestInfoPanelDataLink mPanelInfoDataLink;

    /// <summary>
    /// When another state sets this, the next OnContinued clears it, re-requests the current area
    /// and resyncs the map list and its items.
    /// </summary>
    public static bool mSendUpdateAreaMsg;

    public static int mCurrentLevelCost;

    public override void Initialize()
    {
        CreateDataStoreJson(Area_Data_Store_Name);
    }

    public override void Dispose()
    {
        base.Dispose();
    }

    protected override void OnEnter(object data)
    {
        // Computed first so that MinMapScale is ready before the links and zoom handlers read it.
        DeteminMapScale();
        questmain = CreateScreen(StateName);

        UINode node = questmain.GetUINode("questPanel");
        mQuestPanelNode = node as UIDragPanel;
        ZENLANIX.UI.UIEventListener.Get(mQuestPanelNode.gameObject).onEnlager = OnMapEnlager;
        ZENLANIX.UI.UIEventListener.Get(mQuestPanelNode.gameObject).onLessen = OnMapLessen;
        // Pinch events go to the quest panel only while this state is active; OnPaused and OnLeave
        // clear this and OnContinued restores it.
        ZENLANIX.UI.UICamera.scaleEventObject = mQuestPanelNode.gameObject;
        
        mMainDataLink = QuestMainDataLink.Link(node, "mapList", "maps");
        // Link has already synced by this point, and the delayed sync started next re-syncs the
        // list after the delegate is assigned.
        mMainDataLink.SendAreaMsg = SendAreaMsg;

        Coroutines.Run(UpdateMapChild(0.4f));

        node = questmain.GetUINode("ql_reward_item_root");
        CommonItemListDataLink cardlink = CommonItemListDataLink.Link(node, Area_Data_Store_Name, "collectFullRewards", true);
        cardlink.ItemClickFunction = OnRewardClick;

        node = questmain.GetUINode("quest_level_info");
        LevelInfoDataLink lilink = LevelInfoDataLink.Link(node, Area_Data_Store_Name, string.Empty);
        lilink.SetParent(this);
       
        mAreaNode = questmain.GetUINode("quest_area_info");
        LevelListDataLink listlink = LevelListDataLink.Link(mAreaNode, Area_Data_Store_Name, "areas");
        LevelListDataLink.SetEnterLevelMsg(mAreaNode, SendEnterLevelMsg);

        // This is the same node the LevelInfoDataLink was bound to, so ActiveAreaNode shows and
        // hides that panel.
        mLevelNode = questmain.GetUINode("quest_level_info");

        node = questmain.GetUINode("goldNum");
        UIGeneralNodeLink.Link(node, "playerinfo", "gold", null);

        node = questmain.GetUINode("infoPanel");
        mPanelInfoDataLink = QuestInfoPanelDataLink.Link(node, "playerinfo", string.Empty);

        node = questmain.GetUINode("APProgress");
        UIEventListener listen = ZENLANIX.UI.UIEventListener.Get(node.gameObject);
        listen.onClick = QuestEventMgr.Instance.OnClickAp;

        node = questmain.GetUINode("BPProgress");
        listen = ZENLANIX.UI.UIEventListener.Get(node.gameObject);
        listen.onClick = QuestEventMgr.Instance.OnClickBp;

        PushScreen(questmain, 10);

        // Returning from exploration asks again for the area stored in areaUpdate and opens on the
        // single-map step. It also marks that later area updates must resync the map list.
        if (data != null && data.ToString() == "fromQuestExplore")
        {
            var area_id = GetDataStore(Area_Data_Store_Name).GetValue("id");
            if (area_id != null)
                SendAreaMsg(area_id.ToString());

            mStep = QuestStep.QS_SHOW_ONE_MAP;
            mFromQuestExploer = true;
        }
        else
        {
            mStep = QuestStep.QS_SHOW_ALL_MAPS;
        }

        SetMenu2();

        // Set last, so network events reach this state only after every link exists.
        mInStack = true;
    }

    protected override void OnLeave()
    {
        questmain = null;

        ZENLANIX.UI.UICamera.scaleEventObject = null;
        
        ClearScreens();

        CloseMenu();

        mInStack = false;
    }

    protected override void OnPaused()
    {
        ZENLANIX.UI.UICamera.scaleEventObject = null;
        DisableState("menu");
    }

    protected override void OnContinued(string prevID)
    {
        ZENLANIX.UI.UICamera.scaleEventObject = mQuestPanelNode.gameObject;
        
        SetMenu2();

        if (mSendUpdateAreaMsg)
        {
            mSendUpdateAreaMsg = false;
            var area_id = GetDataStore(Area_Data_Store_Name).GetValue("id");
            if (area_id != null)
                SendAreaMsg(area_id.ToString());

            Coroutines.Run(UpdateMapChild(0.4f));
            mMainDataLink.SycAllChild();
        }
    }

    public override void OnUpdate()
    {
    }

    private bool OnQuestEnter(JToken data)
    {
        if (isMyInTop())
        {
            GotoState("questexplore", mCurrentExploreLevel);
            return false;
        }

        return false;
    }

    #region OnBtnEvent
    /// <summary>
    /// Returns true when an event was handled. Everything is ignored while the state is not on the
    /// stack.
    /// </summary>
    public override bool OnNetEvent(string id, JToken data)
    {
        if (!mInStack) return false;

        switch (id)
        {
            case "mapUpdate":
                {
                    return OnMapUpdate(data);
                }

            case Area_Data_Store_Name:
                {
                    return OnAreaUpdate(data);
                }

            case "claimFullReward":
                {
                    return OnClaimFullReward(data);
                }
        }

        return false;
    }

    private bool OnMapUpdate(JToken data)
    {
        // While exploring, the step is left alone. Otherwise the area panels are hidden, and the
        // menu is rebuilt only when leaving a step other than the all-maps step.
        if (mStep != QuestStep.QS_EXPLORE_MAP)
        {
            ActiveAreaNode(false);
            if(mStep != QuestStep.QS_SHOW_ALL_MAPS)
            {
                SetMenu2();
            }

            mStep = QuestStep.QS_SHOW_ALL_MAPS;
        }

        return true;
    }

    private bool OnAreaUpdate(JToken data)
    {
        if (mStep != QuestStep.QS_EXPLORE_MAP)
        {
            ActiveAreaNode(true);
            mStep = QuestStep.QS_SHOW_ONE_MAP;
        }

        // The whole payload replaces the store's root value, so every link bound to areaUpdate
        // sees the new area.
        GameState.GetDataStore(Area_Data_Store_Name).SetValue(string.Empty, data);

        if (mFromQuestExploer && mMainDataLink)
        {
            mMainDataLink.Sync();
        }

        return true;
    }

    private bool CanShowBossList()
    {
        // The boss menu entry depends on the bossList store holding a non-empty array.
        var jobj = GameState.GetDataStore("bossList").GetValue("bossList") as JArray;

        if(jobj != null && jobj.Count > 0)
        {
            return true;
        }


        return false;
    }


    private bool OnClaimFullReward(JToken data)
    {
        if (null != data && null != data.SelectToken("claimFullRewards"))
        {
            // Only the claimFullRewards value is copied into the area store; a payload without it
            // leaves the store unchanged.
            var jCardChanges = data.Value<string>("claimFullRewards");

            GameState.GetDataStore(Area_Data_Store_Name).SetValue("claimFullRewards", jCardChanges);
        }

        return true;
    }

    public void SendReciveReworadMsg(string mapId)
    {
        Request request = GameState.GetRequest("claimFullReward");
        if (request != null)
        {
            // The request is sent only when it exists and mapId is non-empty, and it is sent with
            // a null callback.
            if(!string.IsNullOrEmpty(mapId))
            {
                request.AddData("id", mapId);
                GameState.SendRequest(request, null);
            }           
        }
    }

    private static float mMinMapScale = 0.7f;

    public static float MinMapScale
    {
        get
        {
            return mMinMapScale;
        }
    }

    void DeteminMapScale()
    {
        Resolution res = Screen.currentResolution;
        float scale = res.width / 2048.0f;
        if (scale < 0.5f)
            scale = 0.5f;
        if (scale > 0.8f)
            scale = 0.8f;
        // The final minimum scale is the larger of two ratios. For example, a 1280x1024 UI gives
        // max(1280/1920, 1024/1454) = max(0.667, 0.704) = 0.704.
        scale = Mathf.Max(UIManager.ScreenSize.x / 1920f,UIManager.ScreenSize.y / 1454f);
        ZENLANIX.Debug.Log("=================== {0}", scale);
        mMinMapScale = scale;
    }

    private void OnMapEnlager(GameObject go, float delta)
    {
        if (GameStateFTE.IsInFte)
            return;

        Vector2 tempSize = mQuestPanelNode.GetChildScaleSize();

        // Zooming in stops once both axes have reached full size.
        if (tempSize.x >= 1 && tempSize.y >= 1)
            return;

        tempSize += tempSize * ((float)(delta / UIScreen.PixelDensity / mScale_Speed));
        // Each axis is kept in the range from mMinMapScale to 1.
        tempSize.x = Mathf.Clamp(tempSize.x, mMinMapScale, 1.0f);
        tempSize.y = Mathf.Clamp(tempSize.y, mMinMapScale, 1.0f);

        mQuestPanelNode.SetChildScale(tempSize,true,delta / UIScreen.PixelDensity / mScale_Speed);
    }

    private void OnMapLessen(GameObject go, float delta)
    {
        if (GameStateFTE.IsInFte)
            return;

        Vector2 tempSize = mQuestPanelNode.GetChildScaleSize();

        // Zooming out stops once both axes are at the minimum. It uses the same growth formula as
        // zooming in, so shrinking relies on delta being negative.
        if (tempSize.x <= mMinMapScale && tempSize.y <= mMinMapScale)
            return;

        tempSize += tempSize * ((float)(delta / UIScreen.PixelDensity / mScale_Speed));
        tempSize.x = Mathf.Clamp(tempSize.x, mMinMapScale, 1.0f);
        tempSize.y = Mathf.Clamp(tempSize.y, mMinMapScale, 1.0f);

        mQuestPanelNode.SetChildScale(tempSize,false, delta / UIScreen.PixelDensity / mScale_Speed);
    }

    /// <summary>
    /// The menu is rebuilt on enter, on continue and when returning to all maps, so the boss entry
    /// follows the current bossList contents.
    /// </summary>
    private void SetMenu2()
    {
        GameStateMenu.MenuData data = new GameStateMenu.MenuData();
        data.AddMenuItem("home", "sidebar.quest.home", null, OnReturnHome, false, false);

        if(CanShowBossList())
        {
            data.AddMenuItem("boss", "sidebar.quest.boss", null, OnClickBossList, false, false);
        }

        data.AddMenuItem("back", "sidebar.common.back", null, OnReturnClick, false, false);
        data.bShowBuyGems = true;
        ActiveState("menu", data);
    }

    private void CloseMenu()
    {
        DisableState("menu");
    }

    private void ActiveAreaNode(bool active)
    {
        if (mAreaNode != null)
        {
            mAreaNode.gameObject.SetActive(active);
        }

        if (mLevelNode != null)
        {
            mLevelNode.gameObject.SetActive(active);
        }

        // Showing the area panels also sends an FTE event so the tutorial can react.
        if(active)
        {
            SendEvent("FTE_Event_Msg", "ShowAreaList");
        }
    }

    private void ActiveQuestPanelNode(bool active)
    {
        if (mQuestPanelNode != null)
        {
            mQuestPanelNode.gameObject.SetActive(active);
        }
    }

    #endregion

    #region SendMessage
    private void SendAreaMsg(string param)
    {
        // During the offline FTE, no request is sent and FTE messages are emitted locally instead.
        if (GameStateFTE.IsOfflineFte)
        {
            GameStateFTE.EmitFTEMsgs(1, 50);
        }
        else
        {
            var request = GameState.GetRequest(Area_Data_Store_Name);
            request.AddData("id", param);
            GameState.SendRequest(request);
        }
    }
    private void SendEnterLevelMsg(string param)
    {
        if (GameStateFTE.IsOfflineFte)
        {
            GameStateFTE.EmitFTEMsgs(1, 60);
        }
        else
        {
            var request = GameState.GetRequest("questEnter");
            request.AddData("id", param);
            GameState.SendRequest(request);

            // Recorded only on the online path, after the request has been sent.
            mCurrentExploreLevel = param;
        }
    }

    #endregion

    #region ButtonClick
    /// <summary>
    /// Walks back one step. Exploring goes back to one map, one map goes back to all maps, and all
    /// maps leaves for chrome. QS_NONE does nothing.
    /// </summary>
    private void OnReturnClick(GameStateMenu.MenuDataItem go)
    {
        if (mStep == QuestStep.QS_SHOW_ALL_MAPS)
        {
            mStep = QuestStep.QS_NONE;
            ActiveAreaNode(false);
            GotoState("chrome");
        }
        else if (mStep == QuestStep.QS_EXPLORE_MAP)
        {
                ActiveAreaNode(true);
                mStep = QuestStep.QS_SHOW_ONE_MAP;
        }
        else if (mStep == QuestStep.QS_SHOW_ONE_MAP)
        { 
           ActiveAreaNode(false);
            mStep = QuestStep.QS_SHOW_ALL_MAPS;
        }
    }

    private void OnReturnHome(GameStateMenu.MenuDataItem obj)
    {
        GotoState("chrome");
    }

    private void OnClickBossList(GameStateMenu.MenuDataItem obj)
    {
        PushState("bosslist", null);
    }

    #endregion

    public enum QuestStep
    {
        QS_NONE,
        QS_SHOW_ALL_MAPS,
        QS_SHOW_ONE_MAP,
        QS_EXPLORE_MAP,
    }

    public enum QuestType
    {
        normal,
        boss,
        cityEvent
    }

    /// <summary>
    /// Current screen step. OnEnter sets it, the net handlers change it, and OnReturnClick reads
    /// it.
    /// </summary>
    private QuestStep mStep;

    /// <summary>
    /// Waits, then syncs the map list and info panel only if the state is still on the stack.
    /// </summary>
    IEnumerator UpdateMapChild(float val)
    {
        yield return new WaitForSeconds(val);
        if (mInStack)
        {
            mMainDataLink.Sync();
            mPanelInfoDataLink.Sync();
        }
        yield return null;
    }

    IEnumerator WaitUpdateData(float val, JToken data)
    {
        yield return new WaitForSeconds(val);
        if(mInStack)
        {
            GameState.GetDataStore(Area_Data_Store_Name).SetValue(string.Empty, data);
        }
        yield return null;
    }

    private void OnRewardClick(int index, DeckItemVO vo)
    {
        // A null item is ignored; otherwise the item is wrapped in CardProfileData and the
        // CardProfile state is pushed over this one.
        if (vo != null)
        {
            ZENLANIX.Debug.Log("ShowCardDetail  " + vo.gid + vo.name);
            {
                CardProfileData data = new CardProfileData();
                data.item = vo;
                PushState("CardProfile", data);
            }
        }
    }
}
