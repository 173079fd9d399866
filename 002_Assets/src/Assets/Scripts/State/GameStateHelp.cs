/*
 * Runs the help screen as a game state. On entry it reads the help table (category key to item
 * array), clones a title template per category and a button template per item under the scroll
 * parent, and stacks them with Sort. Clicking a button shows that item's title and content and
 * highlights it, while two special ids call out to SDK views. The first button is clicked a frame
 * after building, so content appears by default.
 */
using UnityEngine;
using System.Collections.Generic;
using ZENLANIX.State;
using ZENLANIX.UI;
using ZENLANIX;
using ValnoVia.ADS;

public class GameStateHelp : GameState 
{
	public const string StateName = "help";
	public override string id { get { return StateName; } }
	private const float BTN_HEIGHT = 72;
	private const float LABEL_HEIGHT = 45;

	/// <summary>
	/// Running layout position, seeded from the title template's y in OnEnter and advanced by Sort.
	/// </summary>
	private float m_fOffset = 0;
	private Dictionary<string, GDS_HelpItem[]> m_dicHelp;
	private UINode m_btnClone;
	private UINode m_TitleClone;
	private UINode m_ContentInfo;
	private UINode m_ContentTitle;
	private UINode m_Parent;
	/// <summary>
	/// Titles and buttons in build order, which Sort uses as top-to-bottom order. m_lstMenus holds
	/// only the buttons' controllers.
	/// </summary>
	private List<UINode> m_lstNode = new List<UINode>();
	private List<BtnMenu> m_lstMenus = new List<BtnMenu>();

	public override void Initialize()
	{
	}

	public override void Dispose()
	{
		base.Dispose();
	}

	/// <summary>
	/// Reapplies the sidebar menu and background when this state resumes after another.
	/// </summary>
	protected override void OnContinued(string prevID)
	{
		SetMenuAndBackground();
	}

	protected override void OnEnter(object data)
	{
		m_dicHelp = GDSUtil.gdsVO.help;
		UIScreen scene = CreateScreen("Help");
		m_ContentTitle = scene.GetUINode("TitleLabel");
		m_ContentInfo = scene.GetUINode("ContentLabel");
		m_btnClone = scene.GetUINode("BtnClone");
		m_TitleClone = scene.GetUINode("TitleClone");
		m_Parent = scene.GetUINode("Parent");
		m_fOffset = m_TitleClone.position.y;

		UIEventListener.Get(scene.GetUINode("close").gameObject).onClick = OnClose;
		// Built while the templates are still active and in place, so the clones start active. The
		// templates are then moved under WholePanel and hidden.
		CreateMenus();
		UINode WholePanel = scene.GetUINode("WholePanel");
		m_btnClone.parent = WholePanel;
		m_btnClone.transform.parent = WholePanel.transform;
		m_TitleClone.parent = WholePanel;
		m_TitleClone.transform.parent = WholePanel.transform;
		m_btnClone.gameObject.SetActive(false);
		m_TitleClone.gameObject.SetActive(false);
		SetMenuAndBackground();
		PushScreen(scene, 10);
	}

	private void SetMenuAndBackground()
	{
		GameStateMenu.MenuData menuData = new GameStateMenu.MenuData();
		menuData.AddMenuItem("back", "sidebar.common.back", "PopState");
		
		ActiveState("menu", menuData);
		ActiveState("Background", "Art/Common/background/common_bg");	
	}

	private void CreateMenus()
	{
		m_lstNode.Clear();
		m_lstMenus.Clear();
		if(null == m_dicHelp || null == m_btnClone || null == m_TitleClone)
			return;

		foreach (KeyValuePair<string, GDS_HelpItem[]> item in m_dicHelp)
		{
			UINode node = UnityEngine.Object.Instantiate(m_TitleClone) as UINode;
			CreateLabel(node, item.Key);
			for(int i=0;i<item.Value.Length;i++)
			{
				// Items with id 100 get no button.
				if(item.Value[i].buttonId == 100)
					continue;
				UINode btnNode = UnityEngine.Object.Instantiate(m_btnClone) as UINode;
				btnNode.parent = m_Parent;
				btnNode.transform.parent = m_Parent.transform;
				btnNode.eventHandler = m_Parent;
				BtnMenu menu = new BtnMenu();
				menu.Init(this, btnNode, item.Value[i], m_Parent);
				m_lstNode.Add(btnNode);
				m_lstMenus.Add(menu);
			}
		}

		//預設開啟第一個
		Coroutines.NextFrame(()=>{
			// Deferred by Coroutines.NextFrame, so it runs after Sort has placed the nodes.
			if(m_lstMenus.Count > 0)
				m_lstMenus[0].OnClick(null);
		});
		Sort();
	}

