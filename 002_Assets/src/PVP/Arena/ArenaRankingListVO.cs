using System.Collections.Generic;

public class ArenaRankingListVO
{
	public List<ArenaRankingVO> result = new List<ArenaRankingVO>();
	public ArenaRankingVO self;

	// the player's own line in the list shows the same values as the "self" line
	public void mergeSelfData()
	{
		if (result == null)
			result = new List<ArenaRankingVO>();
		if (self == null)
			return;
		var mine = result.Find(x => x != null && x.uid == self.uid);
		if (mine == null)
			return;
		mine.rank = self.rank;
		mine.points = self.points;
		if (string.IsNullOrEmpty(self.name))
			self.name = mine.name;
	}
}
