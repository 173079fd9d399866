using System;
using UnityEngine;
using ZENLANIX;
using ZENLANIX.UI;
using ZENLANIX.State;
using ZENLANIX.Net;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

public class GameStateMail : GameState
{
	public const string StateName = "mail";
    /// <summary>
    /// Values index m_CheckBtn, m_BtnTitleNode and m_btnTitleString, so their order must match. Max
    /// means no tab is selected and bounds those loops.
    /// </summary>
    public enum ECheckType
    {
        Messages = 0,
        Notifications = 1,
        Sent = 2,
        Blacklist = 3,
        Attachment = 4,
		Max = 5,
    }
	public override string id{ get { return StateName; } }
    
    /// <summary>
    /// Order must follow ECheckType.
    /// </summary>
    private string[] m_btnTitleString = {
		"inbox.main.messages",
		"inbox.main.notifications",
		"inbox.main.sent",
		"inbox.main.blacklist",
		"inbox.main.attachments"};
	UINode m_GirdNode;
    UINode m_DeleteNode;
    UINode m_NoMailNode;
    UINode m_BlockNode;
	UINode m_UnblockNode;
	UIButtonSliced m_ComposeBtn;
    /// <summary>
    /// Sized to ECheckType.Max.
    /// </summary>
    UIButtonSliced[] m_CheckBtn = new UIButtonSliced[5];
    UINode[] m_BtnTitleNode = new UINode[5];
    private Vector3 m_vGridPos;
    UISlicedData m_NormalData;
    UISlicedData m_PressData;
    /// <summary>
    /// Ids sent in the last delMail request. HandleDeleMessage removes these locally when the reply
    /// arrives, so they must not change in between.
    /// </summary>
    List<int> m_lstDelMessage = new List<int>();
    private void DataClear()
    {
        // Max differs from every tab, so SelectCheck in OnEnter is not skipped by its same-tab
        // check.
        MailManager.Instance.SelectType = ECheckType.Max;
    }
    #region GameState
	public override void Initialize() {
        // Emitted by item links and by MailManager users to refresh the action buttons, the empty
        // placeholder and the unread counts.
        Facade.Instance.emitter.On("Mail_UpdateDelete", UpdateDelete);
        Facade.Instance.emitter.On("Mail_UpdateNoMail", UpdateNoMail);
        Facade.Instance.emitter.On("Mail_UpdateUnreadCount", UpdateUnreadCount);
	}
	
	public override void Dispose() {
		base.Dispose ();
	}
	
	protected override void OnEnter(object data) {
        DataClear();
		var screen = CreateScreen(StateName);
		var tmpNode = screen.GetUINode ("compose");
        m_ComposeBtn = tmpNode as UIButtonSliced;
		UIEventListener.Get (tmpNode.gameObject).onClick = OnClickCompose;

        m_CheckBtn[0] = screen.GetUINode("messages") as UIButtonSliced;
		UIEventListener.Get (m_CheckBtn[0].gameObject).onClick = OnClickMessages;
        m_CheckBtn[1] = screen.GetUINode("notifications") as UIButtonSliced;
		UIEventListener.Get (m_CheckBtn[1].gameObject).onClick = OnClickNotifications;
        m_CheckBtn[2] = screen.GetUINode("sent") as UIButtonSliced;
        UIEventListener.Get(m_CheckBtn[2].gameObject).onClick = OnClickSent;
        m_CheckBtn[3] = screen.GetUINode("blackist") as UIButtonSliced;
        UIEventListener.Get(m_CheckBtn[3].gameObject).onClick = OnClickBlacklist;
        m_CheckBtn[4] = screen.GetUINode("Attachment") as UIButtonSliced;
        UIEventListener.Get(m_CheckBtn[4].gameObject).onClick = OnClickAttchment;

        // The Attachment button's two looks serve as the shared idle and selected looks for every
        // tab.
        m_NormalData = m_CheckBtn[4].normalSliceData;
        m_PressData = m_CheckBtn[4].pressSliceData;

        m_BtnTitleNode[0] = screen.GetUINode("messageTitle");
        m_BtnTitleNode[1] = screen.GetUINode("noticeTitle");
        m_BtnTitleNode[2] = screen.GetUINode("sentTitle");
        m_BtnTitleNode[3] = screen.GetUINode("blacklistTitle");
        m_BtnTitleNode[4] = screen.GetUINode("attachementTitle");

		tmpNode = screen.GetUINode ("close");
		UIEventListener.Get (tmpNode.gameObject).onClick = OnClickClose;
        //mail
        tmpNode = screen.GetUINode("DeleteBtn");
		UIEventListener.Get(tmpNode.gameObject).onClick = OnClickDeleteMail;
        //blocked
        tmpNode = screen.GetUINode("BlockBtn");
        UIEventListener.Get(tmpNode.gameObject).onClick = OnClickBlock;
		tmpNode = screen.GetUINode("UnblockBtnBtn");
		UIEventListener.Get(tmpNode.gameObject).onClick = OnUnblockBtn;
		m_DeleteNode = screen.GetUINode ("DeleteNode");
        m_NoMailNode = screen.GetUINode("NoMailNode");
        m_BlockNode = screen.GetUINode("BlockNode");
		m_UnblockNode = screen.GetUINode ("UnblockBtnNode");

        m_GirdNode = screen.GetUINode("MailList");
        if (null != m_GirdNode)
        {
			m_vGridPos = m_GirdNode.gameObject.transform.localPosition;
            UIScrollBar sb = screen.GetUINode("iv_scroll_bar") as UIScrollBar;
            sb.SetDocumentTarget(m_GirdNode);
        }
        SetMenuAndBackground();
		PushScreen (screen,10);
        ReqBlacklist(false);
		// The blacklist is fetched without retry before the Messages tab opens.
		SelectCheck (ECheckType.Messages,true);
	}

