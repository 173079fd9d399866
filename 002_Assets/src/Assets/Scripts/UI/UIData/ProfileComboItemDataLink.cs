/*
 * Renders one combo entry in a profile list: the comboIcon sprite is named after the item's skill
 * value, and a click on the ComboPanel node emits ClickViewCombo with the bound ComboItemVO. Data
 * that is not a ComboItemVO leaves the row untouched.
 */
using UnityEngine;
using ZENLANIX.UI;
using FC.DS;

public class ProfileComboItemDataLink : UIDataLink {
	public const string Event_ClickViewCombo = "ClickViewCombo";
	private ComboItemVO  itemData;
	public override void OnDataChanged(object data)
	{
		this.itemData = data as ComboItemVO;
		if (this.itemData == null)
			return;
		
		UINode node = this.GetComponent<UINode>();
		
		UISpriteAtlas comboIcon = node.GetUINode("comboIcon") as UISpriteAtlas;
		comboIcon.spriteName = this.itemData.skill.ToString();
		
		UINode btn = node.GetUINode("ComboPanel");
		UIEventListener EventListener = UIEventListener.Get((btn as UINode).gameObject);
		EventListener.onClick = new UIEventListener.VoidDelegate(OnViewCombo);
	}
	
	private void OnViewCombo(GameObject obj)
	{
		this.actions.Emit<ComboItemVO>(ProfileComboItemDataLink.Event_ClickViewCombo, this.itemData);
	}
}
