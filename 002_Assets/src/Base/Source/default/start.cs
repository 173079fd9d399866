/*
 * Starts the game when its Unity component starts. It builds a facade config from a server address
 * and four JSON assets, initializes the facade, stores a string table in the data store and
 * registers the UI states. It then starts sound, the default OTA core and the shared managers. A
 * coroutine waits until two file managers report their built-in content loaded, then mounts a
 * fixed list of bundles, and its completion callback moves to the "selectserver" state. The facade
 * must be initialized before its data store, state manager or game object are touched.
 */
using UnityEngine;
using ZENLANIX;
using ZENLANIX.Scene;
using ZENLANIX.UI;
using ZENLANIX.Net;
using FC.DS;
using ZENLANIX.State;
using System.Collections;
using System.Collections.Generic;

public class start : MonoBehaviour
{
    /// <summary>
    /// Unity calls Start once, before the component's first Update. The steps run in a fixed order
    /// because later ones read what earlier ones set up.
    /// </summary>
    void Start()
    {
        //facade config
        FacadeConfig config = new FacadeConfig ();
		config.serverUrl = "http://dev.game.example/cardserver/public/";

		// The same TextAsset variable is reused for each load. Each asset's full text is parsed
		// into the matching typed section of the config.
		TextAsset txt = Assets.Load<TextAsset>("config/NetEvent");
        config.netConfig = JSON.ParseObject<NetEventsConfig>(txt.text);

        txt = Assets.Load<TextAsset>("config/DataStore");
        config.dsConfig = JSON.ParseObject<DataStoreConfig>(txt.text);

        txt = Assets.Load<TextAsset>("config/UIConfig");
        config.uiConfig = JSON.ParseObject<UIConfig>(txt.text);

        txt = Assets.Load<TextAsset>("config/SceneConfig");
        config.sceneConfig = JSON.ParseObject<SceneConfig>(txt.text);

        // Runs only after all four config sections are filled. It must come before the data store
        // write below, which goes through the initialized facade.
        Facade.Instance.Initialize(config);

        txt = Assets.Load<TextAsset>("config/DS_string");

        // The whole text of DS_string is stored as one string value under the key "string", with
        // an empty string as the second argument.
        Facade.Instance.dataStoreManager.SetValue<string>("string", string.Empty, txt.text);

        // States are registered before the coroutine or ShowLoading switch to any state by name
        // ("loading", "selectserver").
        RegisterUIState();
        // The coroutine's first step only yields null. Its reads of CoreOTA.fileMgr therefore
        // start on a later step, after the OTA init below has run.
        Coroutines.Run(StartAsycProcess());
        // SoundHelper gets this component before the looping loading music is played.
        SoundHelper.Init(this);
        SoundHelper.PlayBG("MUS/Loading", true, 1);

		// -----> Init ota core
		// fileMgrKey: "default"
		RENNOTO.CoreOTA.GetInstance("default").Init(30);
		RENNOTO.CoreOTA.fileMgr.DEBUG_FORCE_USE_BUILDIN = false;

		//通用Mgr初始化
		AppMgr.Init();
		ValnoVia.KPush.PushMgr.init();

        // In debug builds the loading state is not activated here. The coroutine still ends by
        // going to "selectserver".
        if( ValnoVia.SSBuild.isDebug == false ){
            ShowLoading();
        }
    }

