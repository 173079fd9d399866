/*
 * Keeps one persistent application manager that wires global event handlers, reacts to pause and
 * resume, reports client errors, shows restart, upgrade, error and maintenance dialogs, schedules
 * local pushes and picks the UI language. Init finds or creates the AppMgr object and runs
 * On_Init, which subscribes to the facade emitter's network and exception events and asks the
 * native layer for the GAID; Unity's Start later runs On_Start for the ad and analytics SDKs.
 * Pausing closes input and rebuilds every local push, while resuming may force a restart once a 4
 * a.m. boundary has passed since login. ShowRestartGame sets isWaitToRestart, which silences
 * further error reports until RestartGame reloads scene 0.
 */
using ZENLANIX;
using FC.DS;
using ZENLANIX.Net;
using ZENLANIX.State;
using ValnoVia.ADS;
using ValnoVia.Adx;
using ValnoVia.Core;
using ValnoVia.KPush;
using ValnoVia.NewInput;
using ValnoVia.Sys;
using ValnoVia.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using RENNOTO;

public class AppMgr : MonoBehaviour, IActionHandler
{
	/// <summary>
	/// Read only through GetAppData; while it is null every lookup yields the type's default value.
	/// </summary>
	public static JObject appData;
	/// <summary>
	/// True while a restart dialog is pending; ReportCLientError drops reports while it is set.
	/// </summary>
	public static bool isWaitToRestart { get; protected set; }
	/// <summary>
	/// Set when the maintenance countdown starts and cleared by RestartGame.
	/// </summary>
	public static bool inMainTaince;

	const string GO_NAME = "AppMgr";
	private static AppMgr _instance;

	/// <summary>
	/// Minimum delay in seconds that a conditional push must exceed before it is scheduled.
	/// </summary>
	public const int MIN_DELAY = 30;
	public const int ND_EARLY = 8;
	/// <summary>
	/// Hours above this value count as quiet hours for willBeDisturbed and calcNoDisturbDateTime.
	/// </summary>
	public const int ND_LATE = 22;
	/// <summary>
	/// Reference time for needStart; it is reset in On_Init.
	/// </summary>
	protected DateTime loginDTime;
	bool TestOtherPlaying = false;
	/// <summary>
	/// Paths whose OTA load failure has already been logged, so each path is reported once until
	/// On_Init replaces the dictionary.
	/// </summary>
	Dictionary<string, bool> otaBIDic;

	public AppMgr() : base()
	{

		otaBIDic = new Dictionary<string, bool>();

		loginDTime = DateTime.Now;
	}

	private void Start()
	{
		// Keeps the manager alive across scene loads, including the reload of scene 0 in
		// RestartGame.
		DontDestroyOnLoad(this);
		On_Start();
	}

	private void OnApplicationPause(bool pause)
	{
		KDebug.Log("AppMgr_OnApplicationPause:{0}", pause);
		if (pause)
		{
			On_Pause();
		}
		else
		{
			On_Resume();
		}
	}

	private void OnEnable()
	{
		KDebug.Log("---------- Register Call Back-----------");
		// Any exception log, from any thread, is forwarded through HandleLog as a fatal client
		// error.
		Application.RegisterLogCallbackThreaded(HandleLog);

		// Makes this object the receiver of native actions handled in handleAction; OnDisable
		// clears it again.
		KSysMgr.getInstance().setAcitionHandler(this);
	}

	private void OnDisable()
	{
		KSysMgr.getInstance().setAcitionHandler(null);
	}

	public static void Init()
	{
		isWaitToRestart = false;
		// An AppMgr already in the scene is reused; a new GameObject is created only when none
		// exists.
		_instance = GameObject.FindObjectOfType<AppMgr>();
		if (_instance == null)
		{
			GameObject go = new GameObject(GO_NAME);
			_instance = go.AddComponent<AppMgr>();
		}

		ValnoVia.SSBuild.LoadInApp();
		ValnoVia.SSBuild.DebugLog();
		_instance.On_Init();

	}

	public static AppMgr Instance
	{
		get
		{
			return _instance;
		}
	}

