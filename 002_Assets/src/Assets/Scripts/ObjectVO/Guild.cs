/*
 * Holds view data for guild screens and binds it to UI rows. GuildItemData pairs a guild entry
 * with a showMore flag that turns a row into a "show more" entry. The two guild list data links
 * switch between the "NormalPal" and "Showmore" nodes on that flag and emit the guild item through
 * actions on click. GuildMemberItemDataLink fills a member row, taking titles from aliases or
 * default text and the login age from GuildEventItemDataLink.fromUnixTime_UTC.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using ZENLANIX.UI;
using ZENLANIX;

//Add Guild List 
public class GuildItemData {
	public GuildItem item;
	/// <summary>
	/// When true, the row shows only the Showmore node, and binding does not read item.
	/// </summary>
	public bool showMore;
}

public class GuildItemDataList{
	public List<GuildItemData> list = new List<GuildItemData>();
}

public class GuildEventItemList{
	public List<GuildEvent> list = new List<GuildEvent>();
}

public class GuildMemberItemData{
	public GuildMemberVO member;
	/// <summary>
	/// Custom rank names; setTitle falls back to the localized default title when one is null or
	/// empty.
	/// </summary>
	public string leaderAlias;
	public string officerAlias;
	public string memberAlias;
}

public class GuildMemberItemList
{
	public List<GuildMemberItemData> list = new List<GuildMemberItemData>();
}

public class GuildItemDataLink : ZENLANIX.UI.UIDataLink{
	public  const string Event_ClickNormalPal  = "ClickNormalPal";
	private GuildItemData guildItemData;
	public override void OnDataChanged(object data)
	{
		guildItemData = data as GuildItemData;

		UINode node = GetComponent<UINode>();
		UINode padNode = node.GetUINode("NormalPal");
		// Both click handlers are attached on every bind, whatever showMore is. Assigning onClick
		// replaces any earlier handler rather than adding one.
		UIEventListener listener = UIEventListener.Get(padNode.gameObject);
		listener.onClick = OnClickNormalPadNode;

		UINode showMargNode = node.GetUINode("Showmore");
		listener = UIEventListener.Get(showMargNode.gameObject);
		listener.onClick = OnClickShowMoreNode;

		padNode.gameObject.SetActive(!guildItemData.showMore);
		showMargNode.gameObject.SetActive(guildItemData.showMore);
		// Show-more rows stop here, leaving the hidden guild labels unfilled.
		if (guildItemData.showMore) return;
		node.GetUINode("index").SetData(guildItemData.item.rank.ToString());
		node.GetUINode("name").SetData(guildItemData.item.name);
		// Shown as current over maximum, for example 12/30.
		node.GetUINode("members").SetData(guildItemData.item.members + "/" + guildItemData.item.maxMember);
		node.GetUINode("might").SetData(guildItemData.item.mights.ToString());
	}

	private void OnClickNormalPadNode(GameObject obj)
	{
		if(guildItemData == null){
			return;
		}
		// Listeners match on the string "ClickNormalPal", which both guild list data links use.
		actions.Emit(Event_ClickNormalPal, guildItemData.item);
	}

	private void OnClickShowMoreNode(GameObject obj)
	{
	
	}
}

public class GuildLeaderBoardItemDataLink : ZENLANIX.UI.UIDataLink{
	public  const string Event_ClickNormalPal  = "ClickNormalPal";
	public  const string Event_ClickShowMore   = "ClickShowMore";
	private GuildItemData guildItemData;
	
	public override void OnDataChanged(object data)
	{	
		guildItemData = data as GuildItemData;
		
		// Null data leaves the row unchanged.
		if(guildItemData == null){
			ZENLANIX.Debug.LogWarning("Fuck!! The data is null..From GuildLeaderBoardItemDataLink");
			return;
		}

		
		UINode node = GetComponent<UINode>();
		UINode Showmore = node.GetUINode("Showmore");
		UINode NormalPal = node.GetUINode("NormalPal");
		
		// Only the visible node gets a click handler here, unlike GuildItemDataLink, which wires
		// both.
		if(guildItemData.showMore){
			Showmore.gameObject.SetActive(true);
			NormalPal.gameObject.SetActive(false);
			
			UIEventListener listener2 = UIEventListener.Get( Showmore.gameObject);
			listener2.onClick = OnClickShowMoreNode;
			
		}else{
			Showmore.gameObject.SetActive(false);
			NormalPal.gameObject.SetActive(true);
			
			UILabel index = node.GetUINode("index") as UILabel;
			index.SetData(guildItemData.item.rank.ToString());
			
			UILabel name = node.GetUINode("name") as UILabel;
			name.SetData(guildItemData.item.name);
			
			UILabel members = node.GetUINode("members") as UILabel;
			members.SetData(guildItemData.item.members.ToString() + "/" + guildItemData.item.maxMember.ToString() );
			
			UILabel might = node.GetUINode("might") as UILabel;
			might.SetData(guildItemData.item.mights.ToString());

			UIEventListener listener1 = UIEventListener.Get(NormalPal.gameObject);
			listener1.onClick = OnClickNormalPadNode;
		}
	}

private void OnClickNormalPadNode(GameObject obj)
	{
		if(guildItemData == null){
			return;
		}
		actions.Emit(Event_ClickNormalPal, guildItemData.item);
	}
	
	private void OnClickShowMoreNode(GameObject obj)
	{
		actions.Emit(Event_ClickShowMore,guildItemData.item);
	}
}


public class GuildMemberItemDataLink: ZENLANIX.UI.UIDataLink{
	private GuildMemberItemData memberData;

	public override void OnDataChanged(object data)
	{
		memberData = data as GuildMemberItemData;

		if(memberData == null){
			return;
		}

		UINode node = GetComponent<UINode>();

		UILabel nameLabel = node.GetUINode("PlayerName") as UILabel;
		nameLabel.SetData(memberData.member.name);
		
		UILabel titleLabel = node.GetUINode("titleValue") as UILabel;
		setTitle(titleLabel);
		
		UILabel levelLabel = node.GetUINode("Levels") as UILabel;
		levelLabel.SetData(memberData.member.level);
		
		UILabel mightsLabel = node.GetUINode("might") as UILabel;
		mightsLabel.SetData(memberData.member.mights);
		
		UILabel lastLabel = node.GetUINode("lastLogin") as UILabel;
		setLastLogin(lastLabel);

	}

	void setTitle(UILabel label)
	{
		// memberType 1 is leader and 2 is officer. 3 and any other value use the member alias or
		// the default member title.
		switch(memberData.member.memberType)
		{
		case 1:
			string str_leader = memberData.leaderAlias != null && memberData.leaderAlias.Length > 0 ?  memberData.leaderAlias : StringUtil.GetString("guild.title.leader");
			label.SetData(str_leader);
			break;
		case 2:
			string str_officer = memberData.officerAlias != null && memberData.officerAlias.Length > 0 ?  memberData.officerAlias : StringUtil.GetString("guild.title.officer");
			label.SetData(str_officer);
			break;
		case 3:
			string str_member = memberData.memberAlias != null && memberData.memberAlias.Length > 0 ?  memberData.memberAlias : StringUtil.GetString("guild.title.member");
			label.SetData(str_member);
			break;
		default:
			string str = memberData.memberAlias != null && memberData.memberAlias.Length > 0 ?  memberData.memberAlias : StringUtil.GetString("guild.title.member");
			label.SetData(str);
			break;
		}
	}
	
	void setLastLogin(UILabel label)
	{
		System.DateTime now = System.DateTime.UtcNow;
		
		 System.DateTime lastLogin = GuildEventItemDataLink.fromUnixTime_UTC(memberData.member.lastLogin);
		
		TimeSpan diff = now - lastLogin;
		
		int retValue = 0;

		// Checked from the largest span down: over 9 days gives fixed text, at least a day gives
		// floored days, and at least an hour gives floored hours. For example, 30 hours is 1.25
		// days and shows 1. Exactly 9.0 days still shows 9. A future timestamp gives a negative
		// span and falls to lastLogin_0.
		if(diff.TotalDays > 9)
		{
			label.SetData(StringUtil.GetString("guild.members.lastLogin_ago3"));
		}
		else if(diff.TotalDays >= 1){
			retValue =  Mathf.FloorToInt((float)diff.TotalDays);	
			label.SetData(StringUtil.GetString("guild.members.lastLogin_ago", retValue));
		}
		else if(diff.TotalHours >= 1){
			retValue = Mathf.FloorToInt((float)diff.TotalHours);
			label.SetData(StringUtil.GetString("guild.members.lastLogin_ago2", retValue));
		}else{
			label.SetData(StringUtil.GetString("guild.members.lastLogin_0"));
		}
	}
	
}
