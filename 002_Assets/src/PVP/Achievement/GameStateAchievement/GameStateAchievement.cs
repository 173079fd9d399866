/*
 * Game state for the achievement screen. Initialize creates the achievement data store. OnEnter
 * sends the getAchieve request, builds the screen and links the list to that store's "items".
 * OnShow sets up the menu and background. When the getAchieve reply arrives in OnNetEvent, it is
 * parsed, sorted and written to the store's root, and the list link reads it from there.
 */
using System;
using ZENLANIX;
using ZENLANIX.Net;
using ZENLANIX.UI;
using ZENLANIX.State;
using FC.DS;

using Newtonsoft.Json.Linq;

public class GameStateAchievement : GameState
{
    public const string StateName = "archievement";
	public const string DataStore_Achievement = "ds_achievement";
	DataStoreClass<AchievementVO> mDB;

	public override string id
	{ 
		get { return StateName; }
	}
	
	public override void Initialize ()
	{
		mDB = CreateDataStoreClass<AchievementVO>(DataStore_Achievement);
	}
	
	protected override void OnEnter (object data = null)
	{
		// The request is sent before the screen is built. Its reply is handled later by
		// OnNetEvent.
		SendAchievementMsg();

		UIScreen screen = CreateScreen (id);
		
		UINode go = screen.GetUINode ("ac_home");
		UIEventListener.Get(go.gameObject).onClick = OnClickHome;
		
		go = screen.GetUINode("ac_itemroot");
		AchievementListLink.Link(go, DataStore_Achievement, "items");
		
		PushScreen (screen);
	}
	
	protected override void OnLeave ()
	{
		PopScreen ();
	}

	protected override void OnPaused ()
	{
	}

	protected override void OnContinued (string prevID)
	{
	}
	
	protected override void OnShow()
	{
		SetMenuAndBackground();
	}
	
	public override bool OnNetEvent(string id, JToken data)
	{
		if (id == "getAchieve")
		{
			AchievementVO vo = JSON.ParseObject<AchievementVO>(data.ToString());
			Sort (ref vo);

			// An empty path replaces the whole stored value with the sorted payload.
			mDB.SetValue(string.Empty, vo);
			// Returning true marks the event as handled. Other ids fall through to false.
			return (true);
		}
		else if (id == "getAchieveReward")
		{
		}
			
		return (false);
	}
	
	private void SetMenuAndBackground()
	{
		GameStateMenu.MenuData data = new GameStateMenu.MenuData();
		data.AddMenuItem("gamecenter", "sidebar.common.gamecenter", null, OnGameCenter, false, false);
		data.AddMenuItem("back", "sidebar.common.back", null, this.OnReturnClick, false, false);
		data.bShowBuyGems = true;

		GameState.ActiveState ("menu", data);
		GameState.ActiveState("Background", "Art/Common/background/common_bg");		
	}
	
	private void Sort(ref AchievementVO vo)
	{
		if (vo != null)
		{
			Array.Sort (vo.items, (AchievementItemVO x, AchievementItemVO y) => {
				return (compare(x, y));
			} );
		}
	}
	
	/// <summary>
	/// Orders items as follows: completed but unclaimed first, then incomplete, then claimed, with
	/// each group in ascending ID order and nulls last. For example, a completed, unclaimed item
	/// with ID 7 against an incomplete item with ID 3 reaches the x.IsCompleted() branch and
	/// returns -1, so ID 7 comes first.
	/// </summary>
	private static int compare(AchievementItemVO x, AchievementItemVO y)
	{
		if (x == null)
		{
			return (1);
		}
		if (y == null)
		{
			return (-1);
		}
		// Equal IDs compare as 0. Every later branch returns only 1 or -1.
		if(x.ID == y.ID)
		{
			return (0);
		}
		
		if (x.IsClaimed() && y.IsClaimed())
		{
			return (x.ID > y.ID ? 1 : -1);
		}
		else if (x.IsClaimed())
		{
			return (1);
		}
		else if (y.IsClaimed())
		{
			return (-1);
		}
		else if (x.IsCompleted() && y.IsCompleted())
		{
			return (x.ID > y.ID ? 1 : -1);
		}
		else if (x.IsCompleted())
		{
			return (-1);
		}
		else if (y.IsCompleted())
		{
			return (1);
		}
		return (x.ID > y.ID ? 1 : -1);
	}
	
	private void SendAchievementMsg()
	{
		Request req = GetRequest("getAchieve");
		if (req != null)
		{
			SendRequest(req);		
		}
	}
	
	private void OnClickHome (UnityEngine.GameObject go)
    {
		GotoState("chrome", null);
    }

    private void OnReturnClick(GameStateMenu.MenuDataItem obj)
    {
        this.OnClickHome(null);
    }

    private void OnGameCenter(GameStateMenu.MenuDataItem obj)
    {
    }
}
