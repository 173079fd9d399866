/*
 * Plays back a battle stored as JSON in a data store, with each side's squads arranged on a circle
 * that turns to bring one squad forward. InitBattle places a left and a right root that face the
 * camera, and InitTeams hangs up to three BattleTeam objects under each root. PlayBattle, when run
 * as a coroutine, plays the rounds in order: it makes the attacker and defender active, plays each
 * skill's cast and effects, then refocuses each side on its first living squad. SetFocus turns a
 * side by tweening currRotL or currRotR. Update copies those yaws onto the roots every frame and
 * enlarges each team the closer it faces its side's origin yaw.
 */
using UnityEngine;
using System;
using ZENLANIX;
using Newtonsoft.Json.Linq;
using System.Collections;
using FC.DS;
using ZENLANIX.Scene;
using System.Collections.Generic;
using ZENLANIX.UI;

public class BattleController_circle : ZENLANIX.UI.UIDataLink
{
	/// <summary>
	/// The curve set.
	/// 最好以静态隋性加载CurveLoader
	/// </summary>
    public static AnimationCurveSet combatCurveSet;

    /// <summary>
    /// The effect set.
    /// 最好以静态隋性加载EffectSet
    /// </summary>
    public static EffectSet effectSet;

    /// <summary>
    /// Tag passed to every Coroutines.Run call here, so all nested battle coroutines are grouped
    /// under one name.
    /// </summary>
    public const string CoroutineTag = "Combat";
    public const string EventRefresh = "EventRefresh";
    public const string EventCastSkill = "EventCastSkill";
    public const string EventFocus = "EventFocus";

    private SceneController scene_;
    private Camera camera_;
    private DataStoreJson dataStore_;
    private JObject data_;

    /// <summary>
    /// Squads are keyed by their data key, such as "squad_2"; GetTeam and SetGrey look them up by
    /// that key, so keys in the battle JSON must match.
    /// </summary>
    private Dictionary<string, BattleTeam> selfTeams_ = new Dictionary<string, BattleTeam>();
    private Dictionary<string, BattleTeam> rivalTeams_ = new Dictionary<string, BattleTeam>();

    /// <summary>
    /// Squad currently in focus on each side; SetActive compares against it, so a side only spins
    /// when focus moves to a different squad.
    /// </summary>
    private BattleTeam leftActiveTeam;
    private BattleTeam rightActiveTeam;

    private GameObject leftRoot;
    private GameObject rightRoot;
    /// <summary>
    /// Yaw of each root when squad_1 is in front, set once in InitBattle; SetFocus offsets from it
    /// and Update measures team scale against it.
    /// </summary>
    private float originRotL;
    private float originRotR;
    /// <summary>
    /// Target yaws written over time by SetFocus and applied to the roots each frame by Update,
    /// which is the only place the roots turn after setup.
    /// </summary>
    private float currRotL;
    private float currRotR;

    /// <summary>
    /// Scales the pause after each focus change in SetActive; a value of 2 turns the 0.3 second
    /// wait into 0.6.
    /// </summary>
    public static float timeFactor = 1;
    public static float smoothTime = 0.3f;

    void Awake()
    {
        // The static assets load once and are then shared by every instance, because later Awake
        // calls find them already set.
        if (combatCurveSet == null)
        {
            combatCurveSet = Assets.Load<AnimationCurveSet>("curve/CombatCurves");
        }
        if (effectSet == null)
        {
            effectSet = Assets.Load<EffectSet>("Art/UI/Combat/CombatEffect");
        }
        
    }


