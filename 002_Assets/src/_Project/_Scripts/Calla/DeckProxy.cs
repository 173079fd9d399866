/*
 * Holds the player's card collection and the deck being edited for the quest or arena party,
 * reading cards, saved deck ids and deck profiles from the client data stores. InitData does the
 * main rebuild. It loads the profile, the squad unlock limit, both saved decks and every owned
 * card. It then lays the chosen party's ids into a new DeckTableData, which the other members read
 * and score. Rank, team-buff and cost helpers turn that table into threshold strings and match
 * them against skill config rows. The save path compares the edited table and profile with the
 * stored copies before filling a network request.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Reflection;

/// <summary>
/// Singleton: the private constructor means every caller shares one card map, skill table and
/// edited deck, so any InitData call changes what all callers see.
/// </summary>
public class DeckProxy
{
	private DeckProxy()
	{	
	}
	
	/// <summary>
	/// MAX is not a stored party: GetCardsInDeck and the scoring helpers treat it as the deck
	/// currently in the table.
	/// </summary>
	public enum PartyType
	{
		QUEST = 0,
		ARENA = 1,
		
		MAX=2
	}
	
	private static DeckProxy instance = null;
	/// <summary>
	/// The first call loads quest data, so a fresh instance always starts in quest mode until
	/// InitData is called with another type.
	/// </summary>
	public static DeckProxy GetInstance()
	{
		if(instance == null)
		{
			instance = new DeckProxy();
			instance.InitData(PartyType.QUEST);
		}
		return instance;
	}
	
	/// <summary>
	/// Reads the JSON profile for the current party and lets it Parse and Check itself. If parsing
	/// throws, the error is only logged and deckProfile keeps its previous object. A party type
	/// without a case also leaves it unchanged.
	/// </summary>
	public void InitDeckProfile()
	{
		try
		{
			switch(partyType)
			{
			case PartyType.QUEST:
				deckProfile = ZENLANIX.JSON.ParseObject<DeckProfileVO>(ZENLANIX.Facade.Instance.dataStoreManager.GetDataStore("deck").GetValue("profileObj").ToString());
				break;
			case PartyType.ARENA:
				deckProfile = ZENLANIX.JSON.ParseObject<DeckProfileVO>(ZENLANIX.Facade.Instance.dataStoreManager.GetDataStore("deck").GetValue("arenaProfileObj").ToString());
				break;
			}
			if(deckProfile != null)
			{
				deckProfile.Parse();
				deckProfile.Check();	
			}
		}
		catch (Exception)
		{
			ZENLANIX.Debug.Log(" deck parse error ");
		}
	}
	
	// 初始化数据
	public void InitData(PartyType type = PartyType.QUEST)
	{
		partyType = type;
		// The profile is loaded before the maps are cleared. If the deck or card parse below
		// fails, the method returns early with empty maps, and the old table and skill data stay
		// in place.
		InitDeckProfile();
		cardMap.Clear();
		cardBaseIdMap.Clear();
		CaculateUnlock(GDSUtil.gds_GetUnlockLevel());
		try {
			// Both saved decks are always loaded, whatever the party, because InAllDeck and
			// canCardSEvolve check membership in either one.
			questDeckIds = ZENLANIX.JSON.ParseObject<int[]>(ZENLANIX.Facade.Instance.dataStoreManager.GetDataStore("deck").GetValue("deck").ToString());
			arenaDeckIds = ZENLANIX.JSON.ParseObject<int[]>(ZENLANIX.Facade.Instance.dataStoreManager.GetDataStore("deck").GetValue("arenaDeck").ToString());
		}catch(Exception) {
			ZENLANIX.Debug.Log(" deck parse error ");
			return;
		}
		int[] deckIds = null ;
		switch(partyType)
		{
		case PartyType.QUEST:
			deckIds = questDeckIds;
			break;
		case PartyType.ARENA:
			deckIds = arenaDeckIds;
			break;
		}

		try {
			allCards = ZENLANIX.JSON.ParseObject<DeckItemVO[]>(ZENLANIX.Facade.Instance.dataStoreManager.GetDataStore("card").GetValue("").ToString());
		} catch(Exception) {
			ZENLANIX.Debug.Log(" card parse error ");
			return;
		}
		
		// cardBaseIdMap counts how many owned evolvable cards share each baseId. GetEvolveCards
		// needs a count of at least 2 before a card can be offered for evolution.
		for(int i = 0, count = allCards.Length; i < count; i++ )
		{
			DeckItemVO vo = allCards[i];
			cardMap[vo.gid] = vo;
			// CardID中：Evolve_Level>1的才能被进化，重复的才能进化
			if(vo.canEvolve)
			{
				AddBaseIdFlag(vo.baseId,1);
			}
		}
		List<DeckItemVO> temp = new List<DeckItemVO>();
		
		// A special card takes four consecutive slots in the saved id array, so the index jumps by
		// 4 and only one table entry is added. Ids missing from cardMap still add a null entry,
		// which keeps empty slots in place.
		for(int i = 0, count = deckIds.Length; i<count; )
		{
			DeckItemVO vo = null;
			cardMap.TryGetValue(deckIds[i],out vo);
			temp.Add(vo);
			if(vo!=null && vo.IsSpecialCard())
			{
				i+=4;
			}
			else
			{
				i++;
			}
		}
	
		// Skills are refreshed before the table is built. The combo index therefore matches the
		// current config when callers score the new table.
		SetSkillData();
		InitTableData(temp);

	}
	
	// --------------------------------------------------
	public DeckItemVO[] GetAllCards()
	{
		return allCards;
	}
	
	/// <summary>
	/// QUEST and ARENA read the saved id arrays and silently drop ids not in cardMap. MAX instead
	/// returns the edited table, which may contain null slots.
	/// </summary>
	public List<DeckItemVO> GetCardsInDeck(PartyType type)
	{
		int[] deckIds = null;
		List<DeckItemVO> vos = new List<DeckItemVO>();
		switch(type)
		{
		case PartyType.QUEST:
			deckIds = questDeckIds;
			break;
		case PartyType.ARENA:
			deckIds = arenaDeckIds;
			break;
		case PartyType.MAX:
			vos = deckTableData.GetItemList();
			return vos;
		}
		for(int i = 0, count = deckIds.Length; i<count; i++)
		{
			DeckItemVO vo = null;
			if (cardMap.TryGetValue(deckIds[i],out vo))
			{
				vos.Add(vo);
			}
		}
		
		return vos;
	}
	
	// 是否在应用的任意队伍中
	public bool InAllDeck(int cardGid)
	{
		// Checks the saved decks, not the table being edited, so unsaved edits do not affect the
		// result.
		foreach(int id in questDeckIds)
		{
			if (id == cardGid)
			{
				return true;
			}
		}
		foreach(int id in arenaDeckIds)
		{
			if (id == cardGid)
			{
				return true;
			}
		}
		return false;
	}
	
	public bool InDeck(PartyType partyType, int cardGid)
	{
		// Any type other than ARENA, including MAX, is checked against the quest deck.
		int[] deck;
		switch(partyType)
		{
			case PartyType.ARENA:
				deck = arenaDeckIds;
				break;
			default:
				deck = questDeckIds;
				break;
		}
		
		foreach(int id in deck)
		{
			if (id == cardGid)
			{
				return true;
			}
		}
		return false;
	}
	// --------------------------------------------------
	
	// --------------------------------------------------
	// skills
	
	void SetSkillData()
	{
	
		// skillGds starts as an empty dictionary, so the first call reloads it. Once it is null,
		// this and later calls return without reloading or rebuilding combos.
		if (skillGds == null)
		{
			return;
		}
		
		skillGds =  GDSUtil.gds_GetSkill();
		
		GenerateCardComboList();
	}
	
	// --------------------------------------------------
	
	public int GetMaxSquadIndex()
	{
		return maxSquadIndex;
	}
	
	/// <summary>
	/// Counts how many leading unlock levels the player has reached, minus one, and stops at the
	/// first level not reached. Example: levels {1,10,20} with player level 15 gives -1+2 = 1, so
	/// squads 0 and 1 are open.
	/// </summary>
	private void CaculateUnlock(int[] levels)
	{
		try {
			maxSquadIndex = -1;
			int level = PlayerInfoUtil.level;
			foreach(int lv in levels)
			{
				if(level >= lv)
				{
					maxSquadIndex++;
				} else {
					break;
				}
			}
		} catch(System.Exception){
			
		}
		// Below the first unlock level, or when reading the levels threw, the value is -1. The
		// clamp keeps squad 0 usable in that case.
		maxSquadIndex = Mathf.Max(0 , maxSquadIndex);
	}
	
	
	// --------------------------------------------------
	// profile modification
	
	public void UseProfile(int idx)
	{
		try {
			DeckProfileOption option = deckProfile.profile.options[idx];
			if(option == null)
				return;
			if(option.isTemp)//暂存
				return;
			if(option.deck == null)
			{
				// A slot with no deck gets twelve empty markers written into the option itself.
				// The slot therefore holds this default from now on.
				option.deck = new string[]{"-1","-1","-1","-1","-1","-1","-1","-1","-1","-1","-1","-1"};
			}
			
			string[] deckIds = option.deck;
			List<DeckItemVO> temp = new List<DeckItemVO>();
			
			for(int i = 0, count = deckIds.Length; i<count; )
			{
				DeckItemVO vo = null;
				int ID;
				// Unparsable ids become 0. Like -1 they normally miss cardMap and yield a null
				// slot, and the same four-slot rule for special cards applies as in InitData.
				int.TryParse(deckIds[i], out ID);
				cardMap.TryGetValue(ID,out vo);
				temp.Add(vo);
				if(vo!=null && vo.IsSpecialCard())
				{
					i+=4;
				}
				else
				{
					i++;
				}
			}
			
			InitTableData(temp);
		} catch(System.Exception){
			
		}
		
	}

	/// <summary>
	/// Copies the edited table and its derived stats into the given slot. Totals use the MAX
	/// default, so they describe the table and not the saved deck. The cost uses the current party,
	/// so CaculateTotalCost does not reload anything.
	/// </summary>
	public void UpdateProfile(int idx)  
	{
		try
		{
			DeckProfileOption option = deckProfile.profile.options[idx];
			if(option == null)
				return;
			if(option.isTemp)//暂存
				return;
			option.deck = deckTableData.ToStrArray();
			option.rank = GetDeckRankByStar();
			option.totalHP = GetSumByProperty("HP");
			option.totalATK = GetSumByProperty("ATK");
			option.totalCost = CaculateTotalCost(partyType);
			
			option.heroImg = null;
			List<DeckItemVO> team_leader = GetAllLeader();
			if(team_leader!=null && team_leader.Count>0)
			{
				// The slot's picture is the first column leader found. It stays null when the
				// table has no leader.
				option.heroImg = team_leader[0];
			}
		} catch(System.Exception){
			
		}
	}
	
	/// <summary>
	/// is current deck the same with some profile?
	/// </summary>
	public bool IsDeckSaved()
	{
		bool ret = false;
		try {
			foreach(DeckProfileOption option in deckProfile.profile.options)
			{
				if(option == null) continue;
				if(option.isTemp)//暂存
					continue;
				if(option.SameWithDeck())
				{
					ret = true;
					break;
				}
			}
		} catch(System.Exception){
			
		}
		return ret;
	}
	
	/// <summary>
	/// True only when every table slot is null; a table with no slots also counts as empty.
	/// </summary>
	public bool IsDeckEmpty()
	{
		List<DeckItemVO> deck = deckTableData.GetItemList();
		foreach(DeckItemVO card in deck)
		{
			if(card != null)
			{
				return false;
			}
		}
		return true;
	}
	// --------------------------------------------------
	
	public void EvolveAddCard(DeckItemVO vo)
	{
		cardMap[vo.gid] = vo;
		if(vo.canEvolve)
		{
			AddBaseIdFlag(vo.baseId,1);
		}
	}
	public void EvolveDelCard(DeckItemVO vo)
	{
		if (cardMap.ContainsKey(vo.gid))
		{
			cardMap.Remove(vo.gid);
		}
		if(vo.canEvolve)
		{
			AddBaseIdFlag(vo.baseId,-1);
		}
	}
	/// <summary>
	/// A negative change to an unknown baseId is dropped rather than stored. Counts can still fall
	/// to zero or below through existing entries.
	/// </summary>
	private void AddBaseIdFlag(int baseId,int addNum)
	{
		if(cardBaseIdMap.ContainsKey(baseId))
		{
			cardBaseIdMap[baseId] += addNum;
		}
		else if(addNum>=0)
		{
			cardBaseIdMap[baseId] = addNum;
		}
	}
	
	/// <summary>
	/// Among cards with exactly the given star, returns the one with the highest cost. Ties keep
	/// the earliest card, and null is returned when none match.
	/// </summary>
	private DeckItemVO GetBestCardByStar(List<DeckItemVO> cards, int star)
	{
		int cost = -1;
		DeckItemVO cardItem = null;
		foreach(DeckItemVO card in cards)
		{
			if(card.star == star && card.cost > cost)
			{
				cardItem = card;
				cost = card.cost;
			}
		}
		return cardItem;
	}
	
	/// <summary>
	/// Skill rows are keyed by the id's decimal string; null when skills are unloaded or the id is
	/// absent.
	/// </summary>
	public SkillVO GetSkill(int id)
	{
		SkillVO skill = null;
		if(skillGds != null)
		{
			string sid = id.ToString();
			if(skillGds.ContainsKey(sid))
			{
				skill = skillGds[sid];
			}
		}
		return skill;
	}
	/// <summary>
	/// Returns the non-null cards of one column; an index outside the table gives an empty list.
	/// </summary>
	public List<DeckItemVO> GetCardInSquad(int index)
	{
		List<DeckItemVO> ret = new List<DeckItemVO>();
		if(deckTableData != null && deckTableData.tableData != null)
		{
			if(index < 0 || index >= deckTableData.tableData.Count)
				return ret;
			foreach(DeckColumnItemData data in deckTableData.tableData[index].itemDatas)
			{
				if(data.cardData != null)
				{
					ret.Add(data.cardData);
				}
			}
		}
		return ret;
	}
	
	public bool IsSquadLocked(int index)
	{
		return (index > maxSquadIndex);
	}
	
	/// <summary>
	/// Returns 0 for a missing table or an index outside it, so callers cannot tell that apart from
	/// a real level of 0.
	/// </summary>
	public int GetUnlockLevel(int idx)
	{
		int[] unlockLevels = GDSUtil.gds_GetUnlockLevel();
		
		if(unlockLevels != null && unlockLevels.Length > idx && idx >= 0)
		{
			return unlockLevels[idx];
		}
		return 0;
	}
	
	/// <summary>
	/// Lists owned cards that are in neither saved deck. Only in quest mode are boss cards left
	/// out, and the filter follows the instance's current party.
	/// </summary>
	public List<DeckItemVO> GetCardsNotInAllDeck()
	{
		List<DeckItemVO> ret = new List<DeckItemVO>();
		foreach(var pair in cardMap)
		{
			if(!InAllDeck(pair.Key))
			{
				if(partyType == PartyType.QUEST)
				{
					//remove boss card from Deck Page
					if(pair.Value != null && pair.Value.IsBossCard())
					{
						continue;
					}
				}
				ret.Add(pair.Value);
			}
		}
		return ret;
	}
	
	/// <summary>
	/// Here the parameter shadows the field, so both the deck check and the boss filter use the
	/// requested party rather than the current one.
	/// </summary>
	public List<DeckItemVO> GetCardsNotInDeck(PartyType partyType)
	{
		List<DeckItemVO> ret = new List<DeckItemVO>();
		foreach(var pair in cardMap)
		{
			if(!InDeck(partyType,pair.Key))
			{
				if(partyType == PartyType.QUEST)
				{
					//remove boss card from Deck Page
					if(pair.Value != null && pair.Value.IsBossCard())
					{
						continue;
					}
				}
				ret.Add(pair.Value);
			}
		}
		return ret;
	}
	/// <summary>
	/// 得到能进化的卡牌
	/// </summary>
	/// <param name="vo">null => 得到辅助进化的卡</param>
	/// <returns></returns>
	public List<DeckItemVO> GetEvolveCards(DeckItemVO vo)
	{
		List<DeckItemVO> retCards = new List<DeckItemVO>();
		DeckItemVO card;
		// 将CARDMAP中所有可进化的卡取出来
		foreach(var pair in cardMap)
		{
			card = pair.Value;
			// 验证基础条件 检查卡牌是否是可进化的 卡牌有一个 baseid的数字，这个数字在数据中出现次数大于1则为可进化卡
			if(!card.canEvolve || !cardBaseIdMap.ContainsKey(card.baseId) || cardBaseIdMap[card.baseId]<2)
			{
				continue;
			}
			// && binds tighter than ||, so this reads as (vo is null and a next evolution exists)
			// or (vo is set and vo can absorb this card).
			if(vo == null && GDSUtil.gds_GetNextEvolveCard(card.id.ToString())!=null || vo!=null && canCardSEvolve(vo,card))
			{
				retCards.Add(card);
			}
		}
		
		// 验证一次卡牌组进化
		if(vo == null)
		{
			List<DeckItemVO> cards =new List<DeckItemVO>();
			DeckItemVO card1,card2;
			// Keeps a candidate only if another candidate can be absorbed by it. For example, two
			// copies of one base at levels 2 and 1 keep the level-2 card, and also keep the
			// level-1 card only if the level-2 card is not in a saved deck.
			for(int i = 0; i < retCards.Count; i++)
			{
				card1 = retCards[i];
				for(int j = 0; j < retCards.Count; j++)
				{
					if(i==j)
					{
						continue;
					}
					card2 = retCards[j];
					
					if(canCardSEvolve(card1,card2))
					{
						cards.Add(card1);
						break;
					}
				}
			}
			retCards = cards;
		}
		
		return retCards;
	}
	
	/// <summary>
	/// The second card is the one used up. It must be a different card of the same base, at an
	/// evolve level no higher than the first, and must not sit in either saved deck.
	/// </summary>
	private bool canCardSEvolve(DeckItemVO far, DeckItemVO mom)
	{
		return (far.gid!=mom.gid
			    && far.baseId==mom.baseId 
			    && far.evolveLevel>=mom.evolveLevel 
			    && !InAllDeck(mom.gid));
	}

	public List<ComboItemVO> CaculateSquadCombo(int index)
	{
		List<DeckItemVO> cards = GetCardInSquad(index);
		return CaculateCombos(cards);
	}
	/// <summary>
	/// Matches every combo skill (type compared case-insensitively) against the given cards. A
	/// combo counts only when each baseId in its switchSpecial list is found.
	/// </summary>
	public List<ComboItemVO> CaculateCombos(List<DeckItemVO> cards)
	{
		List<ComboItemVO> comboList = new List<ComboItemVO>();
		if(cards == null || skillGds == null)
			return comboList;
		
		foreach(var pair in skillGds)
		{
			SkillVO skill = pair.Value;
			if(string.IsNullOrEmpty(skill.skillType) || skill.skillType.ToLower() != "combo")
			{
				// not a combo skill
				continue;
			}
			
			List<DeckItemVO> deckItemList = null;
			if(!string.IsNullOrEmpty(skill.switchSpecial))
			{
				deckItemList = CheckSpecialCards(cards,skill.switchSpecial);
			}
			
			if(deckItemList != null)
			{
				AddToComboList(comboList,skill,deckItemList);
				ZENLANIX.Debug.Log(" ComboId = " + skill.skillId + "\tcards= " + skill.switchSpecial + "\n");
			}
		}
		
		return comboList;
	}
	
	/// <summary>
	/// put the combo into comboList.
	/// </summary>
	void AddToComboList(List<ComboItemVO> comboList, SkillVO skill, List<DeckItemVO> deckItemList)
	{
		// Copies the matched cards' gids and objects into a new combo entry; an empty match list
		// adds nothing.
		if(deckItemList.Count > 0)
		{
			ComboItemVO combo = new ComboItemVO();
			combo.skill = skill.skillId;
			combo.rarity = skill.rarity;
			combo.skillVo = skill;
			foreach(DeckItemVO item in deckItemList)
			{
				combo.cards.Add(item.gid);
				combo.deckItems.Add(item);
			}
			comboList.Add(combo);
		}
	}

	
	/// <summary>
	/// Each comma token is parsed as a baseId; a bad token parses to 0. The first card with that
	/// baseId is taken. Example: "11,12" with cards of base 11 and 12 gives two items; without base
	/// 12 the result is null.
	/// </summary>
	List<DeckItemVO> CheckSpecialCards(List<DeckItemVO> cards, string condition)
	{
		List<DeckItemVO> deckItemList = new List<DeckItemVO>();
		// condition : baseid,baseid , baseid & baseid
		
		// condition 1,2
		string[] condArray = condition.Split(',');
		foreach(string cond in condArray)
		{
			int baseId = -1;
			int.TryParse(cond,out baseId);
			
			for(int i = 0, count = cards.Count; i<count; i++)
			{
				DeckItemVO item = cards[i];
				if(item!=null && item.baseId == baseId)
				{
					deckItemList.Add(item);
					break;
				}
			}
		}
		
		// matched?
		return (deckItemList.Count == condArray.Length)? deckItemList : null;
	}
	
	/// <summary>
	/// Reads a public int field by name through reflection across the table. Returns -1 when the
	/// field does not exist or every slot is empty. A non-int field makes the cast throw.
	/// </summary>
	public int GetMaxByProperty(string prop = "star")
	{
		int result = -1;
		FieldInfo prop_info = typeof(DeckItemVO).GetField(prop);
		if(prop_info != null)
		{
			List<DeckItemVO> cards = deckTableData.GetItemList();
			foreach(DeckItemVO card in cards)
			{
				if(card != null)
				{
					result = Mathf.Max(result,(int)prop_info.GetValue(card));
				}
			}
		}
		return result;
	}
	
	/// <summary>
	/// With the default MAX type the sum covers the edited table; QUEST or ARENA sum the saved deck
	/// instead.
	/// </summary>
	public int GetSumByProperty(string prop = "ATK", PartyType type = PartyType.MAX)
	{
		int result = 0;
		FieldInfo prop_info = typeof(DeckItemVO).GetField(prop);
		List<DeckItemVO> cards = GetCardsInDeck(type);
		if(prop_info != null)
		{
			foreach(DeckItemVO card in cards)
			{
				if(card != null)
				{
					int col_result = (int)prop_info.GetValue(card);
					result += col_result;
				}
			}
		}
		return result;
	}
	
	/// <summary>
	///  根据条件得到满足件数的卡牌
	/// </summary>
	/// <param name="cards">Cards.</param>
	/// <param name="propertyName">Property name. clan/gender</param>
	/// <param name="condition">Condition. clan=1234 gender = 2</param>
	List<int> GetCountByProperty(List<DeckItemVO> cards, string propertyName, string condition)
	{
		List<int> ret = new List<int>();
		
		string[] args = condition.Split('_');
		if(args.Length != 2)
		{
			return ret;
		}
		int clanId = -1;
		int count = 10000;
		int.TryParse(args[0],out clanId);
		int.TryParse(args[1],out count);
		
		foreach(DeckItemVO card in cards)
		{
			if(card == null)
			{
				continue;
			}
			int val = -2;
			// Any other property name leaves val at -2, so only a condition value of -2 could
			// match.
			if(propertyName == "clan")
			{
				val = card.clan;
			}
			else if(propertyName == "gender")
			{
				val = card.gender;
			}
			
			if(clanId == val)
			{
				ret.Add(card.id);
			}
		}
		
		if(ret.Count < count)
		{
			ret.Clear();
		}
		return ret;
	}
	
	
	
	// --------------------------------------------------
	// 技能字段和条件匹配 得到一个技能VO
	
	// 在skillGds中检索 有结果就返回技能objVO，
	protected SkillVO GetTeamBuffWithCfg(string name,string cfg)
	{
		SkillVO ret = null;
		FieldInfo field_info = typeof(SkillVO).GetField(name);
		if(field_info != null && !string.IsNullOrEmpty(cfg))
		{
			foreach(var pair in skillGds)
			{
				SkillVO vo = pair.Value;
				string cfg_vo = Convert.ToString(field_info.GetValue(vo));
				if (string.Equals(cfg, cfg_vo) && vo.skillType == "Teambuff")
				{
					ret = vo;
					break;
				}
			}
		} else {
			ZENLANIX.Debug.Log("incorrect: name=" + name + " cfg=" + cfg + "\n");
		}
		
		int sid = (ret == null) ? -1 : ret.skillId;
		ZENLANIX.Debug.Log("search GDS, item name=" + name + " and cfg=" + cfg + "   result: skillId=" + sid + "\n");
		return ret;
	}
	
	
	// --------------------------------------------------
	// card/team level evolve?
	
	public string GetDeckRankByStar(PartyType type = PartyType.MAX)
	{
		int sum_val = 0;
		int star_sum = 0;
		int star_count = 0;
		
		float factor = 1f;
		
		List<DeckItemVO> cards = GetCardsInDeck(type);
		foreach(DeckItemVO card in cards)
		{
			if(card != null)
			{
				star_count++;
				star_sum += card.star;
				sum_val += card.HP;
				sum_val += card.ATK;
				if(card.evolveLevel > 1)
				{
					sum_val += (card.evolveLevel-1)*1000;
				}
				
			}
		}
		// exclude
		if(star_count > 0)
		{
			// Integer division truncates the average star, so an average of 2.9 gives no bonus.
			int star = star_sum/star_count;
			if(star > 2)
			{
				factor += 0.1f*(star-2);
			}
		}
		
		int lv = (int)(sum_val * factor / 10000);
		return GetRankByStar(lv);
	}
	
	/// <summary>
	/// 得到一个小队的幫旗
	/// </summary>
	/// <returns>The squad clan.</returns>
	/// <param name="squadIndex">小隊索引</param>
	public int GetSquadClan(int squadIndex)
	{
		List<DeckItemVO> ret = deckTableData.GetSquadDeckItemVoDatas(squadIndex);
		int clan = -1;
		foreach(DeckItemVO vo in ret)
		{
			if(vo != null)
			{
				if(clan == -1)
				{
					clan = vo.clan;
				}
				if(vo.clan != clan)
				{
					return -1;
				}
			}
		}
		return clan;
	}
	//队长幫旗
	public int GetSquadFlag(int squadIndex)
	{
		int flag = -1;
		// Only the upper bound is checked; -1 means no table, no such column or no leader.
		if(deckTableData!=null && squadIndex<deckTableData.tableData.Count)
		{
			DeckColumnData column = deckTableData.tableData[squadIndex];
			DeckItemVO squadLeader = column.GetColumnLeader();
			if(squadLeader!=null)
			{
				flag = squadLeader.clan;
			}
		}
		return flag;
	}

	/// <summary>
	/// Uses the same score formula as GetDeckRankByStar for one column, but maps the result to a
	/// numeric level.
	/// </summary>
	public int GetSquadRankByStar(int squadIndex)
	{
		int sum_val = 0;
		int star_sum = 0;
		int star_count = 0;
		
		float factor = 1f;
		
		List<DeckItemVO> cards = deckTableData.GetSquadDeckItemVoDatas(squadIndex);
		foreach(DeckItemVO card in cards)
		{	
			if(card != null)
			{
				star_count++;
				star_sum += card.star;
				sum_val += card.HP;
				sum_val += card.ATK;
				if(card.evolveLevel > 1)
				{
					sum_val += (card.evolveLevel-1)*1000;
				}
			}
		}
		// exclude
		if(star_count > 0)
		{
			int star = star_sum/star_count;
			if(star > 2)
			{
				factor += 0.1f*(star-2);
			}
		}
		
		int lv = (int)(sum_val * factor / 10000);
		return GetSquadRankLevelByStar(lv);
	}
	/// <summary>
	/// Returns the highest index whose score lv reaches: lv 4 gives 2 and lv 40 or more gives 7.
	/// Only the first eight levels can be reached, and lv below 1 returns -1.
	/// </summary>
	public int GetSquadRankLevelByStar(int lv)
	{
		int[] rankLevel = new int[]{0,1,2,3,4,5,6,7,8,9};
		int[] rankScore = new int[]{1,2,3,5,10,15,30,40};
		for(int i = rankScore.Length-1; i>=0; i--)
		{
			if(lv >= rankScore[i])
			{
				return rankLevel[i];
			}
		}
		return -1;
	}
	
	/// <summary>
	/// Same thresholds as the squad level; anything below 1 also falls back to "e", so 0 and 1
	/// share a rank.
	/// </summary>
	public string GetRankByStar(int lv)
	{
		string[] ranks = new string[]{"e","d","c","b","a","s","ss","sss"};
		int[] values = new int[]{1,2,3,5,10,15,30,40};
		
		for(int i = values.Length-1; i>=0; i--)
		{
			if(lv >= values[i])
			{
				return ranks[i];
			}
		}
		return ranks[0];
	}

	/// <summary>
	/// Returns the value at the last index whose key the input reaches. Example: key 7 with keys
	/// {1,5,10} picks index 1. Mismatched lengths or no key reached give 0.
	/// </summary>
	private int GetBestValue(int key,int[] kList,int[] vList)
	{
		int index = -1;
		if(kList.Length != vList.Length)
		{
			return 0;
		}
		for(int i = 0; i<kList.Length; i++)
		{
			if(key >= kList[i])
			{
				index = i;
			}
		}
		return index<0 ? 0 : vList[index];
	}
	
	// --------------------------------------------------
	
	public SkillVO CaculateSkillByStar()
	{
		int[] starArray = new int[] {1,2,3,4,5,6};
		// The cfg string has the form "<threshold>_all", and it is compared with the skill's
		// switchStar text.
		string cfg = GetConfigByProp("star",starArray);
		return GetTeamBuffWithCfg("switchStar",cfg);
	}
	/// <summary>
	///  小队计算平均等级技能VO
	/// </summary>
	/// <returns>The skill by level.</returns>
	public SkillVO CaculateSkillByLevel()
	{
		int[] levelArray = new int[] {1,2,5,10,15,20,30,40,50,60,70};
		string cfg = GetConfigByProp("level",levelArray);
		return GetTeamBuffWithCfg("switchCardLevel",cfg);
	}

	public SkillVO CaculateSkillByEvolveLevel()
	{
		int[] evolveLevelArray = new int[] {1,2,3,4};
		string cfg = GetConfigByProp("evolveLevel",evolveLevelArray);
		return GetTeamBuffWithCfg("switchEvolveLevel",cfg);
	}

	/// <summary>
	///  计算是否触发血量技能,并返回技能的VO
	/// </summary>
	/// <returns>The skill by hp.</returns>
	public SkillVO CaculateSkillByHp()
	{
		int[] hpArray  = new int[]{0,10000,20000,50000,100000,150000};
		string cfg = GetConfigBySum("HP",hpArray);
		return GetTeamBuffWithCfg("switchHPNum",cfg);
	}
	
	/// <summary>
	///  计算是否触发攻击技能
	/// </summary>
	/// <returns>The skill by ATK.</returns>
	public SkillVO CaculateSkillByATK()
	{
		int[] atkArray  = new int[]{0,3000,6000,15000,30000,45000};
		string cfg = GetConfigBySum("ATK",atkArray);
		return GetTeamBuffWithCfg("switchATKNum",cfg);
	}
	
	/// <summary>
	///  满编技能计算
	/// </summary>
	/// <returns>The skill by team full.</returns>
	public SkillVO CaculateSkillByTeamFull()
	{
		// The full-column count as plain text is the lookup key, for example "2" when two columns
		// are full.
		int num = Math.Max(GetFullColumnNum(), 0);
		string cfg  = num.ToString();
		return GetTeamBuffWithCfg("switchFull",cfg);
	}
	
	/// <summary>
	///  取得满编队数
	/// </summary>
	/// <returns>列数量</returns>
	public int GetFullColumnNum()
	{
		int ret = 0;
		foreach(DeckColumnData column in deckTableData.tableData)
		{
			if(column.IsFullColumn()) ret++;
		}
		
		return ret;
	}
	public DeckTableData GetDeckTableData()
	{
		return deckTableData;	
	}
	
	
	/// <summary>
	/// Always replaces the table with a new one and adds one item per entry, null cards included,
	/// so empty slots are kept.
	/// </summary>
	public void InitTableData(List<DeckItemVO> temp)
	{
		deckTableData = new DeckTableData();
		foreach(DeckItemVO vo in temp)
		{
			DeckColumnItemData itemData = new DeckColumnItemData();
			itemData.cardData = vo;
			
			deckTableData.AddColumnItem(itemData);
		}
	}
	
	/// <summary>
	/// A different party is loaded temporarily and then reloaded. The saved table and profile
	/// objects are put back, so unsaved edits to the current party survive, while maps and skills
	/// come from the store again.
	/// </summary>
	public int CaculateTotalBattleCost(PartyType type)
	{
		PartyType curType = partyType;
		DeckTableData curTable = deckTableData;
		DeckProfileVO curProfile = deckProfile;
		bool recovered = false;
		if(type != partyType)
		{
			InitData(type);
			recovered = true;
		}
		int cost = CaculateTotalCost(type);
		int cutPercent = 0;
		SkillVO skillVo = CaculateSkillByEvolveLevel();
		if(skillVo != null)
		{
			GDS_SkillEffect skill = GDSUtil.getSkillEffect(skillVo.effects);
			if(skill != null)
			{
				int.TryParse(skill.BP,out cutPercent);
			}
			// Multiplication and integer division happen before the floor: cost 50 with BP "20"
			// gives 80*50/100 = 40.
			cost = Mathf.FloorToInt((100-cutPercent)*cost/100);
		}
		if(recovered)
		{
			InitData(curType);
			deckTableData = curTable;
			deckProfile = curProfile;
		}
		
		cost = Mathf.Max(cost,0);
		
		return cost;
	}
	
	/// <summary>
	/// Sums the table's cost field, then subtracts the BPCost of the team-buff matched by the
	/// full-column count. The result is clamped at 0, and any temporary party switch is undone as
	/// in CaculateTotalBattleCost.
	/// </summary>
	public int CaculateTotalCost(PartyType type)
	{
		PartyType curType = partyType;
		DeckTableData curTable = deckTableData;
		DeckProfileVO curProfile = deckProfile;
		bool recovered = false;
		if(type != partyType)
		{
			InitData(type);
			recovered = true;
		}
		
		int cost = this.GetSumByProperty("cost");
		int cutCost = 0;
		SkillVO skillVo = CaculateSkillByTeamFull();
		if(skillVo != null)
		{
			GDS_SkillEffect skill = GDSUtil.getSkillEffect(skillVo.effects);
			if(skill != null)
			{
				int.TryParse(skill.BPCost,out cutCost);
			}
		}
		
		cost -= cutCost;
		
		if(recovered)
		{
			InitData(curType);
			deckTableData = curTable;
			deckProfile = curProfile;
		}
		cost = Mathf.Max(cost,0);
		return cost;
	}
	
	/// <summary>
	/// Picks the largest threshold the table's sum reaches. For example, HP 60000 against the HP
	/// array gives "50000", and a sum below every threshold gives the first value.
	/// </summary>
	private string GetConfigBySum(string name, int[] values)
	{
		int val  = GetSumByProperty(name);
		
		int i = values.Length-1;
		for(; i>=0; i--)
		{
			if(val >= values[i])
			{
				break;
			}
		}
		return (i<0) ? values[0].ToString() : values[i].ToString();
	}
	
	private string GetConfigByProp(string name,int[] values)
	{
		// Only when every unlocked squad is full is the lowest card value compared against the
		// thresholds. Otherwise, or below every threshold, the first value is used. Example:
		// minimum level 12 gives "10_all".
		if(GetFullColumnNum() == (maxSquadIndex+1))
		{
			int val = GetMinByProp(name);
			
			for(int i = values.Length-1; i>=0; i--)
			{
				if(val >= values[i])
				{
					return values[i] + "_all";
				}
			}
		}
		
		return values[0] + "_all";
	}
	
	/// <summary>
	/// Returns 0 when the field does not exist or no card is present, so an empty table reads as
	/// minimum 0.
	/// </summary>
	public int GetMinByProp(string prop)
	{
		List<DeckItemVO> cards = deckTableData.GetItemList();
		FieldInfo prop_info = typeof(DeckItemVO).GetField(prop);
		if(prop_info == null)
		{
			return 0;
		}
		int minVal = Int32.MaxValue;
		foreach(DeckItemVO card in cards)
		{
			if(card == null)
			{
				continue;
			}
			else
			{
				int red = (int)prop_info.GetValue(card);
				minVal = Mathf.Min(minVal,red);
			} 
		}
		minVal = minVal == Int32.MaxValue ? 0 : minVal;
		return minVal;
	}
	
	
	/// <summary>
	/// Builds an index from each id in a combo's switchSpecial to every combo naming it. One
	/// ComboItemVO is shared by all its ids. Type matching here is exact lowercase "combo", and a
	/// non-numeric token throws from int.Parse.
	/// </summary>
	public void GenerateCardComboList()
	{
		if(skillGds == null)
		{
			return;
		}
		cardComboList.Clear();
		foreach(var pair in skillGds)
		{
			SkillVO skill = pair.Value;
			if(skill.skillType != "combo")
			{
				continue;
			}
			
			if(string.IsNullOrEmpty(skill.switchSpecial))
			{
				continue;
			}
		
			string[] cards = skill.switchSpecial.Split(',');
			if(cards == null || cards.Length == 0)
			{
				continue;
			}
			ComboItemVO item = new ComboItemVO();
			item.skill = skill.skillId;
			item.rarity = skill.rarity;
			item.skillVo = skill;
			item.cards = new List<int>();
			foreach(string card in cards)
			{
				int c = int.Parse(card);
				item.cards.Add(c);
				DeckItemVO ditem = GDSUtil.GetCard(c.ToString());
				if(ditem != null)
				{
					item.deckItems.Add(ditem);
				}
				if(!cardComboList.ContainsKey(c))
				{
					cardComboList.Add(c,new List<ComboItemVO>());
				}
				cardComboList[c].Add(item);
			}
		}
	}
	
	/// <summary>
	/// Returns null, not an empty list, for an id that appears in no combo.
	/// </summary>
	public List<ComboItemVO> GetComboListByCardID(int cardID)
	{
		if(cardComboList.ContainsKey(cardID))
		{
			return cardComboList[cardID];
		}
		return null;
	}
	
	public bool IsDuplicated(int cardBaseId )
	{
		List<DeckItemVO> deck = deckTableData.GetItemList();
		foreach(DeckItemVO card in deck)
		{
			if(card != null && card.baseId == cardBaseId)
			{
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// True when the number of full columns equals the number of unlocked squads, the same test
	/// GetConfigByProp uses.
	/// </summary>
	public bool IsFull()
	{
		return (GetFullColumnNum() == (maxSquadIndex+1));
	}
	
	/// <summary>
	/// 获得背包中卡牌数
	/// </summary>
	/// <returns></returns>
	public int GetAllCardsNum()
	{
		if (cardMap != null)
		{
			return cardMap.Count;
		}
		return 0;
	}
	
	/// <summary>
	/// Reloads all state from the stores first, which replaces the edited table. True once the card
	/// count reaches the level's card limit; a limit of 0 always gives false.
	/// </summary>
	public bool CardsPositionFull()
	{
		GetInstance().InitData(partyType);
		bool result = false;
		int levelMaxCard = GDSUtil.gds_GetLevelMaxCard();
		if (levelMaxCard != 0)
		{
			if ((GetInstance().GetAllCardsNum() / levelMaxCard) >= 1)
			{
				result = true;
			}
		}
		return result;
	}
	
	
	// --------------------------------------------------
	// save/update deck
	
	public string SerializeProfile()
	{
		if(deckProfile != null)
		{
			return deckProfile.SerializeProfile();	
		}
		return string.Empty;
	}
	
	public List<DeckItemVO> GetAllLeader()
	{
		List<DeckItemVO> retList = new List<DeckItemVO>();
		if(deckTableData != null)
		{
			foreach(DeckColumnData columnData in deckTableData.tableData)
			{
				DeckItemVO vo = columnData.GetColumnLeader();
				if(vo != null)
				{
					retList.Add(vo);
				}
			}
		}
		return retList;
	}
	
	/// <summary>
	/// Compares the table's slot ids with the saved array for the current party, position by
	/// position; unparsable entries count as 0.
	/// </summary>
	private bool CurDeckChanged()
	{
		int[] oldDeck = null;
		try
		{
			switch(partyType)
			{
				case PartyType.QUEST:
					oldDeck = questDeckIds;
					break;
				case PartyType.ARENA:
					oldDeck = arenaDeckIds;
					break;
			}
		} catch (Exception) { 
			ZENLANIX.Debug.Log("profile  SerializeObject  fail");
			return false;
		}
		string[] newDeck = deckTableData.ToStrArray();
		for(int i = 0, count = newDeck.Length; i<count; i++)
		{
			int id;
			int.TryParse(newDeck[i], out id);
			if(id != oldDeck[i])
			{
				return true;
			}
		}
		return false;
	}

	public enum SaveDeckInfo
	{
		Error = -1,
		NothingChange = 0,
		Suc = 1,
		CostLess = 2,
	}
	
	/// <summary>
	/// Checks run in order: cost over the player's maximum BP, then a missing leader. Party type
	/// and deck are added to the request before the change test, so NothingChange still leaves them
	/// in it without a profile.
	/// </summary>
	public SaveDeckInfo SaveCurDeck(ZENLANIX.Net.Request saveDeck)
	{
		if(CaculateTotalCost(partyType) > PlayerInfoUtil.maxBP)
		{
			return SaveDeckInfo.CostLess;
		}
		if(deckTableData==null || !deckTableData.HaveTeamLeader())
		{
			return SaveDeckInfo.Error;
		}
		string deckArr = deckTableData.ToStr();
		saveDeck.AddData("partyType",(int)partyType);
		saveDeck.AddData("deck",deckArr);
			
		try {
			string profile = SerializeProfile();
			
			// 判断编队是否有变更,是否有队长
			if(!CurDeckChanged() && !CurOptionsChanges(profile))
			{
				return SaveDeckInfo.NothingChange;
			}
			saveDeck.AddData("profile",profile);
			ZENLANIX.Debug.Log("deckArr  " + deckArr);
			ZENLANIX.Debug.Log("profile  " + profile);
		} catch(Exception) {
			ZENLANIX.Debug.Log("profile  SerializeObject  fail");
			return SaveDeckInfo.Error;
		}
		
		return SaveDeckInfo.Suc;
	}
	
	/// <summary>
	/// Reparses the stored profile JSON for the current party and compares its profileStr text with
	/// the newly serialized profile.
	/// </summary>
	private bool CurOptionsChanges(string profileStr)
	{
		// store profile
		DeckProfileVO profile = null;
		switch(partyType)
		{
			case PartyType.QUEST:
				profile = ZENLANIX.JSON.ParseObject<DeckProfileVO>(ZENLANIX.Facade.Instance.dataStoreManager.GetDataStore("deck").GetValue("profileObj").ToString());
				break;
			case PartyType.ARENA:
				profile = ZENLANIX.JSON.ParseObject<DeckProfileVO>(ZENLANIX.Facade.Instance.dataStoreManager.GetDataStore("deck").GetValue("arenaProfileObj").ToString());
				break;
		}
		if(profileStr.Equals(profile.profileStr))
		{
			return false;
		}
		return true;
	}
	
	
	/// <summary>
	/// Sorts in place by one int field, any visibility, in the chosen direction. Ties are always
	/// broken by ascending gid, whatever desc1 says.
	/// </summary>
	public void TwiceSort2(List<DeckItemVO> elements, string prop1,bool desc1)
	{
		FieldInfo info1 = typeof(DeckItemVO).GetField(prop1,BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
		FieldInfo info3 = typeof(DeckItemVO).GetField("gid");
		elements.Sort(
		delegate(DeckItemVO d1, DeckItemVO d2)
		{
			DeckItemVO o1 = d1;
			DeckItemVO o2 = d2;
			int prop1_vo1 = (int)info1.GetValue(o1);
			int prop1_vo2 = (int)info1.GetValue(o2);
			
			int result = prop1_vo1.CompareTo(prop1_vo2);
			
			if(result==0)
			{
				int prop3_vo1 = (int)info3.GetValue(o1);
				int prop3_vo2 = (int)info3.GetValue(o2);
				return prop3_vo1.CompareTo(prop3_vo2);
			}
			return desc1 ? -result : result;
		});
	}	
	
	
	public PartyType GetCurPartyType()
	{
		return partyType;
	}
	
	
	// the current deck
	private int maxSquadIndex = 0;//玩家有全部隊列8條，maxSquadIndex為-1 初始為第一條隊列上鎖
	/// <summary>
	/// Every owned card as last parsed, in store order; GetAllCards returns this array itself.
	/// </summary>
	private DeckItemVO[] allCards;
	private int[] questDeckIds;//編輯的隊伍
	private int[] arenaDeckIds;//競技場的隊伍
	
	private DeckTableData deckTableData = null;
	
	/// <summary>
	/// Maps gid to card, holding the same objects as allCards plus later evolve additions.
	/// </summary>
	private Dictionary<int,DeckItemVO> cardMap = new Dictionary<int,DeckItemVO>();	// gid -> card info
	private Dictionary<int,int> cardBaseIdMap = new Dictionary<int,int>();	// card count of each cardBaseId
	
	/// <summary>
	/// Skill config rows keyed by skill id string; replaced on each SetSkillData call.
	/// </summary>
	private Dictionary<string,SkillVO> skillGds = new Dictionary<string, SkillVO>();
	
	// <<card, skill>><<skillID,condition>>
	private Dictionary<int,List<ComboItemVO>> cardComboList = new Dictionary<int,List<ComboItemVO>>();
	
	/// <summary>
	/// Profile of the current party; read and written by the profile slot methods and serialized on
	/// save.
	/// </summary>
	public DeckProfileVO deckProfile; 
	/// <summary>
	/// Selects which saved deck and profile InitData loads and which party the save request names.
	/// </summary>
	private PartyType partyType;
}
