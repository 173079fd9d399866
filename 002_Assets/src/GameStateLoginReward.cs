/*
 * Shows the daily login reward popup. The "getLoginReward" reply is parsed into a
 * NewLoginRewardVO, its last gds entry is kept as the advertised card, and both are written to
 * data stores. The state pushes itself only when todayGot is nonzero. OnEnter binds two grids and
 * the ad card to those stores, fills the title and days-left tip, and after 500 ms wires the close
 * button and pushes "loginrewardDetail" with the same VO.
 */
using ZENLANIX;
using ZENLANIX.Net;
using ZENLANIX.UI;
using ZENLANIX.State;
using FC.DS;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class GameStateLoginReward : GameState
{
	public const string StateName = "loginreward";
	public const string LoginRewardDataStore = "LoginRewardDataStore";
	public const string LoginRewardADDataStore = "LoginRewardADDS";

	/// <summary>
	/// Both fields are set in OnNetEvent and read in OnEnter, so this state must be entered after a
	/// "getLoginReward" reply.
	/// </summary>
	private NewLoginRewardVO m_LoginRewardVO;
	private DailyBonusVO m_ADCard;

	private UIScreen screen;

    public override string id
    {
        get { return StateName; }
    }
        
    public override bool HidePrevious
    {
        get { return false; }
    }
	
	public override void Initialize()
    {
		CreateDataStoreClass<NewLoginRewardVO>(LoginRewardDataStore);
		CreateDataStoreJson(LoginRewardADDataStore);
    }
	
	protected override void OnContinued(string prevID)
    {
	
        SetMenu();
    }
	
	public override bool OnNetEvent(string id, JToken data)
	{
		switch (id) {
		case "getLoginReward":
			m_LoginRewardVO = JSON.ParseObject<NewLoginRewardVO>(data.ToString());
			int index = m_LoginRewardVO.loginReward.gds.Count;
			// The last entry becomes the ad card. It is also removed from the list only when there
			// are more than seven entries: with 8 entries the grids show 7 and the 8th is the
			// card, while with 7 or fewer it stays in the list.
			m_ADCard = m_LoginRewardVO.loginReward.gds[index-1];
			if(m_LoginRewardVO.loginReward.gds.Count > 7) {
				m_LoginRewardVO.loginReward.gds.RemoveAt(index-1);
			}

			var ds = GetDataStore(LoginRewardDataStore) as DataStoreClass<NewLoginRewardVO>;
			ds.SetValue(string.Empty, m_LoginRewardVO);
			// Only the card's first reward is stored, as a JSON string.
			GetDataStore(LoginRewardADDataStore).SetValue(string.Empty, m_ADCard.reward[0].ToString());

			// A todayGot of zero leaves the data stored without showing the popup.
			if (m_LoginRewardVO != null && m_LoginRewardVO.loginReward != null && m_LoginRewardVO.loginReward.todayGot != 0) {
				PushState(StateName);
			}

			return true;
		}
		return false;
	}
	
	
	protected override void OnEnter(object data)
	{
		screen = CreateScreen(StateName);
		var uTitleLabel = screen.GetUINode("titleLabel");
		var uTipNode = screen.GetUINode("tipNode");

		var uGrid = screen.GetUINode("awardgrid");
		var grid = uGrid as UIGrid;
		// The same store and path are bound twice, with false for the award grid and true for the
		// day grid.
		var link = LoginRewardListDataLink.Link(grid, LoginRewardDataStore, "loginReward.gds",false);

		var uDayTimeGrid = screen.GetUINode("dayGrid");
		var dayGrid = uDayTimeGrid as UIGrid;
		LoginRewardListDataLink.Link(dayGrid, LoginRewardDataStore, "loginReward.gds",true);
		
		var uAD = screen.GetUINode("gachaAD");
		var reference = uAD as UIReference;

		UIDataLinkPortraitAD.Link(reference.refObject, LoginRewardADDataStore, string.Empty);

		var s = CreateScreen("ScreenMask");
		// The mask and the screen both go on layer 22, and OnLeave pops layer 22 twice to remove
		// both.
		PushScreen(s, 22);
        PushScreen(screen, 22);

		string tipTitle = StringUtil.GetString("login.statusReward.title",m_LoginRewardVO.loginReward.today.day);
		UIHelper.SetData(uTitleLabel, tipTitle);

		JToken jItem = m_ADCard.reward[0].SelectToken("extra");
        DeckItemVO item = JSON.ParseObject<DeckItemVO>(jItem.ToString());
		
		string itemName = string.Empty;
		if(item != null)
        {
            string cardName = StringUtil.GetString("card.name." + item.id);
		    itemName = cardName;
        }
        // Days left is the card's day minus today's day, so card day 7 and today 3 gives 4.
        string info = StringUtil.GetString("login.statusReward.daysLeft", m_ADCard.day - m_LoginRewardVO.loginReward.today.day, itemName);
        UIHelper.SetData(uTipNode, info);

		SetMenu();

		// The close button is wired only when ShowDetail runs after 500 ms.
		Coroutines.SetTimeout(ShowDetail, 500);

	}
	
	private void SetMenu()
	{
	}

	void ShowDetail()
	{
		var node = screen.GetUINode("Close_Btn");
		var listener = UIEventListener.Get(node.gameObject);
		listener.onClick = OnClose;
		GameState.PushState("loginrewardDetail", m_LoginRewardVO);
	}

    protected override void OnLeave()
    {
		PopScreen(22);
        PopScreen(22);
    }

	void OnClose(GameObject obj)
	{
		PopState();
	}
}
