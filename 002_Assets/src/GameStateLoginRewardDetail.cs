/*
 * Shows today's and tomorrow's login rewards for the NewLoginRewardVO passed on entry, bound to
 * the store that GameStateLoginReward fills. The tomorrow group and the check mark start hidden.
 * Showtomo reveals them after 800 ms, wires the close button and fades the check to white over one
 * second. OnLeave nulls the node fields, so a Showtomo that fires after leaving returns early.
 */
using ZENLANIX.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ZENLANIX;
using FC.DS;
using ZENLANIX.State;
using ZENLANIX.UI;
using UnityEngine;

public class GameStateLoginRewardDetail : GameState
{
	public const string StateName = "loginrewardDetail";
	
	private UINode m_tomorGroup;
	private UINode m_checkNode;
	private UIScreen screen_;

    public override string id
    {
        get
        {
            return StateName;
        }
    }

    public override bool HidePrevious
    {
        get { return false; }
    }
	
	protected override void OnEnter(object data)
	{
		NewLoginRewardVO vo = data as NewLoginRewardVO;

		UIScreen screen = CreateScreen(StateName);

		screen_ = screen;
		UINode titleNode = screen.GetUINode("title_id");
		
		string tipTitle = StringUtil.GetString("login.statusReward.title",vo.loginReward.today.day);
		UIHelper.SetData(titleNode, tipTitle);

		UIReference todayItem = screen.GetUINode("today_item") as UIReference;
		UIReference tomorItem = screen.GetUINode("tomorItem") as UIReference;
		// Both paths read the first reward of today and tomorrow from the shared store, so the
		// store must hold data before this state is entered.
		var todayItemLink = CommonItemDataLink.Link(todayItem.refObject, GameStateLoginReward.LoginRewardDataStore, "loginReward.today.reward[0]", false);
		var tomorLink = CommonItemDataLink.Link(tomorItem.refObject, GameStateLoginReward.LoginRewardDataStore, "loginReward.tomorrow.reward[0]", false);
		todayItemLink.ShowRing(true);
		tomorLink.ShowRing(true);

		m_tomorGroup = screen.GetUINode("tomogroup");
		m_tomorGroup.gameObject.SetActive(false);
		m_checkNode = screen.GetUINode("check_id");
		m_checkNode.gameObject.SetActive(false);
		
		Coroutines.SetTimeout(Showtomo, 800);

		var s = CreateScreen("ScreenMask");
		PushScreen(s, 22);
		PushScreen(screen, 22);
	}

	void Showtomo()
	{
		if(null == m_tomorGroup || null == screen_)
		{
			return;
		}
		UINode node = screen_.GetUINode("Close_Btn");
		UIEventListener listener = UIEventListener.Get(node.gameObject);
		// Close is wired only here, so the popup cannot be closed before the 800 ms reveal.
		listener.onClick = OnClose;


		m_tomorGroup.gameObject.SetActive(true);
		if(null != m_checkNode)
		{
			m_checkNode.gameObject.SetActive(true);
			UITweenColor c = UITweenColor.Begin(m_checkNode.gameObject, 1f, Color.white);
		}
	}

	protected override void OnLeave()
	{
		m_tomorGroup = null;
		m_checkNode = null;
		screen_ = null;
		PopScreen(22);
		// Two pops remove the mask and the screen, both pushed on layer 22.
		PopScreen(22);
	}

	void OnClose(GameObject obj)
	{
		PopState();
	}
}
