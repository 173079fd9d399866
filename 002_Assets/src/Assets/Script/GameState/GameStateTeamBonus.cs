/*
 * Shows one team combo bonus as an overlay, without hiding the previous state. OnEnter needs a
 * ComboItemVO, and without one it creates no store or screen. RegisterDataStore creates and fills
 * the store, so comboVO must be set before it runs. ResetData republishes a different combo while
 * the screen is open. Closing pops the state, and OnLeave then deletes the store and pops the
 * screen.
 */
using UnityEngine;
using ZENLANIX.State;
using ZENLANIX.UI;
using FC.DS;
using ZENLANIX.Net;

public class GameStateTeamBonus : GameState
{
	public const string StateName = "TeamBonus";
	
	public const string DataStore_TeamBonus = "DataStore_TeamBonus";

	ComboItemVO comboVO;

	public override string id {
		get {
			return StateName;
		}
	}
	
	public override void Initialize()
	{
	}
	
	public override bool HidePrevious 
	{
		get {
			return false;
		}
	}
	
	void RegisterDataStore()
	{
		CreateDataStoreClass<ComboItemVO> (DataStore_TeamBonus);
		GameState.GetDataStore (DataStore_TeamBonus).SetValue(string.Empty,comboVO);
	}
	
	void UnRegisterDataStore()
	{
		DeleteDataStore (DataStore_TeamBonus);	
	}
	
	protected override void OnEnter (object data)
	{
	
		if (data == null) {
			return;
		}

		// Data of another type leaves the combo held from an earlier entry in place, and entry
		// stops only if that combo is also null.
		if (data is ComboItemVO) {
			comboVO = data as ComboItemVO;
		}

		if (comboVO == null) {
			return;
		}

		RegisterDataStore ();
		
		UIScreen screen = CreateScreen(id);
		TeamBonusDataLink link = TeamBonusDataLink.Link (screen, DataStore_TeamBonus, string.Empty);

		UINode closeNode = screen.GetUINode ("close");
		UIEventListener listener = UIEventListener.Get (closeNode.gameObject);
		listener.onClick = Close;

		GameState.DisableState("menu");
		PushScreen(screen);
	}
	
	void Close(GameObject obj)
	{
		PopState();	
	}
	
	protected override void OnLeave ()
	{
		UnRegisterDataStore ();
		PopScreen ();
	}
	
	protected override void OnPaused ()
	{
	}

	public void ResetData(ComboItemVO data)
	{
		comboVO = data;
		GameState.GetDataStore (DataStore_TeamBonus).SetValue(string.Empty,comboVO);
	}
}
