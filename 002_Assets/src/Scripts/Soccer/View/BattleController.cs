/*
 * Drives a battle replay scene from JSON battle data held in a data store. Setup builds two mount
 * roots angled toward the scene camera and creates up to three squad teams per side under them.
 * Played as a coroutine, PlayBattle walks the recorded rounds in order: each round activates the
 * attacking and defending squads, then plays their skills and effects one after another, then
 * re-selects the first living squad on each side. Every step is started with the shared coroutine
 * tag and awaited before the next begins. Each frame, Update reapplies the root yaw and scales
 * each squad by how closely it faces that side's starting angle.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ZENLANIX.UI;
using FC.DS;
using ZENLANIX.Scene;
using ZENLANIX;
using Newtonsoft.Json.Linq;

public class BattleController : ZENLANIX.UI.UIDataLink {
    #region Public Fields

    /// <summary>
    /// Tag passed to every Run call here, so all battle coroutines are grouped under one name.
    /// </summary>
    public const string CoroutineTag = "Combat";
    public const string EventRefresh = "EventRefresh";
    public const string EventCastSkill = "EventCastSkill";
    public const string EventFocus = "EventFocus";
    /// <summary>
    /// Multiplies the pause after a squad change; for example, 0.5 halves the one-second wait in
    /// SetActive.
    /// </summary>
    public static float timeFactor = 1f;

    public static float smoothTime = 0.3f;
    #endregion Public Fields

    private SceneController scene_;
    private Camera camera_;

    private DataStoreJson dataStore_;
    private JObject data_;

    /// <summary>
    /// Keyed "squad_1" to "squad_3"; a key is only present if the battle data had that squad.
    /// </summary>
    private Dictionary<string, BattleTeam> selfTeams_ = new Dictionary<string, BattleTeam>();
    private Dictionary<string, BattleTeam> rivalTeams_ = new Dictionary<string, BattleTeam>();
    private BattleTeam leftActiveTeam, rightActiveTeam;
    private GameObject leftRoot, rightRoot;
    /// <summary>
    /// Starting yaw of each root after it is turned toward the camera; Update measures each squad's
    /// facing against these.
    /// </summary>
    private float originRotL, originRotR;
    /// <summary>
    /// Yaw that Update writes to each root every frame; it starts equal to the origin value.
    /// </summary>
    private float currRotL, currRotR;
    /// <summary>
    /// Static, so every instance shares the assets and Awake loads each one only once.
    /// </summary>
    public static AnimationCurveSet combatCurveSet;
    public static EffectSet effectSet;

    #region Public Methods

    void Awake() {
        if (combatCurveSet == null) {
            combatCurveSet = Assets.Load<AnimationCurveSet>("curve/CombatCurves");
        }
        if (effectSet == null) {
            effectSet = Assets.Load<EffectSet>("Art/UI/Combat/CombatEffect");
        }
    }

    /// <summary>
    /// Must run before Update has any effect, because Update returns early while either root is
    /// null.
    /// </summary>
    public void InitBattle(SceneController sc, DataStoreJson ds) {
        scene_ = sc;
        dataStore_ = ds;
        data_ = ds.GetValue("battle") as JObject;
        leftRoot = sc.GetMountPoint("left");
        rightRoot = sc.GetMountPoint("right");
        // With no "left" mount point, an empty root is made 3.5 units forward on the scene's local
        // z axis; the right one goes 3.5 units back.
        if (leftRoot == null) {
            var root = new GameObject();
            root.transform.parent = sc.gameObject.transform;
            root.transform.localPosition = new Vector3(0f, 0f, 3.5f);
            root.transform.localRotation = Quaternion.identity;
            leftRoot = root;
        }
        if (rightRoot == null) {
            var root = new GameObject();
            root.transform.parent = sc.gameObject.transform;
            root.transform.localPosition = new Vector3(0f, 0f, -3.5f);
            root.transform.localRotation = Quaternion.identity;
            rightRoot = root;
        }
        camera_ = sc.camera;

        // Turns each root toward the camera, drops the pitch, then shifts the yaw by a fixed
        // offset: 100 degrees for the left root and 80 for the right.
        leftRoot.transform.LookAt(camera_.transform.position);
        var lrot = leftRoot.transform.localEulerAngles;
        lrot.x = 0f;
        lrot.y -= 100f;
        leftRoot.transform.localEulerAngles = lrot;
        originRotL = lrot.y;
        rightRoot.transform.LookAt(camera_.transform.position);
        lrot = rightRoot.transform.localEulerAngles;
        lrot.x = 0f;
        lrot.y -= 80f;
        rightRoot.transform.localEulerAngles = lrot;
        originRotR = lrot.y;
        currRotL = originRotL;
        currRotR = originRotR;
        InitTeams();
        PlayBattle();
    }

    /// <summary>
    /// Reads data_, so it depends on InitBattle having loaded it; squads are bound by data-path
    /// strings such as "battle.selfSquads.squad_2".
    /// </summary>
    public void InitTeams() {
        var selfsquads = data_.SelectToken("selfSquads") as JObject;
        for (var i = 0; i < 3; i++) {
            var key = "squad_" + (i + 1);
            // Missing squads are skipped, so a side can hold one, two or three teams, and their
            // slot index keeps the gap.
            if(selfsquads.Property(key) == null) {
                continue;
            }
            var parent = new GameObject(key);
            Util.Parent(leftRoot, parent);
            // The slot index i (0 to 2) and a facing sign, 1 for self and -1 for rival, go to the
            // team.
            var btObj = BattleTeam.Link(parent, dataStore_.id, "battle.selfSquads." + key, i, camera_, 1f);
            btObj.actions = actions;
            selfTeams_.Add(key, btObj);
        }

        var root = dataStore_.GetValue(string.Empty) as JObject;
        // Read from the store's root object, not the battle object, and applied only to rival
        // teams.
        var isBoss = root.Property("bossType") != null && root["bossType"].ToString() == "normal";

        var rivalsquads = data_.SelectToken("rivalSquads") as JObject;
        for (var i = 0; i < 3; i++) {
            var key = "squad_" + (i + 1);
            if (rivalsquads.Property(key) == null) {
                continue;
            }
            var parent = new GameObject(key);
            Util.Parent(rightRoot, parent);
            var btObj = BattleTeam.Link(parent, dataStore_.id, "battle.rivalSquads." + key, i, camera_, -1f);
            btObj.actions = actions;
            btObj.isBoss = isBoss;
            rivalTeams_.Add(key, btObj);
        }
    }

    void Update() {
        if (leftRoot == null || rightRoot == null) {
            return;
        }
        // Writes the stored yaw back onto each root every frame, keeping the x and z angles the
        // transform already has.
        var rot = leftRoot.gameObject.transform.localEulerAngles;
        rot.y = currRotL;
        leftRoot.gameObject.transform.localEulerAngles = rot;
        rot = rightRoot.gameObject.transform.localEulerAngles;
        rot.y = currRotR;
        rightRoot.gameObject.transform.localEulerAngles = rot;

        foreach (var item in selfTeams_) {
            var bt = item.Value;
            var localRot = bt.transform.eulerAngles;
            // DeltaAngle gives a value from -180 to 180, so factor runs from 0 to 180 degrees away
            // from the side's origin yaw.
            var factor = Mathf.Abs(Mathf.DeltaAngle(localRot.y, originRotL));
            // Self squads scale from 1.3 when facing the origin yaw (factor 0) down to 1.0 when
            // turned 180 degrees away; at 90 degrees, s is 0.5 * 0.3 + 1 = 1.15.
            var s = (1f - factor / 180f) * 0.3f + 1f;
            var scale = bt.transform.localScale;
            scale.Set(s, s, s);
            bt.transform.localScale = scale;
        }

        foreach (var item in rivalTeams_) {
            var bt = item.Value;
            var localRot = bt.transform.eulerAngles;
            var factor = Mathf.Abs(Mathf.DeltaAngle(localRot.y, originRotR));
            // Rival squads use a smaller range, 1.2 down to 1.0.
            var s = (1f - factor / 180f) * 0.2f + 1f;
            var scale = bt.transform.localScale;
            scale.Set(s, s, s);
            bt.transform.localScale = scale;
        }
    }

    /// <summary>
    /// Returns null when the side is not "self" or "rival", or when that side has no such squad
    /// key.
    /// </summary>
    private BattleTeam GetTeam(string side, string teamKey) {
        var team = default(BattleTeam);
        switch (side) {
            case "self":
                if (selfTeams_.ContainsKey(teamKey)) {
                    team = selfTeams_[teamKey];
                }
                break;
            case "rival":
                if (rivalTeams_.ContainsKey(teamKey)) {
                    team = rivalTeams_[teamKey];
                }
                break;
        }
        return team;
    }

    /// <summary>
    /// Does nothing when the requested squad is already active on that side, so repeated calls cost
    /// no wait.
    /// </summary>
    private IEnumerator SetActive(string side, string teamKey) {
        var team = GetTeam(side, teamKey);
        switch (side) {
            case "self":
                if (leftActiveTeam != team) {
                    leftActiveTeam = team;
                    foreach (var kvp in selfTeams_) {
                        // The squad leaving slot 0 moves to the new squad's slot if slot 0 is its
                        // own home; otherwise it goes back to its own slot.
                        if (kvp.Value != team && kvp.Value.currIndex_ == 0) {
                            if (kvp.Value.index_ == 0) {
                                kvp.Value.ChangeIndex(team.index_).Run(CoroutineTag);
                            } else {
                                kvp.Value.RestoreIndex().Run(CoroutineTag);
                            }
                        }
                        // The active squad is tinted white and every other squad on that side
                        // grey.
                        kvp.Value.SetTintColor(kvp.Value == team ? Color.white : Color.grey);
                    }
                    // Moves the chosen squad into slot 0, then waits one second scaled by
                    // timeFactor.
                    team.ChangeIndex(0).Run(CoroutineTag);
                    yield return new WaitForSeconds(timeFactor * 1f);
                }
                break;
            case "rival":
                if (rightActiveTeam != team) {
                    rightActiveTeam = team;
                    foreach (var kvp in rivalTeams_) {
                        if (kvp.Value != team && kvp.Value.currIndex_ == 0) {
                            if (kvp.Value.index_ == 0) {
                                kvp.Value.ChangeIndex(team.index_).Run(CoroutineTag);
                            } else {
                                kvp.Value.RestoreIndex().Run(CoroutineTag);
                            }
                        }
                        kvp.Value.SetTintColor(kvp.Value == team ? Color.white : Color.grey);
                    }
                    team.ChangeIndex(0).Run(CoroutineTag);
                    yield return new WaitForSeconds(timeFactor * 1f);
                }
                break;
        }
        yield return null;
    }

    /// <summary>
    /// Checks squad_1, squad_2 and squad_3 in order and activates the first with HP above zero; a
    /// missing squad counts as zero HP, and if none are alive nothing changes.
    /// </summary>
    private IEnumerator ShowFirstAliveTeam(string side) {
        switch (side) {
            case "self":
                var teamsData = data_["selfSquads"] as JObject;
                for (var i = 1; i <= 3; i++) {
                    var key = "squad_" + i;
                    var teamData = teamsData[key] as JObject;
                    var hp = teamData != null ? teamData.Value<int>("HP") : 0;
                    if (hp > 0) {
                        yield return SetActive(side, key).Run(CoroutineTag);
                        break;
                    }
                }
                break;
            case "rival":
                var teamsData2 = data_["rivalSquads"] as JObject;
                for (var i = 1; i <= 3; i++) {
                    var key = "squad_" + i;
                    var teamData = teamsData2[key] as JObject;
                    var hp = teamData != null ? teamData.Value<int>("HP") : 0;
                    if (hp > 0) {
                        yield return SetActive(side, key).Run(CoroutineTag);
                        break;
                    }
                }
                break;
        }
        yield return null;
    }
    /// <summary>
    /// Waits one frame first; without battle data or a "rounds" array it ends without playing
    /// anything.
    /// </summary>
    public IEnumerator PlayBattle() {
        yield return null;
        if (data_ == null) {
            yield break;
        }
        var rounds = data_["rounds"] as JArray;
        if (rounds != null) {
            for (var i = 0; i < rounds.Count; i++) {
                var round = rounds[i] as JObject;
                yield return PlayRound(round).Run(CoroutineTag);
            }
        }
    }

    private IEnumerator PlayCombo() {
        yield return null;
    }

    /// <summary>
    /// Focuses the attacker, then activates the attacker and defender squads in that order before
    /// the skills play.
    /// </summary>
    private IEnumerator PlayRound(JObject round) {

        actions.Emit<string, string>(EventFocus, round["attackTeam"].ToString(), round["attackSquad"].ToString());
        yield return SetActive(round["attackTeam"].ToString(), round["attackSquad"].ToString()).Run(CoroutineTag);
        yield return SetActive(round["defendTeam"].ToString(), round["defendSquad"].ToString()).Run(CoroutineTag);
        var skills = round["skills"] as JArray;
        // Skills play strictly in sequence, each waited on fully before the next starts.
        for (var s = 0; s < skills.Count; s++) {
            yield return PlaySkill(skills[s] as JObject).Run(CoroutineTag);
        }
        // Empty strings clear the focus once all of the round's skills are done.
        actions.Emit<string, string>(EventFocus, string.Empty, string.Empty);
        // Squads may have been knocked out during the round, so each side moves its active slot to
        // its first squad still alive.
        yield return ShowFirstAliveTeam(round["attackTeam"].ToString()).Run(CoroutineTag);
        yield return ShowFirstAliveTeam(round["defendTeam"].ToString()).Run(CoroutineTag);
    }

    private IEnumerator PlaySkill(JObject skill) {
        var type = skill["type"].ToString();
        // "skill" and "normal" share one playback path; an unrecognised type plays nothing and
        // only waits a frame.
        switch (type) {
            case "skill":
                yield return PlaySkill_skill(skill).Run(CoroutineTag);
                break;
            case "normal":
                yield return PlaySkill_skill(skill).Run(CoroutineTag);
                break;
            case "buff":
                yield return PlaySkill_buff(skill).Run(CoroutineTag);
                break;
        }
        yield return null;
    }

    private IEnumerator PlaySkill_skill(JObject skill) {
        var trackLogs = string.Empty;
        trackLogs += "===========================Play Skill=================" + skill.ToString();
        ZENLANIX.Debug.Log(trackLogs);
        var team = GetTeam(skill["triggerTeam"].ToString(), skill["triggerSquad"].ToString());
        // The cast animation runs to the end before any of the skill's effects start.
        var aniTime = team.CastSkill(skill);
        yield return aniTime.Run(CoroutineTag);
        var effects = skill["effects"] as JArray;
        if (effects != null) {
            for (var i = 0; i < effects.Count; i++) {
                var effect = effects[i] as JObject;
                yield return PlayEffect(effect, team).Run(CoroutineTag);
            }
        }
    }

    /// <summary>
    /// Buffs play no cast animation; their effects start at once, with the triggering squad passed
    /// along as the source.
    /// </summary>
    private IEnumerator PlaySkill_buff(JObject skill) {
        var team = GetTeam(skill["triggerTeam"].ToString(), skill["triggerSquad"].ToString());

        var effects = skill["effects"] as JArray;
        if (effects != null) {
            for (var i = 0; i < effects.Count; i++) {
                var effect = effects[i] as JObject;
                yield return PlayEffect(effect, team).Run(CoroutineTag);
            }
        }
    }

    /// <summary>
    /// Every squad named in "effectSquads" on the "effectTeam" side plays the effect in turn, each
    /// waiting for the previous one.
    /// </summary>
    private IEnumerator PlayEffect(JObject effect, BattleTeam attacker) {
        var effectSide = effect["effectTeam"].ToString();
        var effectTeams = effect["effectSquads"] as JArray;
        if (effectTeams != null) {
            for (int i = 0; i < effectTeams.Count; i++) {
                var team = GetTeam(effectSide, effectTeams[i].ToString());
                yield return team.PlayEffect(effect, attacker).Run(CoroutineTag);
            }
        }
    }

    /// <summary>
    /// Tints the named squad white and the rest of that side grey; an unknown side changes nothing.
    /// </summary>
    private void SetGrey(string side, string teamKey) {
        switch (side) {
            case "self":
                foreach (var kvp in selfTeams_) {
                    kvp.Value.SetTint(teamKey != kvp.Key ? Color.grey : Color.white);
                }
                break;
            case "rival":
                foreach (var kvp in rivalTeams_) {
                    kvp.Value.SetTint(teamKey != kvp.Key ? Color.grey : Color.white);
                }
                break;
        }
    }

    #endregion Public Methods
}
