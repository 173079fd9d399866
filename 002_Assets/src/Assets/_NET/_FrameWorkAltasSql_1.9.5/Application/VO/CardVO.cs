/*
 * Runtime card model used by decks and by the enhance and evolve calculations, holding level,
 * stats and limits taken from config. It also works out bonus stats from the level and marks boss
 * and special cards.
 */
using UnityEngine;
using FC.DS;

public class DeckItemVO
{
	public string name;
	public int baseId = 0;
	public int gid = 0;
	public int id = 0;
	public int level = 1;
	public int count = 1;   //卡片数量
	public int maxLevel = 0;
	public int HP = 0;
	public int ATK = 0;
	public int skillId = 0;
	private int clan_ = 0;
	public int gender = 0;
	public int cost;
	public int star = 0;
	public int timestamp=0;
	public int gold=0;
	public int exp=0;
	public int EXP=0;
	public int evolveLevel=0;
	public int imgID=0; 
	public int maxEvolveLevel = 0;
	public int baseHP = 0;
	public int baseATK=0;

	public int resType;
	public string specieType;
	public int isGiant;

	public int clan
	{
		get{ return clan_; }
		// Any value above 2 is stored as 2 and anything else, including 0 and negatives, as 1.
		// After any assignment clan is therefore 1 or 2; before the first assignment it is 0.
		set{ clan_ = (value > 2 ? 2 : 1); }
	}
	public bool canEvolve
	{
		get{ return (evolveLevel < maxEvolveLevel); }
	}

	public int getBonusHP()
	{
		float rate = 0;
		if(level == maxLevel)
			rate = 0.1f;
		else
			rate = 0.05f;

		// Example: HP 1000 gives 100 at max level and 50 otherwise, and the cast truncates toward
		// zero.
		return (int)(HP * rate);
	}

	public int getBonusATK()
	{
		float rate = 0;
		if(level == maxLevel)
			rate = 0.1f;
		else
			rate = 0.05f;
		
		return (int)(ATK * rate);
	}

	public bool IsBossCard(){
		if (clan >= 2)
			return true;
		else
			return false;
	}

	public DeckItemVO CopyFrom (DeckItemVO o) {
		name = o.name;
		baseId = o.baseId;
		gid= o.gid;
		id = o.id;
		level = o.level;
		maxLevel = o.maxLevel;
		HP  = o.HP;
		ATK   = o.ATK;
		skillId = o.skillId;
		// Copies the backing field directly, so the setter's 1-or-2 mapping is not applied again.
		clan_   = o.clan_;
		gender = o.gender;
		cost    = o.cost;
		star    = o.star;
		timestamp = o.timestamp;
		gold  = o.gold;
		exp = o.exp;
		EXP = o.EXP;
		evolveLevel = o.evolveLevel;
		imgID = o.imgID;
		maxEvolveLevel = o.maxEvolveLevel;
		baseHP  = o.baseHP;
		baseATK   = o.baseATK;

		isGiant = o.isGiant;

		return this;
	}

	public bool IsSpecialCard(){
		if (isGiant == 1)
			return true;
		return false;
	}
}