	private void ResetBtnState()
	{
		foreach (BtnMenu menu in m_lstMenus) {
			menu.SetBtnState(false);		
		}
	}

	private void Sort()
	{
		for(int i=0;i<m_lstNode.Count;i++)
		{
			if(null == m_lstNode[i])
				continue;
			m_lstNode[i].position = new Vector2(m_lstNode[i].position.x, m_fOffset);

			// Titles and buttons are told apart by an id containing "Title". Example from a start
			// of y0: a title sits at y0, its first button at y0+45, and a second button at y0+117.
			// The next title goes at y0+117+72-14 = y0+175.
			if(m_lstNode[i].id.Contains("Title"))
				m_fOffset += LABEL_HEIGHT;
			else
			{
				m_fOffset += BTN_HEIGHT;
				// 下一個元件為Title時縮小間距
				int iNextIndex = i + 1;
				if(iNextIndex < m_lstNode.Count && m_lstNode[iNextIndex].id.Contains("Title"))
					m_fOffset -= 14;
			}
		}
	}

	private void CreateLabel(UINode node, string name)
	{
		if(null != node)
		{
			node.parent = m_Parent;
			node.transform.parent = m_Parent.transform;
			node.SetData(StringUtil.GetString(name));
			m_lstNode.Add(node);
		}
	}

	private void SetContentInfo(string title, string info)
	{
		if(null != m_ContentTitle)
			m_ContentTitle.SetData(StringUtil.GetString(title));
		if(null != m_ContentInfo)
			m_ContentInfo.SetData(StringUtil.GetString(info));
	}

	protected override void OnLeave()
	{
		m_lstNode.Clear();
		m_lstMenus.Clear();
		// Pops the same layer 10 that OnEnter pushed.
		PopScreen(10);
	}

	bool IsOldDevice()
	{
		return false;
	}

	private void OnClose(GameObject obj)
	{
		PopState();
		GotoState("chrome", null, false);
	}

	public class BtnMenu
	{
		GameStateHelp m_gs;
		GDS_HelpItem m_HelpItem;
		UIButtonSliced m_btnNode;

		public void Init(GameStateHelp gs, UINode node, GDS_HelpItem item, UINode parent)
		{
			m_gs = gs;
			m_HelpItem = item;
			UINode strNode = node.GetUINode("Message");
			strNode.SetData(StringUtil.GetString(item.button));
			m_btnNode = node.GetUINode("Btn") as UIButtonSliced;
			m_btnNode.eventHandler = parent;
			UIEventListener.Get(m_btnNode.gameObject).onClick = OnClick;
		}

		public void OnClick(GameObject obj)
		{
			if(null == m_gs || null == m_HelpItem)
				return;

			// Ids 99 and 100 open SDK views instead of help text; 100 passes the player uid and a
			// name_world string.
			if(m_HelpItem.buttonId == 99)
			{
				KSDK.OpenSaleForce();
			}else if(m_HelpItem.buttonId == 100)
			{
				int myUid = PlayerInfoUtil.uid;
				string username = PlayerInfoUtil.name + "_" + GameStateLogin.world;
				KADS.OpenUserVoice(myUid, username);
			}else {
				m_gs.SetContentInfo(m_HelpItem.title, m_HelpItem.content);
				// Every button is unselected before this one is selected, so only one looks
				// selected.
				m_gs.ResetBtnState();
				SetBtnState(true);		
			}
		}

		public void SetBtnState(bool bSelect)
		{
			// Copying the press slice into normalSliceData keeps the pressed look after release.
			// Unselected buttons take the disabled slice.
			if(bSelect)
			{
				m_btnNode.slicedData = m_btnNode.pressSliceData;
				m_btnNode.normalSliceData = m_btnNode.pressSliceData;
			}
			else
			{
				m_btnNode.slicedData = m_btnNode.disableSliceData;
				m_btnNode.normalSliceData = m_btnNode.disableSliceData;
			}
		}
	}
}