    public void InitBattle(SceneController sc, DataStoreJson ds)
    {
        scene_ = sc;
        dataStore_ = ds;
        // Squads and rounds are all read from the "battle" object; if it is missing or not an
        // object, data_ is null and PlayBattle ends at once.
        data_ = ds.GetValue("battle") as JObject;

        leftRoot = sc.GetMountPoint("left");
        rightRoot = sc.GetMountPoint("right");

        // Without a mount point, each root is created under the scene at z 4 or z -4, so the two
        // sides sit opposite each other.
        if (leftRoot == null)
        {
            GameObject go = new GameObject();
            go.transform.parent = sc.gameObject.transform;
            go.transform.localPosition = new Vector3(0, 0, 4);
            go.transform.localRotation = Quaternion.identity;
            leftRoot = go;
        }
        if (rightRoot == null)
        {
            GameObject go = new GameObject();
            go.transform.parent = sc.gameObject.transform;
            go.transform.localPosition = new Vector3(0, 0, -4);
            go.transform.localRotation = Quaternion.identity;
            rightRoot = go;
        }

        camera_ = sc.camera;


        // Face the camera and keep only the yaw, then turn back by 90 degrees plus half a team's
        // arc; the right root below uses 90 minus half, so the two sides mirror each other.
        leftRoot.transform.LookAt(camera_.transform.position);
        Vector3 localEuler = leftRoot.transform.localEulerAngles;
        localEuler.x = 0;
        localEuler.y -= 90 + BattleTeam.degreePerTeam / 2.0f;
        leftRoot.transform.localEulerAngles = localEuler;
        // This yaw becomes the resting position for squad_1; other squads are reached in SetFocus
        // by adding multiples of degreePerTeam.
        originRotL = localEuler.y;


        rightRoot.transform.LookAt(camera_.transform.position);
        localEuler = rightRoot.transform.localEulerAngles;
        localEuler.x = 0;
        localEuler.y -= 90 - BattleTeam.degreePerTeam / 2.0f;
        rightRoot.transform.localEulerAngles = localEuler;
        originRotR = localEuler.y;

        currRotL = originRotL;
        currRotR = originRotR;

        InitTeams();
        PlayBattle();
    }

    /// <summary>
    /// Builds one BattleTeam for each squad in the data, checking only squad_1 to squad_3. A
    /// missing key is skipped, but indices stay tied to the key, so squad_3 keeps index 2. Teams
    /// are added with Add, so a second call throws on the duplicate keys.
    /// </summary>
    public void InitTeams()
    {
        JObject selfSquads = data_.SelectToken("selfSquads") as JObject;
        for (int i = 0; i < 3; ++i)
        {
            string key = "squad_" + (i + 1);
            if (selfSquads.Property(key) == null)
            {
                continue;
            }
            GameObject go = new GameObject(key);
            ZENLANIX.Util.Parent(leftRoot, go);
            // Self teams get direction 1 and rival teams -1. Each is linked with its slot index
            // and a data path under the matching squads object.
            BattleTeam team = BattleTeam.Link(go, dataStore_.id, "battle.selfSquads." + key, i, camera_, 1);
            team.actions = this.actions;
            selfTeams_.Add(key, team);
        }

        JObject dsData = dataStore_.GetValue(string.Empty) as JObject;
        // Rival squads are marked as boss only when the store's root holds bossType equal to
        // "normal"; an absent bossType leaves them unmarked.
        bool isBoss = (dsData.Property("bossType") != null) && (dsData["bossType"].ToString() == "normal");
        JObject rivalSquads = data_.SelectToken("rivalSquads") as JObject;
        for (int i = 0; i < 3; ++i)
        {
            string key = "squad_" + (i + 1);
            if (rivalSquads.Property(key) == null)
            {
                continue;
            }
            GameObject go = new GameObject(key);
            ZENLANIX.Util.Parent(rightRoot, go);
            BattleTeam team = BattleTeam.Link(go, dataStore_.id, "battle.rivalSquads." + key, i, camera_, -1);
            team.actions = this.actions;
            team.isBoss = isBoss;
            rivalTeams_.Add(key, team);
        }
    }

