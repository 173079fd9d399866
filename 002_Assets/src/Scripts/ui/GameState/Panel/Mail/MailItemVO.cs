/*
 * One mail record: mailId orders lists, status holds read state, select marks it for batch
 * actions.
 */
using System.Collections.Generic;

public class MailItemVO
{
	public int mailId;
	public string senderName;
	public string receiverName;
	public string title;
	public string content;
	public string sendTime;
	public int leader;
	public int status;
	public int month;
	public List<ArenaRewardItemVO> attachments;
	public bool select;
}
