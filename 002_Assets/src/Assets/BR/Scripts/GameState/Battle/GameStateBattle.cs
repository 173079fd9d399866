/*
 * Runs one battle from request to result. Static helpers send the battle request, OnNetEvent
 * catches the event with the matching id and enters this state with its JSON, and OnEnter stores
 * that JSON in the battle data store, opens the combat screen and loads the battle scene. Once the
 * scene starts, a BattleController plays the fight under the "Combat" coroutine tag and reports
 * skill casts, focus changes and refreshes back through event callbacks. When the fight ends or
 * the player presses skip, a victory or defeat popup shows for two seconds, then control moves to
 * the PVP or PVE result state or pops back. The result states read the same store after this state
 * leaves, and OnLeave does not clear it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ZENLANIX;
using FC.DS;
using ZENLANIX.Net;
using ZENLANIX.Scene;
using ZENLANIX.State;
using ZENLANIX.UI;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class GameStateBattle : GameState
{
    public const string StateName = "Battle";
    /// <summary>
    /// Key of the JSON data store that GameStatePVEResult and GameStatePVPResult also read, so they
    /// see the reply of the battle that just ended.
    /// </summary>
    public const string DataStore_Battle = "DataStore_Battle";


    private UIScreen combatScreen_ = null;  
    /// <summary>
    /// One entry per squad number 1 to 3 in order, null where the squad is empty, so OnFocusTeam
    /// can map list position i to "squad_" + (i+1); for a normal boss the rival list holds a single
    /// entry.
    /// </summary>
    private List<UIDataLinkTeam> selfTeam_ = new List<UIDataLinkTeam>();
    private List<UIDataLinkTeam> rivalTeam_ = new List<UIDataLinkTeam>();

    /// <summary>
    /// Set by OnNetEvent before entering this state; OnSkipCoroutine uses it to choose the PVP
    /// result state.
    /// </summary>
    bool isArenaBattle = false;

    /// <summary>
    /// Guards OnSkip so the result popup and the transition run once per battle, whether the skip
    /// button or the end of PlayBattle triggers it.
    /// </summary>
    bool isCallSkil = false;

    /// <summary>
    /// Set just before moving to a result state so OnLeave leaves the music alone; the result
    /// states restore the saved music themselves when they leave.
    /// </summary>
    bool showingResults = false;

    /// <summary>
    /// The skill panel nodes are looked up in LinkUITeamInfo, so PlaySkillDesc only works after
    /// OnEnter has run.
    /// </summary>
    UINode skillPanel = null;

    UITweenScale skillPanelTween = null;

    UINode skillName = null;

    UINode skillDesc = null;

    UIVehicle skillEffect = null;
    public override string id 
    {
        get { return StateName; }
    }

    public override void Initialize()
    {
        // Created once; OnEnter writes each battle's reply into it.
        CreateDataStoreJson(DataStore_Battle); 
    }


    public static void BattleFTE()
    {
        // Only sends the request; the state is entered later, when OnNetEvent receives an event
        // with the same id.
        Request req = GetRequest("FTEBattle");
        SendRequest(req);
    }


    public static void BattlePVE(int battleID)
    {
        // In offline tutorial mode no request is sent, and the tutorial messages are emitted
        // locally instead.
        if (GameStateFTE.IsOfflineFte)
        {
            GameStateFTE.EmitFTEMsgs(1, 120);
        }
        else
        {
            Request req = GetRequest("bossBattle");
            req.AddData("battleId", battleID);
            SendRequest(req);
        }
    }

    public static void BattlePVP(string opponentPlayerID, string bigArenaID, string childArenaID)
    {
        // Its reply is handled under the same "arenaBattle" id in OnNetEvent, which marks the
        // battle as an arena battle.
        Request req = GetRequest("arenaBattle");
        req.AddData("player", opponentPlayerID);
        req.AddData("bigArena", bigArenaID);
        req.AddData("childArena", childArenaID);
        SendRequest(req);
    }

    protected override void OnEnter(object data)
    {
        // The current music is saved first so that OnLeave, or a result state, can bring it back
        // with PlaySavedBG.
        SoundHelper.SaveCurrentBG();
        SoundHelper.PlayBG("MUS/Battle/Main", true);
        // The reply must be stored before LinkUITeamInfo below, which reads it back with the same
        // empty key.
        GetDataStore(DataStore_Battle).SetValue(string.Empty, data);       
        // Scene loading runs as a coroutine and OnSceneStart starts the fight from its callback,
        // so the screen and team links set up below are ready first.
        Coroutines.Run(LoadScene(GameStateVersus.battleSceneName, OnSceneStart));
        combatScreen_ = CreateScreen("combat");
        PushScreen(combatScreen_, UILayer.BattleUI);
        UINode skip = combatScreen_.GetUINode("ID_Skip");
        UIEventListener.Get(skip.gameObject).onClick = OnSkip;
        // Reset for each battle so OnSkip can fire again for this fight.
        isCallSkil = false;
        showingResults = false;
        LinkUITeamInfo();
    }

    protected override void OnShow()
    {
        // Hides the menu and background states so only the combat UI shows.
        SetMenuAndBackground();
    }


    /// <summary>
    /// Handles the controller's "EventCastSkill" event. With open set, it fills the panel with the
    /// skill's localized name and description and plays the tween forward; if the skill has a VFX
    /// name with a matching effect, it spawns a copy into the skillEffect holder. With open
    /// cleared, it plays the tween backward and hides the holder. A missing effect only logs an
    /// error, and the text panel still opens.
    /// </summary>
    private void PlaySkillDesc(JObject skill,bool open)
    {
        if(open)
        {
            // The skill id keys both the localization strings ("skill.name." and "skill.desc."
            // plus id) and the skill table lookup.
            string skillId = skill["triggerSkillId"].ToString();
            skillName.SetData(StringUtil.GetString("skill.name." +  skillId));
            skillDesc.SetData(StringUtil.GetString("skill.desc." + skillId));
            skillPanelTween.Play(true);

            SkillVO skillVO = GDSUtil.getSkill(skillId);
            if(skillVO != null)
            {
                string vfx = skillVO.VFX;
                if(!string.IsNullOrEmpty(vfx))
                {
                    GameObject eff = BattleController.effectSet.GetEffect(vfx);
                    if (eff != null)
                    {
                        // A fresh instance is made for each cast and handed to the holder, so the
                        // prefab in the effect set is never shown directly.
                        var effect = UnityEngine.Object.Instantiate(eff) as GameObject;
                        Assets.FixupEditorMaterials(effect);
                        skillEffect.gameObject.SetActive(true);
                        skillEffect.instance = effect;
                    }
                    else
                    {
                        ZENLANIX.Debug.LogError("can not find effect vfx " + vfx);
                    }
                }
            }

           
           
        }
        else
        {
            skillPanelTween.Play(false);
            skillEffect.gameObject.SetActive(false);
        }
    }
   

    /// <summary>
    /// Handles "EventFocus": it activates only the team whose side and squad id match and
    /// deactivates every other team on both sides. For example, side "rival" with teamID "squad_2"
    /// activates rivalTeam_[1] only. Null slots for empty squads are skipped.
    /// </summary>
    private void OnFocusTeam(string side, string teamID) 
    {

        // self
        for (int i = 0; i < selfTeam_.Count; ++i) 
        {
            if (selfTeam_[i] == null)
                continue;
            selfTeam_[i].SetActive(side == "self" && teamID == "squad_" + (i+1));
        }

        // rival
        for (int i = 0; i < rivalTeam_.Count; ++i)
        {
            if (rivalTeam_[i] == null)
                continue;

            rivalTeam_[i].SetActive(side == "rival" && teamID == "squad_" + (i + 1));
        }
    }

    /// <summary>
    /// Binds the left (self) and right (rival) team widgets to squads in the battle JSON and looks
    /// up the skill panel nodes. Non-empty squads are packed into the last UI slots, and the unused
    /// leading slots are hidden.
    /// </summary>
    private void LinkUITeamInfo()
    {
        JObject battle = GetDataStore(DataStore_Battle).GetValue(string.Empty) as JObject;

        selfTeam_.Clear();
        rivalTeam_.Clear();

        int[] teamCounts = new int[3];
        // Counts squads with at least one card; a squad missing from the JSON counts as having
        // zero cards.
        int emptyTeamCount = 0;
        int i = 0;

        for (i = 1; i <= 3; i++)
        {
            var selfTeamcards = battle.SelectToken("battle.selfSquads.squad_" + i + ".cards");
            if (selfTeamcards != null)
            {
                teamCounts[i - 1] = (selfTeamcards as JArray).Count;
                if (teamCounts[i - 1] > 0)
                    ++emptyTeamCount;
            }
        }

        // First UI slot to fill. Example: squads 1 and 3 have cards and squad 2 is empty, so the
        // count is 2 and filling starts at slot 2. Squad 1 goes to ID_Left_Team2, squad 2 gets a
        // null entry, squad 3 goes to ID_Left_Team3, and slot 1 is hidden.
        int uiTeamStartIndex = 3 - emptyTeamCount + 1;
        //self team
        for (i = 1; i <= 3; i++)
        {
            if (teamCounts[i - 1] > 0 && uiTeamStartIndex <= 3)
            {              
                UINode teamRoot = combatScreen_.GetUINode("ID_Left_Team" + uiTeamStartIndex);
                uiTeamStartIndex++;
                var teamItem = UIDataLinkTeam.Link(teamRoot, DataStore_Battle, "battle.selfSquads.squad_" + i,i);
                selfTeam_.Add(teamItem);
            }
            else
            {
                // The null keeps the list index aligned with the squad number for OnFocusTeam.
                selfTeam_.Add(null);
            }

            // Hides the leading slots that no squad fills; with all three squads filled, none is
            // hidden.
            if(i <= 3 - emptyTeamCount)
            {
                combatScreen_.GetUINode("ID_Left_Team" + i).gameObject.SetActive(false);
            }            
        }

        //rival team
        UINode bossTeamRoot = combatScreen_.GetUINode("ID_Boss_Team");
        // Both rival roots start hidden, and exactly one is shown below depending on bossType.
        UINode rivalTeamRoot = combatScreen_.GetUINode("ID_Right_Team");
        bossTeamRoot.gameObject.SetActive(false);
        rivalTeamRoot.gameObject.SetActive(false);

        // A "normal" boss uses the single boss widget, bound to rival squad 1 only, and only this
        // call passes the extra true argument. Any other or missing bossType lays out up to three
        // rival squads the same way as the self side.
        if (battle.Property("bossType") != null && battle["bossType"].ToString() == "normal")
        {
            bossTeamRoot.gameObject.SetActive(true);
            var teamItem = UIDataLinkTeam.Link(bossTeamRoot, DataStore_Battle, "battle.rivalSquads.squad_"+1,1,true);
            rivalTeam_.Add(teamItem);
        }
        else
        {
            rivalTeamRoot.gameObject.SetActive(true);
            // The counters are reset and reused for the rival side.
            emptyTeamCount = 0;
            teamCounts = new int[3];
            for (i = 1; i <= 3; i++)
            {
                var selfTeamcards = battle.SelectToken("battle.rivalSquads.squad_" + i + ".cards");
                if (selfTeamcards != null)
                {
                    teamCounts[i - 1] = (selfTeamcards as JArray).Count;
                    if (teamCounts[i - 1] > 0)
                        ++emptyTeamCount;
                }
            }

            uiTeamStartIndex = 3 - emptyTeamCount + 1;
            for (i = 1; i <= 3; i++)
            {
                if (teamCounts[i - 1] > 0 && uiTeamStartIndex <= 3)
                {
                    UINode teamRoot = combatScreen_.GetUINode("ID_Right_Team" + uiTeamStartIndex);
                    uiTeamStartIndex++;
                    var teamItem = UIDataLinkTeam.Link(teamRoot, DataStore_Battle, "battle.rivalSquads.squad_" + i,i);
                    rivalTeam_.Add(teamItem);
                }
                else
                {
                    rivalTeam_.Add(null);
                }

                if (i <= 3 - emptyTeamCount)
                {
                    combatScreen_.GetUINode("ID_Right_Team" + i).gameObject.SetActive(false);
                }
            }
        }

        //skill panel
        skillPanel = combatScreen_.GetUINode("ID_SkillPanel");
        skillPanelTween = skillPanel.GetComponent<UITweenScale>();
        skillPanelTween.duration = 0.2f;
        skillName = combatScreen_.GetUINode("ID_SkillName");
        skillDesc = combatScreen_.GetUINode("ID_SkillDesc");
        // The panel starts collapsed to zero height; PlaySkillDesc opens and closes it with the
        // 0.2 second tween set above.
        skillPanel.scaleSize = new Vector2(1.0f,0f);
        // PlaySkillDesc assigns spawned effect instances to this UIVehicle.
        skillEffect = combatScreen_.GetUINode("ID_SkillEffect") as UIVehicle;
    }

    protected override void OnLeave()
    {
        // When a result state follows, the music is left playing, and that state restores the
        // saved music when it leaves.
        if(!showingResults)
            SoundHelper.PlaySavedBG(3f);
        UnloadScene(GameStateVersus.battleSceneName);        
        selfTeam_.Clear();
        rivalTeam_.Clear();
        ClearScreens();
        // Stops the coroutines started under the "Combat" tag, including
        // BattleController.PlayBattle if it is still running after a skip.
        Coroutines.Stop("Combat");       
    }

    protected override void OnPaused()
    {
    }

    private void SetMenuAndBackground()
    {
        DisableState("menu");
        DisableState("Background");
    }

    public override bool OnNetEvent(string id, JToken data)
    {
        switch (id)
        {
            case "battle":
            case "FTEBattle":
                isArenaBattle = false;
                GotoState(StateName, data,false);
                return true;         
            case "bossBattle":
                isArenaBattle = false;
                GotoState(StateName, data,false);
                return true;         
            case "arenaBattle":
                isArenaBattle = true;
                GotoState(StateName, data, false);
                return true;
        }

        return false;
    }

    private void OnSceneStart(SceneController sc)
    {
        ZENLANIX.Debug.Log("Loading battle scene ok");

        // Tagged "Combat" so OnLeave can stop it.
        Coroutines.Run(PlayBattle(sc),"Combat");
    }

    /// <summary>
    /// Attaches a BattleController to the loaded scene, wires its events to this state, waits for
    /// the whole fight to play, and then shows the result through OnSkip(null).
    /// </summary>
    private IEnumerator PlayBattle(SceneController sc)
    {
        // wait a frame to wait RegisterObjects called
        yield return null;

        var bc = sc.gameObject.AddComponent<BattleController>();
        // The controller works on the same data store that OnEnter filled.
        bc.InitBattle(sc, GetDataStore(DataStore_Battle) as DataStoreJson);
        bc.actions.On("EventRefresh", RefreshDataStore);
        bc.actions.On<JObject, bool>("EventCastSkill", PlaySkillDesc);
        bc.actions.On<string,string>("EventFocus", OnFocusTeam);
        // If the player already skipped, the OnSkip call below does nothing because isCallSkil is
        // already set.
        yield return Coroutines.Run(bc.PlayBattle(),"Combat");
        OnSkip(null);
    }

    private void RefreshDataStore()
    {
        // Tells everything linked to the battle store, such as the team widgets, to read it again
        // after the controller changes it.
        GetDataStore(DataStore_Battle).NotifyChanged(null);
    }

    //add victory and defeat dialog
    private void ShowVictory()
    {
        // Shows a screen mask and a victory or defeat popup with matching music. Only winner 1
        // counts as victory; any other value shows defeat.
        int winnerIndicator = GetDataStore(DataStore_Battle).GetValue<int>("battle.winner");
        UIScreen resultScreen = CreateScreen("CombatResult");
        UINode resultBG = resultScreen.GetUINode("ID_ResultBG");
        UINode resultText = resultScreen.GetUINode("ID_ResultText");

        string victoryBGM = string.Empty;
        if(winnerIndicator == 1)     //victory
        {
            resultBG.SetData("victory");
            resultText.SetData(StringUtil.GetString("pve.result.victory"));
            victoryBGM = "MUS/Battle/Victory";
        }
        else        //defeat
        {
            resultBG.SetData("defeat");
            resultText.SetData(StringUtil.GetString("pve.result.defeated"));
            victoryBGM = "MUS/Battle/Defeat";
        }        

        UIScreen ScreenMask = CreateScreen("ScreenMask");
        PushScreen(ScreenMask, UILayer.PopUI);
        SoundHelper.PlayBG(victoryBGM, true);
        PushScreen(resultScreen, UILayer.PopUI);
    }

    //add victory and defeat dialog
    private void OnSkip(GameObject obj)
    {
        // Runs at most once per battle: it shows the popup, and OnSkipCoroutine moves on two
        // seconds later.
        if (!isCallSkil)
        {
            ShowVictory();
            Coroutines.Run(OnSkipCoroutine());
            isCallSkil = true;
        }        
    }


    private IEnumerator OnSkipCoroutine()
    {
        yield return new WaitForSeconds(2f);
        // Arena battles always go to the PVP result. Other battles go to the PVE result unless
        // bossType is "npc", which just pops back to the previous state. When "questexplore" is
        // the top state, only an error is logged.
        if(isArenaBattle)
        {
            showingResults = true;
            GotoState(GameStatePVPResult.StateName);
        }
        else if(GetTopStateName() != "questexplore")
        {
            DataStore ds = GetDataStore(DataStore_Battle);
            string bossTypeStr = ds.GetValue<string>("bossType");
            if (bossTypeStr != "npc")
            {
                showingResults = true;            
                GotoState(GameStatePVEResult.StateName);
            }
            else
            {
                isCallSkil = true;
                PopState();
            }
        }
        else
        {
            ZENLANIX.Debug.LogError("OnSkipCoroutine Not Correct Stack!!!");
        }
    }
}
