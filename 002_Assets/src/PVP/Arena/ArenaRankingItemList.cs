/*
 * Holds the ranking rows, and starts as an empty list.
 */
using System.Collections.Generic;
using ZENLANIX.Net;
using Newtonsoft.Json.Linq;
using FC.DS;
using ZENLANIX;
using ZENLANIX.State;

public class ArenaRankingItemList
{
	public List<ArenaRankingVO> list = new List<ArenaRankingVO>();
}
