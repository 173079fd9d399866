/*
 * Shows a beginner-offer popup over the previous screen, with localized text, a reward list built
 * from GlobalInfoUtil and an hour, minute and second countdown to the offer's end over a mask
 * screen. CheckBeginnerOffer pushes the state at most three times per day, keeping its count in
 * PlayerPrefs. While autoShowed is set, OnUpdate refreshes the countdown and pops the state once
 * the offer has ended. Close pops the state, and the gem-shop button pops it and sends a payouts
 * request.
 */
using UnityEngine;
using System;
using FC.DS;
using ZENLANIX.State;
using ZENLANIX.UI;

class GameStateBeginnerOffer : GameState
{
	public const string StateName = "BeginnerOffer";
	public const string BEGINNER_OFFER_INFO = "beginner_offer_info";
	/// <summary>
	/// This is the daily cap on automatic shows.
	/// </summary>
	const int SHOWTIMES_ONE_DAY = 3;

	/// <summary>
	/// This flag blocks repeat automatic shows and enables the countdown; OnLeave clears it.
	/// </summary>
	private bool autoShowed = false;
    private UILabel rewardLabel;//奖励
    private UILabel hourLabel;//时
    private UILabel minuteLabel;//分
    private UILabel secondLabel;//秒
	private UIScreen backMaskScreen;

	public override string id
	{
		get { return StateName; }
	}
	
	/// <summary>
	/// Returning false keeps the previous screen visible beneath the popup.
	/// </summary>
	public override bool HidePrevious
	{
		get { return false;}
	}
	
	public override void Initialize()
	{
	}
	
	public override void Dispose()
	{
		base.Dispose();
	}

	protected override void OnContinued(string prevID)
	{
		SetMenuAndBackground();
		autoShowed = true;
	}
	
	protected override void OnEnter(object data)
	{
        DataStore dsGlobalInfo = GetDataStore("globalinfo");

		UIScreen ui = CreateScreen(StateName);

		rewardLabel = ui.GetUINode("itemName") as UILabel;
		hourLabel = ui.GetUINode("HourValue") as UILabel;
		minuteLabel = ui.GetUINode("MinuteValue") as UILabel;
		secondLabel = ui.GetUINode("SecondValue") as UILabel;

		UINode closeNode = ui.GetUINode("CloseBtn");
		UIEventListener closeListener = UIEventListener.Get(closeNode.gameObject);
		closeListener.onClick = OnClickCloseBtn;

		UINode gemShopNode = ui.GetUINode("GemShop");
		UIEventListener gemShopListener = UIEventListener.Get(gemShopNode.gameObject);
		gemShopListener.onClick = OnClickGemShop;

		UILabel title = ui.GetUINode("bo_Title") as UILabel;//标题
		string titleStr = StringUtil.GetString("bgo.Title");
		title.SetData(titleStr);

		UILabel contentLine1 = ui.GetUINode("bo_line1") as UILabel;//内容行1
		string content1 = StringUtil.GetString("bgo.content.line1");
		contentLine1.SetData(content1);

		UILabel ends = ui.GetUINode("bo_ends") as UILabel;//结束文字
		string endsContent = StringUtil.GetString("bgo.ends");
		ends.SetData(endsContent);

		UILabel gemStr = ui.GetUINode("bo_gemshop") as UILabel;//gem商店
		string gemContent = StringUtil.GetString("bgo.GemShop");
		gemStr.SetData(gemContent);

		UILabel contentLine3 = ui.GetUINode("bo_line3") as UILabel;//内容行3
		string content3 = StringUtil.GetString("bgo.content.line3");
		contentLine3.SetData(content3);

		// The countdown fills here only if autoShowed was already set before entry; otherwise it
		// waits for OnUpdate.
		SetContent();

		SetMenuAndBackground();

		// The mask is pushed before the popup screen, and OnLeave pops the popup and then removes
		// the mask by name.
		ShowMask(true);

		PushScreen(ui);
	}
	
	protected override void OnLeave()
	{
		PopScreen();

		ShowMask(false);

		autoShowed = false;
	}

	void SetMenuAndBackground()
	{
	}

	public override bool OnNetEvent(string id, Newtonsoft.Json.Linq.JToken data)
	{
		switch (id)
		{
		// A GetPvpBonus reply is consumed here without any action.
		case "GetPvpBonus":
			return true;
		default:
			return false;
		}
	}

	public override void OnUpdate()
	{
		HandleClick();
	}

