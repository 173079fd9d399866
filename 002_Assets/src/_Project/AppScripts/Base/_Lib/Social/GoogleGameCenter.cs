/*
 * MonoBehaviour singleton that implements the GameCenterBase calls through KGoogleService. The
 * constructor registers this object as the service's action handler. handleAction keeps bStarted
 * and bConnectError in step with state and login events. Update polls every frame: the first time
 * it sees a started, signed-in service, it reports online status with the account name through
 * CallbackOnlineStatus; losing sign-in re-arms that report.
 */
using UnityEngine;

using ValnoVia.Core;
using ValnoVia.Social;
using ValnoVia.Util;

public class GoogleGameCenter : GameCenterBase, IActionHandler {
	private static GoogleGameCenter instance;
	private bool bStarted = false;
	private bool bProcessedAuth = false;
	private bool bLoadInfoOK = false;
	private bool bConnectError = false;

    public static GoogleGameCenter Instance
    {
        get
        {
            if (instance == null)
            {
               instance = new GameObject("GoogleGameCenter").AddComponent<GoogleGameCenter>();
			   // Kept across scene loads so the per-frame polling in Update keeps running.
			   DontDestroyOnLoad (instance);
            }

            return instance;
        }
    }

	public GoogleGameCenter(){
		// Registers this instance as the receiver of service actions as soon as the component is
		// constructed.
		KGoogleService.getInstance ().setAcitionHandler (this);
	}

	public void handleAction(string type, object data, object sender){
		switch (type) {
		case "ac_state_changed":
			// Only 3 and 1 change the flags, and 1 counts only after a start. An early 1 therefore
			// leaves bConnectError false.
			int state = (int)data;
			if (state == 3){
				KDebug.Log("GoogleService.AC_STATE_CHANGED connect success!");
				bConnectError = false;
				bStarted = true;
			}else if (state == 1 && bStarted){
				KDebug.Log("Google service disconnected!");
				bStarted = false;
				bConnectError = true;
			}
			break;
		case "ac_login_result":
			// A successful result resets the GPlusAutoFailed counter that OnLoginSucess
			// increments, so automatic attempts become possible again.
			bool connected = (bool)data;
			if (connected){
				KDebug.Log("GoogleService.AC_STATE_CHANGED connect success!");
				bConnectError = false;
				bStarted = true;
				PlayerPrefs.SetInt("GPlusAutoFailed", 0);
			}else if (bStarted) {
				KDebug.Log("Google service disconnected!");
				bStarted = false;
				bConnectError = true;
			}
			break;
		case "ac_quest_request_reward":
			string questId = (string)data;
			if (!string.IsNullOrEmpty(questId)){
				this.RequestQuestReward(questId);
			}
			break;
		case "ac_quary_available_quest":
			int count = (int)data;
			KDebug.Log("ApplicationFacade.QUARY_AVAILABLE_GOOGLE_QUEST: " + count);
			break;
		case "ac_toast":
			string toast = (string)data;
			KDebug.Log("ApplicationFacade.AC_TOAST: " + toast);
			this.ShowToast(toast);
			break;
		default:
			break;
		}
	}

	/// <summary>
	/// Only logs which of the two scene objects is present; no toast is built here.
	/// </summary>
	public void ShowToast(string msg){
		GameObject loadingScene = GameObject.Find ("LoadingScene");
		if (loadingScene != null) {
			KDebug.Log("LoadingScene._instance.ShowGoogleQuestToast");
		} else {
			KDebug.Log("MainContainer._instance.ShowGoogleQuestToast");
		}

	}
	public void RequestQuestReward(string questId){
	}

	public void ManualAuthenticate() {
		KGoogleService.getInstance().AuthehticatLocalUser();
		KDebug.Log("ManualAuthenticate!");
	}

	public void StartGPGS() {
		KGoogleService.getInstance().LookUpQuest();
	}

	public void QuaryAvailableQuests() {
		KGoogleService.getInstance().QuaryAvailableQuests();
	}
	
	public bool LoadInfoOK {
		set {
			bLoadInfoOK = value;
		}
	}

    //Use this for initialization
    void Start () {
		bProcessedAuth = false;
		bLoadInfoOK = false;
    }
    // Update is called once per frame
    void Update () {
		if (Application.isEditor) return;
		// Example: the first frame with bStarted true and a signed-in service reports once, and
		// later frames skip. A sign-out clears bProcessedAuth, so the next sign-in reports again.
		if (this.bStarted && this.IsAuthenticated() && !this.bProcessedAuth) {
			this.bProcessedAuth = true;
			this.ProcessAuthentication(true);
			KDebug.Log("ProcessAuthentication!");
		}else if(!this.IsAuthenticated()){
			this.bProcessedAuth = false;
		}
    }

	public bool ConnectFailed {
		get { return bConnectError;}
	}

	public bool HasStarted {
		get { return bStarted;}
	}

    public override bool IsAuthenticated()
    {
        return (KGoogleService.getInstance().IsSignInGameServices());
    }

    public override void Authenticate()
    {
		// bStarted is set at once, so repeated calls before a result do not start sign-in again. A
		// failed login result clears it through handleAction.
		if (!this.IsAuthenticated() && !bStarted) { 
			KGoogleService.getInstance().AuthehticatLocalUser();
	    	KDebug.Log("Authenticate!");
			bStarted = true;
		}
    }

    public override void ShowGamecenter()
    {
        ShowLeaderboard();
    }

    public override void ShowAchievement()
    {
		KGoogleService.getInstance().ShowAchievements ();
		KDebug.Log("ShowAchievement()...");
    }

    public override void ShowLeaderboard(){
		KGoogleService.getInstance().ShowLeaderboard ();
		KDebug.Log("ShowLeaderboard()...");
    }

    public override void UpdateScore(long score, string categoryID)
    {
		KDebug.Log("score="+score+" categoryID="+categoryID+"\n");
			KGoogleService.getInstance().SubmitScore(categoryID, score);
    }

    public override void UpdateAchievment(string achievmentId, int percent)
    {
		KDebug.Log("achievmentId="+achievmentId+" percent="+percent+"\n");
		try
		{
			// A percent of 0 does nothing and any other value unlocks the whole achievement.
			// Exceptions from the service are logged, not rethrown.
			if (percent != 0){
				KGoogleService.getInstance().UnlockAchievement(achievmentId);
			}
		}catch(System.Exception e){
			KDebug.Log("type:" + e.ToString() + e.Message);
		}
    }

    public string GetAccountName()
    {
        return KGoogleService.getInstance().GetGoogleAccountName();
    }

    private void ProcessAuthentication(bool success)
    {
        // Update only calls this with true, so the offline branch is not reached from the shown
        // code.
        if (success)
        {
			KDebug.Log("Authenticated");
			CallbackOnlineStatus( KGoogleService.getInstance().GetGoogleAccountName(), true);
        }
		else {
			KDebug.Log("Failed to authenticate");
			CallbackOnlineStatus(string.Empty, false);
		}
    }

    private void ProcessReportScore(bool success)
    {
    }

    private void ProcessReportAchievment(bool success)
    {
    }
}
