/*
 * Sign-up state for creating a PrivetorID account. OnEnter localizes all labels and tips, finds
 * the three UIInput fields, disables the menu state, and pushes a mask and then the screen in the
 * screen group; OnLeave removes both. Create checks the inputs in order and either shows the first
 * failing tip or sends a signupPrivetor request. The reply binds the account in KID and prompts a
 * restart, as login does.
 */
using UnityEngine;
using ZENLANIX.UI;
using ZENLANIX.State;
using ZENLANIX.Net;
using ZENLANIX;
using ValnoVia.Core;
using Newtonsoft.Json.Linq;
using System;

class GameStatePrivetorIDSignUp : GameState
{
	public const string StateName = "PrivetorIDSignUp";

	private UILabel email = null;
	private UILabel passwd = null;
	private UILabel confirmPsd = null;
	
	private UIInput emailInput = null;
	private UIInput passwdInput = null;
	private UIInput confirmPsdInput = null;

	private UILabel tipPws = null;
	private UILabel tipConfirmPsd = null;
	private UILabel tipServerReply = null;
	private UILabel tipMail = null;

	private UIScreen backMaskScreen = null;

	public override string id {get { return StateName;}}	
	public override bool HidePrevious {get{return false;}}

	public override void Initialize (){}
	
	public override void Dispose(){
		base.Dispose ();
	}

	protected override void OnContinued (string prevID)
	{ 
		// Disables the menu again whenever this state resumes, as OnEnter does on entry.
		this.SetMenuAndBackground();
	}

	protected override void OnEnter(object data)
	{
		UIScreen screenPrivetorIDSignUp = CreateScreen(GameStatePrivetorIDSignUp.StateName);
		
		// These labels only get the type-here hint, and the submitted values are read from the
		// UIInput fields found further down.
		this.email = screenPrivetorIDSignUp.GetUINode("EmailValue") as UILabel;
		this.passwd = screenPrivetorIDSignUp.GetUINode("PasswordValue") as UILabel;
		this.confirmPsd = screenPrivetorIDSignUp.GetUINode("ConfirmValue") as UILabel;

		this.email.text = StringUtil.GetString("setting.typeHere");
		this.passwd.text = StringUtil.GetString("setting.typeHere");
		this.confirmPsd.text = StringUtil.GetString("setting.typeHere");

		this.tipPws = screenPrivetorIDSignUp.GetUINode("TipPasswd")as UILabel;
		UILabel label = (UILabel)this.tipPws;
		string tipWord = "";
		tipWord = StringUtil.GetString("setting.tip.passwd");
		label.SetData(tipWord);

		this.tipServerReply = screenPrivetorIDSignUp.GetUINode("TipServerReply")as UILabel;
		label = (UILabel)this.tipServerReply;
		// The server-reply tip is preset to the invalid-email message.
		tipWord = StringUtil.GetString("error.signup.email.invaild");
		label.SetData(tipWord);

		this.tipConfirmPsd = screenPrivetorIDSignUp.GetUINode("TipPasswdConfirm")as UILabel;
		label = (UILabel)this.tipConfirmPsd;
		tipWord = StringUtil.GetString("setting.tip.passwdNotMatch");
		label.SetData(tipWord);

		this.tipMail = screenPrivetorIDSignUp.GetUINode("TipEmail")as UILabel;
		label = (UILabel)this.tipMail;
		tipWord = StringUtil.GetString("setting.tip.emailEmpty");
		label.SetData(tipWord);

		UILabel emailTitle = screenPrivetorIDSignUp.GetUINode("EmailValueLabel")as UILabel;
		label = (UILabel)emailTitle;
		tipWord = StringUtil.GetString("setting.email");
		label.SetData(tipWord);

		UILabel userMailTitle = screenPrivetorIDSignUp.GetUINode("PasswordValueLabel")as UILabel;
		label = (UILabel)userMailTitle;
		tipWord = StringUtil.GetString("setting.passwd");
		label.SetData(tipWord);

		UILabel passwordTitle = screenPrivetorIDSignUp.GetUINode("ConfirmValueLabel")as UILabel;
		label = (UILabel)passwordTitle;
		tipWord = StringUtil.GetString("common.confirmpassword");
		label.SetData(tipWord);

		UILabel pwdLength = screenPrivetorIDSignUp.GetUINode("TipPwdLength")as UILabel;
		label = (UILabel)pwdLength;
		// TipPwdLength shows the same password tip text as TipPasswd.
		tipWord = StringUtil.GetString("setting.tip.passwd");
		label.SetData(tipWord);

		UILabel createTitle = screenPrivetorIDSignUp.GetUINode("CreateLabel")as UILabel;
		label = (UILabel)createTitle;
		tipWord = StringUtil.GetString("common.create");
		label.SetData(tipWord);

		UINode btnClose = screenPrivetorIDSignUp.GetUINode("CloseBtn");
		UIEventListener itemListenerSignUp = UIEventListener.Get(btnClose.gameObject);
		itemListenerSignUp.onClick = OnClickCloseBtn;

		UINode btnCreate = screenPrivetorIDSignUp.GetUINode("Create");
		UIEventListener itemListenerCreate = UIEventListener.Get(btnCreate.gameObject);
		itemListenerCreate.onClick = OnClickCreate;
		
		string tipWorkd = StringUtil.GetString("setting.typeHere");
		UINode tipMailUserNode = screenPrivetorIDSignUp.GetUINode ("EmailPanelBg");
		this.emailInput = tipMailUserNode.GetComponent<UIInput>();
		// The same type-here hint serves as the defaultText of all three inputs.
		this.emailInput.defaultText = tipWorkd;

		UINode tipPasswdNode = screenPrivetorIDSignUp.GetUINode ("PasswordPanelBg");
		this.passwdInput = tipPasswdNode.GetComponent<UIInput>();
		this.passwdInput.defaultText = tipWorkd;

		UINode tipPwdConfirmNode = screenPrivetorIDSignUp.GetUINode ("ConfirmPanelBg");
		this.confirmPsdInput = tipPwdConfirmNode.GetComponent<UIInput>();
		this.confirmPsdInput.defaultText = tipWorkd;

	    this.SetMenuAndBackground();

		//set background mask screen
		ShowMask(true);

		// ShowMask has already pushed the mask before this screen, and both sit in the screen
		// group.
		PushScreen(screenPrivetorIDSignUp, UINode.Group.screen);
	}
	