	public static void ShowRestartGame(string title, string content)
	{
		isWaitToRestart = true;
		// An OK-only dialog with locked set, whose answer always leads to RestartGame.
		ConfirmDialogeData cdd = new ConfirmDialogeData(content, title, ConfirmDialogeData.ButtonFlag.OK, RestartGame, false);
		cdd.locked = true;
		Facade.Instance.stateManager.GotoState("confirmDialoge", cdd, false);
	}

	public static void RestartGame(bool ok)
	{
		inMainTaince = false;
		// The default OTA instance is cleared before scene 0 is reloaded.
		RENNOTO.CoreOTA.GetInstance("default").Clear();
		Application.LoadLevel(0);
		isWaitToRestart = false;
	}

	public void handleAction(string type, System.Object data, System.Object sender)
	{
		switch (type)
		{
			case "ac_onscreenlock":
				bool lockOn = (bool)data;
				if (!lockOn)
				{
					SoundHelper.Mute(false);
				}
				break;
			case "ac_ongetgaid":
				// Answer to the CallNativeGAID request sent in On_Init.
				GAID = (string)data;
				gaidGetted = true;
				break;

		}
	}

	protected void On_Init()
	{
		Facade.Instance.emitter.On<ResponseHead, JToken>("OnNetEvent", OnNetEvent);
		Facade.Instance.emitter.On<System.Exception, string, bool>("systemException", HandleException);
		Facade.Instance.emitter.On<Response>("net_error", onNetError);
		Facade.Instance.emitter.On<bool>("OnConnecting", onConnecting);

		DeviceInfo di = KPlatform.getDeviceInfo();
		KDebug.Log("*****************{0}", JSON.SerializeObject(di));

		loginDTime = DateTime.Now;

		otaBIDic = new Dictionary<string, bool>();
		// Failed OTA loads are routed to OTALoadFailed for one BI log per path.
		RENNOTO.CoreOTA.GetInstance("default").loadFaildAction = OTALoadFailed;

		KSysMgr.getInstance().setAcitionHandler(this);
		KSysMgr.getInstance().CallNativeGAID();
	}

	protected void On_Start()
	{
		KADS.InitMAT();
		KADS.InitFacebook();
		if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
		{
			ADX.reportAppOpen();
			ADX.SendAdXEvent("Launch", string.Empty, string.Empty);
		}
		KADS.StartNewRelic();
	}

	protected void On_Pause()
	{
		KInputMgr.closeInput();
		// Pushes are rebuilt on every pause so they reflect the current AP and BP values.
		CalcLocalPush();
	}

	protected void On_Resume()
	{
		if (needStart())
		{
			ShowRestartGame(string.Empty, StringUtil.GetString("game.restart.dayloop"));
		}
		bool otherPlaying = KPlatform.OtherAudioIsPlaying();
		KDebug.Log("AppMgr Resume otherPlaying:{0}", otherPlaying);
		SoundHelper.Mute(otherPlaying);
	}

	protected bool needStart()
	{
		bool ret = false;
		DateTime now = DateTime.Now;
		// True after a full day has passed, or when it is now 4:00 or later and either the day of
		// the month changed or login came before 4:00. Login 02:00 and now 05:00 the same day
		// gives true; login 10:00 and now 03:00 the next day gives false.
		ret = ((now - loginDTime).Days >= 1) || (now.Hour >= 4 && (now.Day != loginDTime.Day || loginDTime.Hour < 4));
		return ret;
	}

	protected void OTALoadFailed(string path)
	{
		if (otaBIDic.ContainsKey(path))
			return;

		otaBIDic[path] = true;

		string action = "2000";
		Dictionary<string, string> data = new Dictionary<string, string>();
		data.Add("path", path);
		GameState.SendCommonBILog(action, data);
	}

	public void HandleException(System.Exception ex, string type, bool restart = false)
	{
		KDebug.LogError("HandleException {0} ", ex.StackTrace);
		string msg = ex.ToString();

		ReportCLientError(msg, type, restart);
	}

