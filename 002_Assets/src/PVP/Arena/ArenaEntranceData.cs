/*
 * Display strings and flags for one arena entry row, read by ArenaEntryItemDataLink.
 */
using ZENLANIX.Net;
using Newtonsoft.Json.Linq;
using FC.DS;
using ZENLANIX;
using ZENLANIX.State;


public class ArenaEntranceData
{
	public string arenaName;
	public string downCount;
	public string playerCount;
	public int    smallArenaID;
	public bool   showMask;
}
