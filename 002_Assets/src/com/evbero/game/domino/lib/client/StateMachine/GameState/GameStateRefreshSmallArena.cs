/*
 * Shows a confirm dialog for refreshing the small arena's rivals, driven by a countdown that runs
 * from the arena's last refresh timestamp. OnEnter works out the seconds left from the
 * SmallArenaVO; if the wait is already over, it sends the refresh request at once and the dialog
 * screen is not pushed. While the countdown runs, each timer beat updates the tip text and the gem
 * cost. The refresh button sends the request when the countdown has ended or when the player has
 * enough gems; otherwise it closes the dialog and asks for the gem purchase payouts. A
 * "refreshSmallArena" reply closes the dialog.
 */
using System;
using UnityEngine;
using Newtonsoft.Json.Linq;
using ZENLANIX;
using Net = ZENLANIX.Net;
using ZENLANIX.UI;
using ZENLANIX.State;
using FC.DS;


/// <summary>
/// Small arena refresh dialog state.
/// </summary>
class GameStateSmallArenaRefresh : GameState
{
	public const string StateName = "SmallArenaRefresh";

	private const int DialogScreenGroup = 22;

	/// <summary>
	/// Countdown component found on the dialog's DownCount panel; its timeSecs drives the tip
	/// choice and whether refreshing is free.
	/// </summary>
	DownCounting go_timer;
	SmallArenaVO smallArenaData;
	UILabel gemsNum;
	UILabel descTip;
	/// <summary>
	/// Set when OnEnter finds the refresh time already passed, so the dialog screen is not pushed;
	/// OnLeave resets it for the next entry.
	/// </summary>
	bool exitNow = false;
	UIScreen backMaskScreen;

	
	// dialog state
	/// <summary>
	/// The name of the state.
	/// </summary>
	public override string id { get { return StateName; } }
	public override bool HidePrevious { get { return false; } }
	
	public override void Initialize()
	{
	}
	
	public override void Dispose()
	{
		base.Dispose();
	}

    protected override void OnEnter(object data)
    {
		// The data can be null here; ShowDialogContent then returns without showing any tip.
		smallArenaData = data as SmallArenaVO;

        var dialogScreen = CreateScreen(StateName);
		gemsNum = dialogScreen.GetUINode("GemNum") as UILabel;
		descTip = dialogScreen.GetUINode("TipDesc") as UILabel;
		var panelNode = dialogScreen.GetUINode("DownCount") as UIPanel;
		go_timer = panelNode.GetComponent<DownCounting>();
		// OnBeat is subscribed to the timer here, so tip 2 or 3 is shown on each beat.
		go_timer.updateHandler += OnBeat;

		// event listener
		var closeClick = dialogScreen.GetUINode("CloseBtn");
		var closeListener = UIEventListener.Get(closeClick.gameObject);
		closeListener.onClick = OnClickCloseBtn;

		var refreshClick = dialogScreen.GetUINode("Refresh");
		var refreshListener = UIEventListener.Get(refreshClick.gameObject);
		refreshListener.onClick = OnClickRefreshBtn;

		var refreshValue = dialogScreen.GetUINode("RefreshValue") as UILabel;
		string refreshValueString = StringUtil.GetString("confirmDialog.refresh");
		refreshValue.SetData(refreshValueString);
		
		ShowDialogContent();
		ShowMask(true);

		// The mask is pushed even on an immediate refresh, and OnLeave removes it when the reply
		// pops this state.
		if (exitNow == false)
		{
			PushScreen(dialogScreen, DialogScreenGroup);
		}
    }

	protected override void OnLeave()
	{
		ClearScreenGroup(DialogScreenGroup);
		ShowMask(false);
		exitNow = false;
	}

	public override bool OnNetEvent(string id, JToken data)
	{
		switch(id)
		{
		case "refreshSmallArena":
			// The refresh reply closes this dialog; false is returned for this case as well.
			PopState();
			return false;
		}
		
		return false;
	}
	
	void ShowMask(bool show)
	{
		if (show)
		{
			backMaskScreen = CreateScreen("ScreenMask");
			PushScreen(backMaskScreen, DialogScreenGroup);
		}
		else
		{
			RemoveScreen("ScreenMask", DialogScreenGroup);
		}
	}
	
	// event handler
	void OnClickCloseBtn(GameObject obj)
	{
		PopState();
	}

	void ShowTip(int tipId)
	{
		// The tip string key ends in the tip id, for example "Arena.refresh.tip.2", and gets the
		// formatted remaining time as a format argument.
		string tipDesc = StringUtil.GetString("Arena.refresh.tip." + tipId.ToString(), go_timer.GetFormatTimer());
		descTip.SetData(tipDesc);

		// Only tip 2, the running countdown, shows the gem cost; tips 1 and 3 show 0.
		gemsNum.SetData((2 == tipId) ? smallArenaData.refreshGems : 0);
	}


	// down counting handler
	public void OnBeat(object sender,SimpleEventArgs args)
	{
		// Tip 2 while seconds remain and tip 3 once the timer reaches zero.
		int tipId = (go_timer.timeSecs > 0) ? 2 : 3;
		ShowTip(tipId);
	}

	void OnClickRefreshBtn(GameObject obj)
	{
		// Once the countdown has reached zero the refresh is sent without checking the player's
		// gems.
		RefreshSmallArena(go_timer.timeSecs <= 0);
	}

	void ShowDialogContent()
	{
		if (smallArenaData == null)
		{
			return;
		}
		// A refresh time of zero or less shows tip 1 and starts no countdown.
		if (smallArenaData.refreshTime <= 0)
		{
			ShowTip(1);
			return;
		}

		// Seconds since the Unix epoch in UTC, compared with the server timestamp below; the
		// elapsed difference is held in millis but counts seconds.
		DateTime startTime = new DateTime(1970,1,1,0,0,0,DateTimeKind.Utc);
		int curTime = Convert.ToInt32((DateTime.UtcNow - startTime).TotalSeconds);
		int millis = curTime - smallArenaData.timestamp;
		// Example: timestamp 1000, now 1700 and refreshTime 600 give 700 elapsed, so the refresh
		// is sent at once as a timeout.
		if (millis >= smallArenaData.refreshTime)
		{
			RefreshSmallArena(true);
			exitNow = true;
		}
		else
		{
			// countdown return down count with int
			go_timer.timeSecs = smallArenaData.refreshTime - millis;
			ShowTip(2);
		}
	}

	void RefreshSmallArena(bool timeOut)
	{
		int userGems = PlayerInfoUtil.gems;
		// Example: refreshGems 20 and 15 gems with the countdown still running takes the else
		// branch.
		if (timeOut || userGems >= smallArenaData.refreshGems)
		{
			// send request to refresh pvp rivals
			Net.Request request = GetRequest("refreshSmallArena");
			request.AddData("bigArena", smallArenaData.bigArena);
			request.AddData("childArena", smallArenaData.childId);
			SendRequest(request);
		}
		else
		{
			// The dialog pops itself first, then asks for payouts and plays the buy-gem sound.
			PopState();
			
			Net.Request request = GetRequest("payouts");
			SendRequest(request);
			SoundHelper.PlaySFX("UI/BuyGem");
		}
	}
};
