/*
 * A list link that binds each row to "path[index]" in the same store, so path "servers" binds row
 * 2 to "servers[2]". It also passes the parent state and the index to each row. Link attaches or
 * reuses the component and syncs it.
 */
using FC.DS;
using ZENLANIX.UI;
using ZENLANIX.State;

using UnityEngine;

using ZENLANIX;

public class ServerListDataLink : UIGeneralListLink
{

	public GameStateSelectServer mParent;

	public override void LinkListItem (UINode go, int index)
	{
		ServerItemDataLink itemLink = ServerItemDataLink.Link(go, dataStoreID, dataPath + "[" + index + "]");
		itemLink.mParent = mParent;
		itemLink.mIndex = index;
		
		itemLink.Sync();
	}
	
	public static ServerListDataLink Link(UINode go, string dsID, string path)
	{
		ServerListDataLink c = go.GetComponent<ServerListDataLink>();
		
		if (c == null) {
			c = go.gameObject.AddComponent<ServerListDataLink>();
		}
		
		c.dataStoreID = dsID;
		c.dataPath    = path;
		c.Sync();
		return c;
	}

}
