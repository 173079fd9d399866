/*
 * Reads item and inventory data from the shared data stores on Facade, and sends item-use requests
 * to the server. GetItemData scans the item store's items array for a matching id and fills an
 * ItemData. The two use methods build a named request, attach the item id and an optional battle
 * id, and pass it to the API endpoint with the caller's callback. The slot counters read the
 * inventory store. GetUsedSlotCount also reads per-item stack limits from the gds store to work
 * out how many slots the held assets take.
 */
using ZENLANIX;
using FC.DS;
using ZENLANIX.Net;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

public static class ItemUtil
{
    /// <summary>
    /// Returns a fresh ItemData even when the store is missing or the id is not found, so callers
    /// get default fields rather than null. On a match, fields are copied from the first entry with
    /// that id, and FixData runs before the object is returned.
    /// </summary>
    public static ItemData GetItemData(int itemID)
    {
        ItemData data = new ItemData();
        DataStore ds = Facade.Instance.dataStoreManager.GetDataStore("item");
        if (ds == null)
        {
            Debug.LogError("Can not find DataStore(item)");
            return data;
        }

        JArray items = ds.GetValue("items") as JArray;
        if (items != null)
        {
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].Value<int>("id") == itemID)
                {
                    JObject itemObj = items[i] as JObject;
                    data.itemID = itemID;
                    data.itemName = itemObj.Value<string>("itemName");
                    data.description = itemObj.Value<string>("description");
                    data.itemCount = itemObj.Value<int>("itemCount");
                    data.baseGem = itemObj.Value<string>("baseGem");
                    data.discount = itemObj.Value<int>("discount");
                    data.discountCountdown = itemObj.Value<int>("discountCountdown");
                    data.downCount = itemObj.Value<int>("downCount");
                    data.enable = itemObj.Value<int>("enable");
                    data.points = itemObj.Value<int>("points");
                    data.FixData();
                    return data;
                }
            }
        }
        return data;
    }

    //use item in game
    public static void UseItem(int itemID, Action<Response> callback = null, int battleId = -1)
    {
        // If CreateRequest returns null, nothing is sent and the callback is never invoked.
        Request req = NetEventsFactory.CreateRequest("itemUse");
        if (req != null)
        {
            Debug.Log("use item:" + itemID + "!");
            req.AddData("itemId", itemID);
            // Only positive battle ids are sent, so the default -1, and also 0, leave battleId out
            // of the request.
            if (battleId > 0)
            {
                req.AddData("battleId", battleId);
            }
            Facade.Instance.apiEndPoint.Service(req, callback);
        }
    }

    //use item in inventory
    public static void UseItemInventory(int itemID, Action<Response> callback = null, int battleId = -1)
    {
        // Same flow as UseItem, but using the inventoryUse request name.
        Request req = NetEventsFactory.CreateRequest("inventoryUse");
        if (req != null)
        {
            Debug.Log("use item Inventory:" + itemID + "!");
            req.AddData("itemId", itemID);
            if (battleId > 0)
            {
                req.AddData("battleId", battleId);
            }
            Facade.Instance.apiEndPoint.Service(req, callback);
        }
    }

    public static void BuyShopItem(int itemID, Action<Response> callback = null)
    {
    }


    #region new code
    public static int GetCurrMaxSlotCount()
    {
        // Returns 0 when the inventory store is absent. Otherwise it reads slotNum from the first
        // slotDetail entry.
        DataStore ds = Facade.Instance.dataStoreManager.GetDataStore("inventory");
        if (ds == null)
        {
            return 0;
        }

        int index = 0; //目前数据只有一条
        JArray items = ds.GetValue("slotDetail") as JArray;
        int value = items[index].Value<int>("slotNum");
        return value;
    }

    public static int GetUsedSlotCount()
    {
        DataStore ds = Facade.Instance.dataStoreManager.GetDataStore("inventory");
        DataStore gds = Facade.Instance.dataStoreManager.GetDataStore("gds");
        if (ds == null || gds == null)
        {
            return 0;
        }

        // Maps each item id to its stack size. Dictionary.Add throws if gds lists the same itemId
        // twice.
        Dictionary<int, int> itemAssetDic = new Dictionary<int, int>();
        JArray items = gds.GetValue("item") as JArray;
        if (items != null)
        {
            for (int i = 0; i < items.Count; i++)
            {
                int itemId = items[i].Value<int>("itemId");
                int itemCount = items[i].Value<int>("stack");
                itemAssetDic.Add(itemId, itemCount);
            }
        }

        int slotCnt = 0;
        JArray assets = ds.GetValue("assets") as JArray;
        for (int i = 0; i < assets.Count; i++)
        {
            int assetItemId = assets[i].Value<int>("subType");
            int assetSubCount = assets[i].Value<int>("count");
            int limitCount = 0;
            if (itemAssetDic.ContainsKey(assetItemId))
            {
                limitCount = itemAssetDic[assetItemId];
            }
            // An asset whose count exceeds a known, nonzero stack limit takes one slot per full
            // stack plus one for any remainder. For example, count 25 with limit 10 gives 2 full
            // slots plus 1 for the remaining 5, so 3 slots. Counts at or under the limit, and
            // items with no limit entry or a limit of 0, take one slot.
            if (assetSubCount > limitCount && limitCount != 0)
            {
                int remains = assetSubCount % limitCount;
                int itemSplitCnt = (int)(assetSubCount / limitCount);
                slotCnt = slotCnt + itemSplitCnt;
                if (remains > 0)
                {
                    slotCnt = slotCnt + 1;
                }
            }
            else
            {
                slotCnt = slotCnt + 1;
            }
        }

        return slotCnt;
    }
    #endregion
}