	public void ReportCLientError(string msg, string type, bool restart = false)
	{
		// Reports are skipped while a restart is pending; the request is then built one frame
		// later.
		if (isWaitToRestart) return;
		Coroutines.NextFrame(() =>
		{
			Request request = NetEventsFactory.CreateRequest("clientError");
			request.AddData("msg", msg == null ? string.Empty : msg);
			request.AddData("type", type);
			// With needRetry false, a failed report never reaches the retry dialog in onNetError.
			request.needRetry = false;
			request.textCallback = (result) =>
			{
				KDebug.Log("Client Error Result : {0}", result);
			};
			Facade.Instance.apiEndPoint.Service(request);
			if (restart)
			{
				ShowRestartGame(string.Empty, StringUtil.GetString("game.restart.fatal_error"));
			}
		});
	}

	protected void HandleLog(string log, string stackTrace, LogType type)
	{
		switch (type)
		{
			case LogType.Exception:
				// Every logged exception is reported as type "100" and asks for a restart.
				ReportCLientError(log + "\n" + stackTrace, "100", true);
				break;
		}
	}

	void onNetError(Response res)
	{
		// Only requests marked needRetry offer a retry; OK resends the same request with its
		// userData as callback.
		if (!res.request.needRetry)
			return;
		ShowErrorDialog(StringUtil.GetString("common.network.retry"), string.Empty, () =>
		{
			Facade.Instance.apiEndPoint.Service(res.request, res.request.userData as ZENLANIX.Action<Response>);
		});
	}

	void OnNetEvent(ResponseHead head, JToken data)
	{
		switch (head.id)
		{
			case "restart":
				{
					AppMgr.ShowRestartGame(string.Empty, StringUtil.GetString("game.restart.ConfigChange"));
					break;
				}
			case "forceUpgrade":
				{
					ShowGameUpgrade(StringUtil.GetString("game.restart.ForceUpgrade"), true);
					break;
				}
			case "maintaince":
				{
					int remainTime = data.Value<int>("remainTime");
					ShowMaintaince(remainTime);
					break;
				}
			case "serverLogicError":
				{
					int code = data.Value<int>("code");
					bool restart = false;
					// The server decides whether closing the error dialog restarts the game.
					restart = data.Value<bool>("restart");
					ShowErrorDialog(StringUtil.GetString("error." + code), string.Empty, () =>
					{
						HandleErrorClick(code, restart);
					});
					break;
				}
			default:
				{
					// Any other event id passes the stored GAID to the API endpoint under "gaid".
					Facade.Instance.apiEndPoint.AddData("gaid", KSysMgr.getInstance().GetGAID());
					break;
				}
		}
	}




	void HandleErrorClick(int code, bool restart)
	{
		if (restart)
		{
			RestartGame(true);
		}
	}

	void onConnecting(bool connect)
	{
		// A 10-second watchdog: each call cancels the pending timeout, and true starts a new one
		// whose expiry emits false.
		if (IsInvoking("DisappearConnect"))
		{
			CancelInvoke("DisappearConnect");
		}
		if (connect)
		{
			Invoke("DisappearConnect", 10);
		}

	}

	void DisappearConnect()
	{
		ZENLANIX.Debug.LogError("Connecting timeout ..... close it force");
		Facade.Instance.emitter.Emit<bool>("OnConnecting", false);
	}

	public void ShowErrorDialog(string content, string title = "", System.Action callBack = null)
	{
		ConfirmDialogeData cdd = new ConfirmDialogeData(content, title, ConfirmDialogeData.ButtonFlag.OK, (ok) =>
		{
			if (callBack != null)
			{
				callBack();
			}
		}, false);
		Facade.Instance.stateManager.PushState("confirmDialoge", cdd);

	}

