/*
 * Screen for logging into a PrivetorID account or showing the one already bound. OnEnter builds
 * the screen and a clickable mask, wires close, sign up and login, and localizes the labels. When
 * KID.isBindPrivetorId is set, it hides the input panels and buttons and shows the bound address
 * instead. Login sends a loginPrivetor request, and the reply records the token, naid and address
 * in KID and prompts a game restart.
 */
using UnityEngine;
using ZENLANIX.UI;
using ZENLANIX.State;
using ZENLANIX.Net;
using ZENLANIX;
using ValnoVia.Core;
using Newtonsoft.Json.Linq;

class GameStatePrivetorID : GameState
{
	public const string StateName = "PrivetorID";
	private UILabel useNameLabel = null;
	private UILabel passWdLabel = null;
	private UIInput useNameInput = null;
	private UIInput passwdInput = null;

	public override string id { get { return GameStatePrivetorID.StateName;}}	
	public override bool HidePrevious {get{return false;}}
	
	protected override void OnEnter(object data)
	{
		UIScreen screenPrivetorID = CreateScreen(GameStatePrivetorID.StateName);
		    
		//close button callback
		UINode btnClose = screenPrivetorID.GetUINode("ID_Close");
		UIEventListener.Get(btnClose.gameObject).onClick = OnClose;
		
		//SignUp button callback
		UINode btnSignUP = screenPrivetorID.GetUINode("SignUp");
		UIEventListener itemListenerSignUp = UIEventListener.Get(btnSignUP.gameObject);
		itemListenerSignUp.onClick = OnClickSignUp;
		
		//Login button callback
		UINode btnLogin = screenPrivetorID.GetUINode("Login");
		UIEventListener itemListenerLogin = UIEventListener.Get(btnLogin.gameObject);
		itemListenerLogin.onClick = OnClickLogin;

		UINode tipMailUserNode = screenPrivetorID.GetUINode("UseNamePanel");
		this.useNameLabel = screenPrivetorID.GetUINode("UserName") as UILabel;
		// The label starts as a gray hint, and OnClickLogin later reads this same label's text as
		// the email.
		this.useNameLabel.text = StringUtil.GetString("kid.usernametip");
		this.useNameLabel.color = useNameLabel.setting.GetColor("gray");
		
		this.passWdLabel = screenPrivetorID.GetUINode("Password") as UILabel;
		this.passWdLabel.text = StringUtil.GetString("common.password");
		
		UINode userNamePanelBg = screenPrivetorID.GetUINode ("UserNamePanelBg");
		UINode passwdPanelBg = screenPrivetorID.GetUINode ("PasswdPanel");
		
		UINode useNameLabelU = screenPrivetorID.GetUINode ("UseNamePanel");
		// The input components sit on the panel nodes and may be absent, which the bound branch
		// checks before disabling them.
		this.useNameInput = useNameLabelU.GetComponent<UIInput>();
		UINode passwdLabelU = screenPrivetorID.GetUINode ("PasswdPanel");
		this.passwdInput = passwdLabelU.GetComponent<UIInput> ();
		
		UIScreen screenMask = CreateScreen("ScreenMask");
		screenMask.click = true;
		
		this.fixHardCodeStr(screenPrivetorID, "kabamid_label", "setting.kabamid");
		this.fixHardCodeStr(screenPrivetorID, "signup_label", "setting.signup");
		this.fixHardCodeStr(screenPrivetorID, "login_label", "setting.login");
		
		PushScreen(screenMask, UINode.Group.any);
		PushScreen(screenPrivetorID, UINode.Group.any);

		// A bound account gets a read-only view: the inputs are off, and the address is shown in
		// the general color instead of gray.
		if( KID.isBindPrivetorId )
		{
			userNamePanelBg.gameObject.SetActive(false);
			passwdPanelBg.gameObject.SetActive(false);
			btnSignUP.gameObject.SetActive(false);
			btnLogin.gameObject.SetActive(false);

			this.useNameLabel.text = KID.privetor_mail;
			this.useNameLabel.color = useNameLabel.setting.GetColor("general");

			tipMailUserNode.click = false;//can't go into edit mode any longer.
			if(this.useNameInput != null)
				this.useNameInput.enabled = false;
			if(this.passwdInput != null)
				this.passwdInput.enabled = false;
		}
	}

	private void fixHardCodeStr(UINode root, string nodePath, string keyStr)
	{
		// Replaces a label's text with the localized string for keyStr; the node at nodePath must
		// be a UILabel.
		UILabel label = root.GetUINode (nodePath) as UILabel;
		string strFix = StringUtil.GetString (keyStr);
		label.SetData (strFix);
	}
	
	protected override void OnLeave()
	{
		// Clears the any group, where OnEnter pushed both the mask and this screen.
		ClearScreenGroup(UINode.Group.any);
	}

	public override bool OnNetEvent(string id, JToken data) 
	{
		switch (id)
		{
		case "loginPrivetor":

			// temp_login_kmail was set when the request was sent, so the address recorded is the
			// one used for this login.
			KID.isBindPrivetorId = true;
			KID.access_token = data.Value<string>("access_token");
			KID.naid = data.Value<string>("naid");
			KID.privetor_mail = KID.temp_login_kmail;
			string strSucess = StringUtil.GetString("game.restart.PrivetorIdLoginOK");
			AppMgr.ShowRestartGame(string.Empty, strSucess);

			return true;
		}
		return false;
	}
	
	private void OnClose(GameObject obj)
	{
		PopState();
	}
	
	private void OnClickSignUp(GameObject obj)
	{
		SoundHelper.PlaySFX("UI/Button/Tap");
		GotoState(GameStatePrivetorIDSignUp.StateName);
	}
	
	private void OnClickLogin(GameObject obj)
	{
		SoundHelper.PlaySFX("UI/Button/Tap");

		// The email comes from useNameLabel.text, not from useNameInput, so it is whatever that
		// label shows at the time of the click.
		string name = useNameLabel.text;
		string passwd = passwdInput.value;
		
		// Device info is serialized to one JSON string and sent as a single field.
		string mobileInfo =  JSON.SerializeObject(KPlatform.getDeviceInfo());
		
		//send login request
		Request request = GetRequest("loginPrivetor");
		request.AddData("email", name );
		request.AddData("password", passwd);
		request.AddData("mobileInfo", mobileInfo);
		
		// Stored before sending so that the loginPrivetor reply can record which address logged
		// in.
		KID.temp_login_kmail = name;
		SendRequest(request);
	}
}
