/*
 * An arena group; FixData stamps bigArenaId on each child arena, then repairs that child.
 */
using System.Collections.Generic;

public class BigArenaVO
{
	public int bigArenaId;
	public List<SmallArenaVO> children = new List<SmallArenaVO>();

	public void FixData()
	{
		if (children == null)
			children = new List<SmallArenaVO>();
		foreach (var c in children)
		{
			c.bigArena = bigArenaId;
			c.FixData();
		}
	}
}
