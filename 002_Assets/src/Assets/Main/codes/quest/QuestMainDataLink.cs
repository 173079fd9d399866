/*
 * Drives the quest map list from an array in a data store. A store change reads the value at
 * dataPath, sets the child UICollection's itemCount to the array's length, and then lets the base
 * list link build items. Each item gets a QuestCiytItemListDataLink bound to the indexed path, and
 * receives the SendAreaMsg delegate current at that moment. The delegate therefore has to be
 * assigned before items are linked, or those items keep null. CenterPos, OnDrag and SycAllChild
 * forward camera, drag and resync requests to the drag panel and the item links.
 */
using FC.DS;
using ZENLANIX.UI;
using ZENLANIX;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class QuestMainDataLink : UIGeneralListLink
{
    public delegate void SendAreaMsg_(string param);

    public SendAreaMsg_ SendAreaMsg = null;

    private UIDragPanel mQuestPanelNode;

    public override void OnDataChanged(DataStore ds)
    {
        // The item count is set before the base handler runs, so the collection already has the
        // new length when items are linked.
        OnDataChanged(ds.GetValue(dataPath));
        base.OnDataChanged(ds);
    }

    public override void OnDataChanged(object data)
    {
        // Values that are not a JArray leave the collection's item count as it was.
        JToken jtoken = data as JToken;
        if (jtoken != null)
        {
            JArray jarry = jtoken as JArray;
            if (jarry != null)
            {
                UICollection collection = GetComponentInChildren<UICollection>();
                if (collection != null)
                {
                    collection.itemCount = jarry.Count;
                }
            }
        }
    }

    public static QuestMainDataLink Link(UINode go, string dsID, string path)
    {
        QuestMainDataLink link = go.GetComponent<QuestMainDataLink>();

        if (link == null)
        {
            link = go.gameObject.AddComponent<QuestMainDataLink>();
        }

        link.dataStoreID = dsID;
        link.dataPath = path;

        link.mQuestPanelNode = go.GetComponent<UIDragPanel>();

        link.Sync();

        return link;
    }

    public override void LinkListItem(UINode go, int index)
    {
        // The item path is the list path plus an index, for example "maps" and index 2 give
        // "maps[2]".
        QuestCiytItemListDataLink  link = QuestCiytItemListDataLink.Link(go, dataStoreID, dataPath + "[" + index + "]", index, this);
        link.SendAreaMsg = SendAreaMsg;
        link.Sync();
    }

    public void CenterPos(Vector2 pos)
    {
        UIDragPanel scrollView = GetComponent<UIDragPanel>(); 
  
        if (scrollView != null)
        { 
            scrollView.CenterPos(pos, true);
        }

        UINode node = gameObject.GetComponent<UINode>().GetUINode("questpanelItems");
        if (node != null)
        {
            // After centering, the items node is reset to the minimum map scale on both axes.
            node.scaleSize = new Vector2(QuestMainState.MinMapScale,QuestMainState.MinMapScale);
            node.UpdateSize();
        }
    }

    public void OnDrag(Vector2 delta)
    {
        if (mQuestPanelNode != null)
        {
            mQuestPanelNode.OnDrag(delta);
        }
    }

    public void SycAllChild()
    {
        // Includes every item link below this object, so a resync reaches all items already
        // created.
        QuestCiytItemListDataLink[] items = gameObject.GetComponentsInChildren<QuestCiytItemListDataLink>();

        foreach (QuestCiytItemListDataLink item in items)
        {
            item.Sync();
        }
    }
}
