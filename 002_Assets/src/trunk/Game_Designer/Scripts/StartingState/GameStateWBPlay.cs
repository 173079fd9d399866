/*
 * Shows an overlay state without hiding the previous one. A click-catching mask and then the
 * screen are pushed into screen group 17, and the reward list is linked to the wbReward value of
 * the globalinfo store. Join and Sign switch to WBPlayJoinSign, passing "join" or "sign" as its
 * entry data. OnLeave clears group 17, which removes both the mask and the screen in one call.
 */
using ZENLANIX;
using ZENLANIX.State;
using FC.DS;
using ZENLANIX.UI;

using UnityEngine;

internal class GameStateWBPlay : GameState {
	public const string StateName = "WBPlay";
	
	public override string id {
		get {
			return StateName;
		}
	}

    public override bool HidePrevious
    {
        get
        {
            return false;
        }
    }

	protected override void OnEnter(object data) 
	{
		UIScreen screen = CreateScreen(StateName);
		UINode join = screen.GetUINode ("ID_Button_Join");
		UIEventListener.Get(join.gameObject).onClick = OnJoin;
		
		UINode sign = screen.GetUINode ("ID_Button_Sign");
		UIEventListener.Get(sign.gameObject).onClick = OnSign;

		UINode close = screen.GetUINode ("ID_Close");
		UIEventListener.Get(close.gameObject).onClick = OnClose;

		// Logs the full globalinfo store content before the reward list reads from it.
		ZENLANIX.Debug.Log (GameState.GetDataStore ("globalinfo").GetValue (string.Empty).ToString ());

		UINode rewards = screen.GetUINode ("ID_Rewards");
		CommonItemListDataLink.Link (rewards, "globalinfo", "wbReward", false);

		UIScreen mask = CreateScreen ("ScreenMask");
		mask.click = true;
		PushScreen (mask,17);
		PushScreen (screen,17);
	}
	
	protected override void OnLeave()
	{
		ClearScreenGroup(17);
	}

	void OnJoin(GameObject obj)
	{
		GameState.GotoState(GameStateWBPlayJoinSign.StateName, "join");
	}

	void OnSign(GameObject obj)
	{
		GameState.GotoState(GameStateWBPlayJoinSign.StateName, "sign");
	}

	void OnClose(GameObject obj)
	{
		PopState ();
	}

}
