/*
 * Combo data: a skill with the card ids and card models that make it up, plus a debug form using
 * plain arrays.
 */
using System.Collections.Generic;

public class ComboItemVO
{
	public SkillVO skillVo;
	public int skill;
	public List<int> cards = new List<int>();
	public List<DeckItemVO> deckItems = new List<DeckItemVO>();
	private string rarity_;

	public string rarity
	{
		get{ return rarity_; }
		// A null or empty rarity is stored as "-1".
		set{ rarity_ = value; if(string.IsNullOrEmpty(rarity_)) rarity_ = "-1"; }
	}
}

public class DebugComboItemVO
{
	public int skill;
	public int[] cards;
}
