/*
 * Drives one selectable deck entry in a deck list. On the first data change it binds the entry's
 * child nodes to fields under its own data path. It then refreshes the index label, the fallback
 * name and which panels are visible. Clicks, name-edit taps and name submissions go out as events
 * on `actions`. Editing is a two-step sequence: the input stays disabled until `OnEditName` runs,
 * and a submit disables it again.
 */
using System.Text;
using ZENLANIX;
using FC.DS;
using ZENLANIX.UI;
using UnityEngine;

public class DeckOptionItemDataLink : UIDataLink {
	public const string Event_OnClickDeckOptionItem = "Event_OnClickDeckOptionItem";
	public const string Event_EditDeckOptionItemName = "Event_EditDeckOptionItemName";
	public const string Event_EditDeckOptionItemSubmitName = "Event_EditDeckOptionItemSubmitName";

	private UISpriteAtlas deckRankNode;
	private UINode hp;
	private UINode attack;
	private UINode cost;

	private UILabel partyName;
	private UINode partyIndex;
	private UINode partyLeaderSprite;

	private UINode partyInfoPanel;
	private UINode buyPanel;
	private UINode costSprite;
	private UINode costNum;

	private UINode highLight;
    private UINode editDeckName;
    private UIInput nameInput;

    private int itemIndex = 0;

	public DeckOptionItemDataLink() {}

	public override void OnDataChanged(DataStore ds)
	{
		base.OnDataChanged(ds);

		if (ds != null) {
			// Binding is lazy and runs on the first data change. Until then the child node fields
			// are unset, and the null checks below skip them.
			if (partyIndex == null) {
				Link();
			}

			if (partyIndex != null) {
				// The label is one-based, so item 0 shows "1".
				partyIndex.SetData((itemIndex + 1).ToString());
			}

			if (partyName != null) {
				string data = partyName.text;
				// When the bound name is empty, a localized default built from the one-based index
				// is used. For example, itemIndex 2 passes 3 as the format argument.
				if (string.IsNullOrEmpty(partyName.text)) {
					data = StringUtil.GetString("common.button.party1", new object[1] {itemIndex + 1});
				}

				partyName.SetData(data);
			}

			if (partyInfoPanel != null && buyPanel != null) {
				// A temporary deck shows the buy panel and hides the stats panel and rank. Any
				// other deck shows the reverse.
				if (ds.GetValue<bool>(dataPath + ".isTemp")) {
					partyInfoPanel.gameObject.SetActive(false);
					buyPanel.gameObject.SetActive(true);
					deckRankNode.gameObject.SetActive(false);
				} else {
					partyInfoPanel.gameObject.SetActive(true);
					buyPanel.gameObject.SetActive(false);
                    deckRankNode.gameObject.SetActive(true);
				}
			}

			if (partyLeaderSprite != null) {
				// The leader portrait is shown only while the `heroImg` path resolves to a
				// non-null `DeckItemVO`.
				if (ds.GetValue<DeckItemVO>(dataPath + ".heroImg") != null) {
					partyLeaderSprite.gameObject.SetActive(true);
				} else {
					partyLeaderSprite.gameObject.SetActive(false);
				}
			}
		}
	}

	public void Link()
	{
		UINode node = gameObject.GetComponent<UINode>();
		if (node == null) {
			return;
		}

		// `TrimStart` removes any leading characters found in the set "options[", not the exact
		// prefix. For example, "options[2]" becomes "2]", then "2" after `TrimEnd`. If parsing
		// fails, `TryParse` leaves itemIndex at 0.
		string index = dataPath.TrimStart("options[".ToCharArray());
		index = index.TrimEnd(']');
		int.TryParse(index, out itemIndex);

		deckRankNode =  node.GetUINode("Rank") as UISpriteAtlas;
		if (deckRankNode != null)
		{
			UIGeneralNodeLink.Link(deckRankNode, dataStoreID, dataPath + ".rank");
		}
		hp = node.GetUINode("HP");
		UIGeneralNodeLink.Link(hp, dataStoreID, dataPath + ".totalHP");
		attack = node.GetUINode("Atk");
		UIGeneralNodeLink.Link(attack, dataStoreID, dataPath + ".totalATK");
		cost = node.GetUINode("Cost");
		UIGeneralNodeLink.Link(cost, dataStoreID, dataPath + ".totalCost");

		partyName = node.GetUINode("PartyName") as UILabel;
		UIGeneralNodeLink.Link(partyName, dataStoreID, dataPath + ".name");

		partyIndex = node.GetUINode("IndexNum");
		partyInfoPanel = node.GetUINode("partyInfo");
		buyPanel = node.GetUINode("BuyPanel");
		costNum = node.GetUINode("costNum");
		UIGeneralNodeLink.Link(costNum, dataStoreID, dataPath + ".isTempCost");

		highLight = node.GetUINode("SelectedDeckBg");

		costSprite = node.GetUINode("costSprite");

		partyLeaderSprite = node.GetUINode("leaderCard");
		// The -1 is passed through unchanged to the portrait link.
		UIDataLinkPortrait.Link(partyLeaderSprite, dataStoreID, dataPath + ".heroImg", -1);


		UIEventListener l = UIEventListener.Get(node.gameObject);
		l.onClick = OnClickDeckOptionItem;

		editDeckName = node.GetUINode("EditDeckName");
		UIEventListener l1 = UIEventListener.Get(editDeckName.gameObject);
		l1.onClick = EditName;

		nameInput = node.GetUINode("input").GetComponent<UIInput>();
		// The input starts disabled so the name can't be typed into until `OnEditName` enables it.
		nameInput.enabled = false;
		UIEventListener l2 = UIEventListener.Get(nameInput.gameObject);
		// The submit handler reads the typed value and reports it together with this item's index.
		l2.onSubmit = OnSubmitName;

    }


	protected void OnClickDeckOptionItem(GameObject obj)
	{
		actions.Emit<GameObject>(Event_OnClickDeckOptionItem, obj);
	}

	protected void EditName(GameObject obj)
	{
		// Sends this item itself, not the clicked object, so receivers get the whole entry.
		actions.Emit<DeckOptionItemDataLink>(Event_EditDeckOptionItemName, this);
	}

    protected void OnSubmitName(GameObject obj)
    {

        string str = nameInput.value;
        // Disabling the input again ends the edit, leaving it in the same state `Link` set up.
        nameInput.enabled = false;

		actions.Emit<string, int>(Event_EditDeckOptionItemSubmitName, str, itemIndex);
	}

	public void ShowHighLight(bool show)
	{
		if (highLight != null) {
			highLight.gameObject.SetActive(show);
		}
	}

	public int GetIndex() 
	{
		return itemIndex;
	}

    public void OnEditName()
    {
        // Clearing the default text leaves the input empty when it opens.
        nameInput.defaultText = string.Empty;
        nameInput.enabled = true;

        // Selecting the input object through `UICamera` gives it keyboard focus so typing can
        // start immediately.
        UICamera.selectedObject = nameInput.gameObject;
	}
}
