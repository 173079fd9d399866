/*
 * Fills a chat bar row from a ChatContentItem: sender name with a trailing colon, send time and
 * full message. ts is added as seconds to the base date built here, with no time-zone conversion,
 * so ts 3600 shows one hour past it.
 */
using UnityEngine;
using System;
using ZENLANIX.UI;
using FC.DS;

public class ChatBarItemDataLink : UIDataLink {
	private ChatContentItem chatData;
	public override void OnDataChanged(object data)
	{
		this.chatData = data as ChatContentItem;
		if(this.chatData == null)
			return;
		
		UINode node = this.GetComponent<UINode>();
		
		UILabel playerName = node.GetUINode("PlayerName") as UILabel;
		playerName.SetData(this.chatData.recvContent.userInfo.userName+":");
		
		UILabel time = node.GetUINode("Time") as UILabel;
		DateTime dt = new DateTime(1970, 1, 1);
		dt = dt.AddSeconds(this.chatData.recvContent.ts);
		time.SetData(dt.ToShortTimeString());
		
		UILabel chatContent = node.GetUINode("Content") as UILabel;
		chatContent.SetData(this.chatData.recvContent.msg);
	}
}
