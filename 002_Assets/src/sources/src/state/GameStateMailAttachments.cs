/*
 * A screen state for one attachment mail. OnEnter fills the labels, binds the attachment list to
 * this mail's entry in the attachments data store, marks the mail read and emits the unread-count
 * update. Loot asks the mail state to send the loot request. m_Looting blocks repeat taps until
 * the reply reaches OnNetEvent, which deletes the mail locally.
 */
using UnityEngine;
using ZENLANIX;
using ZENLANIX.UI;
using ZENLANIX.State;
using Newtonsoft.Json.Linq;

// A mail's attachments (MailItemDataLink.ParamObj{MailItemVO, index} of ds_mailAttachments): loot them with LootAttachment{mailId,month}.
public class GameStateMailAttachments : GameState
{
	public const string StateName = "MailAttachment";
	public const string RequestLoot = "LootAttachment";

	MailItemVO m_Mail;
	bool m_Looting;

	public override string id { get { return StateName; } }

	protected override void OnEnter(object data)
	{
		var param = data as MailItemDataLink.ParamObj;
		m_Mail = param != null ? param.param1 as MailItemVO : null;
		m_Looting = false;
		var screen = CreateScreen(StateName);
		if (m_Mail != null)
		{
			UIHelper.SetData(screen.GetUINode("SubjectLabel"), string.IsNullOrEmpty(m_Mail.title) ? StringUtil.GetString("mail.full.subject") : m_Mail.title);
			UIHelper.SetData(screen.GetUINode("TimeLabel"), m_Mail.sendTime);
			UIHelper.SetData(screen.GetUINode("ContentLabel"), m_Mail.content);
			// param.param2 is the mail's index in that store, so index 3 gives the path
			// "mails[3].attachments".
			CommonItemListDataLink.Link(screen.GetUINode("AttachmentList"), AttachmentMail.DataStore_MailAttachments, "mails[" + param.param2 + "].attachments");
			MailManager.Instance.SetReaded(GameStateMail.ECheckType.Attachment, m_Mail.mailId);
			Facade.Instance.emitter.Emit(MailManager.UpdateUnreadCount);
		}
		UIEventListener.Get(screen.GetUINode("Loot").gameObject).onClick = OnClickLoot;
		UIEventListener.Get(screen.GetUINode("close").gameObject).onClick = OnClickClose;
		PushScreen(screen, 10);
	}

	protected override void OnLeave()
	{
		PopScreen(10);
	}

	void OnClickLoot(GameObject go)
	{
		GameStateMail mail = GetState(GameStateMail.StateName) as GameStateMail;
		// Nothing is sent unless the mail state exists and no loot is pending.
		if (m_Mail == null || mail == null || m_Looting)
			return;
		m_Looting = true;
		mail.ReqLootAttachment(m_Mail.mailId, m_Mail.month);
	}

	// the looted mail leaves the list; other states still see the event
	public override bool OnNetEvent(string id, JToken data)
	{
		if (!string.Equals(id, RequestLoot, System.StringComparison.OrdinalIgnoreCase) || !m_Looting || m_Mail == null)
			return false;
		m_Looting = false;
		MailManager.Instance.Delete(GameStateMail.ECheckType.Attachment, m_Mail.mailId);
		// If another state was pushed before the reply, this one stays open.
		if (isMyInTop())
			PopState();
		return false;
	}

	void OnClickClose(GameObject go)
	{
		PopState();
	}
}