    /// <summary>
    /// Resets every tab to the idle look, then gives the selected tab the pressed look.
    /// </summary>
    void UpdateButtonState()
    {
        int index = (int)MailManager.Instance.SelectType;
		for(int i = 0; i < 5; i++)
        {
            if (null == m_CheckBtn[i])
                continue;
            m_CheckBtn[i].normalSliceData = m_NormalData;
            // Both the resting and the current look are set, so the selected look stays after the
            // press ends and clears on the others.
            m_CheckBtn[i].slicedData = m_CheckBtn[i].normalSliceData;
        }
        if(null != m_CheckBtn[(int)(MailManager.Instance.SelectType)])
        {
            m_CheckBtn[index].normalSliceData = m_PressData;
            m_CheckBtn[index].slicedData = m_PressData;
        }
    }

	protected override void OnContinued(string prevID) {
        this.SetMenuAndBackground();
		UpdateButtonState ();
		// Returns the compose button to its idle look after coming back from the pushed state.
		m_ComposeBtn.slicedData = m_ComposeBtn.normalSliceData;
	}
	
	protected override void OnLeave() {
        // Local data is refreshed and persisted before the screen is popped.
        MailManager.Instance.RefrushAllDaaStore();
        MailManager.Instance.WriteAllPref();
		PopScreen (10);
	}

	#endregion

    /// <summary>
    /// Does nothing if the tab is already selected or is Max. The scroll panel is reset before the
    /// grid is relinked to the tab's data store.
    /// </summary>
    private void SelectCheck(ECheckType eType,bool bInit = false)
    {
		if (MailManager.Instance.SelectType == eType)
			return;
		if (eType == ECheckType.Max)
			return;
        //if gird
        if (null != m_GirdNode)
        {
			UIPanel panel = m_GirdNode.parent as UIPanel;
            panel.Reset();
        }
		// Must come before UpdateButtonState, which reads SelectType.
		MailManager.Instance.SelectType = eType;
        UpdateButtonState();
        switch (eType)
        {
            case ECheckType.Messages:
                {
                    ReqInboxMessage();
                    var listLink = MailItemListDataLink.Link(m_GirdNode, "ds_mailListRecv", "mails");
                }
                break;
            case ECheckType.Notifications:
                {
                    ReqNotifitions(0);
                    var listLink = MailItemListDataLink.Link(m_GirdNode, "ds_mailNotifications", "mails");
                }
                break;
            // Sent makes no request and shows only what the local store holds.
            case ECheckType.Sent:
                {
                    var listLink = MailItemListDataLink.Link(m_GirdNode, "ds_mailListSent", "mails");
                }
                break;
            case ECheckType.Blacklist:
                {
                    var listLink = MailItemListDataLink.Link(m_GirdNode, "ds_mailBlacklist","blackList");
					ReqBlacklist(true);
                }
                break;
            case ECheckType.Attachment:
                {
                    MailItemListDataLink listLink = MailItemListDataLink.Link(m_GirdNode, "ds_mailAttachments", "mails");
					ReqAttachments();
				}
                break;
        }
    }

