/*
 * Binds the save-slot screen to a SavePartyData store and reports button taps as named events for
 * the owning state to handle. Link reuses or attaches the component, wires the tip and the option
 * list to store paths, and shares its action hub with the list. SetOptionItemsState decides the
 * selection, and through SetButtonState it decides which of Load and Save can be pressed.
 */
using UnityEngine;
using ZENLANIX.State;
using FC.DS;
using ZENLANIX.UI;
using ZENLANIX.Net;
using Newtonsoft.Json.Linq;

public class SavePartyDataLink : UIDataLink
{
	public const string Event_SaveParty_Close = "Event_SaveParty_Close";

	public const string Event_SaveParty_Save = "Event_SaveParty_Save";

	public const string Event_SaveParty_Load = "Event_SaveParty_Load";

	UINode tipNode;

	UINode optionListNode; 

	UIButton saveNode;

	UIButton loadNode;
	
	public DeckOptionItemDataLink selectedOption;

	UINode buyNode;

	public static SavePartyDataLink Link(UINode go, string dsID, string path)
	{
		SavePartyDataLink link = go.GetComponent<SavePartyDataLink> ();
		if (link == null) {
			link = go.gameObject.AddComponent<SavePartyDataLink> ();
		}
		
		link.dataStoreID = dsID;
	    link.dataPath = path;
	
		link.saveNode = go.GetUINode("Save") as UIButton;
		
		link.loadNode = go.GetUINode("Load") as UIButton;

		link.tipNode = go.GetUINode ("tip");
		UIGeneralNodeLink.Link (link.tipNode, link.dataStoreID, "partySelectTip");

		link.optionListNode = go.GetUINode ("optionList");
		UICustomListLink listLink = UICustomListLink.Link<DeckOptionItemDataLink> (link.optionListNode, link.dataStoreID, "options");
		// Sharing the actions object lets events raised by the option items reach the handlers
		// registered on this link.
		listLink.actions = link.actions;


		UIEventListener saveListener = UIEventListener.Get (link.saveNode.gameObject);
		// ClearAll drops any handlers left on the listener before this link's own parameter and
		// click handler are set.
		saveListener.ClearAll ();
		saveListener.parameter = link.saveNode.gameObject;
		saveListener.onClick = link.Save;

		UIEventListener loadListener = UIEventListener.Get (link.loadNode.gameObject);
		loadListener.ClearAll ();
		loadListener.parameter = link.loadNode.gameObject;
		loadListener.onClick = link.Load;

		UIEventListener closeListener = UIEventListener.Get (go.GetUINode ("Close").gameObject);
		closeListener.ClearAll ();
		closeListener.parameter = go.GetUINode ("Close").gameObject;
		closeListener.onClick = link.Close;

		link.Sync ();


		return link;
	}

	protected void Save(GameObject obj)
	{
		actions.Emit<GameObject> (Event_SaveParty_Save,obj);
	}
	
	protected void Load(GameObject obj)
	{
		actions.Emit<GameObject>(Event_SaveParty_Load,obj);
	}
	
	protected void Close(GameObject obj)
	{
		actions.Emit<GameObject>(Event_SaveParty_Close,obj);
	}

	/// <summary>
	/// Clears the old highlight first. A null link disables both buttons, and an owned slot (index
	/// below nProfile) becomes the selection. An index at or past nProfile disables the buttons and
	/// calls buyDeck with null; for example, with 3 owned profiles, index 3 takes the buy path.
	/// </summary>
	public void SetOptionItemsState(DeckOptionItemDataLink link,UIEventListener.VoidDelegate buyDeck)
	{

		if (selectedOption != null) {
			selectedOption.ShowHighLight(false);
		}

		if (link == null) {
			SetButtonState(false);
			return;
		}
		
		if (link.GetIndex () < DeckProxy.GetInstance ().deckProfile.nProfile) {
			this.selectedOption = link;
			selectedOption.ShowHighLight(true);
			SetButtonState(true);
		} else {
			SetButtonState(false);

			if (buyDeck != null) {
				buyDeck (null);
			}
		}
	}

	/// <summary>
	/// Load depends on show alone, while Save also needs a selection and a deck that is not saved.
	/// For example, show set to true with IsDeckSaved true gives Load the hover sprite and Save the
	/// disabled sprite.
	/// </summary>
	void SetButtonState(bool show)
	{
		loadNode.click = show;
		bool showSave;

		if (selectedOption != null) {
			showSave = !DeckProxy.GetInstance().IsDeckSaved();
		} else {
			showSave = false;
		}
		saveNode.click = show && showSave;
		if (show) {
			loadNode.sprite = loadNode.hoverSprite;

			if(showSave)
			{
				saveNode.sprite = saveNode.hoverSprite;
			}
			else{
				saveNode.sprite =saveNode.disabledSprite;
			}
		} else {
			loadNode.sprite = loadNode.disabledSprite;
			saveNode.sprite = saveNode.disabledSprite;
		}
	}
}
