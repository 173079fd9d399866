/*
 * Picks the server URL and transport before login. Debug builds show a screen with seven URL
 * buttons, WWW and socket toggles and a string-test check box. Choosing a URL sets the static
 * mServerPath and the label, and OK moves on only once a path has been chosen. Other builds take
 * the last list entry and move on at once. GotoLogin creates the network with that path and
 * transport, then switches to the "login" state.
 */
using System.Collections.Generic;				

using ZENLANIX.Net;
using ZENLANIX.State;
using ZENLANIX.UI;
using FC.DS;

using UnityEngine;


public class GameStateSelectServer : GameState {
	
	public const string StateName = "selectserver";

	/// <summary>
	/// The order matches the buttons: select_urlN sets entry N-1.
	/// </summary>
	string[] mServerList;

	bool mUseWWW;

	/// <summary>
	/// The path is static, so the choice survives re-entering the state and can be read through
	/// serverPath.
	/// </summary>
	static string mServerPath = string.Empty;
	/// <summary>
	/// Set from the check box when OK is pressed.
	/// </summary>
	public static bool stringTest = false;

	public GameStateSelectServer()
    {
        mServerList = new string[]{
		                          "http://10.80.131.40/cardserver/public",
		                          "http://dev.game-asia.example/cardserver/public/",
		                          "http://beta.game.example/public/",
		                          "http://dev.game-asia.example/cardserver/public/",
		                          "http://alpha.game-asia.example/cardserver/public/",
		                          "http://stage.game.example/public/",
		                          "http://game.example/public/"};

		serverDic = new Dictionary<string, string> {{"key","value"}};
	}

	public override string id
	{
		get
		{
			return StateName;
	    }
	}

	public static string serverPath{
		get{
			return mServerPath;
		}
	}

    protected override void OnEnter(object data = null)
    {
		// The transport default comes from the build flag "WWW"; in debug builds the toggle
		// buttons can override it.
		mUseWWW = ValnoVia.SSBuild.GetBool ("WWW");

		if (ValnoVia.SSBuild.isDebug) {
			var screen = CreateScreen(id);
						
			var node = screen.GetUINode("select_ok");
			var listener = UIEventListener.Get(node.gameObject);	
			listener.onClick = OnSelectClick;
		
			node = screen.GetUINode("select_url1");
			listener = UIEventListener.Get(node.gameObject);
			listener.onClick = OnSelectPath1;
			node = screen.GetUINode("select_url2");
			listener = UIEventListener.Get(node.gameObject);
			listener.onClick = OnSelectPath2;

			node = screen.GetUINode("select_url3");
			listener = UIEventListener.Get(node.gameObject);
			listener.onClick = OnSelectPath3;

			node = screen.GetUINode("select_url4");
			listener = UIEventListener.Get(node.gameObject);
			listener.onClick = OnSelectPath4;
			UICheckButton checkB1 = node as UICheckButton;
			// select_url4 starts checked and the label shows entry 3 to match. mServerPath stays
			// empty until a URL button is clicked, so OK does nothing until then.
			checkB1.Checked = true;

			node = screen.GetUINode("select_url5");
			listener = UIEventListener.Get(node.gameObject);
			listener.onClick = OnSelectPath5;

			node = screen.GetUINode("select_url6");
			listener = UIEventListener.Get(node.gameObject);
			listener.onClick = OnSelectPath6;

			node = screen.GetUINode("select_url7");
			listener = UIEventListener.Get(node.gameObject);
			listener.onClick = OnSelectPath7;

			node = screen.GetUINode("use_www");
			listener = UIEventListener.Get(node.gameObject);
			listener.onClick = OnClickWWW;
			
			node = screen.GetUINode("use_socket");
			listener = UIEventListener.Get(node.gameObject);
			listener.onClick = OnClickSocket;

			mCurrentSelect = screen.GetUINode("select_currentPath") as UILabel;
			mCurrentSelect.text = mServerList[3];

			mCheckBox = screen.GetUINode("stringTest") as UICheckBox;

			PushScreen(screen, 10);
		}
		else {
			// Release builds use the last entry in the list.
			mServerPath = mServerList[mServerList.Length - 1];
		}
		
		if (!ValnoVia.SSBuild.isDebug) {
			GotoLogin();
		}
    }

	void GotoLogin()
	{
		Facade.Instance.CreateNet(mServerPath, mUseWWW);
		GotoState("login",null,false);
	}

    protected override void OnLeave()
    {
		if (ValnoVia.SSBuild.isDebug) {
			// Only debug builds pushed a screen, so only they pop layer 10.
			PopScreen(10);
		}
    }

    protected override void OnPaused()
    {
    }

    protected override void OnContinued(string prevID)
    {
    }

	UILabel mCurrentSelect;

	UICheckBox mCheckBox;
	void OnSelectClick(GameObject go)
	{
		// An empty path means no URL button has been clicked yet.
		if(!string.IsNullOrEmpty(mServerPath))
		{
			stringTest = mCheckBox.isChecked;
			GotoLogin();
		}
	}
	
	Dictionary<string,string> serverDic;
	/// <summary>
	/// This only updates the label; each caller sets mServerPath itself.
	/// </summary>
	void SetCurrent(int pos){
		mCurrentSelect.text = mServerList[pos];
	}

	void OnSelectPath1(GameObject go)
	{
		mServerPath = mServerList[0];
		SetCurrent(0);
	}

	void OnSelectPath2(GameObject go)
	{
		mServerPath = mServerList[1];
		SetCurrent(1);
	}

	void OnSelectPath3(GameObject go)
	{
		mServerPath = mServerList[2];
		SetCurrent(2);
	}

	void OnSelectPath4(GameObject go)
	{
		mServerPath = mServerList[3];
		SetCurrent(3);
	}

	void OnSelectPath5(GameObject go)
	{
		mServerPath = mServerList[4];
		SetCurrent(4);
	}

	void OnSelectPath6(GameObject go)
	{
		mServerPath = mServerList[5];
		SetCurrent(5);
	}

	void OnSelectPath7(GameObject go)
	{
		mServerPath = mServerList[6];
		SetCurrent(6);
	}

	void OnClickWWW(GameObject go)
	{
		mUseWWW = true;
	}
	
	void OnClickSocket(GameObject go)
	{
		mUseWWW = false;
	}
}