	protected override void OnLeave()
	{
		// Removes the mask by its screen name, then pops this screen from the same group.
		ShowMask(false);
		PopScreen(UINode.Group.screen);
	}

	private void SetMenuAndBackground()
	{
		// Called both on enter and on continue, so the menu is disabled whenever this state
		// becomes current.
		GameState.DisableState("menu");
	}

	public override bool OnNetEvent(string id, JToken data) 
	{
		switch (id)
		{
		case "signupPrivetor":

			string strSucess = StringUtil.GetString("game.restart.PrivetorIdRegOK");
			// These are the same KID updates as a loginPrivetor reply, with the address taken from
			// temp_login_kmail set in SendSignUpRequest.
			KID.isBindPrivetorId = true;
			KID.access_token = data.Value<string>("access_token");
			KID.naid = data.Value<string>("naid");
			KID.privetor_mail = KID.temp_login_kmail;
			
			AppMgr.ShowRestartGame(string.Empty, strSucess);
						
			return true;
		}
		return false;
	}
	
	private void ShowMask(bool show)
	{
		if(show)
		{
			// A reference is kept, but removal in the else branch goes by the screen name.
			backMaskScreen = CreateScreen("ScreenMask");
			PushScreen(backMaskScreen, UINode.Group.screen);
		}
		else
		{
			RemoveScreen("ScreenMask", UINode.Group.screen);
		}
	}

	private void ClearTips()
	{
		// Hides all four tips, so each press of Create shows at most one.
		tipConfirmPsd.gameObject.SetActive (false);
		tipMail.gameObject.SetActive (false);
		tipPws.gameObject.SetActive (false);
		tipServerReply.gameObject.SetActive (false);
	}

	private void OnClickCloseBtn(GameObject obj)
	{
		PopState();
	}

	private void OnClickCreate(GameObject obj)
	{
		SoundHelper.PlaySFX("UI/Button/Tap");
		ClearTips ();

		// Checks stop at the first failure: an empty email, then a password shorter than 7
		// characters (6 fails, 7 passes), then a mismatch. The email is checked only for
		// emptiness.
		if(emailInput.value.Length < 1)  {
			tipMail.gameObject.SetActive (true);
			return;
		}
		if( passwdInput.value.Length < 7) {
			tipPws.gameObject.SetActive(true);
			return;
		}
		// string.Equals compares ordinally, so the confirmation must match exactly, including
		// case.
		if(!passwdInput.value.Equals(confirmPsdInput.value)) {
			tipConfirmPsd.gameObject.SetActive(true);
			return;
		}

		SendSignUpRequest ();
	}

	private void SendSignUpRequest()
	{
		//get user input value 
		string name = emailInput.value;
		string passwd = passwdInput.value;
		
		string mobileInfo =  JSON.SerializeObject(KPlatform.getDeviceInfo());
		
		//send sign up request
		Request request = GetRequest("signupPrivetor");
		request.AddData("email", name );
		request.AddData("password", passwd);
		request.AddData("mobileInfo", mobileInfo);
		
		// Recorded before sending so that the signupPrivetor reply can store it as privetor_mail.
		KID.temp_login_kmail = name;
		SendRequest(request);
	}
	
	private void restartGame(bool ok)
	{
	}
}
