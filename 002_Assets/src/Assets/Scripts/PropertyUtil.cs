/*
 * Works out how many times the player can afford a shop cost, builds icon keys for costs, and maps
 * reward type and id pairs to icon paths and localized names. A cost arrives as a JObject with
 * type, subType and count. CanPurchase routes item costs to CanPurchaseItem, which counts matching
 * inventory assets through GetItemCount, and resource costs to CanPurchaseRes, which reads the
 * playerinfo store. RewardBaseOldVO stores a type, subtype and count, and its fixData has
 * ResourcePathConfig fill the icon, name and description by reference. GDS_TYPE and PLAYER_SUBTYPE
 * supply the codes these reward checks compare against.
 */
using ZENLANIX;
using FC.DS;
using ZENLANIX.Net;
using Newtonsoft.Json.Linq;

public static class PropertyUtil
{
    #region public & const
    public const int bpItemID = 1;
    public const int apItemID = 2;
    public const int arenaTicketID = 3;
    public const int gachaTicketID = 4;
    public const int nameItemID = 5;

    public const int streakOneDayItemID = 9;
    public const int bossLevelItemId = 11;
    public const int miniGameTokenID = 12;
    public const int crestItemID = 14;
    public const int pointResetItemID = 17;

    public const int TypeItem = 1;
    public const int TypeCard = 2;
    public const int TypeRes = 3;

    public const int SubTypeAP = 1;
    public const int SubTypeBP = 2;
    public const int SubTypeExp = 3;
    public const int SubTypeGold = 4;
    public const int SubTypeFP = 5;
    public const int SubTypeGems = 6;
    public const int SubTypeMaxAP = 7;
    public const int SubTypeMaxBP = 8;
    public const int SubTypeLevel = 9;
    public const int SubTypeWood = 10;
    public const int SubTypeStone = 11;
    public const int SubTypePvpPoint = 12;

    /// <summary>
    /// 用来检测玩家是否可以购买商店的某个商品
    /// 这个商品可能是,物品,卡片, 钻石..
    /// </summary>
    public static int CanPurchase(object cost)
    {
        JObject jobject = cost as JObject;
        if (jobject == null)
        {
            Debug.LogError("Bad Param in PropertyUtil:CanPurchase");
            return 0;
        }

        int costType = jobject.Value<int>("type");
        int costSubType = jobject.Value<int>("subType");
        int costCount = jobject.Value<int>("count");

        // The result is how many times the cost is covered. Item and resource costs return
        // holdings divided by count, while card costs and unknown types fall through to 0 and read
        // as unaffordable.
        switch (costType)
        {
            case TypeItem:
                return CanPurchaseItem(costSubType, costCount);
            case TypeCard:
                break;
            case TypeRes:
                return CanPurchaseRes(costSubType, costCount);
        }
        return 0;
    }

    /// <summary>
    /// Integer division rounds partial coverage down, so holding 7 of an item at a count of 3 gives
    /// 2. A non-positive count skips the division and returns 1, so the caller treats the cost as
    /// affordable once.
    /// </summary>
    public static int CanPurchaseItem(int id, int count)
    {
        if (count <= 0)
        {
            Debug.LogError("Bad count number in CanPruchaseItem");
            return 1;
        }

        int itemcount = GetItemCount(id);
        return (itemcount / count);
    }

    public static int CanPurchaseRes(int subType, int count)
    {
        if (count <= 0)
        {
            Debug.LogError("Bad count number in CanPurchaseRes");
            return 1;
        }

        DataStore ds = Facade.Instance.dataStoreManager.GetDataStore("playerinfo");
        if (ds == null)
        {
            Debug.LogError("Can not find DataStore playerinfo");
            return 0;
        }

        // Only AP, BP, gold, gems, friend points and level are checked. Exp, max AP, max BP, wood,
        // stone and PvP points fall through to 0.
        switch (subType)
        {
            case SubTypeAP:
                return (ds.GetValue<int>("curAP") / count);
            case SubTypeBP:
                return (ds.GetValue<int>("curBP") / count);
            case SubTypeGold:
                return (ds.GetValue<int>("gold") / count);
            case SubTypeGems:
                return (ds.GetValue<int>("gems") / count);
            case SubTypeFP:
                return (ds.GetValue<int>("friendPoint") / count);
            case SubTypeLevel:
                return (ds.GetValue<int>("level") / count);
        }
        return 0;
    }


