/*
 * A screen state showing one sent mail's recipient, subject, time and text. Delete removes the
 * mail from the local sent box through MailManager, with no server request, and closes the state,
 * as close also does. If no mail was passed, the labels stay as built and Delete only closes.
 */
using UnityEngine;
using ZENLANIX.UI;
using ZENLANIX.State;

// A sent mail (MailItemDataLink.ParamObj{MailItemVO, index}); sent mails live on the device, so delete is local.
public class GameStateSentInfo : GameState
{
	public const string StateName = "MailSentInfo";

	MailItemVO m_Mail;

	public override string id { get { return StateName; } }

	protected override void OnEnter(object data)
	{
		var param = data as MailItemDataLink.ParamObj;
		m_Mail = param != null ? param.param1 as MailItemVO : null;
		var screen = CreateScreen(StateName);
		if (m_Mail != null)
		{
			UIHelper.SetData(screen.GetUINode("ToLabel"), m_Mail.receiverName);
			UIHelper.SetData(screen.GetUINode("SubjectLabel"), m_Mail.title);
			UIHelper.SetData(screen.GetUINode("TimeLabel"), m_Mail.sendTime);
			UIHelper.SetData(screen.GetUINode("ContentLabel"), m_Mail.content);
		}
		UIEventListener.Get(screen.GetUINode("Delete").gameObject).onClick = OnClickDelete;
		UIEventListener.Get(screen.GetUINode("close").gameObject).onClick = OnClickClose;
		// Pushed with the same 10 that OnLeave pops.
		PushScreen(screen, 10);
	}

	protected override void OnLeave()
	{
		PopScreen(10);
	}

	void OnClickDelete(GameObject go)
	{
		if (m_Mail != null)
			MailManager.Instance.Delete(GameStateMail.ECheckType.Sent, m_Mail.mailId);
		PopState();
	}

	void OnClickClose(GameObject go)
	{
		PopState();
	}
}