    /// <summary>
    /// Shows a placeholder when the current tab is empty. Messages and Sent share the same text.
    /// </summary>
    void UpdateNoMail()
    {
        int nCount = MailManager.Instance.GetMailsCount(MailManager.Instance.SelectType);
        if (nCount <= 0)
        {
            VisiableNoMail = true;
            string text = "";
            switch (MailManager.Instance.SelectType)
            {
                case ECheckType.Attachment:
                    text = "inbox.main.noAttachment";
                    break;
                case ECheckType.Blacklist:
					text = "inbox.main.noBlacklist";
                    break;
                case ECheckType.Messages:
                    text = "inbox.main.noMail";
                    break;
                case ECheckType.Notifications:
                    text = "inbox.main.noNotifications";
                    break;
                case ECheckType.Sent:
                    text = "inbox.main.noMail";
                    break;
            }
			UIHelper.SetData(m_NoMailNode, StringUtil.GetString(text));
        }
        else
        {
            VisiableNoMail = false;
        }
        UpdateDelete();
    }
    /// <summary>
    /// Appends the unread count to each tab title. A title T with 3 unread becomes "T(3)"; at 0
    /// only T is shown.
    /// </summary>
    void UpdateUnreadCount()
    {
        for (int i = 0; i < (int)ECheckType.Max; i++)
        {
            if (null == m_BtnTitleNode[i])
                continue;
            var nUnReadCount = MailManager.Instance.GetUnReadCount((ECheckType)i);
            var text = StringUtil.GetString(m_btnTitleString[i]);
            if (nUnReadCount > 0)
            {
                string tmpCount = "(" + nUnReadCount.ToString() + ")";
                m_BtnTitleNode[i].SetData(text + tmpCount);
            }
            else
            {
                m_BtnTitleNode[i].SetData(text);
            }
        }
		Facade.Instance.emitter.Emit ("Mail_UpdateAllUnReadcount");
    }
	/// <summary>
	/// Hides all three action buttons, then shows them per tab only while at least one item is
	/// selected. Attachment never shows any.
	/// </summary>
	public void UpdateDelete()
    {
        int nIndex = MailManager.Instance.SelectCount(MailManager.Instance.SelectType);
        VisiableDelete = false;
        VisiableBlock = false;
        VisiableUnblock = false;
        if (nIndex > 0)
        {
            switch (MailManager.Instance.SelectType)
            {
                case ECheckType.Attachment:
                    break;
                case ECheckType.Blacklist:
                    VisiableUnblock = true;
                    UnblockNodePos = 0.5f;
                    break;
                case ECheckType.Messages:
                    VisiableBlock = true;
                    // Two buttons side by side: Block at 0.2 and Delete at 0.8 of the width. A
                    // single button sits at 0.5.
                    BlockNodePos = 0.2f;
                    VisiableDelete = true;
                    DeleteNodePos = 0.8f;
                    break;
                case ECheckType.Notifications:
                    VisiableDelete = true;
                    DeleteNodePos = 0.5f;
                    break;
                case ECheckType.Sent:
                    VisiableDelete = true;
                    DeleteNodePos = 0.5f;
                    break;
            }
        }
    }

    /// <summary>
    /// These write-only setters ignore a missing node. VisiableBlock and BlockNodePos both act on
    /// m_BlockNode.
    /// </summary>
    bool VisiableBlock
    {
        set
        {
            if (null == m_BlockNode)
                return;
            m_BlockNode.gameObject.SetActive(value);
            return;
        }
    }
    float UnblockNodePos
    {
        set
        {
            if (null == m_UnblockNode)
                return;
            // x is the given fraction and y is always 0.5.
            m_UnblockNode.unifiedPosition = new Vector2(value, 0.5f);
            return;
        }
    }
    float DeleteNodePos
    {
        set
        {
            if (null == m_DeleteNode)
                return;
            m_DeleteNode.unifiedPosition = new Vector2(value, 0.5f);
            return;
        }
    }
    float BlockNodePos
    {
        set
        {
            if (null == m_BlockNode)
                return;
            m_BlockNode.unifiedPosition = new Vector2(value, 0.5f);
            return;
        }
    }
    bool VisiableUnblock
    {
        set
        {
            if (null == m_UnblockNode)
                return;
            m_UnblockNode.gameObject.SetActive(value);
            return;
        }
    }
    bool VisiableNoMail
    {
        set
        {
            if (null != m_NoMailNode)
                m_NoMailNode.gameObject.SetActive(value);
        }
    }
    bool VisiableDelete
    {
        set
        {
            if (null != m_DeleteNode)
                m_DeleteNode.gameObject.SetActive(value);
        }
    }