    /// <summary>
    /// True only for a resource cost paid in gems. A cost that is not a JObject returns false
    /// without logging.
    /// </summary>
    public static bool IsGems(object cost)
    {
        JObject jobject = cost as JObject;
        if (jobject == null)
        {
            return false;
        }

        int costType = jobject.Value<int>("type");
        int costSubType = jobject.Value<int>("subType");

        if (costType == TypeRes && costSubType == SubTypeGems)
        {
            return true;
        }
        return false;
    }
    //获取购买的icon,
    public static string GetPurchaseIcon(object cost)
    {
        JObject jobject = cost as JObject;
        if (jobject == null)
        {
            Debug.LogError("Bad Param in PropertyUtil:GetPurchaseIcon");
            return string.Empty;
        }

        int costType = jobject.Value<int>("type");
        int costSubType = jobject.Value<int>("subType");

        // Builds a "Type.sub" key. Items and cards use the numeric id, so type 1 with subType 4
        // gives "Item.4", while resources map to a short name such as "Resource.gems". Resource
        // subtypes outside the six listed, and unknown types, leave parts empty, producing
        // "Resource." or ".".
        string type = string.Empty;
        string sub_type = string.Empty;
        switch (costType)
        {
            case 1:
                type = "Item";
                sub_type = costSubType.ToString();
                break;
            case 2:
                type = "Card";
                sub_type = costSubType.ToString();
                break;
            case 3:
                type = "Resource";
                switch (costSubType)
                {
                    case SubTypeAP:
                        sub_type = "ap";
                        break;
                    case SubTypeBP:
                        sub_type = "bp";
                        break;
                    case SubTypeFP:
                        sub_type = "fp";
                        break;
                    case SubTypeExp:
                        sub_type = "exp";
                        break;
                    case SubTypeGems:
                        sub_type = "gems";
                        break;
                    case SubTypeGold:
                        sub_type = "gold";
                        break;
                }
                break;
        }
        return type + "." + sub_type;
    }

    /// <summary>
    /// Returns the count of the first inventory asset with type TypeItem and the given subType. If
    /// nothing matches, or the assets array is absent, it logs a warning and returns 0.
    /// </summary>
    public static int GetItemCount(int id)
    {
        DataStore ds = Facade.Instance.dataStoreManager.GetDataStore("inventory");
        if (ds == null)
        {
            Debug.LogError("Can not find DataStore(Item)");
            return 0;
        }

        JArray items = ds.GetValue("assets") as JArray;
        if (items != null)
        {
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].Value<int>("type") == TypeItem &&  items[i].Value<int>("subType") == id)
                {
                    return items[i].Value<int>("count");
                }
            }
        }
        Debug.LogWarning("Can not find Item ID " + id);
        return 0;
    }
    #endregion
}

public class ResourcePathConfig
{
    public ResourcePathConfig()
    { }
    /// <summary>
    /// Ids of 10000 and above take the flat, underscore-named icon paths in ItemPathConfig, while
    /// lower ids use folder paths.
    /// </summary>
    public static bool IsOTAItem(int Id)
    {
        return Id >= 10000;
    }

    /// <summary>
    /// Writes results through ref parameters and leaves any it does not set unchanged. Cards, and
    /// ids of 10000 and above in the default branch, set only the icon, so name and desc keep their
    /// prior values. For example, type 2 with id 55 gives "Cards/126_126/55".
    /// </summary>
    public static void ItemPathConfig(int type, int id, ref string name, ref string desc, ref string fix_icon)
    {
        switch (type)
        {
            case GDS_TYPE.T_CARD:
                fix_icon = "Cards/126_126/" + id;
                break;
            case GDS_TYPE.T_ITEM:
                if (IsOTAItem(id))
                {
                    fix_icon = "item_" + id;
                }
                else
                {
                    fix_icon = "Item/" + id;
                }
                // Items look up a name and description for every id, including ids of 10000 and
                // above.
                name = StringUtil.GetString("item.name." + id);
                desc = StringUtil.GetString("item.desc." + id);
                break;
            default:
                if (IsOTAItem(id))
                {
                    fix_icon = "vitem_" + type + "_" + id;
                }
                else
                {
                    fix_icon = "VItem/" + type + "/" + id;
                    name = StringUtil.GetString("vitem.name_" + type + ".sub_" + id);
                    desc = StringUtil.GetString("vitem.desc_" + type + ".sub_" + id);
                }
                break;
        }
    }
}

