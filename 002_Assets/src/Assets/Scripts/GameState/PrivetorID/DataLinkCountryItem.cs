/*
 * Binds one country entry to a list row. OnDataChanged caches the row's UINode and the CountryItem
 * and shows its name under ID_Text. Link attaches or reuses the component and syncs it to a store
 * path. Start wires the row's ID_Button so that a click emits selectCountry with the cached item.
 */
using UnityEngine;
using ZENLANIX.UI;

public class DataLinkCountryItem : UIDataLink 
{
	protected UINode node_;
	private GameStateCountryList.CountryItem data_;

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
		
		GameStateCountryList.CountryItem countryItem = data as GameStateCountryList.CountryItem;
		if (countryItem == null)
		{
			return;
		}
		
		// data_ is replaced only when the data is a CountryItem, so after null or foreign data a
		// click still emits the previous item.
		data_ = countryItem;

		UINode node = node_.GetUINode("ID_Text");
		node.SetData(countryItem.name);
	}

	public static DataLinkCountryItem Link(UINode go, string dsID, string path)
	{
		DataLinkCountryItem link = go.GetComponent<DataLinkCountryItem>();
		if (link == null)
		{
			link = go.gameObject.AddComponent<DataLinkCountryItem>();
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

		UINode n = node_.GetUINode("ID_Button");
		UIEventListener.Get(n.gameObject).onClick = OnClickItem;
	}
	
	private void OnClickItem(GameObject obj)
	{
		actions.Emit<GameStateCountryList.CountryItem>("selectCountry", data_);
	}
}
