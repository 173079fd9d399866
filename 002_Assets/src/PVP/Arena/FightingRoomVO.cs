/*
 * A fighting room; FixData swaps a null arena or rival list for an empty one and repairs the
 * arena.
 */
using System.Collections.Generic;

public class FightingRoomVO
{
	public SmallArenaVO smallArena;
	public List<ArenaRivalItemVO> rivals = new List<ArenaRivalItemVO>();

	public void FixData()
	{
		if (smallArena == null)
			smallArena = new SmallArenaVO();
		smallArena.FixData();
		if (rivals == null)
			rivals = new List<ArenaRivalItemVO>();
	}
}
