/*
 * One reward tier; SmallArenaVO.FixData sets bCollected from points and bRankHere from highRank
 * through lowRank.
 */
using System.Collections.Generic;

public class ArenaRewardVO
{
	public int index;
	public int points;
	public string ratingName;
	public int highRank;
	public int lowRank;
	public bool bCollected;
	public bool bRankHere;
	public List<ArenaRewardItemVO> content = new List<ArenaRewardItemVO>();
}
