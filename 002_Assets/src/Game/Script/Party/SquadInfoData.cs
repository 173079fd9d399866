/*
 * Holds the summary shown for one deck column: the HP and ATK totals, the lock, leader and special
 * flags, the combos, and the rank, clan and flag taken from DeckProxy. Calculate fills all of
 * these from a DeckColumnData and its zero-based column index.
 */
using System.Collections.Generic;

public class SquadInfoData
{
	public int Hp;
	
	public int Atk;
	
	public bool locked;
	
	public int index;

	public bool isLeader;

	public bool isSpecial;

	public int squadClan;

	public int squadFlag;
	
	public List<ComboItemVO> teamCombo;

	/// <summary>
	/// Stays at -1 until Calculate sets it.
	/// </summary>
	public int squadRank = -1;

	public void Calculate(DeckColumnData data,int columnIndex)
	{
		Hp = data.CaculateSquadProperty ("HP");

		Atk = data.CaculateSquadProperty ("ATK");

		locked = DeckProxy.GetInstance ().IsSquadLocked (columnIndex);

		// The displayed number is one-based, so column 0 gives index 1, and only column 0 is
		// marked as the leader.
		index = columnIndex + 1;

		List<DeckItemVO> lisVO = new List<DeckItemVO> ();
		foreach (DeckColumnItemData i in data.itemDatas) {
			if (i.cardData != null) {
				lisVO.Add (i.cardData);
			}
		}
		// Empty slots are skipped before the combos are computed. More than four combos are cut
		// down to the first four; for example, six combos become entries 0 to 3.
		teamCombo = DeckProxy.GetInstance ().CaculateCombos (lisVO);

		if (teamCombo != null && teamCombo.Count > 4) {
			teamCombo = teamCombo.GetRange(0,4);
		}

		if (columnIndex == 0) {
			isLeader = true;
		} else {
			isLeader = false;
		}

		isSpecial = data.IsSpecialColumn ();

		squadRank = DeckProxy.GetInstance ().GetSquadRankByStar (columnIndex);

		squadClan = DeckProxy.GetInstance ().GetSquadClan (columnIndex);

		squadFlag = DeckProxy.GetInstance ().GetSquadFlag (columnIndex);
	}
}
