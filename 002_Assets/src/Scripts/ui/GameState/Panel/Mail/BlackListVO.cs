/*
 * The blocked players list; GetSelectCount counts selected entries and gives 0 for a missing list.
 */
using System.Collections.Generic;

public class BlackListVO
{
	public List<BlackItemVO> blackList = new List<BlackItemVO>();

	public static int GetSelectCount(BlackListVO list)
	{
		if (list == null || list.blackList == null)
			return 0;
		return list.blackList.FindAll(x => x != null && x.select).Count;
	}
}