public class RewardBaseOldVO
{
    public int type;
    public int subtype;
    public int count;

    public string fix_icon;
    public string fix_name;
    public string fix_desc;

    public RewardBaseOldVO()
    {


    }


    /// <summary>
    /// Compares type, subtype and count only, ignoring the fix_ strings. Throws if vo is null.
    /// </summary>
    public bool isEqual(RewardBaseOldVO vo)
    {
        return type == vo.type && subtype == vo.subtype && count == vo.count;
    }

    public void setValue(int nType, int nSubtype, int nCount)
    {
        type = nType;
        subtype = nSubtype;
        count = nCount;
    }

    /// <summary>
    /// Derives the fix_ fields from the current type and subtype, so it must run after setValue. It
    /// is virtual, so subclasses can override it.
    /// </summary>
    public virtual void fixData()
    {
        ResourcePathConfig.ItemPathConfig(type, subtype, ref fix_name, ref fix_desc, ref fix_icon);
    }

    public bool IsVAp()
    {
        return type == GDS_TYPE.T_PLAYERINFO && subtype == PLAYER_SUBTYPE.ST_CUR_AP;
    }

    public bool IsVBp()
    {
        return type == GDS_TYPE.T_PLAYERINFO && subtype == PLAYER_SUBTYPE.ST_CUR_BP;
    }

    public bool IsFrindPoint()
    {
        return type == GDS_TYPE.T_PLAYERINFO && subtype == PLAYER_SUBTYPE.ST_FRIEND_POINT;
    }

    /// <summary>
    /// Returns null for any non-card reward. Otherwise it looks the card up by subtype.
    /// </summary>
    public GDS_CardVO GetCard()
    {
        if (type != GDS_TYPE.T_CARD)
            return null;
        return GDSUtil.gds_GetCard(subtype);
    }

    /// <summary>
    /// Returns -1 as a not-applicable marker when the reward is not current AP. The BP and friend
    /// point getters below use the same convention.
    /// </summary>
    public int GetVApCount()
    {
        if (type == GDS_TYPE.T_PLAYERINFO && subtype == PLAYER_SUBTYPE.ST_CUR_AP)
            return count;
        else
            return -1;
    }

    public int GetVBpCount()
    {
        if (type == GDS_TYPE.T_PLAYERINFO && subtype == PLAYER_SUBTYPE.ST_CUR_BP)
            return count;
        else
            return -1;
    }

    public int GetFriendPointCount()
    {
        if (type == GDS_TYPE.T_PLAYERINFO && subtype == PLAYER_SUBTYPE.ST_FRIEND_POINT)
            return count;
        else
            return -1;
    }
}

public class LoginRewardVO : RewardBaseOldVO
{
    public int times;
    public bool getted;
    public bool isGold
    {
        get
        {
            return type == GDS_TYPE.T_PLAYERINFO && subtype == PLAYER_SUBTYPE.ST_GOLD;
        }
    }
}

public class GDS_TYPE
{
    public const int T_ITEM = 1;
    public const int T_CARD = 2;
    public const int T_PLAYERINFO = 3;
}

public class PLAYER_SUBTYPE
{
    public const int ST_CUR_AP = 1;
    public const int ST_CUR_BP = 2;
    public const int ST_EXP = 3;
    public const int ST_GOLD = 4;
    public const int ST_FRIEND_POINT = 5;
    public const int ST_GEMS = 6;
    public const int ST_MAX_AP = 7;
    public const int ST_MAX_BP = 8;
    public const int ST_LEVEL = 9;
    public const int ST_WOOD = 19;
    public const int ST_STONE = 20;
    public const int ST_PVP = 21;

}
