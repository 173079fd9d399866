/*
 * Attaches or reuses a link component on a server list row, caches its name and address labels,
 * and binds it to a data store path. The Sync(object) overload has an empty body.
 */
using FC.DS;
using ZENLANIX.UI;
using ZENLANIX.State;

public class ServerItemDataLink : UIDataLink
{
		public GameStateSelectServer mParent;
		public int mIndex;
			
		UILabel mServerName;
		UILabel mServerAddress;

		public static ServerItemDataLink Link(UINode go, string dsID, string path)
		{
			ServerItemDataLink c = go.GetComponent<ServerItemDataLink>();
			
			if (c == null) {
				c = go.gameObject.AddComponent<ServerItemDataLink>();
			}
			
			c.mServerName = go.GetUINode("server_name") as UILabel;
			c.mServerAddress = go.GetUINode("server_address") as UILabel;

			c.dataStoreID = dsID;
			c.dataPath    = path;
			c.Sync();
			
			return c;
		}

	public void Sync(object data){
		
	}
}
