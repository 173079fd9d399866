/*
 * A compose-mail screen state. OnEnter clears the three inputs and fills the recipient when given
 * a string. Send checks the inputs, keeps a MailItemVO copy of what was typed in m_Sending and
 * posts sendMail. OnNetEvent uses the server's mail if the reply has one, or otherwise stamps the
 * local copy. It then adds the mail to the sent box and closes this state if it is on top.
 */
using System;
using UnityEngine;
using ZENLANIX;
using ZENLANIX.UI;
using ZENLANIX.State;
using ZENLANIX.Net;
using Newtonsoft.Json.Linq;

// Compose a mail: recipient, subject, text; sent with "sendMail{to,title,content}", then kept in the sent box.
public class GameStateNewMessage : GameState
{
	public const string StateName = "newMessage";
	public const string RequestSendMail = "sendMail";

	UIInput m_ToInput;
	UIInput m_TitleInput;
	UIInput m_ContentInput;
	MailItemVO m_Sending;

	public override string id { get { return StateName; } }

	// data: the recipient's name when replying
	protected override void OnEnter(object data)
	{
		var screen = CreateScreen(StateName);
		m_ToInput = screen.GetUINode("ToInput").GetComponent<UIInput>();
		m_TitleInput = screen.GetUINode("TitleInput").GetComponent<UIInput>();
		m_ContentInput = screen.GetUINode("ContentInput").GetComponent<UIInput>();
		m_ToInput.value = data as string ?? string.Empty;
		m_TitleInput.value = string.Empty;
		m_ContentInput.value = string.Empty;
		UIEventListener.Get(screen.GetUINode("Send").gameObject).onClick = OnClickSend;
		UIEventListener.Get(screen.GetUINode("close").gameObject).onClick = OnClickClose;
		m_Sending = null;
		PushScreen(screen, 10);
	}

	protected override void OnLeave()
	{
		PopScreen(10);
	}

	void OnClickSend(GameObject go)
	{
		string to = m_ToInput.value.Trim();
		// The subject may be empty, but a recipient or text that is blank after trimming shows an
		// OK dialog and sends nothing.
		if (string.IsNullOrEmpty(to) || string.IsNullOrEmpty(m_ContentInput.value.Trim()))
		{
			PushState("confirmDialoge", new ConfirmDialogeData(StringUtil.GetString("mail.compose.empty"), string.Empty, ConfirmDialogeData.ButtonFlag.OK));
			return;
		}
		Request request = GetRequest(RequestSendMail);
		if (null == request)
			return;
		m_Sending = new MailItemVO();
		m_Sending.receiverName = to;
		m_Sending.senderName = to;
		m_Sending.title = m_TitleInput.value;
		m_Sending.content = m_ContentInput.value;
		m_Sending.leader = 0;
		m_Sending.status = 1;
		request.AddData("to", to);
		request.AddData("title", m_Sending.title);
		request.AddData("content", m_Sending.content);
		SendRequest(request);
	}

	// reply data: {mail: the sent MailItemVO}; without it the mail is kept as composed
	public override bool OnNetEvent(string id, JToken data)
	{
		if (!string.Equals(id, RequestSendMail, StringComparison.OrdinalIgnoreCase) || m_Sending == null)
			return false;
		JToken mail = data != null && data.Type == JTokenType.Object ? data["mail"] : null;
		if (mail != null)
			m_Sending = ZENLANIX.JSON.ParseObject<MailItemVO>(mail.ToString());
		else
		{
			// With no server mail, the id comes from the current UTC time through ToUnixTime, and
			// the send time is the local time as text.
			m_Sending.mailId = MailManager.Instance.ToUnixTime(DateTime.UtcNow);
			m_Sending.sendTime = DateTime.Now.ToString();
		}
		// This runs after either branch, so a mail parsed from the reply also shows the recipient
		// as its sender.
		m_Sending.senderName = m_Sending.receiverName;
		MailManager.Instance.AddData(GameStateMail.ECheckType.Sent, m_Sending);
		m_Sending = null;
		if (isMyInTop())
			PopState();
		// Returns true, unlike the mail view states, so the event counts as handled here.
		return true;
	}

	void OnClickClose(GameObject go)
	{
		PopState();
	}
}