    /// <summary>
    /// Does nothing until InitBattle has set both roots, then pushes currRotL and currRotR into
    /// them each frame, so coroutines only change the fields.
    /// </summary>
    void Update()
    {
        if (leftRoot == null || rightRoot == null)
        {
            return;
        }

        Vector3 localEuler = leftRoot.gameObject.transform.localEulerAngles;
        localEuler.y = currRotL;
        leftRoot.gameObject.transform.localEulerAngles = localEuler;

        localEuler = rightRoot.gameObject.transform.localEulerAngles;
        localEuler.y = currRotR;
        rightRoot.gameObject.transform.localEulerAngles = localEuler;

        foreach (var kv in selfTeams_)
        {
            BattleTeam team = kv.Value;
            Vector3 euler = team.transform.eulerAngles;
            // Scale is 1 + 0.3 × (1 − angle/180) for self teams and 0.2 for rivals. A self team 0
            // degrees from the origin becomes 1.3, at 90 degrees 1.15, and at 180 degrees 1.0.
            float angle = Mathf.Abs(Mathf.DeltaAngle(euler.y, originRotL));
            float fScale = (1.0f - angle / 180.0f) * 0.3f + 1.0f;
            Vector3 localScale = team.transform.localScale;
            localScale.Set(fScale, fScale, fScale);
            team.transform.localScale = localScale;
        }

        foreach (var kv in rivalTeams_)
        {
            BattleTeam team = kv.Value;
            Vector3 euler = team.transform.eulerAngles;
            float angle = Mathf.Abs(Mathf.DeltaAngle(euler.y, originRotR));
            float fScale = (1.0f - angle / 180.0f) * 0.2f + 1.0f;
            Vector3 localScale = team.transform.localScale;
            localScale.Set(fScale, fScale, fScale);
            team.transform.localScale = localScale;

        }

    }

    /// <summary>
    /// A side other than "self" or "rival" returns null, while an unknown squad key throws
    /// KeyNotFoundException from the dictionary indexer.
    /// </summary>
    private BattleTeam GetTeam(string side, string teamKey)
    {
        BattleTeam team = null;
        switch (side)
        {
            case "self":
                team = selfTeams_[teamKey];
                break;
            case "rival":
                team = rivalTeams_[teamKey];
                break;
        }
        return team;
    }

    /// <summary>
    /// Tints the chosen squad and greys its siblings, then spins the side so that squad takes the
    /// origin yaw. The number after the underscore picks the slot: squad_3 gives index 2 and an end
    /// yaw two team arcs from the origin, negative for self and positive for rival.
    /// </summary>
    private IEnumerator SetFocus(string side, string teamKey, bool bArrow = true)
    {
        // The curve and the timing come from BattleController's static curve set and time factor,
        // not from this class's fields.
        var curve = BattleController.combatCurveSet.GetCurve("spin");

        // Parsing assumes keys shaped like "squad_N"; a key with no number after the underscore
        // makes int.Parse throw.
        string sIndex = teamKey.Substring(teamKey.IndexOf('_') + 1);
        int index = int.Parse(sIndex) - 1;
        float spinTime = 0.8f;

        SetGrey(side, teamKey);

        switch (side)
        {
            case "self":
                float end = - index * BattleTeam.degreePerTeam + originRotL;
                float begin = currRotL;
                float start = 0;
                float tTime = spinTime * BattleController.timeFactor;

                // A target less than a degree away counts as reached, so no frames are spent; the
                // tint change above still applies.
                if (Mathf.Abs(end - begin) < 1)
                {
                    yield break;
                }
                bool bForward = (end < begin);

                BattleTeam bTeam = GetTeam(side, teamKey);

                // Progress runs from 0 to 1 over 0.8 s times the time factor and is shaped by the
                // spin curve. At a factor of 1 and 60 frames a second, that is about 48 frames.
                while (start < 1)
                {
                    float progress = curve.Evaluate(start);
                    currRotL = begin + (end - begin) * progress;
                    start = Mathf.Clamp01(start + ZENLANIX.Time.deltaTime / tTime);
                    yield return null;
                }
                break;
            case "rival":
                end = index * BattleTeam.degreePerTeam + originRotR;
                begin = currRotR;
                start = 0;
                tTime = spinTime * BattleController.timeFactor;

                if (Mathf.Abs(end - begin) < 1)
                {
                    yield break;
                }
                bForward = (end > begin);

                bTeam = GetTeam(side, teamKey);

                while (start < 1)
                {
                    float progress = curve.Evaluate(start);
                    currRotR = begin + (end - begin) * progress;
                    start = Mathf.Clamp01(start + ZENLANIX.Time.deltaTime / tTime);
                    yield return null;
                }
                break;
        }

    }

