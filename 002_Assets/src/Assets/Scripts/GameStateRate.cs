/*
 * Shows an app rating prompt as a state pushed over the current screen and limits how often it
 * appears with a next-allowed time kept in PlayerPrefs. OpenAppIRaterDlg checks the FTE state and
 * that time, sets a 3- or 5-day freeze, logs the opening and pushes the state. OnEnter then builds
 * the screen, wires the three buttons and disables the menu state. Choosing Rate or Thanks extends
 * the freeze to 30 days and logs the choice, and every button pops the state, which removes the
 * mask and screen.
 */
using System;
using System.Collections.Generic;
using ZENLANIX.UI;
using ZENLANIX.State;
using RENNOTO;
using UnityEngine;

public class GameStateRate : GameState
{
	public const string StateName = "AppIRater";
	const string AC_RATE_NOW = "ac_rate_now";
	const string AC_REMIND_LATERE = "ac_remind_later";
	const string AC_THANKS = "ac_thanks";

	const string IRATER_FREEZE_TIME = "irater_freeze_time";
	const int DAY_SECONDS = 86400;

	int mOpenTime;

	public GameStateRate()
	{
	}

	public override string id
	{
		get
		{
			return StateName;
		}
	}

	public override void Initialize()
	{
	}

	public override bool HidePrevious
	{
		get
		{
			return false;
		}
	}

	protected override void OnEnter(object data)
	{
		UIScreen screen = base.CreateScreen(this.id);
		UINode rateNode = screen.GetUINode("Rate");
		UIEventListener rateListener = UIEventListener.Get(rateNode.gameObject);
		rateListener.onClick = Rate;

		UINode laterNode = screen.GetUINode("Later");
		UIEventListener laterListener = UIEventListener.Get(laterNode.gameObject);
		laterListener.onClick = Later;

		UINode thanksNode = screen.GetUINode("Thanks");
		UIEventListener thanksListener = UIEventListener.Get(thanksNode.gameObject);
		thanksListener.onClick = Thanks;

		// The menu state is disabled while the prompt is shown.
		DisableState("menu");

		QuestEventMgr.ShowMask(true, 17);
		// Mask and screen share layer 17, which OnLeave removes again.
		base.PushScreen(screen, 17);
	}

	public void OpenAppIRaterDlg()
	{

		GameStateFTE fte = base.GetState("FTE") as GameStateFTE;

		// Returns without showing the prompt when FTE stage 0 is complete.
		if (fte.IsStageComplete(0))
		{
			return;
		}

		int startTime = PlayerPrefs.GetInt(IRATER_FREEZE_TIME, 0);

		// Seconds since 1970 counted from local time, compared with the stored next-allowed time.
		TimeSpan timestamp = System.DateTime.Now.Subtract(new System.DateTime(1970, 1, 1));
		mOpenTime = (int)timestamp.TotalSeconds;
		if (timestamp.TotalSeconds >= startTime)
		{
			// Players with spending above zero may see the prompt again after 3 days, others after
			// 5.
			int frezeTime = GlobalInfoUtil.lifeTimeSpent > 0 ? 3 * DAY_SECONDS : 5 * DAY_SECONDS;

			PlayerPrefs.SetInt(IRATER_FREEZE_TIME, mOpenTime + frezeTime);

			SendCommonBILog("appirater_open", null);
			PushState(StateName, null);
		}
	}

	void Rate(GameObject obj)
	{
		ValnoVia.ADS.KADS.OpenAppRating(false);
		Sent(AC_RATE_NOW);
		PopState();
	}

	void Later(GameObject obj)
	{
		PopState();
	}

	void Thanks(GameObject obj)
	{
		Sent(AC_THANKS);
		PopState();
	}

	void Sent(string action)
	{
		// Rate and Thanks push the next prompt to 30 days after opening; Later keeps the shorter
		// freeze.
		PlayerPrefs.SetInt(IRATER_FREEZE_TIME, mOpenTime + (30 * DAY_SECONDS));

		Dictionary<string, string> data = new Dictionary<string, string>();
		data.Add("selection", action);

		SendCommonBILog("appirater_select", data);
	}

	protected override void OnLeave()
	{
		QuestEventMgr.ShowMask(false, 17);
		base.PopScreen(17);
	}

	protected override void OnPaused()
	{
	}


}
