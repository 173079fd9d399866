/*
 * Runs the login handshake as a game state. On enter, debug builds show a screen where the mobile
 * id can be edited and submitted, and other builds go straight to OnLoginGame. OnConnect picks the
 * mobile id and wipes saved prefs, the OTA file index and endpoint data when the server URL or id
 * changed, then sends "getUrl". OnGetURL may rebuild the network for a new server URL, then sends
 * the request named by this state's id. The "loginTest" reply stores world, uid, naid and tokens
 * in statics, PlayerPrefs and the endpoint, then EnterGame waits for the remote index before
 * moving to the chrome state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ZENLANIX.Net;
using ZENLANIX.UI;
using FC.DS;
using ZENLANIX.State;
using Newtonsoft.Json.Linq;
using ValnoVia.Core;

public class GameStateLogin : GameState {

	/// <summary>
	/// The value serves as the state id, as the screen name passed to CreateScreen, and as the
	/// request name that OnLogin sends.
	/// </summary>
	public const string StateName = "login";
	UILabel mobileID;
	string mID;
	/// <summary>
	/// These statics are filled from the "loginTest" reply so other code can read them after login;
	/// account instead comes from the mobile id chosen in OnConnect.
	/// </summary>
	public static string uid = string.Empty;
	public static string naid = string.Empty;
	public static string world = string.Empty;
	public static string account = string.Empty;

	public override string id {
		get { return StateName; }
	}

	public override void Initialize() {
		SoundHelper.defaultBG = "MUS/Home/Dwarf";

		// OnLoadingChange is registered here so the one-shot hand-off armed in LoginSucc can run
		// once the loading overlay is hidden.
		Facade.Instance.emitter.On<bool>("OnLoading", OnLoadingChange);
	}

	public override void Dispose() {
		base.Dispose();
	}
	
	protected override void OnEnter(object data) {

		GameStateLoading.Reset();
		if (ValnoVia.SSBuild.isDebug) {
			var screen = CreateScreen(StateName);
			mobileID = screen.GetUINode("Login_mobileId") as UILabel;

			// A mobileId saved by an earlier run takes priority over the device id, so the field
			// starts with the last account used.
			string oldID = PlayerPrefs.GetString ("mobileId", string.Empty);
			var deviceInfo = ValnoVia.Core.KPlatform.getDeviceInfo();
			if(string.IsNullOrEmpty(oldID)){
				mobileID.text = deviceInfo.mobileId;
			}else{
				mobileID.text = oldID;
			}
			var node = screen.GetUINode("Login_submit");
			var listener = UIEventListener.Get(node.gameObject);
			
			listener.onClick = OnLoginGame;
			
			PushScreen(screen, 10);
			DisableState("Background");
			
			GlobalTest state = GameObject.FindObjectOfType<GlobalTest>();
			if (state != null) {
				state.enabled = false;
			}
		}
		else{
			// Release builds skip the screen; passing null works because OnLoginGame never reads
			// its argument.
			OnLoginGame(null);
		}
	}

	protected override void OnLeave() {
		ClearScreens();
	}
	
	public override void OnUpdate() {
	}
	
	public override bool OnNetEvent(string id, Newtonsoft.Json.Linq.JToken data) {
		var jobj = data as Newtonsoft.Json.Linq.JObject;
		switch (id) {
		case "getUrl":
			OnGetURL(data as Newtonsoft.Json.Linq.JObject);
			break;
		
		case "loginTest":
			
			// Each field is optional, and only the properties present in the reply overwrite the
			// statics and endpoint data.
			if (jobj.Property("world") != null) {
				world = data.Value<string>("world");
				Facade.Instance.apiEndPoint.AddData("world", world);
				PlayerPrefs.SetString("world", world);
			}

			if (jobj.Property("uid") != null) {
				uid = data.Value<string>("uid");
				Facade.Instance.apiEndPoint.AddData("uid", uid);
				// An empty KID.uid means no uid was known before, so "signup" is sent first.
				// KID.uid is assigned only after this check, so the event fires once per new
				// account.
				if (string.IsNullOrEmpty(KID.uid)) {
					ValnoVia.Adx.ADX.SendAdXEvent("signup", uid, string.Empty);
				}
				PlayerPrefs.SetString("uid", uid);
				KID.uid = uid;
			}	

			if (jobj.Property("naid") != null) {
				naid = data.Value<string>("naid");
				// The same pattern applies to naid: "install" is sent when none was stored,
				// otherwise "visit". puid appends "-192", so naid "abc" becomes "abc-192".
				if (string.IsNullOrEmpty(KID.naid)) {
					ValnoVia.ADS.KADS.TrackNanigansEvent(naid, "install", "main", null);
				} else {
					ValnoVia.ADS.KADS.TrackNanigansEvent(naid, "visit", "dau", null);
				}
				KID.naid = naid;
				ValnoVia.OL.OLAdapter.puid = naid + "-192";
				ValnoVia.OL.OLAdapter.Init();
				ValnoVia.OL.OLAdapter.LinkDevice();
			}

			if(jobj.Property("cdnUrl")!= null){
				RENNOTO.CoreOTA cdn = RENNOTO.CoreOTA.GetInstance("default");
				cdn.OTAServer = data.Value<string>("cdnUrl");
			}
			
			if(jobj.Property("access_token") != null){
				KID.access_token = data.Value<string>("access_token");

			}
			
			if(jobj.Property("loginToken") != null)
			{
				Facade.Instance.apiEndPoint.AddData("loginToken", data.Value<string>("loginToken"));
			}
			
			//电视台相关
			string playerCertificate = data.Value<string>("playerCertificate");
			playerCertificate = null;
			if (!string.IsNullOrEmpty(playerCertificate))
			{
				SODAImpl.Instance.playerId = uid;
				SODAImpl.Instance.DoInit();

				var deviceInfo = ValnoVia.Core.KPlatform.getDeviceInfo();
				SODAImpl.Instance.SODALogin(uid, playerCertificate, AppMgr.GetAppLang(),deviceInfo.country_code);
				
				string intent_data = string.Format("{{\"naid\": \"{0}\", \"server_id\": {1} }}",naid,world);
				SODAImpl.Instance.SODASetRewardPayload(intent_data);
			}

			// This re-adds the credentials that this reply may have just filled in KID. Nothing is
			// added unless both naid and access_token are set.
			AddApiEndPointData2();
		
			// When "upgrade" is true, EnterGame becomes the dialog's callback, so entering the
			// game waits on the dialog. Either branch returns true to mark the event as handled.
			if (data.Value<bool>("upgrade")) {
				AppMgr.Instance.ShowGameUpgrade(StringUtil.GetString("game.restart.Upgrade"), false,EnterGame);
				return true;
			}
			else {
				EnterGame();
			}
			return true;
		}
		// Any other event id returns false, so this state does not consume it.
		return false;
	}

	void SendGameCenterMsg(){
		// The request is sent only if GetRequest returns one for this name.
		Request gcr = GetRequest ("getGameCenterInfo");
		if (gcr != null) {
			SendRequest(gcr,null);
		}
	}

	void EnterGame() {
		PlayerInfoUtil.OnLoginIn ();
		// LoginSucc runs as a coroutine because it polls for the remote index across frames.
		Coroutines.Run(LoginSucc());
	}

	void OnLoginGame(GameObject obj) {
		SendCommonBILog("Begin Login");
		// OnConnect sends "getUrl" before the loading state is activated. Progress 0.5 with
		// smoothing 3 puts the bar midway while the replies arrive.
		OnConnect();
		ActiveState("loading",null);

		GameStateLoading.progress = 0.5f;
		GameStateLoading.smooth = 3f;
	}
	
	void OnConnect() {
		string oldID = PlayerPrefs.GetString ("mobileId", string.Empty);
		var deviceInfo = ValnoVia.Core.KPlatform.getDeviceInfo();
		// Debug builds use the edited label text. Otherwise the saved id is used, falling back to
		// the device id.
		if (ValnoVia.SSBuild.isDebug) {
			mID = mobileID.text;
		}else if(!string.IsNullOrEmpty(oldID)){
			mID = oldID;
		}else{
			mID = deviceInfo.mobileId;
		}
		account = mID;
		ZENLANIX.Debug.Log("*************************** MID:{0} ", mID);

		string url = Facade.Instance.apiEndPoint.Url;
		// A change in server URL or id clears all saved state so nothing carries over from another
		// server or account. On a first run the saved ServerURL is empty, so any non-empty url
		// triggers the wipe.
		if(url != PlayerPrefs.GetString ("ServerURL",string.Empty) || mID != oldID)
		{
			ZENLANIX.Debug.Log ("Clear All PlayerPrefs");
			PlayerPrefs.DeleteAll ();
			RENNOTO.CoreOTA.fileMgr.DeleteFileIndex();
			Facade.Instance.apiEndPoint.ClearData();
		}

		AddApiEndPointData();
		// These values are saved after the possible DeleteAll so they survive it, and the next
		// launch compares against them.
		PlayerPrefs.SetString("ServerURL", url);
		PlayerPrefs.SetString("mobileId", mID);

		Request request = GetRequest ("getUrl");
		SendRequest(request,null);
	}

	void AddApiEndPointData(){
		Facade.Instance.apiEndPoint.AddData("mobileId", mID);
		Facade.Instance.apiEndPoint.AddData("platform", "11");
		// The device info is sent as a JSON string under "mobileInfo".
		string info = ZENLANIX.JSON.SerializeObject (ValnoVia.Core.KPlatform.getDeviceInfo());
		Facade.Instance.apiEndPoint.AddData ("mobileInfo",info);
		Facade.Instance.apiEndPoint.AddData("gameVersion", ValnoVia.SSBuild.gameVersion);
		Facade.Instance.apiEndPoint.AddData("lang", AppMgr.GetAppLang());

		AddApiEndPointData2();
	}
	
	void AddApiEndPointData2()
	{
		// Credentials are added only when both naid and access_token are known; uid is added only
		// on top of those two.
		if(!string.IsNullOrEmpty (KID.naid) && !string.IsNullOrEmpty (KID.access_token)) {
			Facade.Instance.apiEndPoint.AddData("naid", KID.naid);
			Facade.Instance.apiEndPoint.AddData("access_token", KID.access_token);
			
			if(!string.IsNullOrEmpty (KID.uid)){
				Facade.Instance.apiEndPoint.AddData("uid", KID.uid);
			}
		}
	}

	void OnGetURL(JObject jobj) {
		PopState();
		
		// cdnUrl becomes the OTA remote data path, and the whole reply is kept as AppMgr.appData.
		RENNOTO.CoreOTA.fileMgr.RemoteDataPath = jobj.Value<string>("cdnUrl");
		AppMgr.appData = jobj;
		
		var url = jobj.Value<string>("serverUrl");
		// Only a non-empty URL that differs from the current endpoint rebuilds the network, and
		// the current transport kind is kept. AddApiEndPointData then fills the endpoint's data
		// again.
		if (!string.IsNullOrEmpty(url) && url != Facade.Instance.apiEndPoint.Url) {
			bool useWWW = Facade.Instance.apiEndPoint is WWWEndPoint;
			Facade.Instance.CreateNet(url, useWWW);
			AddApiEndPointData();
		}
		
		OnLogin();
	}

	void OnLogin() {
		// SendDSVersion is set and MailManager is initialised before the request named by id is
		// sent.
		Facade.Instance.SendDSVersion = true;
		MailManager.Instance.Init ();
		Request request = GetRequest (id);
		SendRequest(request, null);
	}
	
	IEnumerator LoginSucc() {
		SendCommonBILog("Login Successfully");

		// The loop waits at least one frame, then until the OTA remote index has loaded, before
		// FTE or chrome is touched.
		do{
			yield return 1;
		}while(!RENNOTO.CoreOTA.fileMgr.remoteIndexLoaded);
	
		GameStateLoading.progress = 0.8f;
		
		GameStateFTE fteState = Facade.Instance.stateManager.GetState("FTE") as GameStateFTE;
		// When ProcessBrokenFTE returns false, the state moves to chrome, requests the login
		// reward and arms tryLogin.
		if (!fteState.ProcessBrokenFTE()) {
			GotoState("chrome", null, false);
			GameStateChrome.GetLoginReward();
			tryLogin = true;
		}
		
		yield return 0;
	}


	/// <summary>
	/// tryLogin is a one-shot flag. The first "OnLoading" event that arrives while loading is not
	/// shown clears it and calls OnLoginSucess once.
	/// </summary>
	bool tryLogin = false;
	void OnLoadingChange(bool show){
		if (tryLogin && !GameStateLoading.isLoadingShow) {
			tryLogin = false;
			KBGameCenterMgr.Instance.OnLoginSucess(true);
		}
	}
}
