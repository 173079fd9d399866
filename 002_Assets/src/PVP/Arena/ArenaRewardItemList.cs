/*
 * Holds the reward tiers, and starts as an empty list.
 */
using System.Collections.Generic;
using ZENLANIX.Net;
using Newtonsoft.Json.Linq;
using FC.DS;
using ZENLANIX;
using ZENLANIX.State;


public class ArenaRewardItemList
{
	public List<ArenaRewardVO> list = new List<ArenaRewardVO>();
}