	/// <summary>
	/// Also called from OnContinued, so returning from a pushed state restores the back item and
	/// the background.
	/// </summary>
	private void SetMenuAndBackground() {
        GameStateMenu.MenuData menu = new GameStateMenu.MenuData();
        menu.AddMenuItem("back", "sidebar.common.back", "PopState", this.GotoChrome, false, false);
        GameState.ActiveState("menu", menu);
        GameState.ActiveState("Background", "Art/Common/background/common_bg");
	}
    
	private void GotoChrome(GameStateMenu.MenuDataItem item)
    {
		GameState.GotoState("chrome", null, true);
	}

	public override bool OnNetEvent(string id, JToken data) {
		// Lowercased so replies match request names regardless of case, for example getInbox
		// becomes getinbox. Returns true only for handled ids.
		id = id.ToLower();
        switch (id)
        {
            case "getinbox":
                {
                    HandleGetInboxMessage(data);
                    this.UpdateUnreadCount();
                }
                return true;
            case "delmail":
                {
                    HandleDeleMessage(data);
                    this.UpdateUnreadCount();
                }
                return true;
            case "getblacklist":
                {
                    RecvBlacklist(data);
                    this.UpdateUnreadCount();
                }
                return true;
            case "block":
                {
                    // block and unblock do not refresh counts here. They re-request the blacklist,
                    // and that reply does.
                    RecvBlock(data);
                }
                return true;
            case "unblock":
                {
					RecvUnblock(data);
                }
                return true;
            case "getnotification":
                MailManager.Instance.AppendDataList(ECheckType.Notifications, ZENLANIX.JSON.ParseObject<MailListVO>(data.ToString()));
                this.UpdateUnreadCount();
                return true;
            case "delnotice":
                // Ids come from the reply, unlike delmail, which uses m_lstDelMessage.
                MailManager.Instance.Delete(ECheckType.Notifications, data["noticeIds"].ToObject<List<int>>());
                this.UpdateUnreadCount();
                return true;
            case "getattachmentlist":
                {
                    RecvAttachments(data);
                    this.UpdateUnreadCount();

                }
                return true;
            default:
                break;
        }
		return false;
	}
    
    //click View inbox request
    public void ReqInboxMessage()
    {
		Request request = GetRequest ("getInbox");
		if (null == request)
			return;
        // Sends the highest Messages id already held; the reply is appended to the list.
        request.AddData("maxId", MailManager.Instance.GetMaxID(ECheckType.Messages));
        SendRequest(request);
    }
    //remove message request
	public void ReqDeleteMessage(List<int> lstIds)
    {
        // A null or empty list sends nothing.
        if (lstIds == null || lstIds.Count <= 0)
            return;
		Request request = GetRequest ("delMail");
		if (null == request)
			return;
        string strIds = MailManager.Instance.IntArrayToStr(lstIds);
        request.AddData("mailIds", strIds);
        SendRequest(request);
    }
    //click View blacklist request
    public void ReqBlacklist(bool needRetry)
    {
		Request request = GetRequest ("getBlackList");
		if (null == request)
			return;
		// False on screen entry; true after a tab click, block or unblock.
		request.needRetry = needRetry;
        SendRequest(request);
    }
    //click View tips request
    public void ReqNotifitions(int nid)
    {
		Request request = GetRequest ("getNotification");
		if (null == request)
			return;
        // An id of 0 or less omits updateIds.
        if (nid > 0)
            request.AddData("updateIds", nid);
        SendRequest(request);
    }
	//add black
	public void ReqBlock(List<int> uids)
    {
		Request request = GetRequest ("block");
		if (null == request)
			return;
        string strIds = MailManager.Instance.IntArrayToStr(uids);
        request.AddData("uids", strIds);
        SendRequest(request);
    }
    //Remove tip request
	public void ReqDeleteNotifitions(List<int> lstIds)
    {
        if (lstIds == null || lstIds.Count <= 0)
            return;
		Request request = GetRequest ("delNotice");
		if (null == request)
			return;
        string strIds = MailManager.Instance.IntArrayToStr(lstIds);
        request.AddData("noticeIds", strIds);
        SendRequest(request);
    }
    //Remove blocked request
    public void ReqUnblock(List<int> uids)
    {
		Request request = GetRequest ("unblock");
		if (null == request)
			return;
        string strIds = MailManager.Instance.IntArrayToStr(uids);
        request.AddData("uids", strIds);
        SendRequest(request);
    }

