/*
 * Dialog state offering leaderboard and achievement buttons for a game center service. OnEnter
 * builds the screen with those buttons and their labels hidden, shows a mask and pushes the
 * screen. OnUpdate reveals them once, on the first frame where KBGameCenterMgr reports
 * authentication while mUpdate is set. Net events route OpenId replies to ThirdLoginMgr and parse
 * getGameCenterInfo into the static mGameCenterData.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

using ZENLANIX;
using ZENLANIX.Net;
using ZENLANIX.UI;
using ZENLANIX.State;

public class GameStateGameCenterDialog : GameState
{
	public const string StateName = "gamecenter_dialog";
	UINode mLead;
	UINode mAchievement;
	UINode mLeadText;
	UINode mAchievementText;
	UILabel mTitle;

	/// <summary>
	/// Static, so the parsed data is shared across instances and kept after the state is left.
	/// </summary>
	public static gamecenterdata mGameCenterData;

	public class gamecenterdata
	{
	   public Dictionary<string, int> achievments;
	   public Dictionary<string, int> leaderboard;
	}
	
	/// <summary>
	/// Latch so that OnUpdate reveals the buttons only once per entry; OnEnter sets it and OnLeave
	/// clears it.
	/// </summary>
	bool mUpdate = true;
	
	#region override inherit from GameState
	
	public override bool HidePrevious {get{return false;}}
	
	public override string id { get { return StateName;}}
	
	public override void Initialize (){}
	
	protected override void OnEnter(object data = null)
	{
		mUpdate = true;
		UIScreen screen = CreateScreen(id);
		
		UINode close = screen.GetUINode("ach_dialog_close");
		UIEventListener.Get(close.gameObject).onClick = OnClickClose;
		
		UINode ach = screen.GetUINode("ach_dialog_achievement");
		UIEventListener.Get(ach.gameObject).onClick = OnClickAchievement;
		mAchievement = ach;
		mAchievement.gameObject.SetActive(false);
		
		UINode lead = screen.GetUINode("ach_dialog_lead");
		UIEventListener.Get(lead.gameObject).onClick = OnClickLead;
		mLead = lead;
		mLead.gameObject.SetActive(false);
		
		mLeadText = screen.GetUINode("lead_text");
		mLeadText.gameObject.SetActive(false);

		mAchievementText = screen.GetUINode("achievement_text");
		mAchievementText.gameObject.SetActive(false);

		mTitle = screen.GetUINode("gamecenterTitle") as UILabel;
		mTitle.text = StringUtil.GetString("sidebar.GoogleGameCenter");

			
		QuestEventMgr.ShowMask(true, UINode.Group.any);
		
		PushScreen(screen, UINode.Group.any);
	}
	
	protected override void OnLeave()
	{
		// Undoes OnEnter's mask and pushed screen in the same any group.
		QuestEventMgr.ShowMask(false, UINode.Group.any);
		PopScreen(UINode.Group.any);
		
		mUpdate = false;
	}
	
	protected override void OnPaused()
	{}
	
	protected override void OnContinued(string prevID)
	{}
	
	public override bool OnNetEvent(string id, JToken data) 
	{
		switch (id)
		{
		case "getOpenIdInfo":
			return ThirdLoginMgr.Instance.OnOpenIdResponse(data);
		case "signupOpenId":
			return ThirdLoginMgr.Instance.OnSignUpResponse(data);
		case "getGameCenterInfo":
			return OnGameCetnerData(data);
		default:
			break;		
		}
		return false;
	}
	#endregion
	#region Button event
	bool OnGameCetnerData(JToken data)
	{
		if (data != null)
		{
			// Round-trips the token through its JSON text to fill the achievments and leaderboard
			// dictionaries, and only then tells KBGameCenterMgr to refresh.
			mGameCenterData = JSON.ParseObject<gamecenterdata>( data.ToString());
			KBGameCenterMgr.Instance.OnPlayerInfoUpdate();
		}
		else
		{
			ZENLANIX.Debug.LogError("OnGameCetnerData not valid params.");
		}
		// Returns true even for null data, so the event counts as handled either way.
		return true;
	}

	void OnClickClose(GameObject go)
	{
		PopState();
	}
	
	void OnClickAchievement(GameObject go)
	{
		// The dialog state is popped before the achievements view is opened, and likewise for the
		// leaderboard below.
		PopState();
		KBGameCenterMgr.Instance.OpenArchievement();
	}

	void OnClickLead(GameObject go)
	{
		PopState();
		KBGameCenterMgr.Instance.OpenLeaderboard();
	}

	public override void OnUpdate ()
	{
		// The null checks keep this from acting before OnEnter has found the buttons.
		if (KBGameCenterMgr.Instance.IsAuthenticated() && mUpdate && mLead != null && mAchievement != null)
		{
			mUpdate = false;
			mLead.gameObject.SetActive(true);
			mAchievement.gameObject.SetActive(true);
			mLeadText.gameObject.SetActive(true);
			mAchievementText.gameObject.SetActive(true);

		}
		
	}
	
	#endregion
}