    /// <summary>
    /// Each state is registered in a fixed order, and the trailing numbers record its position, 0
    /// through 75. Appending new states after the guild group keeps every earlier number valid.
    /// </summary>
    private void RegisterUIState()
    {
        Facade.Instance.stateManager.Register(new GameStateMenu()); //0
        Facade.Instance.stateManager.Register(new GameStateBackground()); //1
        Facade.Instance.stateManager.Register(new GameStateLoading()); //2
        Facade.Instance.stateManager.Register(new GameStateConnecting()); //3
        Facade.Instance.stateManager.Register(new GameStateLogin()); //4
        Facade.Instance.stateManager.Register(new GameStateCardProfile());//5
        Facade.Instance.stateManager.Register(new GameStateSummon()); //6
        Facade.Instance.stateManager.Register(new GameStateSummonResult()); //7
        Facade.Instance.stateManager.Register(new GameStateSummonAnimation()); //8
        Facade.Instance.stateManager.Register(new QuestMainState()); //9
        Facade.Instance.stateManager.Register(new QuestExplore()); //10
        Facade.Instance.stateManager.Register(new CardRewardState()); //11
        Facade.Instance.stateManager.Register(new QuestDialogState()); //12
        Facade.Instance.stateManager.Register(new PointApplyState()); //13
        Facade.Instance.stateManager.Register(new BossListState()); //14
        Facade.Instance.stateManager.Register(new PaymentState()); //15
        Facade.Instance.stateManager.Register(new GameInventoryState()); //16
        Facade.Instance.stateManager.Register(new GameStateLevelup()); //17
        Facade.Instance.stateManager.Register(new GameStateAchievement()); //18
        Facade.Instance.stateManager.Register(new GameStateGameCenterDialog()); //19
        Facade.Instance.stateManager.Register(new GameStateSelectServer()); //20
        Facade.Instance.stateManager.Register(new GameStateChrome()); //21
        Facade.Instance.stateManager.Register(new GameStateShop());//22
        Facade.Instance.stateManager.Register(new GameStatePlayerInfo());//23
        Facade.Instance.stateManager.Register(new GameStateConfirmDialoge());//24
        Facade.Instance.stateManager.Register(new GameStateUserItemPrompt());//25
        Facade.Instance.stateManager.Register(new GameStateSellCard());//26
        Facade.Instance.stateManager.Register(new GameStateEvolveCard());//27
        Facade.Instance.stateManager.Register(new GameStateEnhanceCard());//28
        Facade.Instance.stateManager.Register(new GameStateEnhanceAnimation());//29
        Facade.Instance.stateManager.Register(new GameStateEnhanceResult());//30
        Facade.Instance.stateManager.Register(new GameStateEvolveResult());//31
        Facade.Instance.stateManager.Register(new GameStateEvolveAnimation());//32
        Facade.Instance.stateManager.Register(new GameStateUICursor());//33
        Facade.Instance.stateManager.Register(new GameStateParty());//34
        Facade.Instance.stateManager.Register(new GameStateEditParty());//35
        Facade.Instance.stateManager.Register(new GameStateSaveParty());//36
        Facade.Instance.stateManager.Register(new GameStateComboInfo());//37
        Facade.Instance.stateManager.Register(new GameStateTeamBonus());//38
        Facade.Instance.stateManager.Register(new GameStateRate());//39
        Facade.Instance.stateManager.Register(new GameStateBattle());//40
        Facade.Instance.stateManager.Register(new GameStateVersus());//41
        Facade.Instance.stateManager.Register(new GameStatePVPResult());//42
        Facade.Instance.stateManager.Register(new GameStatePVEResult());//43
        Facade.Instance.stateManager.Register(new GameStateArenaLobby());//44
        Facade.Instance.stateManager.Register(new GameStateSmallArena());//45
        Facade.Instance.stateManager.Register(new GameStatePVPRewardDialog());//46
        Facade.Instance.stateManager.Register(new GameStatePVPRankingDialog());//47
        Facade.Instance.stateManager.Register(new GameStateSmallArenaRefresh());//48
        Facade.Instance.stateManager.Register(new GameStateSettings());//49
        Facade.Instance.stateManager.Register(new GameStatePrivetorID());//50
        Facade.Instance.stateManager.Register(new GameStatePrivetorIDSignUp());//51
        Facade.Instance.stateManager.Register(new GameStateLanguage());//52
        Facade.Instance.stateManager.Register(new GameStateLoginReward());//53
        Facade.Instance.stateManager.Register(new GameStateLoginRewardDetail());//54
        Facade.Instance.stateManager.Register(new GameStateHelp());//55
        Facade.Instance.stateManager.Register(new GameStateMail());//56
        Facade.Instance.stateManager.Register(new GameStateNewMessage());//57
        Facade.Instance.stateManager.Register(new GameStateMessageInfo());//58
        Facade.Instance.stateManager.Register(new GameStateSentInfo());//59
        Facade.Instance.stateManager.Register(new GameStateMailAttachments());//60
        Facade.Instance.stateManager.Register(new GameStateFTE());//61
        Facade.Instance.stateManager.Register(new GameStateStoryBoard());//62
        Facade.Instance.stateManager.Register(new GameStateFaction());//63
        Facade.Instance.stateManager.Register(new GameStateCardDesc());//64
        Facade.Instance.stateManager.Register(new GameStateChatDialoge());//65
        Facade.Instance.stateManager.Register(new GameStateBeginnerOffer());//66
        Facade.Instance.stateManager.Register(new GameStateWBPlay());//67
        Facade.Instance.stateManager.Register(new GameStateWBPlayJoinSign());//68
        Facade.Instance.stateManager.Register(new GameStateCountryList());//69
        Facade.Instance.stateManager.Register(new GameStateDatePicker());//70
		//----Guild
		Facade.Instance.stateManager.Register(new GameStateGuildGate());//71
		Facade.Instance.stateManager.Register(new GameStateGuildCreate());//72
		Facade.Instance.stateManager.Register(new GameStateGuildJoin());//73
		Facade.Instance.stateManager.Register(new GameStateGuildMain());//74
		Facade.Instance.stateManager.Register(new GameStateGuildEditCrest());//75
		

        // These run after all states are registered: a DebugKey component is added to the facade
        // object and the escape manager is created.
        Facade.Instance.gameObject.AddComponent<DebugKey>();
        EscapeResponseManager.CreateInstance();

        // In NGUI, genericEventHandler receives a copy of every UI event, so the facade object
        // sees all of them.
        UICamera.genericEventHandler = Facade.Instance.gameObject;

        ThirdLoginMgr.Instance.Intialize();
    }

