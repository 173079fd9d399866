/*
 * Formats one guild feed entry for a UI row. OnDataChanged takes a GuildEvent and passes the
 * "eventValue" label to setContent. setContent picks a localization key by event type, replaces
 * some actor entries with localized names, and prefixes the text from GetDateSpan.
 * fromUnixTime_UTC converts the event's seconds timestamp for that age check, and the guild member
 * rows reuse it.
 */
using UnityEngine;
using System;
using ZENLANIX.UI;
using ZENLANIX;

public class GuildEventItemDataLink : ZENLANIX.UI.UIDataLink {
	private GuildEvent eventData;

	/// <summary>
	/// Set only for SUMMON, FIND and BOSS_START events, from a raw card key in the actor array.
	/// They are not cleared for other types, so they keep the last value set.
	/// </summary>
	private ForwardType eType;
	private string keyData;

	public override void OnDataChanged(object data)
	{
		// A null or non-GuildEvent value gives null, and setContent then returns without touching
		// the label.
		eventData = data as GuildEvent;

		UINode node = GetComponent<UINode>();
		
		UILabel eventLabel = node.GetUINode("eventValue") as UILabel;
		setContent(eventLabel);
	}

	private void setContent(ZENLANIX.UI.UILabel label)
	{
		if(eventData == null)
			return;

		string content = string.Empty;
		string type = string.Empty;

		// Cases rewrite eventData.actor in place, so the GuildEvent keeps localized text in those
		// slots after this call. actor needs enough entries for the indices each case reads.
		switch(eventData.type){
		case GuildEvent.GuildEventType.CREATE:
			type = "guild.feeds.create";
		    break;

		case GuildEvent.GuildEventType.JOIN:
			type = "guild.feeds.join";
			break;

		case GuildEvent.GuildEventType.LEFT:
			type = "guild.feeds.left";
			break;

		case GuildEvent.GuildEventType.KICK:
			type = "guild.feeds.kick";
			break;

		case GuildEvent.GuildEventType.PROMOTE:
			type = "guild.feeds.promote";
			eventData.actor[2] = GetTitleByType(eventData.actor[2]);
			break;

		case GuildEvent.GuildEventType.DEMOTE:
			type = "guild.feeds.demote";
			eventData.actor[2] = GetTitleByType(eventData.actor[2]);
			break;

		case GuildEvent.GuildEventType.JOIN_RULE_CHANGE:
			type = "guild.feeds.joinRuleChange";
			eventData.actor[1] = GetJoinRuleByType(eventData.actor[1]);
			break;

		case GuildEvent.GuildEventType.FOUND:
			// FOUND returns before formatting, so the label keeps its previous text.
			return;

		case GuildEvent.GuildEventType.SUMMON:
			// The card key is recorded only when non-empty, but the slot is localized either way.
			if(eventData.actor[1] != null && eventData.actor[1].Length > 0)
			{
				eType = ForwardType.Card;
				keyData = eventData.actor[1];
			}
			
			type = "guild.feeds.summon";
			eventData.actor[1] = StringUtil.GetString("card.name." + eventData.actor[1]);
			break;

		case GuildEvent.GuildEventType.DISBAND:
			type = "guild.feeds.disband";
			break;

		case GuildEvent.GuildEventType.UNDISBAND:
			type = "guild.feeds.unDisband";
			break;

		case GuildEvent.GuildEventType.FIND:
			type = "guild.feeds.find";

			eType = ForwardType.Card;
			keyData = eventData.actor[1];
			eventData.actor[1] = StringUtil.GetString("card.name." + eventData.actor[1]);
			break;

		case GuildEvent.GuildEventType.SCROLL_FOUND:
			type = "guild.feeds.scrollFound";
			eventData.actor[1] = StringUtil.GetString("item.name." + eventData.actor[1]);
			break;

		case GuildEvent.GuildEventType.BOSS_START:
			type = "guild.feeds.bossStart";
			if(eventData.actor[2] != null && eventData.actor[2].Length > 0)
			{
				eType = ForwardType.Card;
				keyData = eventData.actor[2];
			}

			eventData.actor[1] = StringUtil.GetString("boss.name." + eventData.actor[1]);

			break;
		case GuildEvent.GuildEventType.BOSS_END:
			type = "mail.bossEnd.body";
			eventData.actor[0] = StringUtil.GetString("boss.name." + eventData.actor[0]);
			eventData.actor[1] = StringUtil.GetString("guild.boss.result_"+ eventData.actor[1]);
			
			break;
		case GuildEvent.GuildEventType.DESCRIPTION_CHANGE:
			type = "guild.feeds.editDescriptions";
			break;
		default:
			ZENLANIX.Debug.Log("type:"+eventData.type);
			break;

	
		}
		
		// The actor entries fill the format's placeholders, and the age or time text is then
		// prepended with two spaces.
		content = StringUtil.GetString(type, eventData.actor);
		content = GetDateSpan(eventData.create) + "  " + content;

		label.SetData(content);

	}

	/// <summary>
	/// Returns localized "days ago" text when the event is at least a day old, otherwise the
	/// event's local short time. For example, 36 hours gives TotalDays 1.5, floored to 1. A
	/// timestamp ahead of UtcNow gives a negative span and takes the time branch.
	/// </summary>
	public string GetDateSpan(int create)
	{
		DateTime now = System.DateTime.UtcNow;

		DateTime createDate = fromUnixTime_UTC(create);
	
		TimeSpan diff = now - createDate;
		
		int retValue = 0;
		string str = string.Empty;
		
		if(diff.TotalDays >= 1){
			retValue =  Mathf.FloorToInt((float)(diff.TotalDays));
			str = StringUtil.GetString("guild.members.lastLogin_ago", retValue);
		}
		else
		{
			string outStr = ValnoVia.Core.KTime.FromUnixTime(create).ToLocalTime().ToShortTimeString();
			str = outStr; 
		}
		return str;

	}

	/// <summary>
	/// Reads d as whole seconds after the Unix epoch. The result has unspecified Kind, and callers
	/// subtract it from DateTime.UtcNow as UTC.
	/// </summary>
	public static DateTime fromUnixTime_UTC(int d)
	{
		DateTime dtDateTime = DateTime.MinValue;
		dtDateTime = new DateTime(1970,1,1).AddSeconds( d );
		return dtDateTime;
	}

	public enum ForwardType{
		Card,
		TypeCount
	}

	/// <summary>
	/// "1" maps to the leader title and "2" to officer; any other value, null included, gives the
	/// member title.
	/// </summary>
	public static string GetTitleByType(string type)
	{
		if(type == "1")
		{
			return StringUtil.GetString("guild.title.leader");
		}else if(type == "2")
		{
			return StringUtil.GetString("guild.title.officer");
		}else
			return StringUtil.GetString("guild.title.member");
	}

	/// <summary>
	/// Same pattern: "1" and "2" pick the first two rule texts, and every other value gives the
	/// invite rule.
	/// </summary>
	public static string GetJoinRuleByType(string type)
	{
		if(type == "1")
		{
			return StringUtil.GetString("guild.rule.anyone");
		}else if(type == "2")
		{
			return StringUtil.GetString("guild.rule.approval");
		}
		else
			return StringUtil.GetString("guild.rule.invite");

	}
}
