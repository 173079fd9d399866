/*
 * Runs the quest exploration screen. It loads the scene the server names, offers a side menu to
 * walk, go to the next level, fight a boss or leave, and plays the rewards each step returns. Menu
 * clicks send questMove or questEnter requests. OnNetEvent routes the replies to OnQuestMove and
 * OnQuestEnter, which write them into JSON data stores bound to the UI and hand their event lists
 * to QuestEventMgr. QuestEventMgr then drives the public command methods, and the animated ones
 * report ActionFinished when they end. The menu is built only when no command is pending, and
 * showMenu remembers which of the three layouts to restore.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using ZENLANIX.State;
using ZENLANIX.UI;
using FC.DS;
using ZENLANIX.Scene;
using ZENLANIX.Net;
using Newtonsoft.Json.Linq;
using ZENLANIX;

/// <summary>
/// 旅途中的状态
/// </summary>
public class QuestExplore : GameState
{
    /// <summary>
    /// Returned by id, and used by OnQuestEnter to enter this state when a questEnter reply arrives
    /// while it is not shown.
    /// </summary>
    public const string StateName = "questexplore";

    /// <summary>
    /// Names of the JSON data stores. The first two are also the request ids given to GetRequest
    /// and the ids OnNetEvent matches replies by.
    /// </summary>
    public const string DataStore_QuestMove = "questMove";
    public const string DataStore_QuestEnter = "questEnter";
    public const string DataStore_QuestCard = "questCard";

    /// <summary>
    /// Seed that Initialize writes into the questMove and questCard stores, so bindings and
    /// OnNextLevel2 find their keys before the first reply. Its empty nextId keeps OnNextLevel2
    /// from sending anything until real data arrives.
    /// </summary>
    public const string QuestMove_InitData = "{'id': '0_0_0','progress': 100,'canAdvance': true,'hasNext': true,'nextId': '','card': [null]}";

    /// <summary>
    /// 当前旅程ID（一个大关）
    /// </summary>
    private string mCurrentExploreLevel;

    /// <summary>
    /// mExploreScene is the scene last asked for through "res". mCurrentLoadScene is the scene
    /// actually loaded, so the old one can be unloaded and an unchanged scene is not reloaded.
    /// </summary>
    private string mExploreScene = string.Empty;
    private string mCurrentLoadScene = string.Empty;

    /// <summary>
    /// Controller of the loaded scene. OnSceneStart sets it, and it is cleared when a boss battle
    /// unloads the scene. MoveScene and StopAnimation skip scene work while it is null.
    /// </summary>
    private SceneController mSC;

    private UILabel mProgressLabel;
    private UINode mExpDestNode;
    private UINode mGoldDestNode;
    private UIPanel mGoldMoveNode;
    private UIPanel mExpMoveNOde;

    /// <summary>
    /// Current menu layout: 1 from SetMenu, 2 from SetMenu2, 3 from SetMenu3, and 0 after
    /// CloseMenu. ShowCurrentMenu rebuilds the menu from it.
    /// </summary>
    private int showMenu;

    private UIPanel mApPanel;
    private UIPanel mBpPanel;
    private UILabel mAPNum;
    private UILabel mBPNum;
    private UINode mDropPanel;
    private UINode mDropItemRoot;
    private UINode mDropItem1;
    private UINode mDropItem2;
    private UINode mDropItem3;

    private UINode mMessageShower;
    private UILabel mMessageText;

    /// <summary>
    /// False from the moment OnExploer2 sends a walk request until OnQuestMove handles the reply.
    /// AllCommandFinished sends FinishWalking only while it is true.
    /// </summary>
    private bool mReceiveQuestMoveMsg = true;
    /// <summary>
    /// Set when OnQuestEnter starts a boss battle for a non-zero questType, so OnContinued goes
    /// back to questmain instead of resuming exploration.
    /// </summary>
    private bool mReturnQuestMain = false;

    /// <summary>
    /// Battle id taken from the first limitedBoss entry. The boss menu and the automatic boss
    /// battle both use it.
    /// </summary>
    private int mLimitBattleId;
    /// <summary>
    /// True from the start of the automatic boss battle until the next questEnter reply carrying
    /// "res". That reply unloads the scene instead of loading one.
    /// </summary>
    private bool mBossBattleNotLoadScane;

    /// <summary>
    /// Ambient and music names from the last questEnter reply. OnSceneStart plays them, or stops
    /// that channel when the name is empty.
    /// </summary>
    private string mCurrentSceneSound = string.Empty;
    private string mCurrentSceneMusic = string.Empty;

    public override string id
    {
        get { return StateName; }
    }

    private QuestInfoPanelDataLink mInfoDataLink;

    private UINode mLeftCardNode;

    private CommonItemListDataLink mLeftItemDataLink;

    public override void Initialize()
    {
        // questEnter gets no seed, so its bindings stay empty until the first questEnter reply.
        CreateDataStoreJson(DataStore_QuestMove);
        CreateDataStoreJson(DataStore_QuestEnter);

        JToken qmInitData = JSON.ParseObject(QuestMove_InitData) as JToken;

        GetDataStore(DataStore_QuestMove).SetValue(string.Empty, qmInitData);

        CreateDataStoreJson(DataStore_QuestCard);
        GetDataStore(DataStore_QuestCard).SetValue(string.Empty, qmInitData);
    }

    public override void Dispose()
    {
        base.Dispose();
    }

    protected override void OnEnter(object data)
    {
        UIScreen screen = CreateScreen(id);
        // Makes this state the target of QuestEventMgr commands and drops commands left from an
        // earlier visit.
        QuestEventMgr.Instance.contex = this;
        QuestEventMgr.Instance.ClearCommandList();

        // The level id is kept here and sent with the walk and re-enter requests.
        mCurrentExploreLevel = data.ToString();
        // mExploreScene is empty on the first entry and after OnLeave, so this loads nothing. The
        // scene loads once a questEnter reply supplies "res".
        LoadExploerScene();

        // If the screen is not shown yet, this returns early and leaves showMenu unchanged.
        SetMenu3();

        mReceiveQuestMoveMsg = true;

        //PlayerInfo
        UINode tmpInfo = screen.GetUINode("goldNum");
        UIGeneralNodeLink.Link(tmpInfo, "playerinfo", "gold");

        tmpInfo = screen.GetUINode("infoPanel");
        mInfoDataLink = QuestInfoPanelDataLink.Link(tmpInfo, "playerinfo", string.Empty);

        UINode tmpRoot = screen.GetUINode("ql_explore_panel");
        QuestExploreDataLink exploerLink = QuestExploreDataLink.Link(tmpRoot, DataStore_QuestMove, string.Empty);

        tmpInfo = screen.GetUINode("ql_exploer_progress");
        UIGeneralNodeLink.Link(tmpInfo, DataStore_QuestEnter, "progress");

        mProgressLabel = screen.GetUINode("ql_exploer_progtext") as UILabel;

        tmpInfo = screen.GetUINode("exploer_cards_root");
        // The card list starts bound to the questEnter cards. OnQuestMove and OnShowCardFinish
        // switch it to the questMove cards, and OnQuestEnter switches it back.
        mLeftItemDataLink = CommonItemListDataLink.Link(tmpInfo, DataStore_QuestEnter, "card");
        mLeftCardNode = tmpInfo;

        mExpDestNode = screen.GetUINode("qe_exp_dest");
        mGoldDestNode = screen.GetUINode("qe_gold_dest");
        mGoldMoveNode = screen.GetUINode("qe_get_gold") as UIPanel;
        mExpMoveNOde = screen.GetUINode("qe_get_exp") as UIPanel;

        mApPanel = screen.GetUINode("qe_drop_ap") as UIPanel;
        mBpPanel = screen.GetUINode("qe_drop_bp") as UIPanel;
        mAPNum = screen.GetUINode("qe_drop_ap_label") as UILabel;
        mBPNum = screen.GetUINode("qe_drop_bp_label") as UILabel;
        mDropPanel = screen.GetUINode("qe_drop_panel");
        mDropItemRoot = screen.GetUINode("qe_drop_itemroot");
        mDropItem1 = screen.GetUINode("qe_drop_item1");
        mDropItem1.UpdateTree();
        mDropItem2 = screen.GetUINode("qe_drop_item2");
        mDropItem2.UpdateTree();
        mDropItem3 = screen.GetUINode("qe_drop_item3");
        mDropItem3.UpdateTree();

        mMessageShower = screen.GetUINode("qe_message_panel");
        mMessageText = screen.GetUINode("qe_message_text") as UILabel;

        // Taps on the AP and BP bars are handled by QuestEventMgr.
        UINode tmpNode = screen.GetUINode("APProgress");
        UIEventListener lis = UIEventListener.Get(tmpNode.gameObject);
        lis.onClick = QuestEventMgr.Instance.OnClickAp;

        tmpNode = screen.GetUINode("BPProgress");
        lis = UIEventListener.Get(tmpNode.gameObject);
        lis.onClick = QuestEventMgr.Instance.OnClickBp;

        // Must run after the gold and exp movers are looked up, since it attaches finish callbacks
        // to their UIAnimation components.
        InitAnimation();

        // Pushed on layer 10; OnLeave pops the same layer.
        PushScreen(screen, 10);
    }

    protected override void OnLeave()
    {
        // Drops pending commands, unloads the scene and pops the screen. Clearing both scene names
        // lets the next questEnter reply load its scene again.
        QuestEventMgr.Instance.ClearCommandList();

        UnloadScene(mExploreScene);
        PopScreen(10);
        CloseMenu();
        mCurrentLoadScene = string.Empty;
        mExploreScene = string.Empty;
        SoundHelper.PlayDefaultBG();
    }
    protected override void OnShow()
    {
    }

    protected override void OnPaused()
    {
        // The side menu is hidden while another state is on top; OnContinued restores it.
        GameState.DisableState("menu");
    }

    protected override void OnContinued(string prevID)
    {
        // On return from a battle, reward, dialog or level-up state, a boss battle flagged by
        // mReturnQuestMain goes straight to questmain. Otherwise a battle return finishes its
        // command and refreshes the quest, and the menu comes back once no command is pending. Any
        // other previous state just restores the menu.
        if (prevID == "Versus" || prevID == "Battle" || prevID == "levelup" || prevID == "questdialog" || prevID == "cardreward" || prevID == "PVEResult")
        {
            if (!mReturnQuestMain)
            {
                if (prevID == "Versus" || prevID == "Battle" || prevID == "PVEResult")
                {
                    // The battle was a queued command, so it is reported done before
                    // OnBattleFinished asks for questEnter again.
                    QuestEventMgr.Instance.ActionFinished();
                    OnBattleFinished();
                }

                if (!QuestEventMgr.Instance.HasCommand())
                {
                    ShowCurrentMenu();
                }
            }
            else
            {
                mReturnQuestMain = false;
                GameState.GotoState("questmain", "fromQuestExplore");
            }
        }
        else
        {
            ShowCurrentMenu();
        }

        // The gold and exp movers are hidden on every return.
        mExpMoveNOde.gameObject.SetActive(false);
        mGoldMoveNode.gameObject.SetActive(false);
    }

    public override void OnUpdate()
    {
    }

    /// <summary>
    /// Returns true for the two quest replies it handles and false for any other id.
    /// </summary>
    public override bool OnNetEvent(string id, JToken data)
    {
        switch (id)
        {
            case DataStore_QuestMove:
                return OnQuestMove(data);
            case DataStore_QuestEnter:
                return OnQuestEnter(data);
            default:
                return false;
        }
    }

    private bool OnQuestMove(JToken data)
    {
        mReceiveQuestMoveMsg = true;

        // The whole reply replaces the questMove store.
        GetDataStore(DataStore_QuestMove).SetValue(string.Empty, data);

        // 是否已经到达更改场景位置(100-已经到达，可以进入下一个场景)
        int progress = data.Value<int>("progress");
        // progress 100 shows the menu with the next-level option; any other value shows the
        // walk-only menu.
        if (progress == 100)
        {
            SetMenu();
        }
        else if (progress != 100)
        {
            SetMenu3();
        }

        int addExp = data.Value<int>("exp");
        int gold = data.Value<int>("gold");

        int myGold = PlayerInfoUtil.gold;

        //movegold move gold,update playinfo
        if (myGold - gold < 0)
        {
            gold = myGold;
            GetDataStore("playerinfo").SetValue("gold", "0");
        }
        else
        {
            GetDataStore("playerinfo").SetValue("gold", (myGold - gold).ToString());
        }

        // Queues the gold and exp reward as a command for QuestEventMgr.
        QuestEventMgr.Instance.PushCommandMoveGoldAndExp(addExp, gold);

        // Events from this reply are parsed only while the screen is shown.
        if (isShow)
        {
            JToken events = data.SelectToken("events");

            if (events != null)
            {
                QuestEventMgr.Instance.ParseAction(events, this, true);
            }
        }

        // Switches the card list to the cards in this reply.
        if (mLeftItemDataLink.dataStoreID != DataStore_QuestMove)
        {
            CommonItemListDataLink.Link(mLeftCardNode, DataStore_QuestMove, "card");
        }
        return true;
    }

    private bool OnQuestEnter(JToken data)
    {
        // A reply that arrives while this state is hidden enters the state. It uses the level
        // chosen in QuestMainState, or else the reply's id. The rest of the reply is still stored
        // below.
        if (!isShow)
        {
            if (QuestMainState.currentExploreLevel == null)
            {
                if (data.SelectToken("id") != null)
                {
                    GameState.GotoState(StateName, data.Value<string>("id"));
                }
                else
                {
                    ZENLANIX.Debug.LogError("OnQuestEnter not valid server data id is null!!");
                }
            }
            else
            {
                GameState.GotoState(StateName, QuestMainState.currentExploreLevel);
            }
        }

        GetDataStore(DataStore_QuestEnter).SetValue(string.Empty, data);

        if (data.SelectToken("costAP") != null)
        {
            // OnExploer2 compares this cost with the player's real-time AP before each walk.
            QuestMainState.mCurrentLevelCost = data.Value<int>("costAP");
        }

        //最后补给站问题
        bool haveShowed = false;
        // canAdvance false means a boss blocks the way. questType 0 offers the boss menu. Any
        // other type starts the battle at once and marks the return to questmain. haveShowed keeps
        // the progress menu below from replacing the boss menu.
        if (!data.Value<bool>("canAdvance"))
        {
            int type = data.Value<int>("questType");
            JToken limitedBoss = data.SelectToken("limitedBoss");
            if (limitedBoss != null)
            {
                // Only the first listed boss is used; without limitedBoss the previous id stays.
                mLimitBattleId = limitedBoss[0].Value<int>("battleId");
            }

            if (type == 0)
            {
                SetMenu2();
                haveShowed = true;
                mReturnQuestMain = false;
            }
            else
            {
                mReturnQuestMain = true;
                mBossBattleNotLoadScane = true;
                GameStateVersus.BattleVersusPVE(mLimitBattleId, true);
            }
        }

        string id = data.Value<string>("id");

        // An empty id keeps the current level and also skips the progress handling below.
        if (!string.IsNullOrEmpty(id))
        {
            mCurrentExploreLevel = id;
        }

        // Read as a string here, so the checks below compare with the text "100".
        string progress = data.Value<string>("progress");
       
        DataStore store = GetDataStore(DataStore_QuestMove);

        if (!string.IsNullOrEmpty(id))
        {
            //progress
            if (mProgressLabel != null)
            {
                mProgressLabel.text = progress + "%";
            }

            if (!haveShowed)
            {
                if (progress=="100")
                {
                    SetMenu();
                    haveShowed = true;
                }
                else if (progress!="100")
                {
                    SetMenu3();
                    haveShowed = true;
                }
            }

            //set current id and current progress
            store.SetValue("progress", progress);
            store.SetValue("id", id);
        }

        // hasNext and nextId overwrite questMove only when present and non-empty, so earlier
        // values survive a reply that omits them.
        string val = data.Value<string>("hasNext");
        if (!string.IsNullOrEmpty(val))
        {
            store.SetValue("hasNext", val);
        }

        val = data.Value<string>("nextId");
        if (!string.IsNullOrEmpty(val))
        {
            store.SetValue("nextId", val);
        }

        // link item
        CommonItemListDataLink.Link(mLeftCardNode, DataStore_QuestEnter, "card");

        if (data.SelectToken("res") != null)
        {
            string res = data.Value<string>("res");
            if (!string.IsNullOrEmpty(res))
            {
                mExploreScene = res;

                // Loads only when the scene changes and no boss battle is pending. A reply for the
                // same scene keeps it and its walk position.
                if (mCurrentLoadScene != mExploreScene && !mBossBattleNotLoadScane)
                {
                    LoadExploerScene();
                }

                // After the automatic boss battle, the scene is unloaded, mSC is cleared and the
                // flag is reset.
                if (mBossBattleNotLoadScane)
                {
                    UnloadScene(mCurrentLoadScene);
                    mSC = null;
                    mBossBattleNotLoadScane = false;
                }
            }
            else
            {
                ZENLANIX.Debug.LogError("Scene Enter not valid Res ");
            }
        }
        // OnSceneStart reads these names when the scene starts.
        if (data.SelectToken("QuestSoundName") != null)
        {
            mCurrentSceneSound = data.Value<string>("QuestSoundName");
        }

        if (data.SelectToken("QuestMusicName") != null)
        {
            mCurrentSceneMusic = data.Value<string>("QuestMusicName");
        }

        // Events run half a second later in a coroutine. Unlike OnQuestMove, they are parsed
        // whether or not the screen is shown.
        Coroutines.Run(ParseQuestEnterAction(data));

        return true;
    }

    private IEnumerator ParseQuestEnterAction(JToken data)
    {
        yield return new WaitForSeconds(0.5f);
        JToken events = data.SelectToken("events");
        if (events != null)
        {
            QuestEventMgr.Instance.ParseAction(events, this, true);
        }

        yield return 1;
    }

    /// <summary>
    /// Menu for a finished stretch: next level, walk, home and back. While commands are pending
    /// nothing is built, but showMenu is still set so ShowCurrentMenu can build it later. When the
    /// state is hidden or not on top the call does nothing.
    /// </summary>
    void SetMenu() 
   {
		if(isShow == false || !isMyInTop()){
			return ;
		}
		
	
        if (!QuestEventMgr.Instance.HasCommand())
        {
            GameState.DisableState("Background");
            GameState.DisableState("menu");

            GameStateMenu.MenuData MenusData = new GameStateMenu.MenuData();
            MenusData.AddMenuItem("nextlevel", "sidebar.quest.next", null, OnNextLevel2, false,true);
            MenusData.AddMenuItem("move", "sidebar.quest.go", null, OnExploer2, false);
            MenusData.AddMenuItem("home", "sidebar.quest.home", null, OnReturnHome2, false);
            MenusData.AddMenuItem("back", "sidebar.common.back", null, OnReturnClick2, false);
            MenusData.bShowBuyGems = true;
            GameState.ActiveState("menu", MenusData);
        }

        showMenu = 1;
	}

    /// <summary>
    /// Boss menu with fight, home and back, under the same guards as SetMenu.
    /// </summary>
    void SetMenu2()
   {

		if(isShow == false || !isMyInTop()){
			return ;
		}


        if (!QuestEventMgr.Instance.HasCommand())
        {
            GameState.DisableState("Background");
            GameState.DisableState("menu");

            GameStateMenu.MenuData MenusData = new GameStateMenu.MenuData();
            MenusData.AddMenuItem("battle", "sidebar.boss.battle", null, OnLimitBattle, false);
            MenusData.AddMenuItem("home", "sidebar.quest.home", null, OnReturnHome2, false);
            MenusData.AddMenuItem("back", "sidebar.common.back", null, OnReturnClick2, false);
            MenusData.bShowBuyGems = true;
            GameState.ActiveState("menu", MenusData);
        }

        showMenu = 2;
	}

    /// <summary>
    /// Walk menu without the next-level option, under the same guards as SetMenu.
    /// </summary>
    void SetMenu3()
    {
		
		if(isShow == false || !isMyInTop()){
			return ;
		}

        if (!QuestEventMgr.Instance.HasCommand())
        {
            GameState.DisableState("Background");
            GameState.DisableState("menu");

            GameStateMenu.MenuData MenusData = new GameStateMenu.MenuData();

            MenusData.AddMenuItem("move", "sidebar.quest.go", null, OnExploer2, false,true);
            MenusData.AddMenuItem("home", "sidebar.quest.home", null, OnReturnHome2, false);
            MenusData.AddMenuItem("back", "sidebar.common.back", null, OnReturnClick2, false);
            MenusData.bShowBuyGems = true;
            GameState.ActiveState("menu", MenusData);
        }

        showMenu = 3;
	}

    /// <summary>
    /// Empty menu shown while walking. It skips the pending-command check and leaves showMenu
    /// alone, so the previous layout returns afterwards.
    /// </summary>
    void SetMenu0()
    {
		if(isShow == false || !isMyInTop()){
			return ;
		}
		
		GameState.DisableState("Background");
		GameState.DisableState("menu");
		
		GameStateMenu.MenuData MenusData = new GameStateMenu.MenuData();
        MenusData.bShowBuyGems = true;
		GameState.ActiveState("menu", MenusData);
	}

    void ShowCurrentMenu()
    {
        // The background is disabled even when the guard below returns. showMenu 0 builds nothing.
        GameState.DisableState("Background");
        if (isShow == false || !isMyInTop())
        {
            return;
        }
        switch (showMenu)
        {
            case 1:
                SetMenu();
                break;
            case 2:
                SetMenu2();
                break;
            case 3:
                SetMenu3();
                break;
        }
    }

    void CloseMenu()
    {
        GameState.DisableState("menu");
        // From now on, ShowCurrentMenu does nothing until a SetMenu variant runs.
        showMenu = 0;
    }

    #region Menu Event

    private void OnExploer2(GameStateMenu.MenuDataItem obj)
    {
        // Too little real-time AP for the level cost opens the AP prompt instead of walking.
        if (PlayerInfoUtil.curRealTimeAP < QuestMainState.mCurrentLevelCost)
        {
            QuestEventMgr.Instance.ShowUseAp();
            return;
        }

        if (!string.IsNullOrEmpty(mCurrentExploreLevel))
        {
            // Offline tutorial walk: no request is sent and the move command runs locally. Each of
            // the first five walks emits its own tutorial message.
            if (GameStateFTE.IsOfflineFte)
            {
                QuestEventMgr.Instance.PushSceneMoveCommand();
                SetMenu0();
                mInfoDataLink.enabled = false;
                GameStateFTE.MoveCount++;
                switch (GameStateFTE.MoveCount)
                {
                    case 1:
                        GameStateFTE.EmitFTEMsgs(1, 70);
                        break;
                    case 2:
                        GameStateFTE.EmitFTEMsgs(1, 80);
                        break;
                    case 3:
                        GameStateFTE.EmitFTEMsgs(1, 90);
                        break;
                    case 4:
                        GameStateFTE.EmitFTEMsgs(1, 100);
                        break;
                    case 5:
                        GameStateFTE.EmitFTEMsgs(1, 110);
                        break;
                }
            }
            else
            {
                // Online walk: requests the move, starts the walk command and an empty menu, and
                // pauses the info panel binding until the exp animation re-enables it.
                Request mapMove = GetRequest(DataStore_QuestMove);
                mapMove.AddData("id", mCurrentExploreLevel);
                SendRequest(mapMove);

                QuestEventMgr.Instance.PushSceneMoveCommand();
                SetMenu0();
                mInfoDataLink.enabled = false;
                mReceiveQuestMoveMsg = false;
            }
        }
    }

    private void OnNextLevel2(GameStateMenu.MenuDataItem obj)
    {
        try
        {
            DataStore store = GetDataStore(DataStore_QuestMove);

            if (store == null)
            {
                return;
            }
            // nextId comes from questMove, falling back to questEnter when questMove holds no
            // token for it.
            JToken tId = store.GetValue("nextId") as JToken;
            string nextId;
            if (tId != null)
            {
                nextId = store.GetValue("nextId").ToString();
            }
            else
            {
                nextId = GetDataStore(DataStore_QuestEnter).GetValue("nextId").ToString();
            }

            string hasNext = store.GetValue("hasNext").ToString();
            // hasNext is compared as lowercased text, so a JSON true and a string "true" both
            // pass. With an empty nextId nothing is sent.
            if (hasNext.ToLower() == "true" && !string.IsNullOrEmpty(nextId))
            {
                Request questEnterRequest = GetRequest(DataStore_QuestEnter);
                questEnterRequest.AddData("id", nextId);
                SendRequest(questEnterRequest);
            }
        }
        catch (Exception e)
        {
            ZENLANIX.Debug.LogError("next stage exception message is " + e.Message + " stack is " + e.StackTrace);
        }
    }

    private void OnReturnHome2(GameStateMenu.MenuDataItem obj)
    {
        // Stops the walk before leaving for the home screen.
        StopAnimation();
        GameState.GotoState("chrome");
    }

    private void OnReturnClick2(GameStateMenu.MenuDataItem obj)
    {
        // Stops the walk before going back to the quest list.
        StopAnimation();
        GameState.GotoState("questmain", "fromQuestExplore");
    }

    private void OnLimitBattle(GameStateMenu.MenuDataItem obj)
    {
        // The boss message shows first; the battle starts when it ends.
        OpenBattle(mLimitBattleId);
    }

    #endregion

    #region Load Quest Scene
    /// <summary>
    /// Walk position from 0 to 4. Each walk plays one fifth of the walking animation, from
    /// mCurrentPos times mStep to one mStep further.
    /// </summary>
    private int mCurrentPos;
    private float mStep = 0.2f;

    private void LoadExploerScene()
    {
        if (!string.IsNullOrEmpty(mExploreScene))
        {
            // Resets the walk before swapping scenes and unloads the old scene first.
            // mCurrentLoadScene is set at once, though the load itself runs in a coroutine.
            StopAnimation();
            if (!string.IsNullOrEmpty(mCurrentLoadScene))
            {
                UnloadScene(mCurrentLoadScene);
            }
            Coroutines.Run(LoadScene(mExploreScene, OnSceneStart));
            mCurrentLoadScene = mExploreScene;
		}
	}

    private void OnSceneStart(SceneController sc)
    {
        mSC = sc;
        if (!string.IsNullOrEmpty(mCurrentSceneSound))
        {
            SoundHelper.PlayAMB(mCurrentSceneSound);
        }
        else
        {
            SoundHelper.StopAMB();
        }

        if (!string.IsNullOrEmpty(mCurrentSceneMusic))
        {
            SoundHelper.PlayBG(mCurrentSceneMusic);
        }
        else
        {
            SoundHelper.StopBG();
        }
    }

    private void StopAnimation()
    {
        if (mSC != null)
        {
            mSC.RemoveAnimation("walking");
            Coroutines.Stop(mSC.PlayAnimation("walking", GetCurrentAnimationPos(), null, GetAnimationEndPos()));
            Coroutines.Stop(PlayerGachaAnim(mSC));
        }
        // The next walk starts again from the beginning of the animation.
        mCurrentPos = 0;
    }

    private void PlayAnimation()
    {
        Coroutines.Run(PlayerGachaAnim(mSC));
    }

    private float GetCurrentAnimationPos()
    {
        // Example: mCurrentPos 3 gives 0.6 here, and GetAnimationEndPos gives 0.8.
        return mCurrentPos * mStep;
    }

    private float GetAnimationEndPos()
    {
        return mCurrentPos * mStep + mStep;
    }

    /// <summary>
    /// Reports ActionFinished only after the walking segment has played, so QuestEventMgr can go on
    /// to its next command.
    /// </summary>
    private IEnumerator PlayerGachaAnim(SceneController sc)
    {
        SoundHelper.PlaySFX("SFX/Quest/Explore");
        yield return Coroutines.Run(sc.PlayAnimation("walking", GetCurrentAnimationPos(), null, GetAnimationEndPos()));
        QuestEventMgr.Instance.ActionFinished();
    }

    /// <summary>
    /// When their animations end, the gold and exp movers report through the handlers set here.
    /// </summary>
    private void InitAnimation()
    {
        if (mGoldMoveNode != null)
        {
            UIAnimation uia = mGoldMoveNode.GetComponent<UIAnimation>();
            if (uia != null)
            {
                uia.finishFunction = OnGoldMoveAniFinish;
            }
        }

        if (mExpMoveNOde != null)
        {
            UIAnimation uia = mExpMoveNOde.GetComponent<UIAnimation>();
            if (uia != null)
            {
                uia.finishFunction = OnExpMoveAniFinish;
            }
        }
    }

    #endregion

    #region Gold Exp Drop
    private int mGetExp;
    private int mGetGold;

    /// <summary>
    /// With OnExpMoveAniFinish, reports a single ActionFinished for a reward with both amounts:
    /// whichever animation ends last sees the other amount already zero. Example: exp 30 and gold
    /// 50. Exp ends first and clears mGetExp, then the gold end reports. The gold removed in
    /// OnQuestMove is added back here.
    /// </summary>
    private void OnGoldMoveAniFinish()
    {
        mGoldMoveNode.gameObject.SetActive(false);

        if (mGetGold > 0)
        {
            if (mGetExp == 0)
            {
                QuestEventMgr.Instance.ActionFinished();
            }
            int curGold = PlayerInfoUtil.gold;

            GetDataStore("playerinfo").SetValue("gold", (mGetGold + curGold).ToString());
            mGetGold = 0;
            // sound;
            SoundHelper.PlaySFX("SFX/Quest/Collect/Gold");
        }
    }

    /// <summary>
    /// Re-enables the info panel binding that was switched off when the walk began.
    /// </summary>
    private void OnExpMoveAniFinish()
    {
        mExpMoveNOde.gameObject.SetActive(false);
        
        if (mGetExp > 0)
        {
            if (mGetGold == 0)
            {
                QuestEventMgr.Instance.ActionFinished();
            }

            //update player info.
            int curExp = PlayerInfoUtil.exp;
            
            mInfoDataLink.enabled = true;

            mGetExp = 0;
            // sound;
           
            SoundHelper.PlaySFX("SFX/Quest/Collect/Experience");
        }
    }

    /// <summary>
    /// Without the mover node, the step is reported finished at once, so the command still ends.
    /// </summary>
    private void StartMoveGold(int goldnum)
    {
        if (mGoldMoveNode != null)
        {
            UILabel tmpNode = mGoldMoveNode.GetUINode("gold_labels") as UILabel;
            if (tmpNode != null){
                tmpNode.text = "+" + goldnum.ToString();
            }
            mGoldMoveNode.gameObject.SetActive(true);
            UIAnimation uia = mGoldMoveNode.GetComponent<UIAnimation>();
            if (uia != null)
            {
                uia.Play();
            }
        }
        else
        {
            QuestEventMgr.Instance.ActionFinished();
        }
    }

    private void StartMoveExp(int expnum)
    {
        if (mExpMoveNOde != null)
        {
            UILabel tmpNode = mExpMoveNOde.GetUINode("exp_labels") as UILabel;
            if (tmpNode != null)
            {
                tmpNode.text = "+" + expnum.ToString();
            }

            mExpMoveNOde.gameObject.SetActive(true);
            UIAnimation uia = mExpMoveNOde.GetComponent<UIAnimation>();
            if (uia != null)
            {
                uia.Play();
            }

        }
        else
        {
            QuestEventMgr.Instance.ActionFinished();
        }
    }
    #endregion

    #region Command Functions
    /// <summary>
    /// Both amounts are stored before either animation starts, because the finish handlers read
    /// them to decide which one reports. With both zero no animation starts, so nothing is reported
    /// from here.
    /// </summary>
    public void MoveGoldExp(int exp, int gold)
    {
        mGetGold = gold;
        mGetExp = exp;

        if (exp > 0)
        {
            StartMoveExp(exp);
            SoundHelper.PlaySFX("SFX/Quest/Appear/Experience");
        }

        if (gold > 0)
        {
            StartMoveGold(gold);
            SoundHelper.PlaySFX("SFX/Quest/Appear/Gold");
        }
    }

    /// <summary>
    /// Advances first, then plays. From 0, the first walk plays 0.2 to 0.4, and the fifth wraps to
    /// 0 and plays 0 to 0.2. Without a scene the step is reported at once.
    /// </summary>
    public void MoveScene()
    {
        if (mSC != null)
        {
            mCurrentPos++;
            if (mCurrentPos >= 5)
            {
                mCurrentPos = 0;
            }
            PlayAnimation();
        }
        else
        {
            QuestEventMgr.Instance.ActionFinished();
        }
    }

    public void OpenCardState(string path)
    {
        // Pushes the card reward state; OnContinued handles the return.
        PushState("cardreward", path);
    }

    public void OnShowCardFinish()
    {

        // Switches the card list to the questMove cards after the reward is shown.
        if (mLeftItemDataLink != null && mLeftItemDataLink.dataStoreID != DataStore_QuestMove)
        {
            CommonItemListDataLink.Link(mLeftCardNode, DataStore_QuestMove, "card");
        }
    }

    public void OpenDialog(string content)
    {
        PushState("questdialog", content);
    }

    /// <summary>
    /// Keeps only positive amounts; zero or a negative value leaves the previous value.
    /// </summary>
    public void RestResInfo(int apnum, int bpnum)
    {
        if (apnum > 0)
        {
            mGetAp = apnum;
        }

        if (bpnum > 0)
        {
            mGetBp = bpnum;
        }
    }

    private int mGetAp;
    private int mGetBp;
    /// <summary>
    /// Each positive amount plays its own animation, and its end reports ActionFinished, so AP and
    /// BP together report twice. With both zero, only the drop panel is hidden and nothing is
    /// reported.
    /// </summary>
    public void ShowRes(int apnum, int bpnum)
    {
        if (apnum > 0 || bpnum > 0)
        {
            if (mDropPanel != null)
            {
                mDropPanel.gameObject.SetActive(true);
            }

            if (mApPanel != null)
            {
                if (apnum > 0)
                {
                    mApPanel.gameObject.SetActive(true);
                    UIAnimation uia = mApPanel.GetComponent<UIAnimation>();
                    if (uia != null)
                    {
                        uia.Play();
                        uia.finishFunction = OnApFinish;
                    }
                    mAPNum.text = "+ " + apnum.ToString();
                    SoundHelper.PlaySFX("SFX/Quest/Appear/Stamina");
                }
                else
                {
                    mApPanel.gameObject.SetActive(false);
                }
            }


            if (mBpPanel != null)
            {
                if (bpnum > 0)
                {
                    mBpPanel.gameObject.SetActive(true);
                    UIAnimation uia = mBpPanel.GetComponent<UIAnimation>();
                    if (uia != null)
                    {
                        uia.Play();
                        uia.finishFunction = OnBpFinish;
                    }
                    mBPNum.text = "+ " + bpnum.ToString();
                    SoundHelper.PlaySFX("SFX/Quest/Appear/Mana");
                }
                else
                {
                    mBpPanel.gameObject.SetActive(false);
                }
            }

        }
        else
        {
            if (mDropPanel != null)
            {
                mDropPanel.gameObject.SetActive(false);
            }
        }

    }

    private void OnApFinish()
    {
        mApPanel.gameObject.SetActive(false);
        QuestEventMgr.Instance.ActionFinished();
        SoundHelper.PlaySFX("SFX/Quest/Collect/Stamina");
    }

    private void OnBpFinish()
    {
        mBpPanel.gameObject.SetActive(false);
        QuestEventMgr.Instance.ActionFinished();
        SoundHelper.PlaySFX("SFX/Quest/Collect/Mana");
    }

    private int allDropItems;

    public void ShowDropItems(string item1, string item2, string item3)
    {
        try
        {
            allDropItems = 0;

            // allDropItems counts only items whose animation started. Each finish subtracts one,
            // and the finish that reaches zero reports. Example: item1 and item3 set gives 2; the
            // first end leaves 1, and the second reaches 0 and reports.
            if (!string.IsNullOrEmpty(item1) || !string.IsNullOrEmpty(item2) || !string.IsNullOrEmpty(item3))
            {
                mDropPanel.gameObject.SetActive(true);
            }

            if (!string.IsNullOrEmpty(item1))
            {
                mDropItem1.parent.gameObject.SetActive(true);
                mDropItem1.gameObject.SetActive(true);

                //tmp link item
                CommonItemDataLink.Link(mDropItem1, DataStore_QuestMove, item1);

                UIAnimation uia = mDropItem1.parent.GetComponent<UIAnimation>();
                if (uia != null)
                {
                    uia.enabled = true;
                    uia.Play();
                    uia.finishFunction = OnItemAniFinish1;
                    allDropItems++;
                }

            }
            else
            {
                mDropItem1.parent.gameObject.SetActive(false);
            }

            if (!string.IsNullOrEmpty(item2))
            {
                mDropItem2.parent.gameObject.SetActive(true);
                mDropItem2.gameObject.SetActive(true);

                //tmp link item
                CommonItemDataLink.Link(mDropItem2, DataStore_QuestMove, item2);

                UIAnimation uia = mDropItem2.parent.GetComponent<UIAnimation>();
                if (uia != null)
                {
                    uia.enabled = true;
                    uia.Play();
                    uia.finishFunction = OnItemAniFinish2;
                    allDropItems++;
                }

            }
            else
            {
                mDropItem2.parent.gameObject.SetActive(false);
            }

            if (!string.IsNullOrEmpty(item3))
            {
                mDropItem3.parent.gameObject.SetActive(true);
                mDropItem3.gameObject.SetActive(true);

                //tmp link item
                CommonItemDataLink.Link(mDropItem3, DataStore_QuestMove, item3);

                UIAnimation uia = mDropItem3.parent.GetComponent<UIAnimation>();
                if (uia != null)
                {
                    uia.enabled = true;
                    uia.Play();
                    uia.finishFunction = OnItemAniFinish3;
                    allDropItems++;
                }

            }
            else
            {
                mDropItem3.parent.gameObject.SetActive(false);
            }
        }
        catch (Exception e)
        {
            // A failure still reports the step finished, so the command sequence goes on.
            QuestEventMgr.Instance.ActionFinished();
            ZENLANIX.Debug.LogError("ShowDropItems Error Stack is " + e.StackTrace);
        }
    }

    private void OnItemAniFinish1()
    {
        --allDropItems;
        mDropItem1.gameObject.SetActive(false);
        if (allDropItems <= 0)
        {
            QuestEventMgr.Instance.ActionFinished();
        }
    }

    private void OnItemAniFinish2()
    {
        --allDropItems;
        mDropItem2.gameObject.SetActive(false);

        if (allDropItems <= 0)
        {
            QuestEventMgr.Instance.ActionFinished();
        }
    }

    private void OnItemAniFinish3()
    {
        --allDropItems;
        mDropItem3.gameObject.SetActive(false);

        if (allDropItems <= 0)
        {
            QuestEventMgr.Instance.ActionFinished();
        }
    }

    /// <summary>
    /// Boss warning: plays the tween, the warning sound and battle idle music, and hides the menu.
    /// OnMessageFinish runs when the tween ends.
    /// </summary>
    private void ShowMessage(bool show, string key)
    {
        if (show)
        {
            mMessageShower.gameObject.SetActive(true);
            UITweenScale uts = mMessageShower.GetComponent<UITweenScale>();
            uts.Play();
            mMessageText.text = StringUtil.GetString(key);
            uts.finishedFunction = OnMessageFinish;
            SoundHelper.PlaySFX("SFX/Quest/BossAppear");
            SoundHelper.PlayBG("MUS/Battle/Idle");
            GameState.DisableState("menu");
        }
        else
        {
            mMessageShower.gameObject.SetActive(false);
        }
    }

    private int mBattleId;
    public void OpenBattle(int battleId)
    {
        mBattleId = battleId;
        ShowMessage(true, "quest.boss.appear");
    }

    public void OnMessageFinish()
    {
        mMessageShower.gameObject.SetActive(false);
        // Starts the PVE battle for the id saved by OpenBattle. On return, OnContinued sees a
        // battle state and asks for the quest again.
        GameStateVersus.BattleVersusPVE(mBattleId, false);
    }

    public void ApplyPoint()
    {
        GameState.PushState("playeraddpoint");
    }

    public void LevelUp()
    {
        GameState.PushState("levelup");
    }

    public void AllCommandFinished()
    {
        // Both branches restore the menu. The tutorial FinishWalking event is sent only once the
        // walk reply has arrived.
        if (mReceiveQuestMoveMsg)
        {
            ShowCurrentMenu();
            SendEvent("FTE_Event_Msg", "FinishWalking");
        }
        else
        {
            ShowCurrentMenu();
        }
    }

    private void OnBattleFinished()
    {
        // Re-enables and syncs the info panel. Outside the tutorial it then asks for questEnter
        // again, so OnQuestEnter refreshes progress and menu.
        if (mInfoDataLink != null)
        {
            if (!mInfoDataLink.enabled)
            {
                mInfoDataLink.enabled = true;
            }
            mInfoDataLink.Sync();
        }

        if (GameStateFTE.IsInFte)
        {
            return;
        }

        if (!string.IsNullOrEmpty(mCurrentExploreLevel))
        {
            Request questRequest = GetRequest(DataStore_QuestEnter);
            questRequest.AddData("id", mCurrentExploreLevel);
            SendRequest(questRequest);
        }
    }

    public void CopyQuestMove()
    {
        // Snapshots the questMove store into questmove_bak; nothing is copied while questMove
        // holds no JSON token.
        var questMoveValue = GetDataStore(DataStore_QuestMove).GetValue(string.Empty) as JToken;
        if (questMoveValue != null)
        {
            GetDataStore("questmove_bak").SetValue(string.Empty, questMoveValue);
        }
    }

    #endregion
}