    /// <summary>
    /// Clears the loading state's static values and activates it by name. It then sets the starting
    /// progress to 0.2 and the smoothing to 3.
    /// </summary>
    private void ShowLoading()
    {
        GameStateLoading.Reset();
        GameState.ActiveState("loading", null);
        GameStateLoading.progress = 0.2f;
        GameStateLoading.smooth = 3f;
    }

    /// <summary>
    /// Waits for built-in content, mounts the bundles, and only in the mount callback leaves for
    /// server selection.
    /// </summary>
    private IEnumerator StartAsycProcess()
    {
        yield return null;
        // The "bundle" file manager and the default OTA file manager must both report their
        // built-in content loaded. The loop yields once per step and has no timeout, so it waits
        // for as long as either flag stays false.
        RENNOTO.KFileMgr fm = RENNOTO.KFileMgr.GetInstance("bundle");
        while (!fm.buildInContentLoaded || !RENNOTO.CoreOTA.fileMgr.buildInContentLoaded) {
            yield return 1;
        }
        Bundles.SetConfig(null, false);
        // Mounts sixteen named bundles in one call. The callback receives a list of strings that
        // it does not use, and switches to "selectserver", passing false as the third argument.
        Bundles.MountList(new string[] { "Buff",
                                         "TeamBuff",
                                         "Card",
                                         "Chrome",
                                         "Combo",
                                         "Common",
                                         "FTE",
                                         "Font",
                                         "Item",
                                         "Party",
                                         "Quest",
                                         "Upgrade",
                                         "effect",
                                         "Arena",
                                         "Summon",
                                         "UI"},
                        (List<string> x) =>
                        {
                            //go login server state
                            Facade.Instance.stateManager.GotoState("selectserver", null, false);
                        });

        yield return null;
    }
}
