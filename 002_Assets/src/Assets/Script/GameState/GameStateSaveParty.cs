/*
 * Runs the save-slot screen for party decks. It publishes a SavePartyData view of DeckProxy's deck
 * profile, binds it through SavePartyDataLink, and turns that link's events into profile updates,
 * loads, renames and slot purchases. Choosing a slot that is not owned yet opens a purchase
 * dialog, and the response to its request arrives in OnNetEvent and refreshes the list. The menu
 * state is disabled when this state is entered.
 */
using System.Collections.Generic;
using UnityEngine;
using ZENLANIX.State;
using FC.DS;
using ZENLANIX.UI;
using ZENLANIX.Net;
using Newtonsoft.Json.Linq;

public class GameStateSaveParty : GameStateBaseParty
{
	public const string StateName = "SaveParty";
	
	public const string DataStore_SaveParty = "DataStore_SaveParty";

	SavePartyData savePartyData;
	SavePartyDataLink savePartyDataLink;

	public override string id {
		get {
			return StateName;
		}
	}
	
	public override void Initialize()
	{
	}
	
	public override void Dispose ()
	{
		base.Dispose ();
	}
	
	void RegisterDataStore()
	{
		this.CreateDataStoreClass<SavePartyData> (DataStore_SaveParty);
	}
	
	void UnRegisterDataStore()
	{
		DeleteDataStore (DataStore_SaveParty);
	}
	
	void InitDataStore()
	{
		savePartyData = new SavePartyData ();
		GameState.GetDataStore (DataStore_SaveParty).SetValue (string.Empty, savePartyData);
	}

	protected override void OnShow ()
	{
		base.OnShow ();
	}
	
	protected override void OnEnter (object data)
	{
		RegisterDataStore ();
		InitDataStore ();
		party = CreateScreen (id);
		InitScreen (party);
		PushScreen (party);
		GameState.DisableState ("menu");
	}
	
	void InitScreen(UIScreen screen)
	{
		savePartyDataLink = SavePartyDataLink.Link (screen, DataStore_SaveParty,string.Empty);
		savePartyDataLink.actions.On<GameObject>("Event_SaveParty_Close", Close);
		savePartyDataLink.actions.On<GameObject>("Event_SaveParty_Save", Save);
		savePartyDataLink.actions.On<GameObject>("Event_SaveParty_Load", Load);
		savePartyDataLink.actions.On<DeckOptionItemDataLink>("Event_EditDeckOptionItemName", EditDeckName);
		savePartyDataLink.actions.On<string,int>("Event_EditDeckOptionItemSubmitName", SubmitDeckName);
		savePartyDataLink.actions.On<GameObject> ("Event_OnClickDeckOptionItem", SelectDeck);

		// Starts with no selection, which leaves Load and Save disabled until a slot is chosen.
		savePartyDataLink.SetOptionItemsState (null, ShowBuyPanel);

	}
	
	protected override void OnLeave ()
	{
		UnRegisterDataStore ();
		ClearScreens ();
	}
	
	/// <summary>
	/// The slot purchase response reloads the deck profile and republishes the same SavePartyData,
	/// whose options getter reads DeckProxy directly. A setDeck response is handled by
	/// DoSaveDeckCallBack, and any other id returns false.
	/// </summary>
	public override bool OnNetEvent (string id, JToken data)
	{		
		switch (id)
		{
		case "addNewDeckArchivesSlots":
			DeckProxy.GetInstance().InitDeckProfile();
			GameState.GetDataStore (DataStore_SaveParty).SetValue (string.Empty,savePartyData);
			return true;
		case "setDeck":
			return DoSaveDeckCallBack();
		default:
			return false;
		}
	}
	
	void Close(GameObject obj)
	{
		SaveDeck (GoToParty);
	}
	
	/// <summary>
	/// Needs a selected slot. It writes the current deck into that slot's profile, then saves and
	/// goes back to the party screen.
	/// </summary>
	void Save(GameObject obj)
	{
		if (savePartyDataLink.selectedOption == null) {
			return;
		}

		DeckProxy.GetInstance ().UpdateProfile (savePartyDataLink.selectedOption.GetIndex ());
		SaveDeck (GoToParty);
	}
	
	/// <summary>
	/// Loading switches DeckProxy to the chosen profile and goes straight to the party screen,
	/// without calling SaveDeck.
	/// </summary>
	void Load(GameObject obj)
	{
		if (savePartyDataLink.selectedOption == null) {
			return;
		}

		DeckProxy.GetInstance().UseProfile(savePartyDataLink.selectedOption.GetIndex());
		GameState.GotoState(GameStateParty.StateName,new PartyParam(false));
	}
	
	void SelectDeck(GameObject obj)
	{
		DeckOptionItemDataLink dataLink = obj.GetComponent<DeckOptionItemDataLink> ();
		savePartyDataLink.SetOptionItemsState (dataLink, ShowBuyPanel);
	}
	
	void EditDeckName(DeckOptionItemDataLink dataLink)
	{
		if (dataLink != null) {
			dataLink.OnEditName();
		}
	}

	void SubmitDeckName (string text,int index)
	{
		// Returns without change when the index is greater than the option count or the owned
		// profile count. Otherwise it renames the option in place and republishes the store so the
		// bound list shows the new name.
		if (index > savePartyData.options.Count || index > DeckProxy.GetInstance ().deckProfile.nProfile) {
			return;
		}
		DeckProfileOption option = savePartyData.options [index];
		option.name = text;
		GameState.GetDataStore (DataStore_SaveParty).SetValue (string.Empty,savePartyData);
	}
	
	static Dictionary<string,int> dicPrice = new Dictionary<string, int> ();
	
	void ShowBuyPanel(GameObject obj)
	{
		string tip = StringUtil.GetString ("common.add.info");
		// On confirmation, sends a request for a new slot for the current party type, and
		// OnNetEvent handles the answer.
		ConfirmDialogeData data = new ConfirmDialogeData(tip, "Tip", ConfirmDialogeData.ButtonFlag.Both, (bool yes) => {
			if (yes) {
				var request =  GameState.GetRequest ("addNewDeckArchivesSlots");
				request.AddData("partyType",(int)DeckProxy.GetInstance().GetCurPartyType());
				GameState.SendRequest (request);

				ZENLANIX.Debug.Log ("yes ");
			} else {
				ZENLANIX.Debug.Log ("no ");
			}
		});
		GameState.PushState ("confirmDialoge", data);
		
	}
}
