/*
 * Runs a staged tutorial: Initialize builds a fixed table of stages, each holding an ordered list
 * of steps, and subscribes to state-activation and tutorial-event messages. Whenever a state
 * becomes active or an event is emitted, each stage's first unfinished step is matched against its
 * triggerState, triggerEvent or finishEvent. EnterStep shows the step's overlays (gift card, mask,
 * guide text, highlight, drag arrow) and tags API requests with step data. FinishStep marks the
 * step done, clears the overlays and sends a completion request once its stage has no unfinished
 * step; OnPostLogic then moves to the step's follow-up state. Server "fteStepData" events restore
 * progress, and the static accessors reach the registered instance through the state manager.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using ZENLANIX;
using ZENLANIX.UI;
using ZENLANIX.State;
using ZENLANIX.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class GameStateFTE : GameState
{
    public const bool enableFTE = true;

    /// <summary>
    /// Key under which the state manager holds this state; every static accessor below looks the
    /// instance up by this name.
    /// </summary>
    public const string StateName = "FTE";
    public override string id { get { return StateName; } }
    public override bool IsStatic { get { return true; } }

    /// <summary>
    /// Event name on the global emitter that OnFTEMsg listens to; payloads are compared through
    /// ToString() against step trigger and finish event names.
    /// </summary>
    public const string FTE_Event = "FTE_Event_Msg";
    public const string FTE_NET = "FTE_NET_HANDLE";
    /// <summary>
    /// Stage/step table built in Initialize; while it is null, GetStage, GetStep and GetNextStep
    /// all return null.
    /// </summary>
    private FTEConfig config_ = null;

    /// <summary>
    /// Canned server responses for the selected race, replayed by HandleFTEStageMsg; stays null
    /// until the FTESelectRace setter finds an asset.
    /// </summary>
    private FTEStageListVO m_StageMsgsVO = null;

    /// <summary>
    /// Race chosen during the tutorial; FinishStep sends it with completeFTE when offline.
    /// </summary>
    private int m_nFTESelectRace = 0;

    public static int MoveCount;
    
    /// <summary>
    /// Static view of the registered instance's race; the setter also loads the race-specific
    /// response table.
    /// </summary>
    public static int FTESelectRace
    {
        get
        {
            // The as-cast yields null when the registered state is absent or of another type, and
            // the next line then throws, so the state must be registered under StateName before
            // this is used.
            GameStateFTE pThis = Facade.Instance.stateManager.GetState(GameStateFTE.StateName) as GameStateFTE;
            return pThis.m_nFTESelectRace;
        }

        set
        {
            {
                GameStateFTE pThis = Facade.Instance.stateManager.GetState(GameStateFTE.StateName) as GameStateFTE;
                pThis.m_nFTESelectRace = value;
                // The asset path is the race number appended to a fixed prefix, e.g. race 2 loads
                // config/responeJson2.
                TextAsset file = Assets.Load<TextAsset>("config/responeJson" + value.ToString());
                // When no asset exists for the race, the previously loaded table is kept rather
                // than cleared.
                if (null != file)
                {
                    pThis.m_StageMsgsVO = JSON.ParseObject<FTEStageListVO>(file.text);
                }
            }

        }
    }

    /// <summary>
    /// Static entry point that replays the canned responses for one stage/step pair through the
    /// registered instance.
    /// </summary>
    public static void EmitFTEMsgs(int stage, int step)
    {
        GameStateFTE pThis = Facade.Instance.stateManager.GetState(GameStateFTE.StateName) as GameStateFTE;
        pThis.HandleFTEStageMsg(stage, step);
    }

    private void HandleFTEStageMsg(int stage, int step)
    {
        // A missing table and stage 0 both mean there is nothing to replay.
        if (null == m_StageMsgsVO || stage == 0)
        {
            return;
        }
        List<JToken> msgs = m_StageMsgsVO.GetMsg(stage, step);
        // A null list means the table has no messages for this stage/step pair.
        if (null == msgs)
        {
            return;
        }

        for (int i = 0; i < msgs.Count; i++)
        {
            // Each token is re-emitted on the OnNetEvent channel: the whole token builds the
            // ResponseHead, and its "data" child is passed as the payload.
            Facade.Instance.emitter.Emit<ResponseHead, JToken>("OnNetEvent", 
                new ResponseHead(msgs[i]), 
                msgs[i].Value<JToken>("data"));
        }
    }

    /// <summary>
    /// Static and true by default; ProcessBrokenFTE is the only place it is set, and it only ever
    /// sets it to false. It decides whether steps tag API requests, whether SendFTEBI sends
    /// anything, whether completion adds the race, and how fteStepData restores progress.
    /// </summary>
    public static bool m_bOffline = true;

    /// <summary>
    /// A value of -1 together with a null currStep_ means no step is active; FinishStep puts both
    /// back to that.
    /// </summary>
    private int currStageID_ = -1;
    private FTEStep currStep_ = null;
    /// <summary>
    /// Kept apart from currStep_ because FinishStep clears currStep_ before OnPostLogic runs;
    /// OnPostLogic reads this once and then nulls it.
    /// </summary>
    private FTEStep postStep_ = null;

    /// <summary>
    /// Subscribes to the two event sources, then builds the whole tutorial table in code. Steps are
    /// stored in insertion order, and GetNextStep walks that order, so each stage advances strictly
    /// through its list.
    /// </summary>
    public override void Initialize()
    {
        Facade.Instance.stateManager.emitter.On<string>("EventStateActive", OnStateActive);
        Facade.Instance.emitter.On<object>(FTE_Event, OnFTEMsg);

        config_ = new FTEConfig();
        FTEStage stage = new FTEStage();
        stage.id = 1;
        config_.stages.Add(stage);
        // The variable is reassigned before each Add, so every Add stores a distinct step object.
        FTEStep step = new FTEStep();
        {
            step = new FTEStep();

            // Stage 1 opens when the chrome state becomes active; canContinue marks the steps
            // where GetNextContinueStep may resume.
            step.id = 40;
            step.triggerState = "chrome";
            step.needServer = false;
            step.stepCommit = false;
            step.canContinue = true;
            step.showGiftCard = false;
            step.guideMsg = "fte.step.40";
            step.highLight = "Menu_List[1]";
            step.sizeOffset = new Vector2(-10, -10);
            step.prepare = new FTEPrevStep();
            step.prepare.gotoState = "chrome";
            stage.steps.Add(step);

            // needServer with stepCommit false: when online, EnterStep attaches this step to API
            // requests with the commit flag "False". OnClickHighLight ignores clicks on needServer
            // steps, so this step waits for a server fteStepFinish.
            step = new FTEStep();
            step.id = 50;
            step.triggerState = "questmain";
            step.needServer = true;
            step.stepCommit = false;
            step.showGiftCard = false;
            step.guideMsg = "fte.step.50";
            // ShowGuide uses x,y as the panel's position and z,w as its unified position, here
            // 0.15 and 0.1.
            step.guidePos = new Vector4(0, 0, 0.15f, 0.1f);
            step.highLight = "1_1:response_area";
            step.highLightParent = true;
            stage.steps.Add(step);

            // Entered on an event rather than a state: OnFTEMsg enters it when "ShowAreaList" is
            // emitted while it is stage 1's next unfinished step.
            step = new FTEStep();
            step.id = 60;
            step.triggerEvent = "ShowAreaList";
            step.needServer = true;
            step.stepCommit = false;
            step.showGiftCard = false;
            step.highLight = "quest_level_1_1_0";
            stage.steps.Add(step);

            step = new FTEStep();
            step.id = 70;
            step.triggerState = "questexplore";
            step.needServer = true;
            step.stepCommit = true;
            step.showGiftCard = false;
            step.showMask = false;
            step.guideMsg = "fte.step.70";
            step.highLight = "Menu_List[0]";
            step.sizeOffset = new Vector2(-10, -10);
            stage.steps.Add(step);

            // Steps 80 to 110 differ only in id and guide text. Because only the first unfinished
            // step is ever considered, each "FinishWalking" event (or each activation of
            // questexplore) can enter only the next one of them.
            step = new FTEStep();
            step.id = 80;
            step.triggerState = "questexplore";
            step.triggerEvent = "FinishWalking";
            step.needServer = true;
            step.stepCommit = true;
            step.canContinue = true;
            step.showGiftCard = false;
            step.showMask = false;
            step.guideMsg = "fte.step.80";
            step.highLight = "Menu_List[0]";
            step.sizeOffset = new Vector2(-10, -10);
            step.prepare = new FTEPrevStep();
            step.prepare.requestID = "FTERequestQuest";
            stage.steps.Add(step);

            step = new FTEStep();
            step.id = 90;
            step.triggerState = "questexplore";
            step.triggerEvent = "FinishWalking";
            step.needServer = true;
            step.stepCommit = true;
            step.canContinue = true;
            step.showGiftCard = false;
            step.showMask = false;
            step.guideMsg = "fte.step.90";
            step.highLight = "Menu_List[0]";
            step.sizeOffset = new Vector2(-10, -10);
            step.prepare = new FTEPrevStep();
            step.prepare.requestID = "FTERequestQuest";
            stage.steps.Add(step);

            step = new FTEStep();
            step.id = 100;
            step.triggerState = "questexplore";
            step.triggerEvent = "FinishWalking";
            step.needServer = true;
            step.stepCommit = true;
            step.canContinue = true;
            step.showGiftCard = false;
            step.showMask = false;
            step.guideMsg = "fte.step.100";
            step.highLight = "Menu_List[0]";
            step.sizeOffset = new Vector2(-10, -10);
            step.prepare = new FTEPrevStep();
            step.prepare.requestID = "FTERequestQuest";
            stage.steps.Add(step);

            step = new FTEStep();
            step.id = 110;
            step.triggerState = "questexplore";
            step.triggerEvent = "FinishWalking";
            step.needServer = true;
            step.stepCommit = true;
            step.canContinue = true;
            step.showGiftCard = false;
            step.showMask = false;
            step.guideMsg = "fte.step.110";
            step.highLight = "Menu_List[0]";
            step.sizeOffset = new Vector2(-10, -10);
            step.prepare = new FTEPrevStep();
            step.prepare.requestID = "FTERequestQuest";
            stage.steps.Add(step);

            step = new FTEStep();
            step.id = 120;
            step.triggerState = "Versus";
            step.needServer = true;
            step.stepCommit = true;
            step.canContinue = true;
            step.showGiftCard = false;
            step.guideMsg = "fte.step.120";
            step.highLight = "Menu_List[0]";
            step.sizeOffset = new Vector2(-10, -10);
            step.prepare = new FTEPrevStep();
            step.prepare.battleFTE = true;
            stage.steps.Add(step);

            // After this step finishes, OnPostLogic goes to chrome with clearState true.
            step = new FTEStep();
            step.id = 130;
            step.triggerState = "PVEResult";
            step.needServer = false;
            step.stepCommit = false;
            step.canContinue = false;
            step.showGiftCard = false;
            step.showMask = false;
            step.highLight = "Menu_List[1]";
            step.sizeOffset = new Vector2(-10, -10);
            step.postStep = new FTEPostStep();
            step.postStep.gotoState = "chrome";
            step.postStep.clearState = true;
            stage.steps.Add(step);

            step = new FTEStep();
            step.id = 140;
            step.triggerState = "chrome";
            step.needServer = false;
            step.stepCommit = false;
            step.canContinue = true;
            step.showGiftCard = false;
            step.guideMsg = "fte.step.140";
            step.highLight = "Menu_List[0]";
            step.sizeOffset = new Vector2(-10, -10);
            step.prepare = new FTEPrevStep();
            step.prepare.gotoState = "chrome";
            stage.steps.Add(step);

            step = new FTEStep();
            step.id = 150;
            step.triggerState = "summon";
            step.needServer = true;
            step.stepCommit = true;
            step.showGiftCard = false;
            step.guidePos = new Vector4(0, 0, 0.4f, 0.2f);
            step.highLight = "SummonItemGrid[0]" + ":" + "Do_Summon";
            step.highLightParent = true;
            stage.steps.Add(step);

            // autoFinish makes EnterStep finish this step as soon as it is entered and run its
            // post step, a goto of chrome with clearState true.
            step = new FTEStep();
            step.id = 160;
            step.triggerState = "summon";
            step.needServer = false;
            step.stepCommit = false;
            step.canContinue = false;
            step.showGiftCard = false;
            step.showMask = false;
            step.autoFinish = true;
            step.postStep = new FTEPostStep();
            step.postStep.gotoState = "chrome";
            step.postStep.clearState = true;
            stage.steps.Add(step);

            step = new FTEStep();
            step.id = 170;
            step.triggerState = "chrome";
            step.needServer = false;
            step.stepCommit = false;
            step.canContinue = true;
            step.showGiftCard = false;
            step.guideMsg = "fte.step.170";
            step.highLight = "Menu_List[2]";
            step.sizeOffset = new Vector2(-10, -10);
            step.prepare = new FTEPrevStep();
            step.prepare.gotoState = "chrome";
            stage.steps.Add(step);

            step = new FTEStep();
            step.id = 180;
            step.triggerState = "MainParty";
            step.needServer = false;
            step.stepCommit = false;
            step.canContinue = false;
            step.showGiftCard = false;
            step.highLight = "Menu_List[0]";
            step.sizeOffset = new Vector2(-10, -10);
            stage.steps.Add(step);

            step = new FTEStep();
            step.id = 190;
            step.triggerState = "EditParty";
            step.needServer = false;
            step.stepCommit = false;
            step.canContinue = false;
            step.showGiftCard = false;
            step.guideMsg = "fte.step.190";
            // Drag step: because drag is set, ShowHighLight turns off clicking on the highlight.
            // The step ends only when "DropToList" is raised, which is both its finishEvent and
            // step 200's triggerEvent, so a single OnFTEMsg call finishes 190 and enters 200.
            step.highLight = "DeckColumn[1]";
            step.arrowPos = 0;
            step.drag = new FTEDrag();
            step.drag.dragFrom = "DeckColumn[1]";
            step.drag.dragTarget = "CardList[0]";
            step.finishEvent = "DropToList";
            // EnterStep passes the negation of this flag to GameStateEditParty.AddRigidbody, so
            // this step runs with false; FinishStep sets it back to true.
            step.disableCellInParty = true;
            stage.steps.Add(step);

            step = new FTEStep();
            step.id = 200;
            step.isDragList = false;
            step.triggerEvent = "DropToList";
            step.needServer = false;
            step.stepCommit = false;
            step.canContinue = false;
            step.showGiftCard = false;
            step.highLight = "CardList[0]";
            step.arrowPos = 0;
            step.drag = new FTEDrag();
            step.drag.dragFrom = "CardList[0]";
            step.drag.dragTarget = "DeckColumn[1]";
            step.finishEvent = "DropToDeck";
            step.disableCellInParty = true;
            stage.steps.Add(step);

            step = new FTEStep();
            step.id = 210;
            step.triggerEvent = "DropToDeck";
            step.needServer = true;
            step.stepCommit = true;
            step.canContinue = false;
            step.showGiftCard = false;
            step.guideMsg = "fte.step.210";
            step.highLight = "Menu_List[1]";
            step.sizeOffset = new Vector2(-10, -10);
            stage.steps.Add(step);

            step = new FTEStep();
            step.id = 220;
            step.triggerState = "MainParty";
            step.needServer = false;
            step.stepCommit = false;
            step.canContinue = true;
            step.showGiftCard = false;
            step.guideMsg = "fte.step.220";
            step.highLight = "Menu_List[1]";
            step.sizeOffset = new Vector2(-10, -10);
            step.prepare = new FTEPrevStep();
            step.prepare.gotoState = "MainParty";
            stage.steps.Add(step);

            step = new FTEStep();
            step.id = 230;
            step.isDragList = false;
            step.triggerState = "enhanceCard";
            step.needServer = false;
            step.stepCommit = false;
            step.canContinue = false;
            step.showGiftCard = false;
            step.guideMsg = "fte.step.230";
            step.guidePos = new Vector4(0, 0, 0.4f, 0.65f);
            step.highLight = "CardList[0]";
            step.arrowPos = 0;
            step.drag = new FTEDrag();
            step.drag.dragFrom = "CardList[0]";
            step.drag.dragTarget = "ID_MainCardPanel";
            step.finishEvent = "DropToEnhance";
            stage.steps.Add(step);

            // Trigger and finish event are both "DropToEnhance". The first such event finishes 230
            // and enters 240; 240 is not finished in that same call, because OnFTEMsg checks the
            // finish event before it enters the next step. The next "DropToEnhance" finishes 240
            // and enters 250, whose trigger is the same event.
            step = new FTEStep();
            step.id = 240;
            step.isDragList = false;
            step.triggerEvent = "DropToEnhance";
            step.needServer = false;
            step.stepCommit = false;
            step.canContinue = false;
            step.showGiftCard = false;
            step.highLight = "CardList[0]";
            step.arrowPos = 0;
            step.drag = new FTEDrag();
            step.drag.dragFrom = "CardList[0]";
            step.drag.dragTarget = "EnhanceCard_SelectedCardList";
            step.finishEvent = "DropToEnhance";
            stage.steps.Add(step);

            step = new FTEStep();
            step.id = 250;
            step.triggerEvent = "DropToEnhance";
            step.needServer = true;
            step.stepCommit = true;
            step.canContinue = false;
            step.showGiftCard = false;
            step.guideMsg = "fte.step.250";
            step.guidePos = new Vector4(0, 0, 0.4f, 0.4f);
            step.highLight = "EnhanceCard_Enhance";
            step.highLightParent = true;
            stage.steps.Add(step);

            step = new FTEStep();
            step.id = 260;
            step.triggerState = "enhanceResult";
            step.needServer = false;
            step.stepCommit = false;
            step.canContinue = false;
            step.showGiftCard = false;
            step.highLight = "Menu_List[0]";
            step.sizeOffset = new Vector2(-10, -10);
            step.postStep = new FTEPostStep();
            step.postStep.gotoState = "chrome";
            step.postStep.clearState = true;
            stage.steps.Add(step);

            step = new FTEStep();
            step.id = 270;
            step.triggerState = "chrome";
            step.needServer = false;
            step.stepCommit = false;
            step.canContinue = true;
            step.showGiftCard = false;
            step.guideMsg = "fte.step.270";
            step.highLight = "Menu_List[1]";
            step.sizeOffset = new Vector2(-10, -10);
            step.prepare = new FTEPrevStep();
            step.prepare.gotoState = "chrome";
            stage.steps.Add(step);
        }

        // Stages 2 to 5 do not depend on stage 1. The state and event handlers scan every stage,
        // so several stages can have a candidate step at once, but currStageID_ and currStep_ hold
        // only the last one entered.
        stage = new FTEStage();
        stage.id = 2;
        config_.stages.Add(stage);
        {
            step = new FTEStep();
            step.id = 1000;
            step.triggerEvent = "UnlockSecondSquad";
            step.needServer = false;
            step.stepCommit = false;
            // Entering on "UnlockSecondSquad" finishes this step at once; OnPostLogic then finds
            // no post step and only clears postStep_.
            step.autoFinish = true;
            stage.steps.Add(step);

            step = new FTEStep();
            step.id = 1010;
            step.triggerEvent = "FinishWalking";
            step.needServer = false;
            step.stepCommit = false;
            // With guide text, no highlight and no drag, a click on the guide screen finishes this
            // step through OnClickGuide and then pushes MainParty.
            step.guideMsg = "fte.step.1010";
            step.postStep = new FTEPostStep();
            step.postStep.pushState = "MainParty";
            // OnPostLogic ignores clearState on the push path; it only applies when gotoState is
            // set.
            step.postStep.clearState = false;
            stage.steps.Add(step);
        }

        stage = new FTEStage();
        stage.id = 3;
        config_.stages.Add(stage);
        {
            // This is the stage's only step, so finishing it leaves stage 3 with no unfinished
            // step, and FinishStep sends completeFTE with fteId 3.
            step = new FTEStep();
            step.id = 2000;
            step.triggerEvent = "UnlockThirdSquad";
            step.needServer = false;
            step.stepCommit = false;
            step.guideMsg = "fte.step.2000";
            stage.steps.Add(step);
        }

        stage = new FTEStage();
        stage.id = 4;
        config_.stages.Add(stage);
        {
            step = new FTEStep();
            step.id = 3000;
            step.triggerEvent = "BeginEnvolveFTE";
            step.needServer = false;
            step.stepCommit = false;
            step.autoFinish = true;
            stage.steps.Add(step);

            step = new FTEStep();
            step.id = 3010;
            step.triggerEvent = "FinishWalking";
            step.needServer = false;
            step.stepCommit = false;
            step.guideMsg = "fte.step.3010";
            step.postStep = new FTEPostStep();
            step.postStep.pushState = "evolveCard";
            stage.steps.Add(step);

            step = new FTEStep();
            step.id = 3020;
            // Waits for the evolveCard state, which step 3010's post step pushes.
            step.triggerState = "evolveCard";
            step.needServer = false;
            step.stepCommit = false;
            step.guideMsg = "fte.step.3020";
            stage.steps.Add(step);
        }

        stage = new FTEStage();
        stage.id = 5;
        config_.stages.Add(stage);
        {
            step = new FTEStep();
            step.id = 4000;
            step.triggerEvent = "BeginArenaFTE";
            step.needServer = false;
            step.stepCommit = false;
            step.autoFinish = true;
            // Finishes on entry and then goes to chrome with clearState true; step 4010 waits for
            // chrome to become active.
            step.postStep = new FTEPostStep();
            step.postStep.gotoState = "chrome";
            step.postStep.clearState = true;
            stage.steps.Add(step);

            step = new FTEStep();
            step.id = 4010;
            step.triggerState = "chrome";
            step.needServer = false;
            step.stepCommit = false;
            step.guideMsg = "fte.step.4010";
            // Not needServer, so a click on the highlight finishes this step locally through
            // OnClickHighLight.
            step.highLight = "Menu_List[3]";
            stage.steps.Add(step);
        }
    }

    public override void Dispose()
    {
        base.Dispose();
    }

    /// <summary>
    /// Returns false for every id, whether or not it handled it.
    /// </summary>
    public override bool OnNetEvent(string id, JToken data)
    {
        switch (id)
        {
            // fte step finished by server
            case "fteStepFinish":
                ZENLANIX.Debug.Log("fteStepFinish_______" + data.ToString());
                // The server confirms a step; the pair goes straight to FinishStep, which requires
                // it to name a step that exists in config_.
                int fteId = data.Value<int>("fteId");
                int fteStep = data.Value<int>("fteStep");
                FinishStep(fteId, fteStep);
                break;
            // force close fte step 
            case "fteStepForce":
                // Logged only; no tutorial state changes.
                ZENLANIX.Debug.Log("fteStepForce_______" + data.ToString());
                break;
            // fte data from server 
            case "fteStepData":
                ZENLANIX.Debug.Log("fteStepData________" + data.ToString());
                // A payload that isn't an array is ignored.
                JArray array = data as JArray;
                if (array != null)
                {
                    for (int i = 0; i < array.Count; i++)
                    {
                        int stage_id = 0;
                        int step_id = 0;
                        bool stage_complete = false;

                        // Missing keys keep the defaults 0/0/false; stage id 0 matches no
                        // configured stage, so such an item changes nothing.
                        JObject item = array[i] as JObject;
                        if (item.Property("fteId") != null)
                        {
                            stage_id = int.Parse(item["fteId"].ToString());
                        }
                        if (item.Property("fteStep") != null)
                        {
                            step_id = int.Parse(item["fteStep"].ToString());
                        }
                        if (item.Property("fteStatus") != null)
                        {
                            int status = int.Parse(item["fteStatus"].ToString());
                            // Any non-zero status counts as complete.
                            stage_complete = status == 0 ? false : true;
                        }

                        FTEStage stage = GetStage(stage_id);
                        if (stage != null)
                        {
                            // Overwritten either way, so an item with status 0 reopens a stage
                            // that was marked done; step flags are never cleared here.
                            stage.done = stage_complete;

                            // if server is online
                            if (!m_bOffline)
                            {
                                // Online: every step whose id is at most the reported step is
                                // marked done. For example, step 100 in stage 1 marks 40 through
                                // 100, which leaves 110 as the next step.
                                foreach (FTEStep e in stage.steps)
                                {
                                    if (e.id <= step_id)
                                    {
                                        e.done = true;
                                    }
                                }
                            }
                            else
                            {
                                // Offline: only whole-stage completion is applied, and partial
                                // step progress is not restored.
                                if (stage_complete)
                                {
                                    // set all step of this stage complete
                                    foreach (FTEStep e in stage.steps)
                                    {
                                        e.done = true;
                                    }
                                }
                            }
                        }
                    }
                }
                break;
            default:
                break;
        }
        return false;
    }

    protected override void OnEnter(object data)
    {
    }

    protected override void OnLeave()
    {
    }

    /// <summary>
    /// The gift card uses layer 10, while the other overlays use 20; removal matches on screen name
    /// and layer.
    /// </summary>
    private void ShowGiftCard(bool show)
    {
        if (show)
        {
            giftCardScreen = CreateScreen("GiftCard");
            UINode btn = giftCardScreen.GetUINode("ID_Battle");
            // The battle button on the gift card starts the tutorial battle through
            // GameStateVersus.
            UIEventListener.Get(btn.gameObject).onClick = OnClickBattle;
            PushScreen(giftCardScreen, 10);
        }
        else
        {
            RemoveScreen("GiftCard", 10);
            giftCardScreen = null;
        }
    }

    private void OnClickBattle(GameObject obj)
    {
        GameStateVersus.BattleFTE();
    }

    private void ShowMask(bool show)
    {
        if (show)
        {
            fteMaskScreen = CreateScreen("ScreenMask");
            PushScreen(fteMaskScreen, 20);
        }
        else
        {
            RemoveScreen("ScreenMask", 20);
        }
    }

    /// <summary>
    /// Shows the guide only when the step's guideMsg resolves to non-empty text. A null step or
    /// empty text falls through to the removal path, which is how ResetStep hides the guide.
    /// </summary>
    private void ShowGuide(FTEStep step)
    {
        if (step != null)
        {
            string msg = StringUtil.GetString(step.guideMsg);
            if (!string.IsNullOrEmpty(msg))
            {
                guideScreen = CreateScreen("FTEGuide");
                UINode text = guideScreen.GetUINode("ID_GuideMsg");
                text.SetData(msg);
                UINode panel = guideScreen.GetUINode("ID_GuidePanel");
                // Step 250, for example, sets guidePos (0,0,0.4,0.4): position (0,0) and unified
                // position (0.4,0.4).
                panel.position = new Vector2(step.guidePos.x, step.guidePos.y);
                panel.unifiedPosition = new Vector2(step.guidePos.z, step.guidePos.w);

                PushScreen(guideScreen, 20);

                // The click handler sits on the whole guide screen, not only on the panel.
                UIEventListener.Get(guideScreen.gameObject).onClick = OnClickGuide;
                return;
            }
        }
        RemoveScreen("FTEGuide", 20);
        guideScreen = null;
    }

    private void OnClickGuide(GameObject obj)
    {
        // Only pure text steps finish on a guide click; steps with a highlight or a drag end
        // through those paths. The method reads currStep_, so it needs a step to be active.
        if (!string.IsNullOrEmpty(currStep_.guideMsg)
            && string.IsNullOrEmpty(currStep_.highLight)
            && currStep_.drag == null)
        {
            FinishStep(currStageID_, currStep_.id);
            OnPostLogic();
        }
    }

    private void ShowHighLight(FTEStep step)
    {
        if (step != null && !string.IsNullOrEmpty(step.highLight))
        {
            guideHighLight = CreateScreen("FTEHighLight");
            UINode clickArea = guideHighLight.GetUINode("ID_ClickArea");
            // A new lock-target component is added each time a highlight is shown; it receives all
            // the step's highlight settings.
            UINodeLockTarget script = clickArea.gameObject.AddComponent<UINodeLockTarget>();
            script.draglist = step.isDragList;
            script.targetID = step.highLight;
            script.arrowPos = step.arrowPos;
            script.highlightParent = step.highLightParent;
            script.sizeOffset = step.sizeOffset;
            // Drag steps block clicks on the highlight so they can finish only through their drop
            // event.
            script.enableClick = (step.drag == null);
            // A highlight click may finish the step, and the separate post-logic event runs the
            // step's follow-up state change.
            script.emmitter.On("Event_Click", OnClickHighLight);
            script.emmitter.On("Event_Post_Logic", OnPostLogic);
            clickArea.click = true;

            PushScreen(guideHighLight, 20);
        }
        else
        {
            RemoveScreen("FTEHighLight", 20);
            guideHighLight = null;
        }
    }

    private void ShowDrag(FTEDrag drag)
    {
        if (drag != null)
        {
            screenDrag = CreateScreen("FTEDrag");
            UINode arrow = screenDrag.GetUINode("ID_Arrow");
            // The arrow component is given the drag's source and target ids.
            UIFTEDragArrow script = arrow.gameObject.AddComponent<UIFTEDragArrow>();
            script.fromID = drag.dragFrom;
            script.targetID = drag.dragTarget;

            PushScreen(screenDrag, 20);
        }
        else
        {
            RemoveScreen("FTEDrag", 20);
            screenDrag = null;
        }
    }

    private UIScreen giftCardScreen = null;
    private UIScreen fteMaskScreen = null;
    private UIScreen guideScreen = null;
    private UIScreen guideHighLight = null;
    private UIScreen screenDrag = null;
    /// <summary>
    /// Linear search that returns the first stage with a matching id, or null.
    /// </summary>
    private FTEStage GetStage(int id)
    {
        if (config_ == null)
        {
            return null;
        }
        foreach (FTEStage s in config_.stages)
        {
            if (s.id == id)
            {
                return s;
            }
        }
        return null;
    }

    /// <summary>
    /// Looks up the stage, then the first step with a matching id; null when either is missing.
    /// </summary>
    private FTEStep GetStep(int id, int step)
    {
        if (config_ == null)
        {
            return null;
        }
        FTEStage stage = GetStage(id);
        if (stage == null)
        {
            return null;
        }
        foreach (FTEStep s in stage.steps)
        {
            if (s.id == step)
            {
                return s;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the first step in list order that isn't done, or null when the stage is unknown,
    /// marked done, or has no unfinished step. This is the single notion of "current step" used by
    /// the state and event handlers and by IsInFte.
    /// </summary>
    public FTEStep GetNextStep(int id)
    {
        if (config_ == null)
        {
            return null;
        }
        FTEStage stage = null;
        foreach (FTEStage s in config_.stages)
        {
            if (s.id == id)
            {
                stage = s;
                break;
            }
        }
        if (stage == null)
        {
            return null;
        }
        if (stage.done)
        {
            return null;
        }
        for (int i = 0; i < stage.steps.Count; i++)
        {
            if (!stage.steps[i].done)
            {
                return stage.steps[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Like GetNextStep, but returns only an unfinished step with canContinue, and marks every step
    /// it passes on the way as done. For example, if step 120 is done and 130 (canContinue false)
    /// is not, 130 is marked done and 140 is returned.
    /// </summary>
    private FTEStep GetNextContinueStep(int id)
    {
        if (config_ == null)
        {
            return null;
        }
        FTEStage stage = null;
        foreach (FTEStage s in config_.stages)
        {
            if (s.id == id)
            {
                stage = s;
                break;
            }
        }
        if (stage == null)
        {
            return null;
        }
        if (stage.done)
        {
            return null;
        }
        for (int i = 0; i < stage.steps.Count; i++)
        {
            if (!stage.steps[i].done && stage.steps[i].canContinue)
            {
                return stage.steps[i];
            }
            else
            {
                stage.steps[i].done = true;
            }
        }
        return null;
    }

    /// <summary>
    /// Hides every overlay and removes the three tutorial fields from API requests; it runs before
    /// a step's overlays are shown and after a step finishes.
    /// </summary>
    private void ResetStep()
    {
        ShowGiftCard(false);
        ShowMask(false);
        ShowGuide(null);
        ShowHighLight(null);
        ShowDrag(null);
        Facade.Instance.apiEndPoint.DelData("fteId");
        Facade.Instance.apiEndPoint.DelData("fteStep");
        Facade.Instance.apiEndPoint.DelData("fteStepCommit");
    }

    private void EnterStep(int stageID, FTEStep step)
    {
        // Guard so that re-entering the same step, for example on a repeated state activation,
        // doesn't rebuild its overlays.
        if (this.currStageID_ == stageID && this.currStep_ == step)
        {
            return;
        }

        FTEMessageRecord.SetFTEStep(stageID, step.id);

        this.currStageID_ = stageID;
        this.currStep_ = step;
        // Kept separately so the post-step still exists after FinishStep clears currStep_.
        this.postStep_ = step;

        // The old overlays are removed before the new ones are pushed on the same layers.
        ResetStep();
        ShowGiftCard(step.showGiftCard);
        ShowMask(step.showMask);
        ShowGuide(step);
        ShowHighLight(step);
        ShowDrag(step.drag);

        // Only online needServer steps tag requests. fteId is always sent as "1"; in this table
        // only stage 1 steps set needServer. The commit flag is bool.ToString(), i.e. "True" or
        // "False".
        if (step.needServer && !m_bOffline)
        {
            Facade.Instance.apiEndPoint.AddData("fteId", "1");
            Facade.Instance.apiEndPoint.AddData("fteStep", step.id.ToString());
            Facade.Instance.apiEndPoint.AddData("fteStepCommit", step.stepCommit.ToString());
        }
        else
        {
            Facade.Instance.apiEndPoint.DelData("fteId");
            Facade.Instance.apiEndPoint.DelData("fteStep");
            Facade.Instance.apiEndPoint.DelData("fteStepCommit");
        }

        // editparty first time only enable drag rigidbody
        GameStateEditParty.AddRigidbody(!step.disableCellInParty);

        // Finishes inside the enter call; FinishStep's ResetStep removes the overlays that were
        // just shown, and OnPostLogic then runs the post step.
        if (step.autoFinish)
        {
            FinishStep(stageID, step.id);
            OnPostLogic();
        }
    }

    /// <summary>
    /// Sends the step report only when offline and returns at once online; the report is sent once,
    /// without retry, and skipped when no "fteStep" request is available.
    /// </summary>
    public void SendFTEBI(int id, int stepID)
    {
        if (!m_bOffline)
        {
            return;
        }
        Request req = GameState.GetRequest("fteStep");
        if (null == req) return;

        req.needRetry = false;
        req.AddData("fte", id);
        req.AddData("step", stepID);

        GameState.SendRequest(req, null);
    }

    /// <summary>
    /// Order: report the step, clear overlays and request fields, mark the step done, then check
    /// whether the stage has any unfinished step left. The stage/step pair must exist, or marking
    /// the step done throws.
    /// </summary>
    private void FinishStep(int id, int stepID)
    {
        SendFTEBI(id, stepID);

        ResetStep();

        // turn step & stage complete
        FTEStep step = GetStep(id, stepID);
        step.done = true;
        // Null means the stage is finished, either because every step is done or because the stage
        // is already marked done.
        FTEStep nextStep = GetNextStep(id);
        if (nextStep == null)
        {
            Facade.Instance.SendDSVersion = true; // active send ds before next pve common request
            Request completeReq = GameState.GetRequest("completeFTE");
            // fteId carries the stage id here; the race is added only when offline.
            completeReq.AddData("fteId", id);
            if (m_bOffline)
            {
                completeReq.AddData("race",m_nFTESelectRace);
            }

            GameState.SendRequest(completeReq, null);
            if (!m_bOffline)
            {
                // The message record is flushed only online, after the completion request is sent.
                FTEMessageRecord.Flush();
            }

            FTEStage fteStage = GetStage(id);
            if (null != fteStage && fteStage.id == 1)
            {
                //FTE  完成后进入首次登陆
                ThirdLoginMgr.Instance.OnFinishFTE();
            }

        }
        // Clears the active step, but postStep_ is kept so that a following OnPostLogic call can
        // still run.
        this.currStageID_ = -1;
        this.currStep_ = null;

        // editparty first time only enable drag rigidbody
        GameStateEditParty.AddRigidbody(true);
    }

    /// <summary>
    /// gotoState takes priority over pushState. postStep_ is cleared in every case, so a second
    /// call does nothing until the next EnterStep.
    /// </summary>
    private void OnPostLogic()
    {
        if (postStep_ != null && postStep_.postStep != null)
        {
            if (!string.IsNullOrEmpty(postStep_.postStep.gotoState))
            {
                GameState.GotoState(postStep_.postStep.gotoState, null, postStep_.postStep.clearState);
            }
            else if (!string.IsNullOrEmpty(postStep_.postStep.pushState))
            {
                GameState.PushState(postStep_.postStep.pushState);
            }
        }
        postStep_ = null;
    }

    /// <summary>
    /// For each stage, enters its next unfinished step when that step's triggerState equals the
    /// newly active state id.
    /// </summary>
    private void OnStateActive(string stateID)
    {
        for (int i = 0; i < config_.stages.Count; i++)
        {
            FTEStage stage = config_.stages[i];
            FTEStep step = GetNextStep(stage.id);
            if (step != null && step.triggerState == stateID)
            {
                EnterStep(stage.id, step);
            }
        }
    }

    public void OnFTEMsg(object msg)
    {
        // For each stage, the finish check runs before the entry check, so one event can finish a
        // step and enter the next one that the same event triggers.
        for (int i = 0; i < config_.stages.Count; i++)
        {
            FTEStage stage = config_.stages[i];
            FTEStep step = GetNextStep(stage.id);
            if (step != null && step.finishEvent == msg.ToString())
            {
                FinishStep(stage.id, step.id);
            }

            step = GetNextStep(stage.id);
            if (step != null && step.triggerEvent == msg.ToString())
            {
                EnterStep(stage.id, step);
            }
        }
    }

    private void OnClickHighLight()
    {
        // Clicks on server-driven steps are ignored; those wait for fteStepFinish. Post logic
        // isn't run here.
        if (!currStep_.needServer)
        {
            FinishStep(currStageID_, currStep_.id);
        }
    }

    /// <summary>
    /// Returns true after routing to StoryBoard when the player has no race yet (race 0), otherwise
    /// returns false. An account name containing "fte_" in any case switches the whole tutorial to
    /// online behaviour.
    /// </summary>
    public bool ProcessBrokenFTE()
    {
        // only free battle fte set server online
        if (GameStateLogin.account.ToLower().Contains("fte_"))
        {
            m_bOffline = false;
        }

        if (PlayerInfoUtil.race == 0)
        {
            if (m_bOffline)
            {
                // Offline, the flag is turned off here, and FinishStep turns it back on when a
                // stage completes.
                Facade.Instance.SendDSVersion = false;
            }
            GameState.GotoState("StoryBoard", null, false);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Considers only stage 1: true while stage 1 still has an unfinished step and isn't marked
    /// done.
    /// </summary>
    public static bool IsInFte
    {
        get
        {
            GameStateFTE pThis = Facade.Instance.stateManager.GetState(GameStateFTE.StateName) as GameStateFTE;
            return pThis.GetNextStep(1) != null;
        }
    }

    //是否是离线FTE，离线FTE时一定是第一次进游戏
    public static bool IsOfflineFte
    {
        get
        {
            return IsInFte && m_bOffline;
        }
    }

    /// <summary>
    /// An unknown stage id reports false, the same as an unfinished stage.
    /// </summary>
    public bool IsStageComplete(int id)
    {
        FTEStage stage = GetStage(id);
        if (stage != null)
        {
            return stage.done;
        }
        return false;
    }
}
