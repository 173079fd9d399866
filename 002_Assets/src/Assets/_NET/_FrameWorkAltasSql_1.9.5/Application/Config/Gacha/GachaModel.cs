/*
 * Plain data shapes for the gacha screens: a list reply with banner cards and gacha entries, each
 * entry's cost and tier state, and a draw result that can carry the next tier's entry. Drops and
 * rewards stay as raw JSON objects rather than typed fields.
 */
using FC.DS;
using UnityEngine;
using Newtonsoft.Json.Linq;

public class GachaCostVO
{
    public string costType;
    /// <summary>
    /// The count is a string here, while GachaResultVO.costCount is an int.
    /// </summary>
    public string costCount;
}

public class GachaItemVO
{
    public string name;
    public string gachaId;
    public GachaCostVO[] cost;
    public string[] cards;
    public string keepTimes;
    public string desc;
    public int stars;
    public string pic;

    public bool isTireSommon;
    public string tierStr;
    public string tierCardName;
    public string tierDropRateStrUp;//使用≥符号的提升说明
    public string tierDropRateStrDown;//使用≤符号的提升说明
    public JObject[] tierRewards; //下一阶段的抽卡结果

    public int tierCountDown; //阶段剩余数量
    public string tierId; //该阶段的id
}

public class GachaAdCardVO
{
    public DeckItemVO card;
}

public class GachaListVO
{
    public GachaAdCardVO[] banner;
    public GachaItemVO[] gacha;
    public string focusGachaId;
    public bool resetPosition;
}

public class GachaResultVO
{
    public string costType;
    public int costCount;
    public JObject drop;
    public JObject[] items;
    public JObject[] rewardItems;

    public string curGachaId;
    public GachaItemVO nextTier;
}

public class GachaEventVO
{
    public int uid;
    public int cardId;
    public int time;
}

public class GachaEventsVO
{
    public GachaEventVO[] events;
}
