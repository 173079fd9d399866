/*
 * Shared base state for party screens that manages deck saving and a few screen transitions.
 * `SaveDeck` asks `DeckProxy` to save the current deck and acts on the result. If nothing changed,
 * the callback runs at once. On success, the "setDeck" request is sent, or first-time-experience
 * messages are emitted when that mode is offline. Cost or general errors play an error sound and
 * show a dialog. A "setDeck" reply reaches `OnNetEvent`, which refreshes the deck item list and
 * then runs the stored callback only while the party screen is active.
 */
using ZENLANIX.Net;
using ZENLANIX.State;
using ZENLANIX.UI;
using Newtonsoft.Json.Linq;

using UnityEngine;

public class GameStateBaseParty : GameState {

	#region Party
	public class PartyParam
	{
        public bool resetData = true;
		/// <summary>
		/// This initializer runs before any constructor body, so constructors without a type
		/// argument take the proxy's current party type at construction time.
		/// </summary>
		public DeckProxy.PartyType curPartyType = DeckProxy.GetInstance().GetCurPartyType();
		public PartyParam(bool reset, DeckProxy.PartyType type)
		{
            resetData = reset;
			curPartyType = type;
		}

		public PartyParam()
		{
		}

		public PartyParam(bool reset)
		{
			resetData = reset;
		}
		public PartyParam(DeckProxy.PartyType type)
		{
			curPartyType = type;
		}
	}
	#endregion

	
	#region Member
	protected UIScreen party;
	#endregion

	

#region BaseState
	public GameStateBaseParty() {}
	
	public override string id {
		get {
			return string.Empty;
		}
	}
	
	public override void Initialize() {
		
	}

#region DataStore
	protected void RegisterDataStore()
	{
	}

	protected void UnRegisterDataStore()
	{
	}

	protected void InitDataStore()
	{
	}

#endregion
	#region InitDataBase
	protected void InitScreen(UIScreen screen)
	{
	}
	#endregion
	protected override void OnEnter(object data)
	{
	}
	
	protected override void OnShow()
	{
		ActiveState("Background", "Art/Common/background/common_bg");
		DisableState("ChatDialoge");
	}
	
	protected override void OnPaused()
	{
		DisableState("menu");
	}
	#endregion
	#region SaveDeck
	public delegate void SaveDeckCallBack();

	protected SaveDeckCallBack saveDeckCallBack;

	public override bool OnNetEvent (string id, JToken data)
	{
		switch (id) {
		case "setDeck":
			DeckProxy.GetInstance().GetDeckTableData().UpdateItemList();
			return DoSaveDeckCallBack();
		default:
			break;
		}
		
		return false;
	}

	protected bool DoSaveDeckCallBack()
	{
		if (party != null && party.gameObject.activeInHierarchy) {
			// The callback runs only when the party screen exists and is active in the hierarchy.
			// The return value tells `OnNetEvent` whether the event was handled.
			saveDeckCallBack();
			return true;
		} 

		return false;
	}
	public void SaveDeck(SaveDeckCallBack callBack)
	{
		Request req = GetRequest("setDeck");
		// The callback is stored before saving, because the "setDeck" reply later calls it through
		// `OnNetEvent`.
		saveDeckCallBack = callBack;

		DeckProxy.SaveDeckInfo ret = DeckProxy.GetInstance().SaveCurDeck(req);
		switch (ret) {
			case DeckProxy.SaveDeckInfo.NothingChange:
				saveDeckCallBack();
				break;
			case DeckProxy.SaveDeckInfo.Suc:{
				// In offline first-time-experience mode no request is sent, and this method
				// doesn't run the callback itself.
				if (GameStateFTE.IsOfflineFte) {
					GameStateFTE.EmitFTEMsgs(1, 210);
				} else {
					SendRequest(req, null);
				}
				
			}
			break;
			// When cost is exceeded or an error occurs, the callback is not run. The player only
			// gets the error sound and an OK dialog.
			case DeckProxy.SaveDeckInfo.CostLess:{
                SoundHelper.PlaySFX("UI/Error", 1);
				string tip = StringUtil.GetString("deck.saveTip.exceed");
				ConfirmDialogeData data = new ConfirmDialogeData(
					tip,
					"Tip",
					ConfirmDialogeData.ButtonFlag.OK
					);
				PushState("confirmDialoge", data);
				}
			break;
			case DeckProxy.SaveDeckInfo.Error:{
                SoundHelper.PlaySFX("UI/Error", 1);
				string tip = StringUtil.GetString("error.10015");
				ConfirmDialogeData data = new ConfirmDialogeData(
					tip,
					string.Empty,
					ConfirmDialogeData.ButtonFlag.OK
					);
				PushState("confirmDialoge", data);
				}
			break;
			default:
			break;
		}
	}

#endregion
	#region Jump
	protected void GotoChrome()
	{
		// Deck data is reinitialized for the quest party before leaving for the "chrome" state.
		DeckProxy.GetInstance().InitData(DeckProxy.PartyType.QUEST);
		GotoState("chrome", null, true);
	}

	protected void GoToParty()
	{
		GotoState("MainParty", null, false);
	}
	#endregion
}