	public void ShowGameUpgrade(string content, bool force, System.Action cancelCallBack = null)
	{
		// A forced upgrade offers only OK, so the player cannot dismiss it.
		ConfirmDialogeData.ButtonFlag bf = force ? ConfirmDialogeData.ButtonFlag.OK : (ConfirmDialogeData.ButtonFlag.OK | ConfirmDialogeData.ButtonFlag.Cancel);
		ConfirmDialogeData cdd = new ConfirmDialogeData(content, string.Empty, bf
												, (ok) =>
												{
													OnGameUpgradeClick(ok, cancelCallBack);
												}, false);
		cdd.popFlag = ConfirmDialogeData.ButtonFlag.Cancel;
		Facade.Instance.stateManager.GotoState("confirmDialoge", cdd, false);
	}

	void OnGameUpgradeClick(bool ok, System.Action cancelCB)
	{
		if (ok)
		{
			Application.OpenURL(GetAppData<string>("appUrl"));
		}
		else
		{
			if (cancelCB != null)
				cancelCB();
		}
	}

	float remainTime;
	float maintainceEnd;
	ConfirmDialogeData mainCD;
	void ShowMaintaince(int remainTime)
	{
		inMainTaince = true;
		this.remainTime = remainTime;
		// The end is kept as an absolute realtime value so each refresh derives the remaining
		// seconds from the clock.
		maintainceEnd = ZENLANIX.Time.realtimeSinceStartup + this.remainTime;
		mainCD = new ConfirmDialogeData(string.Empty, string.Empty, ConfirmDialogeData.ButtonFlag.None, null, false);
		Facade.Instance.stateManager.GotoState("confirmDialoge", mainCD, false);
		UpdateMaintainceTime();
	}

	void UpdateMaintainceTime()
	{
		remainTime = maintainceEnd - ZENLANIX.Time.realtimeSinceStartup;
		if (remainTime <= 0)
		{
			mainCD = null;
			RestartGame(true);
		}
		else
		{
			mainCD.description = StringUtil.GetString("game.maintainance", KTime.ts2HMS((long)remainTime));
			Facade.Instance.emitter.Emit<ConfirmDialogeData>("GameStateConfirmDialoge_updateContent", mainCD);
			// Refreshes the dialog text every half second until the countdown ends and RestartGame
			// runs.
			Invoke("UpdateMaintainceTime", 0.5f);
		}
	}



	void Test()
	{
		this.ShowMaintaince(10);
	}

	T GetAppData<T>(string key)
	{
		T ret;
		ret = default(T);
		if (appData != null)
		{
			ret = appData.Value<T>(key);
		}
		return ret;
	}
	public string GetAppUrl()
	{
		return GetAppData<string>("appUrl");
	}

	public bool gaidGetted { get; protected set; }
	public string GAID { get; protected set; }

	#region local push

	void CalcLocalPush()
	{
		if (Application.isEditor)
			return;

		PushMgr.clearAllLocalPush();
		DateTime now;
		int delay;

		// local push for AP and BP full
		DataStore ds = Facade.Instance.dataStoreManager.GetDataStore("playerinfo");
		if (ds != null && ds.GetValue("race") != null && ds.GetValue<int>("race") != 0)
		{
			// Seconds until the pool is full: missing points times seconds per point plus the last
			// recovery time minus now. Max 100, cur 90, speed 300 and aptime 100 seconds ago give
			// 2900.
			int apDelay = (ds.GetValue<int>("maxAP") - ds.GetValue<int>("curAP")) * ds.GetValue<int>("recoverAPSpeed") + ds.GetValue<int>("aptime") - ZENLANIX.Time.Now;
			int bpDelay = (ds.GetValue<int>("maxBP") - ds.GetValue<int>("curBP")) * ds.GetValue<int>("recoverBPSpeed") + ds.GetValue<int>("bptime") - ZENLANIX.Time.Now;

            delay = Math.Max(apDelay, bpDelay) + 1;
			// The full-pool push is scheduled only when both pools fill in more than 30 seconds
			// and the fire time falls outside quiet hours.
			if (delay > MIN_DELAY && !willBeDisturbed(delay))
			{
				now = calcNoDisturbDateTime(delay);
				KDebug.Log("AppMgr push  ABPFull :{0}", delay);
				PushMgr.localPush(StringUtil.GetString("push.ABPFull"), now );
			}
		}

		// local push for raid boss end
		delay = 0;
		if (delay > MIN_DELAY && !willBeDisturbed(delay))
		{
			now = calcNoDisturbDateTime(delay);
			PushMgr.localPush(StringUtil.GetString("push.BossEnd"), now);
		}

		// local push for notice user in 24 hours
		delay = 3600 * 24;
		// The 24-hour reminder is always scheduled, moved by calcNoDisturbDateTime when it lands
		// before 8:00.
		now = calcNoDisturbDateTime(delay);
		KDebug.Log("AppMgr push  Notice24Hour :{0}", delay);
		PushMgr.localPush(StringUtil.GetString("push.Notice24Hour"), now);

		// local push for notice login at 8:30 on the next three days.
		now = DateTime.Now;
		// Minutes until the next 8:30, with seconds dropped so pushes fire on the minute. At 20:00
		// this gives 1440 + 510 - 1200 = 750, so the first push is 8:30 tomorrow.
		int totalMinutes = now.Hour * 60 + now.Minute;
		int sec = now.Second;
		now = now.AddSeconds(-sec);

		if (totalMinutes > 8 * 60 + 30)
		{
			totalMinutes = 24 * 60 + 8 * 60 + 30 - totalMinutes;
		}
		else
		{
			totalMinutes = 8 * 60 + 30 - totalMinutes;
		}

		for (int i = 0; i < 3; i++)
		{
			now = now.AddMinutes(totalMinutes);
			PushMgr.localPush(StringUtil.GetString("push.NoticeLogin"), now);
			// After the first push each later one is exactly one day on, giving three pushes in
			// total.
			totalMinutes = 24 * 60;
		}



	}