    /// <summary>
    /// Spins and then pauses 0.3 s times timeFactor only when the side's active squad changes;
    /// asking for the squad that is already active returns after one frame.
    /// </summary>
    private IEnumerator SetActive(string side, string teamKey, bool bArrow = true)
    {
        BattleTeam team = GetTeam(side, teamKey);

        switch (side)
        {
            case "self":
                if (leftActiveTeam != team)
                {
                    leftActiveTeam = team;
                    yield return Coroutines.Run(SetFocus(side, teamKey, bArrow), CoroutineTag);
                    yield return new WaitForSeconds(timeFactor * 0.3f);
                }
                break;
            case "rival":
                if (rightActiveTeam != team)
                {
                    rightActiveTeam = team;
                    yield return Coroutines.Run(SetFocus(side, teamKey, bArrow), CoroutineTag);
                    yield return new WaitForSeconds(timeFactor * 0.3f);
                }
                break;
        }
        yield return null;
    }

    /// <summary>
    /// Picks the lowest-numbered squad with HP above 0, treating a missing squad as 0 HP, and makes
    /// it active. If every squad is down, the side is left as it is.
    /// </summary>
    private IEnumerator ShowFirstAliveTeam(string side)
    {
        switch (side)
        {
            case "self":
                JObject teamsData = data_["selfSquads"] as JObject;
                for (int i = 1; i <= 3; ++i)
                {
                    string key = "squad_" + i;
                    JObject teamData = teamsData[key] as JObject;
                    int hp = teamData != null ? teamData.Value<int>("HP") : 0;
                    if (hp > 0)
                    {
                        yield return Coroutines.Run(SetActive(side, key, false), CoroutineTag);
                        break;
                    }
                }
                break;
            case "rival":
                teamsData = data_["rivalSquads"] as JObject;
                for (int i = 1; i <= 3; ++i)
                {
                    string key = "squad_" + i;
                    JObject teamData = teamsData[key] as JObject;
                    int hp = teamData != null ? teamData.Value<int>("HP") : 0;
                    if (hp > 0)
                    {
                        yield return Coroutines.Run(SetActive(side, key, false), CoroutineTag);
                        break;
                    }
                }
                break;
        }
        yield return null;
    }

    /// <summary>
    /// Waits one frame, then plays the rounds one after another; each round finishes before the
    /// next starts.
    /// </summary>
    public IEnumerator PlayBattle()
    {
        yield return null;

        if (data_ == null)
        {
            yield break;
        }

        JArray rounds = data_["rounds"] as JArray;
        if (rounds != null)
        {
            for (int i = 0; i < rounds.Count; ++i)
            {
                JObject round = rounds[i] as JObject;
                yield return Coroutines.Run(PlayRound(round), CoroutineTag);
            }
        }

    }

    IEnumerator PlayCombo()
    {
        yield return null;
    }