    void ReqAttachments()
    {
		Request request = GetRequest ("getAttachmentList");
		if (null == request)
			return;
        request.AddData("maxId", MailManager.Instance.GetMaxID(ECheckType.Attachment));
        SendRequest(request);
    }

    public void ReqLootAttachment(int mailId,int month)
    {
		Request request = GetRequest ("LootAttachment");
		if (null == request)
			return;
        request.AddData("mailId", mailId.ToString());
        request.AddData("month", month.ToString());
        SendRequest(request);
    }
    #region request function
    void HandleGetInboxMessage(JToken data) {
		if (null == data) {
			return;
		}
        var tmpList = ZENLANIX.JSON.ParseObject<MailListVO>(data.ToString());
        MailManager.Instance.AppendDataList(ECheckType.Messages, tmpList);
    }

    void HandleDeleMessage(JToken data)
    {
        // The reply data is not read. The ids saved when the delete was clicked are removed.
        MailManager.Instance.Delete(ECheckType.Messages,m_lstDelMessage);
	}

    void RecvBlacklist(JToken data) {
        var tmpList = ZENLANIX.JSON.ParseObject<BlackListVO>(data.ToString());
        MailManager.Instance.UpdateData(ECheckType.Blacklist, tmpList);
	}
    void RecvBlock(JToken data)
    {
        // Clears the selection on the current tab, then reloads the blacklist to include the new
        // entries.
        MailManager.Instance.ResetSelect(MailManager.Instance.SelectType);
        ReqBlacklist(true);
    }

	void RecvUnblock(JToken data) { 
		ReqBlacklist (true);
	}

    void RecvAttachments(JToken data)
    {
        if (null == data)
        {
            return;
        }
        var tmpList = ZENLANIX.JSON.ParseObject<MailListVO>(data.ToString());
        MailManager.Instance.AppendDataList(ECheckType.Attachment, tmpList);
    }
    #endregion
    #region OnClick
    void OnClickClose(GameObject go) {
		GameState.GotoState("chrome", null, false);
	}
    void OnClickCompose(GameObject go)
    {
        GameState.PushState("newMessage");
    }
    void OnClickMessages(GameObject go)
    {
        SelectCheck(ECheckType.Messages);
    }
	void OnClickNotifications(GameObject obj){
		SelectCheck (ECheckType.Notifications);
	}
    void OnClickSent(GameObject obj)
    {
        SelectCheck(ECheckType.Sent);
    }
    void OnClickBlacklist(GameObject obj)
    {
        SelectCheck(ECheckType.Blacklist);
    }
    void OnClickAttchment(GameObject obj)
    {
        SelectCheck(ECheckType.Attachment);
    }
    void OnClickBlock(GameObject obj)
    {
		// Uses the ids selected on the current tab. The Block button is shown only on Messages.
		List<int> lstIds = null ;
		lstIds = MailManager.Instance.GetSelectIds(MailManager.Instance.SelectType); 
		ReqBlock(lstIds);
	}
	void OnUnblockBtn(GameObject obj)
	{
		switch (MailManager.Instance.SelectType) {
			case ECheckType.Blacklist:
				{
					List<int> lstIds = MailManager.Instance.GetSelectIds(ECheckType.Blacklist); 
					ReqUnblock(lstIds);
					break;
				}

		}
	}

    void OnClickDeleteMail(GameObject go)
    {
        // Messages and Notifications are deleted on the server and removed when the reply arrives.
        // Sent is removed locally with no request. Other tabs do nothing.
        switch (MailManager.Instance.SelectType)
        {
            case ECheckType.Messages:
                m_lstDelMessage = MailManager.Instance.GetSelectIds(ECheckType.Messages);
                ReqDeleteMessage(m_lstDelMessage);
                break;
            case ECheckType.Notifications:
                ReqDeleteNotifitions(MailManager.Instance.GetSelectIds(ECheckType.Notifications));
                break;
            case ECheckType.Sent:
                {
                    List<int> lstIds = MailManager.Instance.GetSelectIds(ECheckType.Sent);
                    MailManager.Instance.Delete(ECheckType.Sent, lstIds);
                }
                break;
        }
    }
}
#endregion
