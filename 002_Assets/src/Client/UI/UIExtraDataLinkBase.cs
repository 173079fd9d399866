/*
 * Binds a faction entry node to a GameStateFaction.FactionInfo value from a data store, showing
 * the faction's name and emitting "selectFaction" with that value when the node is clicked.
 */
using ZENLANIX;
using FC.DS;
using ZENLANIX.UI;
using UnityEngine;

public class DataLinkFaction : UIDataLink 
{
    protected UINode node_ = null;
    private GameStateFaction.FactionInfo data_ = null;

    public override void OnDataChanged( object data )
	{
        if (node_ == null)
        {
            node_ = gameObject.GetComponent<UINode>();
        }

        if (node_ == null)
        {
            return;
        }

        // Null or non-FactionInfo data is ignored, which keeps the previously shown faction in
        // data_.
        if (data == null)
        {
            return;
        }

        GameStateFaction.FactionInfo factionInfo = data as GameStateFaction.FactionInfo;
        if (factionInfo == null)
        {
            return;
        }

        data_ = factionInfo;

        UINode nameNode = node_.GetUINode("RaceName");
        nameNode.SetData(factionInfo.factionName);
    }

    public static DataLinkFaction Link( UINode go, string dsID, string path )
    {
        // Reuses an existing link on the node or adds one, then points it at the store and path
        // and calls Sync.
        DataLinkFaction link = go.GetComponent<DataLinkFaction>();
        if( link == null )
        {
            link = go.gameObject.AddComponent<DataLinkFaction>();
        }
        link.dataStoreID = dsID;
        link.dataPath = path;
        link.Sync();
        return link;
    }

    void Start()
    {
        if (node_ == null)
        {
            node_ = gameObject.GetComponent<UINode>();
        }

        if (node_ == null)
        {
            return;
        }
        UIEventListener listener = UIEventListener.Get(node_.gameObject);
        listener.onClick = OnClickItem;
    }

	private void OnClickItem(GameObject obj)
	{
        // data_ is null until OnDataChanged has accepted a FactionInfo.
        actions.Emit<GameStateFaction.FactionInfo>("selectFaction", data_);
	}
}
