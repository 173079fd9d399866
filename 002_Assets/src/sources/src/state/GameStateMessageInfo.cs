/*
 * A screen state for reading one inbox mail. OnEnter shows sender, subject, time and text, marks
 * the mail read, publishes and saves the messages box, and emits the unread-count update. Reply
 * opens the compose state with the sender as recipient. Delete sends delMail with the mail id.
 * While m_Deleting is set, OnNetEvent takes the reply, removes the mail from the local box and
 * closes this state if it is on top.
 */
using System.Collections.Generic;
using UnityEngine;
using ZENLANIX;
using ZENLANIX.UI;
using ZENLANIX.State;
using ZENLANIX.Net;
using Newtonsoft.Json.Linq;

// Read one inbox mail (MailItemDataLink.ParamObj{MailItemVO, index}): marks it read; reply, delete (delMail) or close.
public class GameStateMessageInfo : GameState
{
	public const string StateName = "MailMessageInfo";

	MailItemVO m_Mail;
	bool m_Deleting;

	public override string id { get { return StateName; } }

	protected override void OnEnter(object data)
	{
		var param = data as MailItemDataLink.ParamObj;
		m_Mail = param != null ? param.param1 as MailItemVO : null;
		m_Deleting = false;
		var screen = CreateScreen(StateName);
		if (m_Mail != null)
		{
			UIHelper.SetData(screen.GetUINode("FromLabel"), m_Mail.senderName);
			UIHelper.SetData(screen.GetUINode("SubjectLabel"), m_Mail.title);
			UIHelper.SetData(screen.GetUINode("TimeLabel"), m_Mail.sendTime);
			UIHelper.SetData(screen.GetUINode("ContentLabel"), m_Mail.content);
			MailManager.Instance.SetReaded(GameStateMail.ECheckType.Messages, m_Mail.mailId);
			MailManager.Instance.RefrushDatatore(GameStateMail.ECheckType.Messages);
			MailManager.Instance.WritePref(GameStateMail.ECheckType.Messages);
			Facade.Instance.emitter.Emit(MailManager.UpdateUnreadCount);
		}
		UIEventListener.Get(screen.GetUINode("Reply").gameObject).onClick = OnClickReply;
		UIEventListener.Get(screen.GetUINode("Delete").gameObject).onClick = OnClickDelete;
		UIEventListener.Get(screen.GetUINode("close").gameObject).onClick = OnClickClose;
		PushScreen(screen, 10);
	}

	protected override void OnLeave()
	{
		PopScreen(10);
	}

	void OnClickReply(GameObject go)
	{
		if (m_Mail != null)
			PushState(GameStateNewMessage.StateName, m_Mail.senderName);
	}

	void OnClickDelete(GameObject go)
	{
		Request request = GetRequest("delMail");
		if (m_Mail == null || null == request)
			return;
		// Without this flag, OnNetEvent would act on delMail replies this screen did not request;
		// OnEnter clears it again.
		m_Deleting = true;
		request.AddData("mailIds", m_Mail.mailId.ToString());
		SendRequest(request);
	}

	// the mail state also sees "delMail" (returns false) to update its counts
	public override bool OnNetEvent(string id, JToken data)
	{
		// The id is compared lower-cased, so "delMail" and "DELMAIL" both match.
		if (id.ToLower() != "delmail" || !m_Deleting || m_Mail == null)
			return false;
		m_Deleting = false;
		MailManager.Instance.Delete(GameStateMail.ECheckType.Messages, m_Mail.mailId);
		if (isMyInTop())
			PopState();
		return false;
	}

	void OnClickClose(GameObject go)
	{
		PopState();
	}
}
