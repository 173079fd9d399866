// System notifications (getNotification): like sent mail, but with a read status (0 unread, 1 read).
public class NotificationsMail : SentMail
{
	public const string DataStore_MailNotifications = "ds_mailNotifications";

	public NotificationsMail() : base(DataStore_MailNotifications, "_NotificationsPref") { }

	public override bool IsRead(int id)
	{
		var m = Find(id);
		return m == null || m.status == 1;
	}

	public override void SetReaded(int id)
	{
		var m = Find(id);
		if (m != null) m.status = 1;
		WritePref();
	}

	public override int GetUnreadCount()
	{
		return m_List.mails.FindAll(x => x.status == 0).Count;
	}
}
