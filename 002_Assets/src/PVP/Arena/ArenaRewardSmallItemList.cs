/*
 * ArenaRewardSmallItem carries either an item or a card. isCard selects which one and defaults to
 * card. The list holds these entries.
 */
using System.Collections.Generic;
using ZENLANIX.Net;
using Newtonsoft.Json.Linq;
using FC.DS;
using ZENLANIX;
using ZENLANIX.State;

public class ArenaRewardSmallItem
{
    public RewardItemVO item;
    public RewardCardVO card;
    public bool isCard = true;
}

public class ArenaRewardSmallItemList
{
    public List<ArenaRewardSmallItem> list = new List<ArenaRewardSmallItem>();
}