    /// <summary>
    /// Order matters: focus event for the attacker, spin to the attacker and then the defender, all
    /// skills, clear focus with empty strings, then return each side to its first living squad,
    /// which may have changed through losses this round.
    /// </summary>
    private IEnumerator PlayRound(JObject round)
    {
		this.actions.Emit (EventFocus, round["attackTeam"].ToString (), round["attackSquad"].ToString ());

		yield return Coroutines.Run (SetActive (round["attackTeam"].ToString (), round["attackSquad"].ToString ()), CoroutineTag);

		yield return Coroutines.Run (SetActive (round["defendTeam"].ToString (), round["defendSquad"].ToString ()), CoroutineTag);

        JArray skills = round["skills"] as JArray;
        for (int s = 0; s < skills.Count; ++s)
        {
            yield return Coroutines.Run(PlaySkill(skills[s] as JObject), CoroutineTag);
        }

        this.actions.Emit(EventFocus, string.Empty, string.Empty);

        yield return Coroutines.Run(ShowFirstAliveTeam(round["attackTeam"].ToString()), CoroutineTag);
        yield return Coroutines.Run(ShowFirstAliveTeam(round["defendTeam"].ToString()), CoroutineTag);

    }

    /// <summary>
    /// "skill" and "normal" entries both play the cast animation plus effects, "buff" plays effects
    /// only, and any other type is skipped.
    /// </summary>
    private IEnumerator PlaySkill(JObject skill)
    {
        string type = skill["type"].ToString();

        switch (type)
        {
            case "skill":
                yield return Coroutines.Run(PlaySkill_skill(skill), CoroutineTag);
                break;
            case "normal":
                yield return Coroutines.Run(PlaySkill_skill(skill), CoroutineTag);
                break;
            case "buff":
                yield return Coroutines.Run(PlaySkill_buff(skill), CoroutineTag);
                break;
        }
        yield return null;
    }

    /// <summary>
    /// The casting squad's animation finishes before any effect starts, and the effects then play
    /// one at a time in array order.
    /// </summary>
    private IEnumerator PlaySkill_skill(JObject skill)
    {
        ZENLANIX.Debug.Log("===========================Play Skill=================" + skill.ToString());
        BattleTeam team = GetTeam(skill["triggerTeam"].ToString(), skill["triggerSquad"].ToString());
        yield return Coroutines.Run(team.CastSkill(skill), CoroutineTag);

        JArray effects = skill["effects"] as JArray;
        if (effects != null)
        {
            for (int i = 0; i < effects.Count; ++i)
            {
                JObject effect = effects[i] as JObject;
                yield return Coroutines.Run(PlayEffect(effect, team), CoroutineTag);
            }
        }

    }

    private IEnumerator PlaySkill_buff(JObject skill)
    {
        BattleTeam team = GetTeam(skill["triggerTeam"].ToString(), skill["triggerSquad"].ToString());

        JArray effects = skill["effects"] as JArray;
        if (effects != null)
        {
            for (int i = 0; i < effects.Count; ++i)
            {
                JObject effect = effects[i] as JObject;
                yield return Coroutines.Run(PlayEffect(effect, team), CoroutineTag);
            }
        }

    }

    /// <summary>
    /// Each effect names one target side and a list of squad keys; each target squad plays the
    /// effect in turn, with the attacker passed along.
    /// </summary>
    private IEnumerator PlayEffect(JObject effect, BattleTeam attacker)
    {
        string effectSide = effect["effectTeam"].ToString();
        JArray effectTeams = effect["effectSquads"] as JArray;
        if (effectTeams != null)
        {
            for (int i = 0; i < effectTeams.Count; ++i)
            {
                BattleTeam team = GetTeam(effectSide, effectTeams[i].ToString());
                yield return Coroutines.Run(team.PlayEffect(effect,attacker), CoroutineTag);
            }
        }
    }

    /// <summary>
    /// Only the named side changes: its chosen squad is tinted white and the rest grey, and the
    /// other side's tints are left as they were.
    /// </summary>
    private void SetGrey(string side, string teamKey)
    {
        switch (side)
        {
            case "self":
                foreach (var kv in selfTeams_)
                {
                    kv.Value.SetTint(teamKey == kv.Key ? Color.white : Color.grey);
                }
                break;
            case "rival":
                foreach (var kv in rivalTeams_)
                {
                    kv.Value.SetTint(teamKey == kv.Key ? Color.white : Color.grey);
                }
                break;
        }
    }
}
