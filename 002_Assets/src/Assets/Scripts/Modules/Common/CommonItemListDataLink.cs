/*
 * Binds a list of item slots to a data-store array. Each list row gets a CommonItemDataLink
 * pointed at "[index]" under the list's path, and slot clicks come back through OnItemClick to the
 * optional ItemClickFunction callback.
 */
using UnityEngine;
using ZENLANIX;
using ZENLANIX.UI;


public class CommonItemListDataLink : UIGeneralListLink 
{
    private bool mClick = false;         //list activer , show scale effect

	public static new CommonItemListDataLink Link(UINode go,string dsID, string path,bool click = false)
	{
		CommonItemListDataLink dataLinkGeneral = go.GetComponent<CommonItemListDataLink>();
		if (dataLinkGeneral == null) 
		{
			dataLinkGeneral = go.gameObject.AddComponent<CommonItemListDataLink>();
		}
		
		dataLinkGeneral.dataStoreID = dsID;
		dataLinkGeneral.dataPath = path;
        dataLinkGeneral.mClick = click;
		
		dataLinkGeneral.Sync();
		
		return dataLinkGeneral;
	}

    /// <summary>
    /// Link already syncs once; the second Sync runs after mParent and mIndex are assigned. For
    /// example, path "rewards" with index 2 gives "rewards[2]".
    /// </summary>
    public override void LinkListItem(UINode go, int index)
    {
        var cmnItem = CommonItemDataLink.Link(go, dataStoreID, dataPath + "[" + index + "]", mClick);
        cmnItem.mParent = this;
        cmnItem.mIndex = index;
        cmnItem.Sync();
    }

    public void OnItemClick( int index, DeckItemVO vo)
    {
        if( null != ItemClickFunction)
        {
            ItemClickFunction.Invoke(index,vo);
        }
    }
    public ZENLANIX.Action<int, DeckItemVO> ItemClickFunction;

}
