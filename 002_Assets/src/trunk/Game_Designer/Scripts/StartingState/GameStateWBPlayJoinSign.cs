/*
 * Runs a join or sign-in form whose mode comes from the data passed on entry. "join" shows country
 * and birthday pickers and the create-account button; any other value shows a forgot-password link
 * and the sign-in button. Both paths validate the email and password, then run a coroutine that
 * sends a SOAP request. If the response contains the expected element name, the coroutine sends
 * the getWBReward request, and OnNetEvent pops this state when that reply arrives. A join with the
 * subscription box checked also signs in and uses the returned ticket to send an opt-in request.
 * Country and date come back from pushed picker states through OnContinued.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using UnityEngine;

using ZENLANIX;
using ZENLANIX.State;
using ZENLANIX.Net;
using FC.DS;
using ZENLANIX.UI;

using Newtonsoft.Json.Linq;

using ValnoVia.Core;

internal class GameStateWBPlayJoinSign : GameState {
	public const string StateName = "WBPlayJoinSign";
	
	public override string id {
		get {
			return StateName;
		}
	}
	
	public override bool HidePrevious {
		get {
			return false;
		}
	}
	
	/// <summary>
	/// Set from the entry data. Only the exact string "join" selects the join layout; every other
	/// value gets the sign-in layout.
	/// </summary>
	string mode = "join";
	string serverURL = "https://ams-devcentral.example";//CLS-DEVCentral
	string countryCode;
	UINode countryName;
	string birthday;
	UINode birthdayNode;
	UIInput emailNodeInput;
	UIInput passwordInput;
	UICheckBox checkBox;
	UIButtonSliced button;
	UICheckBox checkBox_sub;
	string gameWBTitle = "paladin";
	
	public override void Initialize()
	{
		countryCode = KPlatform.getDeviceInfo ().country_code;
		// The birthday uses the year-month-day text form. This same string goes to the date picker
		// and is sent as DateOfBirth.
		birthday = "1970-01-01";
	}
	
	protected override void OnEnter(object data) 
	{
		// data must not be null, because ToString on null throws before any screen is built.
		this.mode = data.ToString ();
		// Hands the current birthday to the date picker through its static field. OnContinued
		// reads the same field back after the picker returns.
		GameStateDatePicker.selectDate = this.birthday;
		UIScreen screen = CreateScreen(StateName);
		
		UINode close = screen.GetUINode ("ID_Close");
		UIEventListener.Get(close.gameObject).onClick = OnClose;
		
		emailNodeInput = screen.GetUINode ("ID_Email").gameObject.GetComponent<UIInput>();
		passwordInput = screen.GetUINode ("ID_Password").gameObject.GetComponent<UIInput>();
		passwordInput.defaultText = StringUtil.GetString("wbplay.passworddesc");
		

		
		UINode title = screen.GetUINode ("ID_Title");
		UINode txtBtn = screen.GetUINode ("ID_ButtonText");
		this.button = screen.GetUINode ("ID_Button") as UIButtonSliced;
		
		UINode join = screen.GetUINode ("ID_JoinOnly");
		
		this.checkBox = screen.GetUINode("ID_CheckBox") as UICheckBox;
		this.checkBox_sub = screen.GetUINode("ID_CheckBox_sub") as UICheckBox;

		UINode forgotPassword = screen.GetUINode ("ID_forgotPassword");
		
		if (this.mode == "join") 
		{
			join.gameObject.SetActive(true);
			forgotPassword.gameObject.SetActive(false);
			countryName = screen.GetUINode ("ID_Country");
			UINode countryClick = screen.GetUINode ("ID_CountryBG");
			UIEventListener.Get(countryClick.gameObject).onClick = OnClickCountry;
			// The initial country name comes from the device country code read in Initialize.
			countryName.SetData(GameStateCountryList.GetCountryName(countryCode));
			
			birthdayNode = screen.GetUINode ("ID_Birthday");
			UINode birthdayClick = screen.GetUINode ("ID_BirthdayBG");
			UIEventListener.Get(birthdayClick.gameObject).onClick = OnClickBirthday;
			
			
			txtBtn.SetData(StringUtil.GetString("wbplay.button.join"));
			UIEventListener.Get(button.gameObject).onClick = OnJoin;
			title.SetData(StringUtil.GetString("wbplay.joinTitle"));
		}
		else 
		{
			join.gameObject.SetActive(false);
			forgotPassword.gameObject.SetActive(true);
			UIEventListener.Get (forgotPassword.gameObject).onClick = this.OnClickForgotPW;
			txtBtn.SetData(StringUtil.GetString("wbplay.button.signin"));
			UIEventListener.Get(button.gameObject).onClick = OnSign;
			title.SetData(StringUtil.GetString("wbplay.signInTitle"));
		}
		
		
		
		UIEventListener.Get(checkBox.gameObject).onClick = OnCheckBox;
		// The submit button starts enabled only if the checkbox is already checked. OnCheckBox
		// keeps the two in step after each click.
		this.button.isEnabled = checkBox.isChecked;
		
		UINode termsOfUse = screen.GetUINode ("ID_Terms");
		UIEventListener.Get(termsOfUse.gameObject).onClick = OnTermsOfuse;
		
		UINode privacyPolicy = screen.GetUINode ("ID_Privacy");
		UIEventListener.Get(privacyPolicy.gameObject).onClick = OnPrivacyPolicy;
		
		UIScreen mask = CreateScreen ("ScreenMask");
		mask.click = true;
		PushScreen (mask,17);
		PushScreen (screen,17);
	}
	
	protected override void OnLeave()
	{
		ClearScreenGroup(17);
	}
	
	protected override void OnContinued(string prevID)
	{
		switch (prevID) {
		case "CountryList":
			// currentSelect being null leaves the country unchanged. Choosing "US" checks the
			// subscription box, and any other code unchecks it; for example, picking "CA" sets it
			// to false.
			if(GameStateCountryList.currentSelect != null)
			{
				this.countryCode = GameStateCountryList.currentSelect.code;
				this.countryName.SetData(GameStateCountryList.currentSelect.name);
				this.checkBox_sub.isChecked = (this.countryCode == "US");
			}
			break;
		case "DatePicker":
			birthday = GameStateDatePicker.selectDate;
			birthdayNode.SetData(GameStateDatePicker.selectDate);
			break; 
		// Other returning states, such as the error dialog, change nothing here.
		default:
			break;
		}
	}
	
	void OnClickCountry(GameObject obj)
	{
		GameState.PushState("CountryList");
	}
	
	void OnClickBirthday(GameObject obj)
	{
		GameState.PushState("DatePicker");
	}
	
	void OnJoin(GameObject obj)
	{
		if (!CheckEmailPassword ()) 
		{
			return;
		}
		// Validation runs before any network work. The coroutine is tagged with StateName.
		Coroutines.Run(OnJoinCorutine(), StateName);
	}
	
	void OnSign(GameObject obj)
	{
		if (!CheckEmailPassword ()) 
		{
			return;
		}
		Coroutines.Run(OnSignCorutine(), StateName);
	}

	/// <summary>
	/// On the first failing check, pushes an error dialog and returns false. The checks run in
	/// order: invalid email, then empty password, then a length outside 6 to 32. For example, a
	/// 5-character password passes the empty check and fails the length check, while lengths 6 and
	/// 32 are both accepted.
	/// </summary>
	bool CheckEmailPassword()
	{
		string email = emailNodeInput.value;
		if (!Util.IsValidEmail (email)) 
		{
			ErrorComfirm(StringUtil.GetString("wbplay.error.email"));
			return false;
		}

		string password = passwordInput.value;
		if (string.IsNullOrEmpty (password)) 
		{
			ErrorComfirm(StringUtil.GetString("wbplay.error.password"));
			return false;
		}
		if (password.Length < 6 || password.Length > 32) 
		{
			ErrorComfirm(StringUtil.GetString("wbplay.error.password"));
			return false;
		}

		return true;
	}

	IEnumerator OnJoinCorutine()
	{
		SoapObject soap = new SoapObject ();
		// The service path is appended to serverURL to form the endpoint. Details holds the
		// response element path and Service the qualified operation name.
		soap.SoapUrl = serverURL + "/CLS/WbAccountManagement.asmx?wsdl";
		soap.Details = "/soap:Envelope/soap:Body/CreateAccountResponse";
		soap.Service = "AMS:CreateAccount";
		soap.ServiceNS = "xmlns:AMS=\"http://ams.example/SE/AMS\"";
		
		// The request body is built as a tree. Top-level children are the operation's arguments,
		// and accountInfo groups the account fields one level below them.
		SimpleTree<DictionaryEntry> parameters 
			= new SimpleTree<DictionaryEntry> (new DictionaryEntry(string.Empty,null));
		parameters.Children.Add (new DictionaryEntry("AMS:consoleTicket",string.Empty));
		
		var nodeAccountInfo = parameters.Children.Add 
			(new DictionaryEntry( "AMS:accountInfo", null));
		nodeAccountInfo.Children.Add (new DictionaryEntry("AMS:WbEmail", emailNodeInput.value));
		nodeAccountInfo.Children.Add (new DictionaryEntry("AMS:Password", passwordInput.value));
		nodeAccountInfo.Children.Add (new DictionaryEntry("AMS:DateOfBirth", birthday));
		nodeAccountInfo.Children.Add (new DictionaryEntry("AMS:PrimaryLanguage", KPlatform.getDeviceInfo ().systemLanguage));
		nodeAccountInfo.Children.Add (new DictionaryEntry("AMS:Country", countryCode));
		
		parameters.Children.Add (new DictionaryEntry("AMS:realm", "WBID"));
		parameters.Children.Add (new DictionaryEntry("AMS:consoleId", emailNodeInput.value));
		parameters.Children.Add (new DictionaryEntry("AMS:title", gameWBTitle));
		parameters.Children.Add (new DictionaryEntry("AMS:uniqueId", string.Empty));
	
		// OnConnecting true and false bracket the request. False is emitted only after the yielded
		// request finishes, whether the reply was a success or a failure.
		Facade.Instance.emitter.Emit<bool> ("OnConnecting", true);
		yield return Coroutines.Run(soap.RequestAsync(parameters, (x) => {

			ZENLANIX.Debug.Log(x);
			// Success is judged by the response text containing the element name, not by parsing.
			// Any other reply shows the sign-up failure dialog and sends no reward request.
			if(x.Contains("CreateAccountResponse"))
			{
				// With the subscription box checked, a sign-in also runs with subscribeMail true,
				// which uses its ticket for the opt-in. The getWBReward request below is sent on
				// any successful join.
				if(checkBox_sub.isChecked)
				{
					Coroutines.Run(OnSignCorutine(true));
				}
				//join success.
				Request request = GameState.GetRequest("getWBReward");
				GameState.SendRequest(request);
			}
			else
			{
				ErrorComfirm(StringUtil.GetString("wbplay.error.signUpFail"));
			}

		} , 20));
		Facade.Instance.emitter.Emit<bool> ("OnConnecting", false);

	}
	
	/// <summary>
	/// subscribeMail is true only when this runs from the join callback. In that case it emits no
	/// OnConnecting events and sends the opt-in instead of the reward request.
	/// </summary>
	IEnumerator OnSignCorutine(bool subscribeMail = false)
	{
		SoapObject soap = new SoapObject ();
		soap.SoapUrl = serverURL + "/CLS/WbAuthentication.asmx?wsdl";
		soap.Details = "/soap:Envelope/soap:Body/AuthenticateResponse";
		soap.Service = "AMS:AuthenticateWbid";
		soap.ServiceNS = "xmlns:AMS=\"http://ams.example/SE/AMS\"";
		
		SimpleTree<DictionaryEntry> parameters 
			= new SimpleTree<DictionaryEntry> (new DictionaryEntry(string.Empty,null));
		parameters.Children.Add (new DictionaryEntry("AMS:realm", "WBID"));
		parameters.Children.Add (new DictionaryEntry("AMS:consoleId", emailNodeInput.value));
		parameters.Children.Add (new DictionaryEntry("AMS:wbEmail", emailNodeInput.value));
		parameters.Children.Add (new DictionaryEntry("AMS:password", passwordInput.value));
		parameters.Children.Add (new DictionaryEntry("AMS:title", gameWBTitle));
		parameters.Children.Add (new DictionaryEntry("AMS:uniqueId", string.Empty));
		
		if (!subscribeMail) 
		{
			Facade.Instance.emitter.Emit<bool> ("OnConnecting", true);
		}
		yield return Coroutines.Run(soap.RequestAsync(parameters, (x) => {
			
			ZENLANIX.Debug.Log("AuthenticateWbid response received");
			if(x.Contains("AuthenticateWbidResponse"))
			{
				if(subscribeMail)
				{
					// Takes the text between the result tags. For
					// "<a><AuthenticateWbidResult>T1</AuthenticateWbidResult>", the opening tag is
					// at 3 and is 24 characters long, so start becomes 27; end is 29, which gives
					// the 2-character ticket "T1". If either tag is missing, IndexOf returns -1
					// and no opt-in is sent.
					int start = x.IndexOf("<AuthenticateWbidResult>");
					int end = x.IndexOf("</AuthenticateWbidResult>");
					if(start > 0 && end > 0)
					{
						start += "<AuthenticateWbidResult>".Length;
						string ticket = x.Substring(start, end-start);
						Coroutines.Run(SubscribeMail(ticket));
					}
				}
				else
				{
					Request request = GameState.GetRequest("getWBReward");
					GameState.SendRequest(request);
				}
			}
			else
			{
				ErrorComfirm(StringUtil.GetString("wbplay.error.signInFail"));
			}
		} , 20));

		if (!subscribeMail) 
		{
			Facade.Instance.emitter.Emit<bool> ("OnConnecting", false);
		}

	}


	/// <summary>
	/// Sends the opt-in with the sign-in ticket. The result is only logged and is never shown to
	/// the player.
	/// </summary>
	IEnumerator SubscribeMail (string ticket)
	{
		
		SoapObject soap = new SoapObject ();
		soap.SoapUrl = serverURL + "/CLS/OptIn.asmx?wsdl";
		soap.Details = "/soap:Envelope/soap:Body/se:SetOptIn";
		soap.Service = "se:SetOptIn";
		soap.ServiceNS = "xmlns:se=\"http://ams.example/SE\"";
		
		SimpleTree<DictionaryEntry> parameters 
			= new SimpleTree<DictionaryEntry> (new DictionaryEntry(string.Empty,null));
		parameters.Children.Add (new DictionaryEntry("se:consoleTicket", ticket));
		parameters.Children.Add (new DictionaryEntry("se:realm", "WBID"));
		parameters.Children.Add (new DictionaryEntry("se:consoleId", emailNodeInput.value));
		parameters.Children.Add (new DictionaryEntry("se:title", gameWBTitle));
		parameters.Children.Add (new DictionaryEntry("se:uniqueId", string.Empty));
		parameters.Children.Add (new DictionaryEntry("se:optInStatus", "OptIn"));
		
		yield return Coroutines.Run(soap.RequestAsync(parameters, (x) => {
			
			ZENLANIX.Debug.Log(x);
			if(x.Contains("SetOptInResponse"))
			{
				ZENLANIX.Debug.Log("SetOptInResponse  ok");
			}
			else
			{
				ZENLANIX.Debug.Log("SetOptInResponse  fail");
			}
		} , 20));
		
	}
	
	
	/// <summary>
	/// A getWBReward reply pops this form and reports the event as handled. Any other id returns
	/// false.
	/// </summary>
	public override bool OnNetEvent(string id, JToken data)
	{
		switch (id) {
		case "getWBReward":
			PopState ();
			return true;
		default:
			break;
		}
		
		return false;
	}
	
	
	
	void OnCheckBox(GameObject obj)
	{
		button.isEnabled = checkBox.isChecked;
	}
	
	void OnClose(GameObject obj)
	{
		PopState ();
	}
	
	void OnTermsOfuse(GameObject obj)
	{
	}
	
	void OnPrivacyPolicy(GameObject obj)
	{
		Application.OpenURL("http://account.example/privacy-policy");
	}
	
	void OnClickForgotPW(GameObject obj)
	{
		Application.OpenURL("https://account.example/#/resetpw");
	}

	/// <summary>
	/// Pushes a confirm dialog with only an OK button and no callback. The form stays open beneath
	/// it, and OnContinued ignores the dialog's return.
	/// </summary>
	void ErrorComfirm(string tip)
	{
		
		ConfirmDialogeData data = new ConfirmDialogeData (tip,"Tip", ConfirmDialogeData.ButtonFlag.OK, null,false);
		GameState.PushState ("confirmDialoge", data);
	}
	
}
