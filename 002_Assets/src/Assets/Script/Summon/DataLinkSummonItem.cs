/*
 * Fills one summon-list entry from its JSON record and decides whether the player can afford it.
 * OnDataChanged sets the name, stars, description, icon and cost text, computes m_isEnough and
 * icontype from the cost array, and stores the DataStore on the summon button as its click
 * parameter. OnClickSummonButton later reads those two fields. When the entry is affordable it
 * emits Event_SummonButtonClick with the gacha id; otherwise it sends a gem purchase request,
 * opens an item prompt or shows a friend-point notice. OnDataChanged must run before a click is
 * handled, and each re-run recomputes both fields.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using ZENLANIX.UI;
using FC.DS;
using ZENLANIX.Scene;
using ZENLANIX.Net;
using ZENLANIX;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class DataLinkSummonItem : UIDataLink
{
    public const string Event_SummonButtonClick = "SummonButtonClick";

    /// <summary>
    /// Set by OnDataChanged on every refresh and read by the click handler; true only when the cost
    /// loop below reached its target.
    /// </summary>
    bool m_isEnough = false;
    /// <summary>
    /// Icon key of the cost shown on the entry, in the form "Type.Subtype"; the click handler
    /// splits it on '.' to choose where to send a player who cannot pay.
    /// </summary>
    string icontype;
    public override void OnDataChanged(DataStore ds)
    {
        JObject data = ds.GetValue(dataPath_) as JObject;

        UINode Root = GetComponent<UINode>();

        string gacha = (string)data.Value<string>("gachaId");
        int stars = (int)data.Value<int>("stars");

        Root.GetUINode("ID_Name").SetData(StringUtil.GetString("gacha.name."+gacha));

        var starGrid = Root.GetUINode("ID_Stars") as UIGrid;
        // Stars can be negative. The grid shows the magnitude and the sign only picks the
        // description text below, so -3 draws three stars with gacha.starsDesc2.
        starGrid.count = UnityEngine.Mathf.Abs(stars);

        Root.GetUINode("ID_Desc").SetData(StringUtil.GetString("gacha.desc."+gacha));

        var starDesp = Root.GetUINode("ID_StarDesp");
        if (stars > 0)
        {
            starDesp.SetData(StringUtil.GetString("gacha.starsDesc"));
        }
        else
        {
            starDesp.SetData(StringUtil.GetString("gacha.starsDesc2"));
        }


        UISpriteAtlas iconNode = Root.GetUINode("ID_ICON") as UISpriteAtlas;
        if (null != iconNode)
        {
            iconNode.spriteName = "Gacha_" + gacha;
        }


        UINode btnNode = Root.GetUINode("Do_Summon") as UINode;
        UIEventListener.Get(btnNode.gameObject).onClick = OnClickSummonButton;
        // The DataStore travels with the button so the handler reads the same entry at click time.
        UIEventListener.Get(btnNode.gameObject).parameter = ds;

        //Cost Info

        JArray costs = data["cost"] as JArray;
        // In the non-retail branch, maxGachaTime is the number of pulls that must be covered. In
        // both branches it caps the pulls counted across all cost entries.
        int maxtime = (int)data["maxGachaTime"];
        int isRetail = (int)data["isRetail"];
		var enoughList = new List<KeyValuePair<string, int>>();
		var needList = new List<KeyValuePair<string, int>>();
        m_isEnough = false;
        // Non-retail: pulls are counted across the cost entries until maxtime is covered. Example
        // with maxtime 10, cost A (count 300, CanPurchase 4) and cost B (count 30, CanPurchase 8):
        // A adds 4 pulls and (A, 1200); B would reach 12, so it is clamped to 6 and adds (B, 180);
        // counter 10 >= 10, so the entry is affordable.
        if (0 == isRetail)
        {
            int counter = 0;
            for (int i = 0; i < costs.Count; i++)
            {
                JToken cost = costs[i];
                if (0 == i)
                {
                    string icon2 = PropertyUtil.GetPurchaseIcon(cost);
                    // Only the first cost entry defines the shortfall price, here the full price
                    // of maxtime pulls.
                    needList.Add(new KeyValuePair<string, int>(icon2, maxtime * (int)cost.Value<int>("count")));
                }
                int can = PropertyUtil.CanPurchase(cost);
                if (can > 0)
                {
                    // Clamp so the last contributing entry only pays for the pulls still missing.
                    if (counter + can > maxtime)
                    {
                        can = maxtime - counter;
                    }
                    counter += can;

                    string icon = PropertyUtil.GetPurchaseIcon(cost);
                    enoughList.Add(new KeyValuePair<string, int>(icon, can * (int)cost.Value<int>("count")));
                }
            }

            if (counter >= maxtime)
            {
                m_isEnough = true;
            }
        }
        else
        { //Retail
            int counter = 0;
            for (int i = 0; i < costs.Count; i++)
            {
                JToken cost = costs[i];
                if (0 == i)
                {
                    string icon2 = PropertyUtil.GetPurchaseIcon(cost);
                    // In retail mode the shortfall price is a single pull of the first entry.
                    needList.Add(new KeyValuePair<string, int>(icon2, (int)cost.Value<int>("count")));
                }
                int can = PropertyUtil.CanPurchase(cost);
                if (can > 0)
                {
                    if (counter + can > maxtime)
                    { can = maxtime - counter; }
                    counter += can;

                    string icon = PropertyUtil.GetPurchaseIcon(cost);
                    enoughList.Add(new KeyValuePair<string, int>(icon, can * (int)cost.Value<int>("count")));
                }
            }
            // Retail is affordable as soon as any entry can pay for at least one pull.
            if (counter > 0) { m_isEnough = true; }
        }

        // The entry shows only the first affordable cost. When affordable, that cost's amount is
        // drawn in white. When not, the icon still comes from the affordable list, but the amount
        // is the first entry's needed price in red.
        if (enoughList.Count > 0)
        {
            icontype = enoughList[0].Key;
            (Root.GetUINode("ID_ResIcon") as UIReference).refObject.SetData(enoughList[0].Key);
            var costNode = Root.GetUINode("ID_Cost");
            if (m_isEnough)
            {
                costNode.SetData(enoughList[0].Value);
				costNode.color = Color.white;
            }
            else if (needList.Count > 0)
            {
                costNode.SetData(needList[0].Value);
                costNode.color = Color.red;
            }
        }
        else if (needList.Count > 0)
        {
            icontype = needList[0].Key;
            (Root.GetUINode("ID_ResIcon") as UIReference).refObject.SetData(needList[0].Key);
            var costNode = Root.GetUINode("ID_Cost");
            costNode.SetData(needList[0].Value);
            costNode.color = Color.red;
        }
    }

    void OnClickSummonButton(GameObject obj)
    {
        DataStore ds = UIEventListener.Get(obj).parameter as DataStore;
        if (null == ds)
        {
            return;
        }
        JObject data = ds.GetValue(dataPath_) as JObject;
        if (null == data)
        {
            return;
        }

        // When the player is short, any gem cost in the array sends a payouts request; only when
        // there is none does icontype pick the follow-up.
        if (!m_isEnough)
        {
            //Jump to sth.
            JArray costs = data["cost"] as JArray;
            bool hasGem = false;
            for (int i = 0; i < costs.Count; i++)
            {
                JToken cost = costs[i];
                if (PropertyUtil.IsGems(cost))
                {
                    hasGem = true;
                    break;
                }
            }
            if (hasGem)
            {
                ZENLANIX.Net.Request req = NetEventsFactory.CreateRequest("payouts");
                Facade.Instance.apiEndPoint.Service(req);
            }
            else
            {
                //游戏币不够
                string[] itemTypes = icontype.Split('.');
                string itemInfo = string.Empty;

                // An "Item" key whose subtype equals the Summon base item type opens the item
                // prompt, and a "Resource" key with subtype fp shows the friend-point notice. Any
                // other key leaves the click without effect.
                if (itemTypes[0] == "Item")
                {
                    if (itemTypes[1] == ((int)UserItemVO.BaseItemType.Summon).ToString())
                    {
                        UseItemConfirmingData data2 = new UseItemConfirmingData((int)UserItemVO.BaseItemType.Summon, string.Empty, 1, false, null, UseItemConfirmingData.UserItemType.NormalType);
                        Facade.Instance.stateManager.PushState("UserItemPrompt", data2);
                        return;
                    }
                }
                else if (itemTypes[0] == "Resource")
                {
                    if (itemTypes[1] == "fp")
                    {
                        itemInfo = StringUtil.GetString("playerInfo.friendPoint.confirmation");
                        ConfirmDialogeData cdata = new ConfirmDialogeData(itemInfo, string.Empty, ConfirmDialogeData.ButtonFlag.OK, null);
                        Facade.Instance.stateManager.PushState("confirmDialoge", cdata);
                        return;
                    }
                }
            }
        }
        else
        {
            // Affordable: the gacha id goes out through the action emitter to whoever listens on
            // Event_SummonButtonClick.
            string gachaID = (string)data.Value<string>("gachaId");
            actions.Emit(Event_SummonButtonClick, gachaID);
        }
    }
}
