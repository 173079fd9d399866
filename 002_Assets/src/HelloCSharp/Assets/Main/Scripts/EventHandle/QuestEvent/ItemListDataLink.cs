/*
 * Binds each list row to an ItemDataLink at dataPath plus "[index]", so row i shows element i of
 * the array.
 */
using UnityEngine;
using ZENLANIX;
using ZENLANIX.UI; 
using FC.DS;
using ZENLANIX.State;
using Newtonsoft.Json.Linq;

public class ItemListDataLink : UIGeneralListLink
{ 
    public override void LinkListItem(UINode go, int index)
    {
        // The row index is used as the array index unchanged, unlike the level list, which
        // reverses it.
        ItemDataLink link = ItemDataLink.Link(go, dataStoreID, dataPath + "[" + index + "]");
        link.Sync();
    }

    public static ItemListDataLink Link( UINode go, string dsID, string path )
    {
        ItemListDataLink link = go.GetComponent<ItemListDataLink>();
        if( link == null )
        {
            link = go.gameObject.AddComponent<ItemListDataLink>();
        }

        link.dataStoreID = dsID;
        link.dataPath = path;

        link.Sync();
        return link;
    }

    public void SycAll()
    {
    }
}
