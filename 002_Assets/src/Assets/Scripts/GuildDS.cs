/*
 * Defines integer code tables for guild events, join rules, member ranks, status checks and
 * ranking kinds, plus two small holders for guild settings and creation input. The code classes
 * hold only const ints, so callers compare raw ints against them, and nothing here ties a code to
 * a holder's field. OptionsSetting pairs Clone, which copies all four fields, with IsEqual, which
 * compares the same four, so a copy taken before edits compares unequal once any field changes.
 */
using ZENLANIX;
using FC.DS;
using ZENLANIX.Net;
using Newtonsoft.Json.Linq;

public class GuildEventType
{
    public const int GUILD_CREATE = 1;
    public const int GUILD_JOIN = 2;
    public const int GUILD_LEFT = 3;
    public const int GUILD_KICK = 4;
    public const int GUILD_PROMOTE = 5;
    public const int GUILD_DEMOTE = 6;
    public const int GUILD_JOIN_RULE_CHANGE = 7;
    public const int GUILD_EDIT_ANNOUNCE = 8;
    public const int CARD_SUMMON = 9;
    public const int CARD_FIND = 10;
    public const int GUILD_DISBAND = 11;
    public const int GUILD_UNDISBAND = 12;
    public const int ITEM_FOUND = 13;
    public const int BOSS_UNLEASH = 14;
    public const int BOSS_END = 15;
    public const int GUILD_EDIT_DESCR = 16;
}

public class GuildJoinType
{
    public const int ANYONE = 1;
    public const int CONFIRM = 2;
    public const int INVITE = 3;
}

public class GuildMemberType
{
    public const int LEADER = 1;
    public const int OFFICER = 2;
    public const int MEMBER = 3;
}

public class StatuesCode
{
    public const int CAN_GREATE_JOIN = 0;
    public const int IN_A_GUILD = 1;
    public const int NEED_LEVEL = 2;
    public const int NEED_GOLD = 3;
}

public class OptionsSetting
{
    /// <summary>
    /// Starts at 0, which matches none of the GuildJoinType codes until a real value is assigned.
    /// </summary>
    public int joinType = 0;
    public string leaderAlias = string.Empty;
    public string officerAlias = string.Empty;
    public string memberAlias = string.Empty;

    /// <summary>
    /// String fields use ordinary == comparison, which is ordinal and case-sensitive, so an alias
    /// that differs only in case counts as a change. Throws if other is null.
    /// </summary>
    public bool IsEqual(OptionsSetting other)
    {
        return (joinType == other.joinType &&
            leaderAlias == other.leaderAlias &&
            officerAlias == other.officerAlias &&
            memberAlias == other.memberAlias);
    }

    /// <summary>
    /// Overwrites this instance in place rather than making a new object, so existing references to
    /// it see the copied values.
    /// </summary>
    public void Clone(OptionsSetting other)
    {
        joinType = other.joinType;
        leaderAlias = other.leaderAlias;
        officerAlias = other.officerAlias;
        memberAlias = other.memberAlias;
    }

    public void Log()
    {
        Debug.Log(joinType + ", " + leaderAlias + ", " + officerAlias + ", " + memberAlias);
    }
}

public class CreateInfo
{
    public string name;
    public int joinType;
    public string desc;

    /// <summary>
    /// Resets to empty strings and joinType 0, a value outside the GuildJoinType codes 1 to 3.
    /// </summary>
    public void Reset()
    {
        name = string.Empty;
        desc = string.Empty;
        joinType = 0;
    }
}

public class GuildRankType
{
    public const int TOTAL_MIGHT = 1;
    public const int WEEKLY_MIGHT = 2;
    public const int DAILY_MIGHT = 3;
}
