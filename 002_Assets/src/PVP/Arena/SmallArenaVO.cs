using System.Collections.Generic;

public class SmallArenaVO
{
	// the values of ArenaStatusT: 0 invalid, 1 open, 2 expired, 3 pre-open (count-down), 4 over
	public enum ArenaStatus
	{
		None = 0,
		Active = 1,
		Expired = 2,
		Unopened = 3,
		Complete = 4,
	}

	public int bigArena;
	public int childId;
	public string name;
	public int arenaStatus;
	public int playerCount;
	public int downCount;
	public int startDownCount;
	public int points;
	public int rank;
	public int win;
	public int fail;
	public int streak;
	public int streakBonus;
	public int chainEnd;
	public int canRefresh;
	public int refreshGems;
	public int refreshTime;
	public int timestamp;
	public ArenaReqVO[] limit = new ArenaReqVO[0];
	public AllRewardsVO rewards;

	// the might rewards reached so far (points >= reward points) and where the rank lies
	public void FixData()
	{
		if (limit == null)
			limit = new ArenaReqVO[0];
		if (rewards == null)
			return;
		if (rewards.might != null)
			foreach (var r in rewards.might)
				r.bCollected = points >= r.points;
		if (rewards.rank != null)
			foreach (var r in rewards.rank)
				r.bRankHere = rank > 0 && rank >= r.highRank && rank <= r.lowRank;
	}

	public int GetCollectedNum()
	{
		int n = 0;
		if (rewards != null && rewards.might != null)
			foreach (var r in rewards.might)
				if (r.bCollected) n++;
		return n;
	}

	public int GetTotalNum()
	{
		return (rewards != null && rewards.might != null) ? rewards.might.Length : 0;
	}

	// a requirement the player's arena deck does not meet keeps the arena closed
	public bool isForbidden()
	{
		foreach (var req in limit)
			if (req != null && req.locked) return true;
		return false;
	}
}
