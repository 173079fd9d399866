/*
 * Scroll list of quest area rows shown in reverse order, so row 0 shows the last element of the
 * array. OnDataChanged passes the data to the UIScrollList and records the array length, which
 * LinkListItem needs to reverse the index. Each row is bound to a LevelDataLink with the shared
 * enter-level callback.
 */
using System;
using UnityEngine;
using ZENLANIX;
using ZENLANIX.UI;
using FC.DS;
using Newtonsoft.Json.Linq;
 
public class LevelListDataLink : UIDataListLink
{
    int mLevelCount = 0;
    public ZENLANIX.Action<string> SendEnterLevelMsg = null;

    public override void OnDataChanged(object data)
    {
        JToken jtoken = data as JToken;
        UIScrollList scrollList = GetComponent<UIScrollList>();
        if (scrollList != null)
        {
            scrollList.SetData(data);
        }

        JArray jArray = data as JArray;
        if (jArray != null)
        {
            mLevelCount = jArray.Count;
        }
    }

    public static LevelListDataLink Link(UINode go, string dsID, string path)
    {
        LevelListDataLink link = go.GetComponent<LevelListDataLink>();
        if (link == null)
        {
            link = go.gameObject.AddComponent<LevelListDataLink>();
        }
        link.dataStoreID = dsID;
        link.dataPath = path;

        link.Sync();
        return link;
    }

    /// <summary>
    /// Sets the callback only on an existing link; rows get it when they are linked, so rows linked
    /// earlier keep the value they had.
    /// </summary>
    public static void SetEnterLevelMsg(UINode go, ZENLANIX.Action<string> cal)
    {
        LevelListDataLink link = go.GetComponent<LevelListDataLink>();
        if (link != null)
        {
            link.SendEnterLevelMsg = cal;
        }
    }
    public override void LinkListItem(UINode go, int index)
    {
        // Example: with 5 areas, row 0 maps to index 4 and row 4 maps to index 0.
        int tempIndex = mLevelCount - index - 1;
        LevelDataLink link = LevelDataLink.Link(go, dataStoreID, dataPath + "[" + tempIndex + "]", tempIndex);
        link.SendEnterLevelMsg = SendEnterLevelMsg;
        link.itemDataPath = "areas[" + tempIndex + "].card";
        link.Sync();
    }
}
