/// <summary>
/// Reply shapes for guild requests; most carry a status code, and many inherit a GuildInfo snapshot
/// through GuildInfoVO. GuildVO starts status at 0, while the option, join, lookup and
/// single-action replies start it at 1. A reply that never sets status therefore leaves 0 on
/// GuildVO and 1 on the others.
/// </summary>
public class GuildVO : GuildInfoVO
{
	public int status = 0; //<0:error 0:no check 1:finish
	public int needGold = 0;
	public int needLevel = 0;	
}

public class GuildOptionVO : GuildInfoVO
{
	public int status = 1; //<0:error 0:no check 1:finish
}

public class GuildJoinVO : GuildVO
{
	/// <summary>
	/// This field hides GuildVO.status, so a GuildJoinVO handled as a GuildVO reads the inherited
	/// field, which starts at 0.
	/// </summary>
	public int status = 1; //<0:error 0:no check 1:finish
}

public class GuildLookupVO : GuildInfoVO
{
	public GuildItem[] guilds; 	/* guildId:{id:123,name:"Fight Club",leader:"Tyler Durden",members:20,maxMember:20,mights:765,joinType:1,rank:1,level:5,desc:"guildDesc",crestStyleId:1,crestBaseColor:1,crestPrimaryColor:1,crestEmblem:1} */
	public int nextPage = 0;
	public string prefix;
	
	public int status = 1; //<0:error 0:no check 1:finish

}

public class GuildEditDescVO
{
	public int status = 1; //<0:error 0:no check 1:finish
}

public class GuildKickVO
{
	public int status = 1; //<0:error 0:no check 1:finish
}

public class GuildInviteVO
{
	public int status = 1; //<0:error 0:no check 1:finish
}

public class GuildPromoteVO
{
	public int status = 1; //<0:error 0:no check 1:finish
}

public class GuildDemoteVO
{
	public int status = 1; //<0:error 0:no check 1:finish
}

public class GuildLeaveVO
{
	public int status = 1; //<0:error 0:no check 1:finish
}

public class GuildDisbandVO : GuildInfoVO
{
	public int status = 1; //<0:error 0:no check 1:finish
}

public class GuildUndisbandVO : GuildInfoVO
{
	public int status = 1; //<0:error 0:no check 1:finish

}

public class GuildMembersVO : GuildInfoVO
{
	public GuildMemberVO[] allMembers; /*uid:{uid:123,name:"hello",memberType:1,title:"none title",mights:65535,rank:4,level:200,lastLogin:12345678}*/
	public int nextPage;
	
	public int status = 1; //<0:error 0:no check 1:finish
}

public class GuildMemberVO
{
	public int uid;
	public string name;
	public int memberType;
	public string title;
	public int mights;
	public int rank;
	public int level;
	public int lastLogin;
}

public class GuildItem
{
	public int id = 0;
	public string name;
	public string leader;
	public int members = 0;
	public int maxMember = 0;
	public int mights = 0;
	public int joinType = 0;
	public int rank = 0;
	public int level = 0;
	public string desc;
	public int crestStyleId;
	public int crestBaseColor;
	public int crestPrimaryColor;
	public int crestEmblem;
	
}

/// <summary>
/// Base for replies that carry the guild snapshot.
/// </summary>
public class GuildInfoVO
{
	public GuildInfo guildInfo;
}

public class GuildInfo
{
	public int id=0;
	public int joinType = 0;
	public int mights=0;
	public int guildStatus=0;
	public string name;
	public string desc;
	public string announcement;
	public string leader;
	public int rank=0;
	public int members=0;
	public int maxMember = 0;
	public int officers=0;
	public int maxOfficer=0;
	public int crest=0;
	public int memberType=0;
	/// <summary>
	/// Events grouped under a date string, each group holding its own event list.
	/// </summary>
	public GuildEvents[] guildEvents;
	public int disbandLeftSecs=0;
	public string leaderAlias;
	public string officerAlias;
	public string memberAlias;
	public int crestStyleId=0;
	public int crestBaseColor=0;
	public int crestPrimaryColor=0;
	public int crestEmblem=0;
	public int leftTimeSec=0;
	public int level=0;
	public int curMights=0;
	public int maxMights=0;
	public int maxLevel=0;
	public int giftLevel=0;
	public int curGiftPoints=0;
	public int nextGiftLevelPoints=0;
	public int disbandExpireTime=0;

}
public class GuildEvents
{
	public string date;
	public GuildEvent[] events;
}

public class GuildEvent
{
	public string[] actor;
	public int type;
	public int create; // 事件发生的时间，精度到秒

	/// <summary>
	/// The nested constants repeat the global GuildEventType values under shorter names, so both
	/// spellings compare equal. FOUND maps to the edit-announcement event and SCROLL_FOUND to the
	/// item-found event.
	/// </summary>
	public class GuildEventType
	{
		/// <summary>
		/// BOSS_START takes BOSS_UNLEASH and DESCRIPTION_CHANGE takes GUILD_EDIT_DESCR.
		/// </summary>
		public const int CREATE = global::GuildEventType.GUILD_CREATE, JOIN = global::GuildEventType.GUILD_JOIN, LEFT = global::GuildEventType.GUILD_LEFT,
			KICK = global::GuildEventType.GUILD_KICK, PROMOTE = global::GuildEventType.GUILD_PROMOTE, DEMOTE = global::GuildEventType.GUILD_DEMOTE,
			JOIN_RULE_CHANGE = global::GuildEventType.GUILD_JOIN_RULE_CHANGE, FOUND = global::GuildEventType.GUILD_EDIT_ANNOUNCE,
			SUMMON = global::GuildEventType.CARD_SUMMON, FIND = global::GuildEventType.CARD_FIND, DISBAND = global::GuildEventType.GUILD_DISBAND,
			UNDISBAND = global::GuildEventType.GUILD_UNDISBAND, SCROLL_FOUND = global::GuildEventType.ITEM_FOUND,
			BOSS_START = global::GuildEventType.BOSS_UNLEASH, BOSS_END = global::GuildEventType.BOSS_END, DESCRIPTION_CHANGE = global::GuildEventType.GUILD_EDIT_DESCR;
	}
}
