/*
 * Static helpers over the game config in the "gds" data store, parsed once into a cached GDSVO on
 * first access. Card lookups turn config rows into fresh DeckItemVO instances. The enhance preview
 * adds up feeder exp, applies level-ups from the grow table and then recomputes HP and ATK. Cost
 * helpers sum rarity and grow-table prices. Squad unlock levels are built once from the
 * player-level table and cached, so they do not change if that table is replaced later.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using ZENLANIX;

public static class GDSUtil {
	private static GDSVO gdsVO_ = null;
	private static int[] unlockLevel;

	public static GDSVO gdsVO
	{
		get{
			// The whole store value is turned into text and parsed into GDSVO. A parse failure
			// caches an empty GDSVO, so later reads do not try again; the setter replaces the
			// cache.
			if (gdsVO_ == null) {
				ZENLANIX.DS.DataStore jsonDS = ZENLANIX.Facade.Instance.dataStoreManager.GetDataStore ("gds");
				try{
					gdsVO_ = ZENLANIX.JSON.ParseObject<GDSVO> (jsonDS.GetValue (string.Empty).ToString ());
				} catch (System.Exception e) {
					gdsVO_ = new GDSVO ();
					ZENLANIX.Debug.LogError (" gds parse error \n" + e.ToString ());
				}
			}
			return gdsVO_;
		}

		set{
			gdsVO_ = value;
		}
	}

	public static GDS_CardVO gds_GetCard (object key)
	{
		if (gdsVO != null) 
		{
			string _key = key.ToString ();
			// Keys are compared as text, so an int and a string with the same digits find the same
			// card; a missing key returns null.
			if (gdsVO.card.ContainsKey (_key))
				return gdsVO.card [_key];
		}

		return null;
	}

	public static DeckItemVO gds_GetDeckItemVO(int cardId)
	{
		GDS_CardVO node = gds_GetCard (cardId.ToString ());
		return node != null ? node.ToDeckItemVO() : null;
	}

	public static int[] gds_GetUnlockLevel()
	{
		// When the parsed config lacks playerLevel, it is filled from the store's own playerLevel
		// entry. On failure an empty table is used, which gives zero squad slots.
		if (gdsVO.playerLevel == null)
		{
			ZENLANIX.DS.DataStore jsonDS = ZENLANIX.Facade.Instance.dataStoreManager.GetDataStore("gds");
			try {
				gdsVO.playerLevel = ZENLANIX.JSON.ParseObject<Dictionary<string,PlayerLevelVO>>(jsonDS.GetValue("playerLevel").ToString());
			} catch (System.Exception) {
				gdsVO.playerLevel = new Dictionary<string, PlayerLevelVO>();
				ZENLANIX.Debug.Log(" gdsVO.playerLevel parse error ");
			}
		}

		if (unlockLevel == null)
		{
			// get max squad size
			int maxSquadIndex = gds_GetMaxSquadIndex();

			// For each squad size n = i + 1 this finds the lowest level whose maxSquad equals n.
			// Example: levels 1 to 4 at maxSquad 1 and level 5 at maxSquad 2 give {1, 5}. A size
			// that no row has exactly stays at Int32.MaxValue.
			unlockLevel = new int[maxSquadIndex];
			for (int i = 0; i < maxSquadIndex; ++i) 
			{
				unlockLevel[i] = Int32.MaxValue;

				foreach(PlayerLevelVO p in gdsVO.playerLevel.Values)
				{
					if(p.maxSquad == (i + 1) && p.level <= unlockLevel[i])
					{
						unlockLevel[i] = p.level;
					}
				}
			}
		}

		return unlockLevel;
	}

	public static int gds_GetMaxSquadIndex()
	{
		if (gdsVO == null || (gdsVO != null && gdsVO.playerLevel == null))
		{
			return 0;
		}

		int max_squad_count = 0;
		foreach(PlayerLevelVO p in gdsVO.playerLevel.Values)
		{
			if (p.maxSquad > max_squad_count)
			max_squad_count = p.maxSquad;
		}

		return max_squad_count;
	}

	public static int gds_GetLevelMaxCard()
	{
		if (gdsVO == null || (gdsVO != null && gdsVO.playerLevel == null))
		{
			return 0;
		}
		int curLvl = PlayerInfoUtil.level;

		foreach(PlayerLevelVO p in gdsVO.playerLevel.Values)
		{
			if (p.level == curLvl)
			{
				return p.maxCard;
			}
		}
		return 0;
	}

	// saving parties unlocks with the last squad (the level from which maxSquad is highest)
	public static int gds_CanSavePartyLevel()
	{
		int[] levels = gds_GetUnlockLevel();
		// The last entry is the unlock level of the largest squad size. An empty table gives 0, so
		// saving is allowed at any level of 0 or more.
		return levels.Length > 0 ? levels[levels.Length - 1] : 0;
	}

	public static bool gds_CanSaveParty()
	{
		return PlayerInfoUtil.level >= gds_CanSavePartyLevel();
	}

	public static Dictionary<string,SkillVO> gds_GetSkill()
	{
		if (gdsVO != null) {
			return gdsVO.skill;
		}
		return null;
	}

	//------------------------------------------------

	public static DeckItemVO GetCard(string id) {
		if (String.IsNullOrEmpty (id)) {
			return null;
		}

		if (gdsVO == null) {
			return null;
		}

		if (gdsVO.card == null) {
			return null;
		}

		DeckItemVO deckItem = null;
		GDS_CardVO card = null;
		gdsVO.card.TryGetValue(id, out card);

		if (card != null) {
			deckItem = card.ToDeckItemVO();
		}

		return deckItem;
	}

	public static int gds_CalcEvolveCost(DeckItemVO vo1, DeckItemVO vo2) {
		float ret = 0;
		if (vo1 == null || vo2 == null) {
			return 0;
		}

		// Evolve cost is the rarity BaseEvolveCost of the first card's star, plus fatherprice at
		// its level, plus motherprice at the second card's level, truncated to int. The numbers
		// become text keys, and a missing row throws KeyNotFoundException.
		ret = gdsVO.rare [vo1.star + string.Empty].BaseEvolveCost
		+ gdsVO.grow [vo1.level + string.Empty].fatherprice
		+ gdsVO.grow [vo2.level + string.Empty].motherprice;

		return (int)ret;
	}

	public static int gds_CalcEnhanceCost(DeckItemVO leader, List<DeckItemVO> trashList) {
		GDS_RareVO cfg_rare      = gds_getRareVO        (leader.star);
		GDS_GrowVO cfg_leader    = gds_getGrowVO        (leader.level);
		if(cfg_rare == null)throw new System.Exception("gds error when calling CalcEnhanceCost(), null == rareVO");
		if(cfg_leader == null)throw new System.Exception("gds error when calling CalcEnhanceCost(), null == cfg_leader");
		// Start from the leader's rarity merge cost plus targetprice at its level; each non-null
		// feeder then adds its feeder price. Example: 100 + 50 with feeders at 20 and 30 gives
		// 200.
		float ret = cfg_rare.BaseMergeCost + cfg_leader.targetprice;
		foreach(DeckItemVO item in trashList)
		{
			if (item == null) {
				continue;
			}
			ret += getFeederPrice(item);
		}
		return (int)ret;
	}

	static private float getFeederPrice(DeckItemVO feeder)
	{
		GDS_GrowVO cfg_trash     = gds_getGrowVO(feeder.level);
		float rate = 0;
		switch (feeder.star)
		{
		case 1:
			rate = cfg_trash.feederprice1; break;
		case 2:
			rate = cfg_trash.feederprice2; break;
		case 3:
			rate = cfg_trash.feederprice3; break;
		case 4:
			rate = cfg_trash.feederprice4; break;
		case 5:
			rate = cfg_trash.feederprice5; break;
		case 6:
			rate = cfg_trash.feederprice6; break;
		case 7:
			rate = cfg_trash.feederprice7; break;
		case 8:
			rate = cfg_trash.feederprice8; break;
		}
		// Stars 1 to 8 pick a per-star price. Any other star, or a per-star price of 0 or less,
		// falls back to the general feederprice.
		return rate > 0 ? rate : cfg_trash.feederprice;
	}
	
	public static bool gds_CanEnhanced(DeckItemVO leaderCard, List<DeckItemVO>trashList){
		DeckItemVO tempCard = gds_CalcEnhancedPreview (leaderCard, trashList);
		// Runs the whole preview and returns false when the result sits at max level, which
		// includes a leader that is already at max.
		if (tempCard.maxLevel == tempCard.level)
			return false;
		return true;
	}
	
	public static DeckItemVO gds_CalcEnhancedPreview(DeckItemVO leaderCard, List<DeckItemVO> trashList) {
		// Works on a copy so the leader card is left unchanged. The level cap comes from the
		// card's config row, not from the copy's maxLevel field.
		DeckItemVO ret = new DeckItemVO().CopyFrom(leaderCard);
		int maxLvl = gds_GetCard (ret.id.ToString ()).MaxLevel;
		foreach(DeckItemVO item in trashList)
		{
			if(item == null)
				continue;

			if (ret.level >= maxLvl)
				break;

			GDS_SpecialEnhanceVO specialEnhance = gds_getSpecialEnhanceVO(item.id);
			if (specialEnhance == null) {
				GDS_RareVO cfg_rare = gds_getRareVO(item.star);
				GDS_CardEvloveLevelVO cfg_evolve = gds_getEvolveVO(item.evolveLevel);
				// Ordinary feeder exp is rarity BaseExp × evolve-level BaseExp, plus 70% of the
				// feeder's total accumulated exp. Example: 10 × 2 + 0.7 × 100 = 90.
				float otherExp = (float)(cfg_rare.BaseExp * cfg_evolve.BaseExp 
				                  + gds_GetCardTotalExp(item) * 0.7) ;

				ret.exp += (int)otherExp;
			} else if (specialEnhance.addLvl != 0) {
				var level = ret.level + specialEnhance.addLvl;
				ret.level = Mathf.Min(maxLvl, level);
				ret.exp = 0;
			} else if (specialEnhance.addExp != 0) {
				ret.exp += specialEnhance.addExp;
			}

			// Turning exp into levels after each feeder lets the next feeder's max-level check see
			// the new level.
			gds_UpdateLevelWithExp(ret);
		}
		gds_UpdateHpAtk(ret);
		return ret;
	}
	
	private static DeckItemVO gds_UpdateLevelWithExp(DeckItemVO leader) {
		ZENLANIX.Debug.Log("_UpdateLevel_With_Exp  card = "+ leader.id + " exp = " + leader.exp + " lv = " + leader.level + "\n");
		int maxLvl = gds_GetCard (leader.id).MaxLevel;
		// Spends exp one level at a time at the cost for the current level and star. Example:
		// level 3 with exp 250 and costs 100 then 200 reaches level 4 with 150 left, which is
		// short of the 200 needed next.
		for (int i = leader.level; i < maxLvl; ++i) {
			var exp = getGrowExp(i, leader.star);
			if (leader.exp < exp) 
			{
				break;
			}
			++leader.level;
			leader.exp -= (int)exp;
		}

		if (leader.level < maxLvl) {
			leader.EXP = (int)getGrowExp(leader.level, leader.star);
		} else {
			leader.level = maxLvl;
			leader.EXP = leader.exp = 1;
		}

		return leader;
	}

	private static float getGrowExp (int lv, int star)
	{
		GDS_GrowVO cfg = gds_getGrowVO(lv);
		if(cfg == null)
			throw new System.Exception("gds error when calling getGrowExp(), return null ");
		
		float exp = 0;
		switch(star){
		case 1:
			exp = cfg.exp1; break;
		case 2:
			exp = cfg.exp2; break;
		case 3:
			exp = cfg.exp3; break;
		case 4:
			exp = cfg.exp4; break;
		case 5:
			exp = cfg.exp5; break;
		case 6:
			exp = cfg.exp6; break;
		case 7:
			exp = cfg.exp7; break;
		case 8:
			exp = cfg.exp8; break;
		}
		
		// A star outside 1 to 8, or a per-star column of 0 or less, falls back to the shared exp
		// column; a missing grow row throws.
		return exp > 0 ? exp : cfg.exp;
	}

	public static DeckItemVO gds_UpdateHpAtk(DeckItemVO card) {
		string belongID = gds_GetCard(card.id).GrowType;
		float hp = card.baseHP;
		float atk = card.baseATK;
		ZENLANIX.Debug.Log ("baseHP = " + hp + " baseATK=" + atk + "\n");
		GDS_GrowVO cfg = gds_getGrowVO(card.level);
		float hpRatio = 0;
		float atkRatio = 0;
		string[] arrRatio = null;

		if(belongID.Equals("Type1")){
			arrRatio = cfg.Type1_grow.Split(',');
		}else if(belongID.Equals("Type2")){
			arrRatio = cfg.Type2_grow.Split(',');
		}

		// One value scales both stats, and two values are HP then ATK. A value that fails to parse
		// leaves its ratio at 0, so that stat becomes 0. Example: "1.5,2" with base 100 and 50
		// gives HP 150 and ATK 100.
		if(arrRatio.Length == 1)
		{
			float.TryParse(arrRatio[0], out hpRatio);
			atkRatio = hpRatio;
		}
		else if(arrRatio.Length == 2)
		{
			float.TryParse(arrRatio[0], out hpRatio);
			float.TryParse(arrRatio[1], out atkRatio);
		}

		hp *= hpRatio;
		atk *= atkRatio;

		card.HP = (int)hp;
		card.ATK = (int)atk;
		return card;
	}

	public static int gds_GetCardTotalExp(DeckItemVO card) {
		// Total exp is the current exp plus each level-up cost from level 1 to the level below the
		// current one. Example: level 3 with exp 20 and costs 100 and 200 gives 320.
		float ret = card.exp;
		for (int i = 1; i < card.level; ++i)
			ret += getGrowExp (i, card.star);
		ZENLANIX.Debug.Log("card id= "+card.id+" lv="+ card.level+" star="+ card.star+"exp="+ret+"\n");
		return (int)ret;
	}

	//------------------------------------------------
	public static GDS_CardVO gds_GetNextEvolveCard (object key)
	{	
		string _key = key.ToString ();
		GDS_CardVO ret = gds_GetCard(_key);
		if (ret != null) {
			// Follows one step of the evolve chain through nextEvolve; the result is null when
			// either the card or the next card is missing.
			ret = gds_GetCard(ret.nextEvolve + string.Empty);
		}

		return ret;
	}

	public static GDS_GrowVO gds_getGrowVO (object key)
	{	
		string _key = key.ToString ();
		// These lookups turn the key into text and return null for a missing row instead of
		// throwing.
		return gdsVO.grow.ContainsKey (_key) ? gdsVO.grow [_key] : null; 
	}

	public static GDS_RareVO gds_getRareVO (object key)
	{	
		string _key = key.ToString ();
		return gdsVO.rare.ContainsKey (_key) ? gdsVO.rare [_key] : null; 
	}

	public static GDS_CardEvloveLevelVO gds_getEvolveVO (object key)
	{	
		string _key = key.ToString ();
		return gdsVO.evolveLevel.ContainsKey (_key) ? gdsVO.evolveLevel [_key] : null; 
	}

	public static GDS_SpecialEnhanceVO gds_getSpecialEnhanceVO (object key)
	{	
		string _key = key.ToString ();
		return gdsVO.specialEnhance.ContainsKey (_key) ? gdsVO.specialEnhance [_key] : null; 
	}

	public static GDS_SkillEffect getSkillEffect (string id)
	{
		if(null != gdsVO.skillEffect && gdsVO.skillEffect.ContainsKey(id))
		{
			return gdsVO.skillEffect [id];
		}

		return null;
	}

	public static SkillVO getSkill (string id)
	{
		if(null != gdsVO.skill && gdsVO.skill.ContainsKey(id))
		{
			return gdsVO.skill [id];
		}
		return null;
	}
}
