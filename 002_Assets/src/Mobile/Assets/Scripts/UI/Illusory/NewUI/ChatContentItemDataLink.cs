/*
 * Holds chat entries and renders one as a row. Each row shows sender name, send time and message,
 * links the LeaderCard portrait to this entry's cardID in the DataStoreChatContent store, and
 * emits ClickViewChatPlayer with the sender's user ID when the player icon is clicked.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using ZENLANIX.UI;
using FC.DS;

public class ChatContentItem
{
	public RecvContent recvContent;
	public int cardID = -1;
	public int index = -1;
}

public class ChatContentItemList
{
	public List<ChatContentItem> list = new List<ChatContentItem>();
}

public class ChatContentItemQueue
{
	public Queue<RecvContent> queue = new Queue<RecvContent>();
}
	
public class ChatContentItemDataLink : UIDataLink 
{
	public const string Event_ClickViewChatPlayer 	= "ClickViewChatPlayer";
	public const int MAX_CHAR_NUM = 140;
	private ChatContentItem chatData;
	public override void OnDataChanged(object data)
	{
		this.chatData = data as ChatContentItem;
		if(this.chatData == null)
			return;
		
		UINode node = this.GetComponent<UINode>();
		
		UILabel playerName = node.GetUINode("PlayerName") as UILabel;
		playerName.SetData(this.chatData.recvContent.userInfo.userName);
		
		UILabel time = node.GetUINode("Time") as UILabel;
		DateTime dt = new DateTime(1970, 1, 1);
		dt = dt.AddSeconds(this.chatData.recvContent.ts);
		time.SetData(dt.ToShortTimeString());
		
		UILabel chatContent = node.GetUINode("ChatContent") as UILabel;
		string content = string.Empty;
		// Messages longer than MAX_CHAR_NUM are cut: a 150-character message shows its first 140.
		if(this.chatData.recvContent.msg.Length > MAX_CHAR_NUM)
		{
			content = this.chatData.recvContent.msg.Substring(0, MAX_CHAR_NUM);
		}else{
			content = this.chatData.recvContent.msg;
		}
		chatContent.SetData(content);
		
		//cardIcon
		DataStore dataStore = ZENLANIX.Facade.Instance.dataStoreManager.GetDataStore("DataStoreChatContent");
		// Without the store, no portrait is linked and the click handler is not set.
		if(dataStore == null)
			return;
		
		UIReference leaderCard = node.GetUINode("LeaderCard") as UIReference;
		UINode realLeader = leaderCard.refObject;
		
		// The path uses the entry's index, so index must be its position in the store's list:
		// index 3 gives list[3].cardID.
		string cardPath = "list["+this.chatData.index+"].cardID";
		UIDataLinkPortrait.Link(realLeader, "DataStoreChatContent", cardPath, -1);

		UINode btn = node.GetUINode("PlayerIconClick");
		UIEventListener EventListener = UIEventListener.Get((btn as UINode).gameObject);
		EventListener.onClick = new UIEventListener.VoidDelegate(OnViewPlayer);
	}
	
	private void OnViewPlayer(GameObject obj)
	{
		this.actions.Emit<string>(ChatContentItemDataLink.Event_ClickViewChatPlayer, this.chatData.recvContent.userInfo.userId);
	}
}