	protected bool willBeDisturbed(int ds)
	{
		bool ret = false;
		DateTime fireTime = DateTime.Now.AddSeconds(ds);
		// Quiet hours are before 8:00 or after the ND_LATE hour of the fire time.
		if (fireTime.Hour < 8 || fireTime.Hour > ND_LATE)
		{
			ret = true;
		}
		return ret;
	}

	protected DateTime calcNoDisturbDateTime(int d)
	{
		DateTime now = DateTime.Now.AddSeconds(d);
		int addMinutes = 0;
		if (now.Hour < 8)
		{//between 0 ot 8
			// A fire time of 6:40 gives 480 - 360 - 40 = 80 minutes, moving it to 8:00.
			addMinutes = 8 * 60 - 60 * now.Hour - now.Minute;
		}
		else if (now.Hour > ND_LATE)
		{//between 22 ot 24
			addMinutes = 10 * 60 - 60 * now.Hour - now.Minute;
		}

		now = now.AddMinutes(addMinutes);

		return now;
	}

	#endregion

	#region game lanuage

	/// <summary>
	/// Maps a system language code to a supported UI language; GetSystemLanuage falls back to "en"
	/// for any code not listed.
	/// </summary>
	public static Dictionary<string, string> languageMapping = new Dictionary<string, string>()
	{
		{"en","en"}, // English
		{"fr","fr"}, // French
		{"it","it"}, // Italian
		{"de","de"}, // German
		{"es","es"}, // Spanish
		{"tr","tr"},  // Turkish
		{"ru","ru"},  // Russian
		{"pt","pt"},  // Portuguese
		{"pt-PT","pt"}, // Portuguese
	};

	const string APP_LANG = "appLang";
	public static string GetAppLang()
	{
		// The first call stores the system language, so later calls keep returning it until
		// SetLanguage overwrites it.
		string l = PlayerPrefs.GetString(APP_LANG, string.Empty);
		if (string.IsNullOrEmpty(l))
		{
			l = GetSystemLanuage();
			PlayerPrefs.SetString(APP_LANG, l);
		}
		return l;
	}

	public static void SetLanguage(string l)
	{
		PlayerPrefs.SetString(APP_LANG, l);
	}

	public static string GetSystemLanuage()
	{
		string l = KPlatform.getDeviceInfo().systemLanguage;
		if (languageMapping.ContainsKey(l))
		{
			return languageMapping[l];
		}
		return languageMapping["en"];
	}
	#endregion
}
