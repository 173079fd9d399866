/*
 * Drives one battle team's on-screen squad from a JSON data node. The first data change builds one
 * BattleFigure per card object under a shared offset node, and UpdatePosition places the team on a
 * circle of radius 2.5 and each figure on its formation cells. Combat coroutines for effects,
 * attacks, buffs and slot swaps run under the "Combat" tag. They edit the bound JObject in place
 * through ChangeProperty and the buff helpers and announce changes with EventRefresh. Visual
 * effects go through a per-team EffectPool that Update ages each frame, and PlayEffect ends every
 * effect with a death or revival check.
 */
using ZENLANIX;
using FC.DS;
using ZENLANIX.UI;
using Newtonsoft.Json.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BattleTeam : UIDataLink
{
    public const float degreePerUnit = 22.5f;

    public const float attackTime = 0.7f;
    public const float shakeTime = 0.5f;
    private const string PropertyHP = "HP";
    private const string PropertyMaxHP = "maxHP";
    private const string PropertyATK = "ATK";
    private const string PropertyMaxATK = "maxATK";

    /// <summary>
    /// Angle between team slots, chosen by screen aspect: 140 at 4:3 (1.3333) down to 120 at 16:9
    /// (1.7778). Mathf.Lerp clamps its factor, so narrower or wider screens stay at those ends; an
    /// aspect of 1.5556 gives a factor of 0.5 and 130 degrees.
    /// </summary>
    public static float degreePerTeam
    {
        get
        {
            float currAspect = (float)Screen.width / (float)Screen.height;
            // aspect 1.3333 - 1.77778;
            return Mathf.Lerp(140.0f, 120.0f, (currAspect - 1.3333333f) / 0.44444442f);
        }
    }
    /// <summary>
    /// Assigned slot, set by Link; GetTeamRot turns 1 and 2 to the two sides and leaves any other
    /// value unrotated.
    /// </summary>
    public int index_ = -1;

    /// <summary>
    /// Slot the team currently stands in; it differs from index_ after ChangeIndex has moved the
    /// team elsewhere, until RestoreIndex brings it back.
    /// </summary>
    public int currIndex_ = -1;

    private Camera camera_;

    private float radius_ = 2.5f;
    /// <summary>
    /// Side sign from Link: it flips slot rotation and mirrors formation z, and a negative value is
    /// passed to BattleFigure.Link as its last flag.
    /// </summary>
    private float direction_ = 1.0f;

    private const float fomationTime = 0.5f;

    /// <summary>
    /// Bound team node, read for cards, HP, maxHP and squadId and edited in place for HP, ATK, buff
    /// and buffList.
    /// </summary>
    private JObject data_;

    public bool isBoss;

    /// <summary>
    /// Figures in card order; card entries that are not JSON objects get no figure.
    /// </summary>
    List<BattleFigure> members_ = new List<BattleFigure>();

    private EffectPool effectPool_ = new EffectPool();

    /// <summary>
    /// HP seen at the last death/revive check. Starting at 1 means a first check with positive HP
    /// plays nothing, while a first check at 0 plays the death fade.
    /// </summary>
    private int oldHP = 1;

    /// <summary>
    /// Four cell positions around the team origin; a card occupies cellCount consecutive entries,
    /// with z mirrored by direction_ when used.
    /// </summary>
    Vector3[] formation = new Vector3[]{
                                  new Vector3(0.5f, 0.0f, 0.5f),
                                  new Vector3(0.5f, 0.0f, -0.5f),
                                  new Vector3(-0.5f, 0.0f, 0.3f),
                                  new Vector3(-0.5f, 0.0f, -0.7f),
                                  };

    public Camera camera
    {
        get { return camera_; }
        set { camera_ = value; }
    }

    /// <summary>
    /// Parent of every member object and the node that shake animations move; created on first data
    /// if not assigned.
    /// </summary>
    public GameObject offsetObj;

    /// <summary>
    /// First card; when this team attacks, the leader's id selects its attack VFX in
    /// PlayNormalAttack.
    /// </summary>
    public JObject leader;

    /// <summary>
    /// Builds members only while the list is empty, so later data changes leave the figures as they
    /// are, each bound to its own dataPath_.cards[i] path in the same store. Every PositionChase
    /// starts disabled, with smooth 0.1 times the card index and target offsetObj, and
    /// OpenChaseEffect turns them on during shakes.
    /// </summary>
    public override void OnDataChanged(object data)
    {
        data_ = data as JObject;
        var cards = data_.Value<JArray>("cards");
        if (members_.Count == 0)
        {
            if (offsetObj == null)
            {
                offsetObj = new GameObject("offset");
                Util.Parent(gameObject, offsetObj);
            }

            for (int i = 0; i < cards.Count; ++i)
            {
                var token = cards[i] as JObject;
                if (token == null)
                {
                    continue;
                }
                var member = new GameObject("member" + i);
                Util.Parent(offsetObj, member);

                var path = dataPath_ + string.Format(".cards[{0}]", i);
                var figure = BattleFigure.Link(member, dataStoreID_, path, camera_, 1.0f, 1.0f, true, direction_ < 0.0f);

                members_.Add(figure);

                var chase = member.AddComponent<PositionChase>();

                chase.enabled = false;
                chase.smooth = 0.1f * i;
                chase.target = offsetObj;
            }
            UpdatePosition();

            // Set after members exist; stays null if cards[0] is not an object.
            leader = data_.SelectToken("cards[0]") as JObject;
        }
    }

    /// <summary>
    /// Slot 1 turns by -direction_ times degreePerTeam about the up axis and slot 2 by +direction_
    /// times it, mirroring each other across slot 0; both signs flip for a team with negative
    /// direction_.
    /// </summary>
    Quaternion GetTeamRot(int index)
    {
        switch (index)
        {
            case 1:
                return Quaternion.AngleAxis(-direction_ * degreePerTeam, Vector3.up);
            case 2:
                return Quaternion.AngleAxis(direction_ * degreePerTeam, Vector3.up);
            default:
                return Quaternion.identity;
        }
    }

    /// <summary>
    /// Snaps the team to its assigned slot at radius_ and resets currIndex_ to index_; ChangeIndex
    /// uses the same slot math to animate instead.
    /// </summary>
    public void UpdatePosition()
    {
        currIndex_ = index_;
        var rot = Vector3.right * radius_;
        var teamRot = GetTeamRot(index_);
        gameObject.transform.localPosition = teamRot * rot;
        gameObject.transform.localRotation = Quaternion.identity;

        // Running count of cells used by earlier cards; each cellCount must be at least 1 and the
        // total at most 4, the formation length.
        int cell = 0;
        for (int i = 0; i < members_.Count; ++i)
        {
            // Pairs the i-th member with the i-th card entry's cellCount.
            int cellCount = (int)data_.SelectToken(string.Format("cards[{0}].cellCount", i));

            var offset = Vector3.zero;
            for (int j = 0; j < cellCount; ++j)
            {
                // Vector3 is a value type, so mirroring z on this copy leaves the formation table
                // unchanged.
                var member = formation[j + cell];

                member.z *= direction_;

                offset += member;
            }
            // Averages the occupied cells: a first card with cellCount 2 uses slots 0 and 1 and
            // sits at (0.5, 0, 0); a next card with cellCount 1 uses slot 2 at (-0.5, 0, 0.3 times
            // direction_).
            offset *= 1.0f / cellCount;

            members_[i].gameObject.transform.localPosition = offset;
            members_[i].gameObject.transform.localRotation = Quaternion.identity;

            cell += cellCount;
        }
    }

    /// <summary>
    /// Waits a frame, then, only for skills with triggerSkillId, emits EventCastSkill true, holds
    /// 1.3 seconds, emits false and pauses 0.5 seconds; other skills end after the single frame.
    /// </summary>
    public IEnumerator CastSkill(JObject skill)
    {
        yield return null;
        if (skill["triggerSkillId"] != null)
        {
            actions.Emit("EventCastSkill", skill, true);

            yield return new WaitForSeconds(1.3f);

            actions.Emit("EventCastSkill", skill, false);

            yield return new WaitForSeconds(0.5f);
        }
    }

    /// <summary>
    /// Target slot of a running swap, or -1 when none runs; it keeps a second ChangeIndex from
    /// starting mid-swap.
    /// </summary>
    public int animIndex = -1;

    /// <summary>
    /// A request for the current slot, or one arriving during a swap, ends at once without moving.
    /// The swap lasts 0.5 times timeFactor seconds; each frame the swapX/Y/Z curves place the team
    /// between the old and new slot and swapAlpha sets member alpha. currIndex_ changes only when
    /// the animation ends.
    /// </summary>
    public IEnumerator ChangeIndex(int newIndex)
    {
        if (currIndex_ != newIndex && animIndex == -1)
        {
            animIndex = newIndex;

            var curveX = BattleController.combatCurveSet.GetCurve("swapX");
            var curveY = BattleController.combatCurveSet.GetCurve("swapY");
            var curveZ = BattleController.combatCurveSet.GetCurve("swapZ");
            var curveAlpha = BattleController.combatCurveSet.GetCurve("swapAlpha");
            var origin = Vector3.right * radius_;

            var teamRot = GetTeamRot(newIndex);
            var destPos = teamRot * origin;
            teamRot = GetTeamRot(currIndex_);
            var startPos = teamRot * origin;

            float start = 0.0f;
            float tTime = 0.5f * BattleController.timeFactor;

            while (start < 1.0f)
            {
                var animPos = new Vector3(curveX.Evaluate(start), curveY.Evaluate(start), curveZ.Evaluate(start));
                // Scale multiplies componentwise, so each axis curve value is the fraction of that
                // axis's distance covered.
                animPos.Scale(destPos - startPos);
                gameObject.transform.localPosition = animPos + startPos;

                // Progress grows by frame time over the duration and is clamped to 1 so the loop
                // ends.
                var curr = Mathf.Clamp01(start + ZENLANIX.Time.deltaTime / tTime);
                start = curr;

                SetTintAlpha(curveAlpha.Evaluate(start));

                yield return null;
            }
            currIndex_ = newIndex;
            animIndex = -1;
        }
    }

    /// <summary>
    /// Runs the swap back to index_ and waits for it; nothing moves if the team is already there.
    /// </summary>
    public IEnumerator RestoreIndex()
    {
        yield return ZENLANIX.Coroutines.Run(ChangeIndex(index_), "Combat");
    }

    /// <summary>
    /// Applies one effect entry, then shows its effectId VFX and checks death or revival.
    /// normalAttack plays the attack first and removes effectNum HP afterwards; an "HP" type adds
    /// effectNum directly, so a negative value acts as damage. Other unknown types change no data
    /// but still show VFX and check HP. effectType and effectId must be present.
    /// </summary>
    public IEnumerator PlayEffect(JObject effect, BattleTeam attacker)
    {
        ZENLANIX.Debug.Log("+++++++++++++++++++++++++++Play Skill++++++++++++++++++++++++"+effect.ToString());
        var effectType = effect["effectType"].ToString();
        switch(effectType)
        {
            case "normalAttack":
                int damage = effect.Value<int>("effectNum");
                yield return ZENLANIX.Coroutines.Run(PlayNormalAttack(attacker, damage), "Combat");
                ChangeProperty("HP", -damage);
                break;
            case PropertyHP:
                int deltHP = effect.Value<int>("effectNum");
                ChangeProperty("HP", deltHP);
                break;
            case "addBuff":
                yield return ZENLANIX.Coroutines.Run(AddBuff(effect["buff"] as JObject), "Combat");
                break;
            case "removeBuff":
                yield return ZENLANIX.Coroutines.Run(DelBuff(effect["buff"] as JObject), "Combat");
                break;
            case "triggerBuff":
                yield return ZENLANIX.Coroutines.Run(TriggerBuff(effect["buff"] as JObject), "Combat");
                break;
        }

        // The one-second wait applies only when a definition is found.
        var skilleffectdefine = GDSUtil.getSkillEffect(effect["effectId"].ToString());
        if (skilleffectdefine != null)
        {
            ShowEffect(skilleffectdefine.VFX, 1.5f, 2f);
            yield return new WaitForSeconds(1f);
        }
        else
        {
            ZENLANIX.Debug.LogError("Con not find Skill Effect " + effect["effectId"].ToString()) ; 
        }
        yield return ZENLANIX.Coroutines.Run(PlayDieOrRevive(), "Combat");
    }

    /// <summary>
    /// Runs on the target team. Effect names default to ATK_trigger and BladeATK unless the
    /// attacker's leader card has non-empty TriggerVFX or VFX. The attacker's lunge is started
    /// without waiting, so the hit effect, sound and this team's recoil start 0.4 seconds into it.
    /// </summary>
    public IEnumerator PlayNormalAttack(BattleTeam attacker, int damage)
    {
        if (attacker.isBoss)
        {
            SoundHelper.PlaySFX("SFX/Boss/Attack");
        }
        var startEffect = "ATK_trigger";
        var hitEffect = "BladeATK";
        if (attacker.leader != null && attacker.leader["id"] != null)
        {
            var gdsCard = GDSUtil.gds_GetCard(attacker.leader["id"]);
            if(gdsCard != null)
            {
                if(!string.IsNullOrEmpty(gdsCard.TriggerVFX))
                {
                    startEffect = gdsCard.TriggerVFX;
                }
                if(!string.IsNullOrEmpty(gdsCard.VFX))
                {
                    hitEffect = gdsCard.VFX;
                }
            }
        }
        attacker.ShowEffect(startEffect, 1.5f, 0.1f);
        yield return new WaitForSeconds(0.2f);
        // This team's position in the space of the attacker's parent, used as the lunge offset
        // that the NormalAttack curve scales.
        var offset = attacker.transform.parent.worldToLocalMatrix.MultiplyPoint(transform.position);

        ZENLANIX.Coroutines.Run(attacker.PlayShake("NormalAttack", offset), "Combat");

        yield return new WaitForSeconds(0.4f);
        ShowEffect(hitEffect, 1.5f, 1.0f);
        SoundHelper.PlaySFX("SFX/Battle/Attack");
        yield return ZENLANIX.Coroutines.Run(PlayHit(attacker), "Combat");
        yield return new WaitForSeconds(1.0f);
    }

    /// <summary>
    /// Reuses an inactive pooled instance of the same name before instantiating from
    /// BattleController.effectSet. A new instance is parented here at (0.6, height, 0) with
    /// lifeTime; a reused one keeps its first position and gets GetEffect's default life of 1
    /// second. The tag joins this component's instance id and the name, so RemoveEffect touches
    /// only this team's copies.
    /// </summary>
    private void ShowEffect(string name, float lifeTime = 1.5f, float height = 1.0f)
    {
        ZENLANIX.Debug.Log("-------------------------Show Effect--------------------------"+name);
        if (string.IsNullOrEmpty(name))
        {
            return;
        }
        var effect = effectPool_.GetEffect(name);
        if(effect == null)
        {
            var effectObj = BattleController.effectSet.GetEffect(name);
            if(effectObj != null)
            {
                effect = Instantiate(effectObj) as GameObject;
                Util.Parent(gameObject, effect);
                effect.transform.localPosition = new Vector3(0.6f, height, 0.0f);

                effectPool_.AddEffect(name, effect, lifeTime, GetInstanceID().ToString() + name);
                ZENLANIX.Assets.FixupEditorMaterials(effect);
            }
            else
            {
                ZENLANIX.Debug.LogError("can not find effect vfx " + name);
            }
        }

        if(effect != null)
        {
            effect.SetActive(true);
        }
    }

    /// <summary>
    /// Hides this team's active copies of the named effect at once instead of waiting for their
    /// life to run out.
    /// </summary>
    private void RemoveEffect(string name)
    {
        if(string.IsNullOrEmpty(name))
        {
            return;
        }
        effectPool_.ReleaseEffect(GetInstanceID().ToString() + name);
    }

    /// <summary>
    /// Shows a number above the first member for 1 second, coloured by sign. ChangeProperty passes
    /// -delta, so a loss of 30 arrives as 30 and shows red 30, a heal of 20 arrives as -20 and
    /// shows green 20, and zero shows green 0. Teams without members show nothing.
    /// </summary>
    private void ShowDamageNum(int damage)
    {
        if(members_.Count > 0)
        {
            var member = members_[0];
            var effect = effectPool_.GetEffect("DamageNum");
            if (effect == null)
            {
                var effectObj = BattleController.effectSet.GetEffect("DamageNum");
                if (effectObj != null)
                {
                    effect = Instantiate(effectObj) as GameObject;
                    Util.Parent(member.gameObject, effect);
                    effect.transform.localPosition = new Vector3(0.0f, 1.0f, 0.0f);

                    // Empty tag: damage numbers are hidden only when their life runs out.
                    effectPool_.AddEffect("DamageNum", effect, 1.0f, string.Empty);
                    ZENLANIX.Assets.FixupEditorMaterials(effect);
                }
                else
                {
                    ZENLANIX.Debug.LogError("can not find effect vfx DamageNum");
                }
            }

            if (effect != null)
            {
                effect.SetActive(true);

                var textMesh = effect.GetComponentInChildren<TextMesh>();

                if (textMesh != null)
                {
                    textMesh.text = Mathf.Abs(damage).ToString();
                    textMesh.color = damage > 0 ? Color.red : Color.green;
                }
            }
        }
    }

    /// <summary>
    /// Reacts only when HP crosses zero: from positive to 0 it fades members out over 0.5 seconds
    /// and marks them dead, from 0 to positive it fades them in and marks them alive. Other changes
    /// just record the new HP. The fade finishes before SetAlive and the sound.
    /// </summary>
    IEnumerator PlayDieOrRevive()
    {
        var hp = (int)data_[PropertyHP];
        if (hp != oldHP)
        {
            if(hp == 0 && oldHP != 0)
            {
                // die
                yield return ZENLANIX.Coroutines.Run(SetTintAlpha(1.0f, 0.0f, 0.5f), "Combat");
                foreach (var member in members_)
                {
                    member.SetAlive(false);
                }
                if (isBoss)
                {
                    SoundHelper.PlaySFX("SFX/Boss/Death");
                }
                else
                {
                    SoundHelper.PlaySFX("SFX/Battle/Death");
                }
            }

            if(hp != 0 && oldHP == 0)
            {
                // revive
                yield return ZENLANIX.Coroutines.Run(SetTintAlpha(0.0f, 1.0f, 0.5f), "Combat");
                foreach (var member in members_)
                {
                    member.SetAlive(true);
                }
                SoundHelper.PlaySFX("SFX/Battle/Heal");

            }
            oldHP = hp;

            ZENLANIX.Debug.Log(direction_+"-----------"+data_["squadId"] + " -----"+(hp - oldHP)+"  "+hp);
        }

        yield return null;
    }

    /// <summary>
    /// Unity frame callback that ages pooled effects so expired ones are hidden.
    /// </summary>
    void Update()
    {
        effectPool_.Update(ZENLANIX.Time.deltaTime);
    }

    #region Buff
    /// <summary>
    /// Stores buffs in data_.buff keyed by buffId. A repeated id adds the incoming buffNum to the
    /// stored stack and applies only that increment, with no VFX: a stored ATK stack of 5 plus an
    /// incoming 3 becomes 8 and raises ATK by 3. A new id is stored as a deep copy, applied and
    /// shown.
    /// </summary>
    private IEnumerator AddBuff(JObject buff)
    {
        yield return null;
        var buffs = data_["buff"] as JObject;
        if (buffs == null)
        {
            buffs = new JObject();
            data_["buff"] = buffs;
        }
        var buffID = buff["buffId"].ToString();
        if (buffs.Property(buffID) != null)
        {
            var oltBuff = buffs[buffID] as JObject;
            int buffNum = Util.ParseInt(oltBuff["buffNum"]);
            buffNum += Util.ParseInt(buff["buffNum"]);
            (oltBuff["buffNum"] as JValue).Value = buffNum;
            SyncBuffList();
            CaculateBuff(buff);
            yield break;
        }
        var nBuff = buff.DeepClone();
        buffs.Add(buffID, nBuff);

        SyncBuffList();

        CaculateBuff(buff);
        yield return ZENLANIX.Coroutines.Run(ShowBuffEffect(buff, 1), "Combat");
    }

    /// <summary>
    /// Removes the stored entry and reverses the passed buff with sign -1, using the argument's
    /// buffNum, not the stacked total: with 8 stored and a removal carrying 3, ATK drops by 3.
    /// Expects data_.buff to exist; unknown ids change nothing.
    /// </summary>
    private IEnumerator DelBuff(JObject buff)
    {
        yield return null;
        var buffs = data_["buff"] as JObject;
        var buffID = buff["buffId"].ToString();
        if (buffs.Property(buffID) != null)
        {
            buffs.Property(buffID).Remove();
            SyncBuffList();

            CaculateBuff(buff, -1);
        }
    }

    /// <summary>
    /// Applies the buff with sign 0, so ATK buffs change nothing while Revive still adds buffNum
    /// HP, then shows the buff VFX; the stored buffs are untouched.
    /// </summary>
    IEnumerator TriggerBuff(JObject buff)
    {
        yield return null;
        CaculateBuff(buff, 0);        
        yield return ZENLANIX.Coroutines.Run(ShowBuffEffect(buff, 0), "Combat");
    }

    /// <summary>
    /// Rebuilds buffList as deep copies of the values in data_.buff, in property order, giving a
    /// list view of the keyed object; data_.buff must exist.
    /// </summary>
    void SyncBuffList()
    {
        var buffs = data_["buff"] as JObject;
        var buffList = data_["buffList"] as JArray;
        if (buffList == null)
        {
            buffList = new JArray();
            data_.Add("buffList", buffList);
        }

        buffList.Clear();
        foreach (var buff in buffs.Properties())
        {
            buffList.Add(buff.Value.DeepClone());
        }
    }

    /// <summary>
    /// addOrRemove is 1 for add, -1 for remove and 0 for trigger. Only ATK and Revive alter data:
    /// ATK changes by sign times buffNum, Revive heals buffNum unless removing. EventRefresh is
    /// emitted for every buffType, listed or not.
    /// </summary>
    private void CaculateBuff(JObject buff, int addOrRemove = 1)
    {
        var buffType = buff["buffType"].ToString();
        var buffNum = Util.ParseInt(buff["buffNum"]);
        switch (buffType)
        {
            case "ATK":
                ChangeProperty("ATK", addOrRemove * buffNum);
                break;
            case "AvoidHurt":
                break;
            case "stun":
                break;
            case "freeze":
                break;
            case "silence":
                break;
            case "Revive":
                if (addOrRemove >= 0)
                {
                    ChangeProperty("HP", buffNum);
                }
                break;
        }
        actions.Emit("EventRefresh");
    }

    /// <summary>
    /// Plays the buff sound and, when the buff's effectId has a definition, its VFX with a
    /// one-second wait; a negative addOrRemove plays nothing.
    /// </summary>
    IEnumerator ShowBuffEffect(JObject buff, int addOrRemove)
    {
        GDS_SkillEffect skilleffectdefine = null;
        if (buff != null && buff.Property("effectId") != null)
        {
            var effectID = buff["effectId"].ToString();
            skilleffectdefine = GDSUtil.getSkillEffect(effectID);
        }

        if (addOrRemove >= 0)
        {
            SoundHelper.PlaySFX("SFX/Battle/Buff");

            if (skilleffectdefine != null)
            {
                ShowEffect(skilleffectdefine.VFX, 1.5f, 2f);
                yield return new WaitForSeconds(1f);
            }
        }
        yield return null;
    }
    #endregion
    #region Property

    /// <summary>
    /// Adds delta to an integer field that must already exist, then emits EventRefresh. HP is
    /// clamped to 0..maxHP, plays the heal sound for positive delta and shows the damage number
    /// from delta itself: HP 10 with delta -30 becomes 0 but shows 30. Other fields such as ATK are
    /// not clamped.
    /// </summary>
    private void ChangeProperty(string name, int delta)
    {
        var hp = data_[name] as JValue;
        var newHp = (int)hp;
        newHp += delta;

        if(name == PropertyHP)
        {
            int maxHP = (int)data_[PropertyMaxHP];
            newHp = Mathf.Clamp(newHp, 0, maxHP);
            if(delta > 0)
            {
                // heal
                SoundHelper.PlaySFX("SFX/Battle/Heal");
            }
            ShowDamageNum(-delta);
        }
            
        hp.Value = newHp;

        actions.Emit("EventRefresh");

    }
    #endregion
    #region Animation
    public const float attackStartTime = 0.3f;

    /// <summary>
    /// Recoil: shakes this team along the negated position of the attacker in this team's parent
    /// space, using the shake curve.
    /// </summary>
    public IEnumerator PlayHit(BattleTeam attacker)
    {   
        var curve = BattleController.combatCurveSet.GetCurve("shake");
        var offset = -transform.parent.worldToLocalMatrix.MultiplyPoint(attacker.transform.position);

        yield return ZENLANIX.Coroutines.Run(PlayShake("shake", offset), "Combat");
    }

    /// <summary>
    /// Turns on member chasing, moves offsetObj by offset times the curve value for shakeTime times
    /// timeFactor seconds, then resets offsetObj to zero and turns chasing off. offsetObj exists
    /// only after OnDataChanged has run.
    /// </summary>
    public IEnumerator PlayShake(string curveName, Vector3 offset)
    {
        OpenChaseEffect(true);

        var curve = BattleController.combatCurveSet.GetCurve(curveName);
        float start = 0.0f;
        float tTime = shakeTime * BattleController.timeFactor;

        while (start < 1.0f)
        {
            var progress = curve.Evaluate(start);

            offsetObj.transform.localPosition = offset * progress;

            var curr = Mathf.Clamp01(start + ZENLANIX.Time.deltaTime / tTime); ;
            start = curr;
            yield return null;
        }
        offsetObj.transform.localPosition = Vector3.zero;

        OpenChaseEffect(false);
    }

    public void SetTint(Color tint)
    {
        for (int i = 0; i < members_.Count; ++i)
        {
            var member = members_[i];
            member.tint = tint;
        }
    }

    /// <summary>
    /// Sets the colour while keeping each member's own alpha.
    /// </summary>
    public void SetTintColor(Color color)
    {
        for (int i = 0; i < members_.Count; ++i)
        {
            var member = members_[i];
            var tint = member.tint;
            tint.r = color.r;
            tint.g = color.g;
            tint.b = color.b;
            member.tint = tint;
        }
    }

    /// <summary>
    /// Sets alpha while keeping each member's own colour.
    /// </summary>
    public void SetTintAlpha(float alpha)
    {
        for(int i=0; i<members_.Count; ++i)
        {
            var member = members_[i];
            var tint = member.tint;
            tint.a = alpha;
            member.tint = tint;
        }
    }

    /// <summary>
    /// Fades alpha from 'from' to 'to' over time times timeFactor seconds; progress advances before
    /// each set, so the first set is already past 'from' and the clamped last one is exactly 'to'.
    /// </summary>
    public IEnumerator SetTintAlpha(float from, float to, float time)
    {
        float start = 0.0f;

        float tTime = time * BattleController.timeFactor;

        while (start < 1.0f)
        {
            var currTime = Mathf.Clamp01(start + ZENLANIX.Time.deltaTime / tTime);
            start = currTime;

            SetTintAlpha(Mathf.Lerp(from, to, start));

            yield return null;
        }
    } 
    #endregion

    /// <summary>
    /// Needs the PositionChase that OnDataChanged adds to every member.
    /// </summary>
    public void OpenChaseEffect(bool on)
    {
        for (int i = 0; i < members_.Count; ++i)
        {
            var chase = members_[i].GetComponent<PositionChase>();
            chase.enabled = on;
        }
    }

    /// <summary>
    /// Gets or adds the component and assigns store, path, slot, camera and side before Sync, so
    /// any data handling that follows sees them.
    /// </summary>
    public static BattleTeam Link(GameObject go, string dsID, string path, int index, Camera cam, float dir = 1.0f)
    {
        var battleTeam = go.GetComponent<BattleTeam>();
        if (battleTeam == null)
        {
            battleTeam = go.gameObject.AddComponent<BattleTeam>();
        }

        battleTeam.dataStoreID = dsID;
        battleTeam.dataPath = path;
        battleTeam.index_ = index;
        battleTeam.camera_ = cam;
        battleTeam.direction_ = dir;

        battleTeam.Sync();
        return battleTeam;
    }
}
