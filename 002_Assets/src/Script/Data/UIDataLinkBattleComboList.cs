/*
 * Links a combo list whose rows each get a ComboItemDatalink bound to the row's path with
 * "[index]" appended, sharing the list's actions and set to not clickable. Link sets the row type,
 * clears the actions and syncs.
 */
using UnityEngine;
using FC.DS;
using Newtonsoft.Json.Linq;
using ZENLANIX.UI;

public class UIDataLinkBattleComboList : UICustomListLink
{
	public override void LinkListItem (UINode node, int index)
	{
		// Rows are skipped unless the row type is exactly ComboItemDatalink.
		if(customType_ == null || customType != typeof(ComboItemDatalink))
			return;
		
		ComboItemDatalink link = node.GetComponent(customType_) as ComboItemDatalink;
		if(null == link)
		{
			link = node.gameObject.AddComponent(customType_) as ComboItemDatalink;
		}
		link.dataStoreID = dataStoreID;
		link.dataPath = dataPath + "["+ index +"]";
		link.actions = this.actions;
		link.canClick = false;
		link.Sync();
	}

	public static UIDataLinkBattleComboList Link<T>(UINode go, string dsID , string path) where T : UIDataLink
	{
		UIDataLinkBattleComboList app = go.GetComponent<UIDataLinkBattleComboList>();
		if(null == app)
		{
			app = go.gameObject.AddComponent<UIDataLinkBattleComboList>();
		}
		app.customType = typeof(T);
		app.dataStoreID = dsID;
		app.dataPath = path;
		// Clearing the actions on every Link means rows carry only actions added after this call.
		app.actions.Clear();
		app.Sync();
		return app;
	}
}
