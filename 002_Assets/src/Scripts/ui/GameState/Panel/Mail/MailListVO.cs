/*
 * Mail list helpers that accept a null list: Sort drops null entries and orders by descending
 * mailId, and GetSelectCount counts the selected mails.
 */
using System.Collections.Generic;

public class MailListVO
{
	public List<MailItemVO> mails = new List<MailItemVO>();

	// newest (largest mailId) first: GetMaxID reads mails[0]
	public static void Sort(MailListVO list)
	{
		if (list == null || list.mails == null)
			return;
		list.mails.RemoveAll(x => x == null);
		list.mails.Sort((a, b) => b.mailId.CompareTo(a.mailId));
	}

	public static int GetSelectCount(MailListVO list)
	{
		if (list == null || list.mails == null)
			return 0;
		return list.mails.FindAll(x => x != null && x.select).Count;
	}
}
