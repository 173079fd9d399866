/*
 * Binds a list row to any object. OnDataChanged keeps the object and hands it to the ID_Content
 * child. Link adds or reuses the component and syncs it to a store path. Start makes the row's own
 * object clickable, so a click anywhere on the row emits OnSelect with the last kept object.
 */
using UnityEngine;
using ZENLANIX.UI;

public class DataLinkPickItem : UIDataLink 
{
	protected UINode node_;
	private object data_ = null;

	public override void OnDataChanged(object data)
	{
		if (node_ == null)
		{
			node_ = gameObject.GetComponent<UINode>();
		}
		
		if (node_ == null)
		{
			return;
		}
		
		if (data == null)
		{
			return;
		}

		data_ = data;

		UINode contentNode = node_.GetUINode("ID_Content");
		contentNode.SetData(data);
	}

	public static DataLinkPickItem Link(UINode go, string dsID, string path)
	{
		DataLinkPickItem link = go.GetComponent<DataLinkPickItem>();
		if (link == null)
		{
			link = go.gameObject.AddComponent<DataLinkPickItem>();
		}
		
		link.dataStoreID = dsID;
		link.dataPath = path;
		link.Sync();
		
		return link;
	}

	private void Start()
	{
		if (node_ == null)
		{
			node_ = gameObject.GetComponent<UINode>();
		}
		
		if (node_ == null)
		{
			return;
		}

		UIEventListener.Get(node_.gameObject).onClick = OnClickItem;
	}
	
	private void OnClickItem(GameObject obj)
	{
		actions.Emit<object>("OnSelect", data_);
	}
}