	private void ShowMask(bool show)
	{
		if(show)
		{
			backMaskScreen = CreateScreen("ScreenMask");
			PushScreen(backMaskScreen);
		}
		else
		{
			RemoveScreen("ScreenMask");
		}
	}

	void OnClickCloseBtn(GameObject obj)
	{
		PopState();
	}

	void OnClickGemShop(GameObject obj)
	{
		PopState();
		var request = GameState.GetRequest("payouts");
		GameState.SendRequest(request);
        SoundHelper.PlaySFX("UI/BuyGem");
	}

	/// <summary>
	/// The value is stored as "dayOfYear|count", so day 45 with count 2 becomes "45|2"; reading on
	/// a different day returns 0, which resets the count daily.
	/// </summary>
	public int beginnerOfferTodayCount
	{
        set
        {
            string dayNumber = DateTime.Now.DayOfYear.ToString();
            string data = dayNumber + "|" + value.ToString();
            PlayerPrefs.SetString(BEGINNER_OFFER_INFO, data);
        }
        get
        {
            string today = DateTime.Now.DayOfYear.ToString();
            string defaultData = today + "|" + "0";
            string data = PlayerPrefs.GetString(BEGINNER_OFFER_INFO, defaultData);
            string[] split = data.Split('|');
            if (split[0] != today)
            {
                return 0;
            }
            return int.Parse(split[1]);
        }
	}

	public void CheckBeginnerOffer()
	{
		if (autoShowed == false)
		{
			// With a count of 2 the popup shows and 3 is stored, and the next call is refused.
			int todayCount = this.beginnerOfferTodayCount;

			// The popup is pushed only while the offer has not ended.
			if(GlobalInfoUtil.endTime > ZENLANIX.Time.Now
			   && todayCount < SHOWTIMES_ONE_DAY)
			{
				this.beginnerOfferTodayCount = todayCount + 1;
				autoShowed = true;
				PushState(StateName, null);
			}
		}
	}

	private void SetContent()
	{
		SetUIContent();
		HandleClick();
	}

	private void SetUIContent()
	{
		if (rewardLabel == null)
		{
			return;
		}
		
		// Each reward with a positive amount gets its own line, and when every amount is zero the
		// label is set to an empty string.
		string LINEBREAK = "\n";
		string content = string.Empty;

		if (GlobalInfoUtil.beginnerOfferGems > 0)
		{
			content += GlobalInfoUtil.beginnerOfferGems + " " + StringUtil.GetString("common.gems") + LINEBREAK;
		}

		if (GlobalInfoUtil.beginnerOfferCardCount > 0)
		{
			string cardID = GlobalInfoUtil.beginnerOfferCardID.ToString();
			content += GlobalInfoUtil.beginnerOfferCardCount + "x " + StringUtil.GetString("card.name." + cardID) + LINEBREAK;
		}

		if (GlobalInfoUtil.beginnerOfferTicket > 0)
		{
			content += GlobalInfoUtil.beginnerOfferTicket + "x " + StringUtil.GetString("common.ticket") + LINEBREAK;
		}

		if (GlobalInfoUtil.beginnerOfferAP > 0)
		{
			content += GlobalInfoUtil.beginnerOfferAP + "x " + StringUtil.GetString("common.UP_AP") + LINEBREAK;
		}

		if (GlobalInfoUtil.beginnerOfferBP > 0)
		{
			content += GlobalInfoUtil.beginnerOfferBP + "x " + StringUtil.GetString("common.UP_BP") + LINEBREAK;
		}
		
		this.rewardLabel.SetData(content);
	}
	
	private void HandleClick()
	{
		if (autoShowed == false)
		{
			return;
		}
		
		// Once the end time is reached, the popup closes itself.
		if (GlobalInfoUtil.endTime > ZENLANIX.Time.Now)
		{
			SetDownCounting(GlobalInfoUtil.endTime - ZENLANIX.Time.Now);
		}
		else
		{
			PopState();
		}
	}

	public void ShowBeginnerOfferFreely()
	{
		// Setting the flag stops CheckBeginnerOffer from counting this as an automatic show and
		// lets the countdown run.
		this.autoShowed = true;
	}

	private void SetDownCounting(int timeLeft)
	{
		string timestr = GlobalInfoUtil.ts2HSMWithUnit(timeLeft,",",false);
		
		// The text is split on commas; fewer than three parts leaves all three labels unchanged.
		string[] times = timestr.Split(","[0]);
		if (times.Length >= 3)
		{
			this.hourLabel.SetData(times[0]);
			this.minuteLabel.SetData(times[1]);
			this.secondLabel.SetData(times[2]);
		}
	}
}
