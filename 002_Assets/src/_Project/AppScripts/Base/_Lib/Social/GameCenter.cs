/*
 * KBGameCenterMgr sits on a GameCenterBase view, which Iniliaze sets to GoogleGameCenter. It
 * drives sign-in, open ID lookup and achievement and score upload. Iniliaze must run first: it
 * sets innerView and subscribes OnConnectionChange to the view's online status, and most other
 * methods dereference innerView. When the view reports online, a getOpenIdInfo request is sent for
 * googleplay. OnPlayerInfoUpdate uploads PlayerInfoUtil values, skipping those equal to the last
 * uploaded value kept in PlayerPrefs unless the account is new.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using ZENLANIX.UI;

public class  GameCenterConstants  {
	public const string AC_ON_AUTH_OK = "AC_ON_AUTH_OK";
	public const string AC_ON_ACHIEVEMENT_UPDATE_OK = "AC_ON_ACHIEVEMENT_UPDATE_OK";
	public const string AC_ON_LEADERBOARD_UPDATE_OK = "AC_ON_LEADERBOARD_UPDATE_OK";
}

public class KBGameCenterMgr {
    protected GameCenterBase innerView;

    /// <summary>
    /// Once OnGameCenterLogin sets this, it stays true within this class, so that path sends its
    /// request only once.
    /// </summary>
    private bool mSendFlag = false;
    private string mGcid = null;

    private static KBGameCenterMgr mInstance;
    static public KBGameCenterMgr Instance
    {
        get
        {
            if (mInstance == null)
            {
                mInstance = new KBGameCenterMgr();
            }
            return mInstance;
        }
    }

	//the first new account will force to upload.
	private bool bNewAccount = true;

	private int loadInfoCounter;

	/// <summary>
	/// PlayerPrefs key prefixes for the last uploaded value per id, e.g. "achievment_" +
	/// achievement id.
	/// </summary>
	private string achievment_prefix = "achievment_";
	private string leaderboard_prefix = "leaderboard_";

    public void Iniliaze()
    {
		innerView = GoogleGameCenter.Instance;
		loadInfoCounter = 0;
		innerView.onlineStatusHandler += this.OnConnectionChange;
    }

    /// <summary>
    /// Offline events are ignored. A gcid different from the last one marks a new account, so the
    /// next upload sends every value regardless of the cache.
    /// </summary>
    public void OnConnectionChange(string gcid, bool online)
    {
		ZENLANIX.Debug.Log("######## gcid: "+gcid+" online: "+online+" ########################\n");
		if (online) {
			if (!string.Equals(mGcid, gcid)){
				bNewAccount = true;
				mGcid = gcid;
			}
			ZENLANIX.Debug.Log("OnConnectionChange, login gcid:" + gcid + ", type:googleplay!");
			OnGooglePLayLogin(gcid);        
        }
    }

    private void OnGameCenterLogin(string id)
    {
        if (!string.IsNullOrEmpty(id))
        {
            if (!mSendFlag)
            {
                ZENLANIX.Net.Request requestObj = ZENLANIX.Facade.Instance.GetRequest("getOpenIdInfo");
                if (null != requestObj)
                {
                    mSendFlag = true;
                    requestObj.AddData("naid", KID.naid);
                    requestObj.AddData("openid", id);
                    requestObj.AddData("type", "gamecenter");
                    ZENLANIX.Facade.Instance.SendRequest(requestObj, null);
					OnPlayerInfoUpdate();
                }
            }
            else
            {
                ZENLANIX.Debug.Log("OnGameCenterLogin Refuse Dupliation Send!");
            }
        }
        else
        {
            ZENLANIX.Debug.LogError("OnGameCenterLogin not valid id param!!");
        }
    }

	/// <summary>
	/// This path has no send-once flag, so each online event sends another lookup carrying the
	/// current naid.
	/// </summary>
	private void OnGooglePLayLogin(string id){
		if (!string.IsNullOrEmpty(id))
        {
            ZENLANIX.Net.Request requestObj = ZENLANIX.Facade.Instance.GetRequest("getOpenIdInfo");
            if (null != requestObj)
            {
                requestObj.AddData("naid", KID.naid);
                requestObj.AddData("openid", id);
                requestObj.AddData("type", "googleplay");
                ZENLANIX.Facade.Instance.SendRequest(requestObj, null);
            }
        }
        else
        {
            ZENLANIX.Debug.LogError("OnGooglePLayLogin not valid id param!!");
        }
	}


    /// <summary>
    /// Does nothing during offline FTE, when not authenticated, or when both dictionaries are null.
    /// After an upload, bNewAccount is cleared so later uploads send only changed values.
    /// </summary>
    public void OnPlayerInfoUpdate()
    {
        if (!GameStateFTE.IsOfflineFte)
        {
            if (innerView.IsAuthenticated())
            {
				if ((PlayerInfoUtil.achievments != null) || (PlayerInfoUtil.leaderboard != null)){
					UploadGameCenter();
					bNewAccount = false;
				}
            }
        }
    }

    /// <summary>
    /// The counter limits automatic attempts. With initLogin true, stored values 0, 1 and 2 proceed
    /// and are incremented; at 3 it returns at once. GoogleGameCenter resets the counter to 0 on a
    /// successful login result. Calls with false skip the counter.
    /// </summary>
    public void OnLoginSucess(bool initLogin = false) {
		if (initLogin) {
			if (PlayerPrefs.GetInt("GPlusAutoFailed", 0) >= 3) {
				return;
			}
			int time = PlayerPrefs.GetInt("GPlusAutoFailed", 0);
			PlayerPrefs.SetInt("GPlusAutoFailed", time + 1);
		}
		ValnoVia.ADS.KADS.InitGoolgeService();
		ZENLANIX.Coroutines.SetTimeout(_OnLoginSucess, 100);
    }

    /// <summary>
    /// Starts authentication only outside offline FTE and only when not already signed in.
    /// </summary>
    protected void _OnLoginSucess()
    {
        if (!GameStateFTE.IsOfflineFte)
        {
            if (!innerView.IsAuthenticated())
            {
                innerView.Authenticate();
            }
        }
    }

    public void OpenArchievement()
    {
        if (innerView.IsAuthenticated())
        {
            innerView.ShowAchievement();
        }
        else
        {
            OnDisabledGamecenter();
        }
    }

    public void OpenLeaderboard() {
        if (innerView.IsAuthenticated())
        {
            innerView.ShowLeaderboard();
        }
        else
        {
            OnDisabledGamecenter();
        }
    }

    public bool IsAuthenticated()
    {
        // Now for GooglePaly only
		if (Application.isEditor) return false;
        if (innerView != null)
        {
            return innerView.IsAuthenticated();
        }
        return false;
    }

    protected void OnDisabledGamecenter()
    {
        ZENLANIX.Coroutines.Run(this.DisabledGamecenter());
    }

    /// <summary>
    /// Waits one frame before pushing the failure dialog; pressing OK retries authentication.
    /// </summary>
    IEnumerator DisabledGamecenter()
    {
        yield return 0;
        string tip = StringUtil.GetString("setting.googleplay.fail", string.Empty);
        ConfirmDialogeData data = new ConfirmDialogeData(tip, string.Empty, ConfirmDialogeData.ButtonFlag.OK, delegate(bool yes) {
            innerView.Authenticate();
        }, false, 0);
        ZENLANIX.Facade.Instance.stateManager.PushState("confirmDialoge", data);
    }

    protected void UploadGameCenter()
    {
		ZENLANIX.Debug.Log("to upload game center, bNewAccount = "+bNewAccount+"\n");
		Dictionary<string, int> achievments = PlayerInfoUtil.achievments;
		if (achievments != null)
		{
			foreach (KeyValuePair<string, int> item in achievments)
			{
				_uploadAchievment(item.Key, item.Value);
			}
		}

		Dictionary<string, int> leaderboard = PlayerInfoUtil.leaderboard;
		if (leaderboard != null)
		{
			foreach (KeyValuePair<string, int> item in leaderboard)
			{
				_uploadLeaderboard(item.Key, item.Value);
			}
		}

    }

	/// <summary>
	/// Example: cached value 0 and percent 100 cause an upload and cache 100; a later call with 100
	/// is skipped unless bNewAccount is set. Since the cache defaults to 0, a percent of 0 is not
	/// sent for an existing account.
	/// </summary>
	private void _uploadAchievment(string achievmentId, int percent) {
		string key = achievment_prefix + achievmentId;
		int value = PlayerPrefs.GetInt(key, 0);
		ZENLANIX.Debug.Log("_uploadAchievment:  get prefx: "+key+"   value: "+value+"\n");
		if (bNewAccount || (value != percent)) {
			innerView.UpdateAchievment(achievmentId, percent);
			PlayerPrefs.SetInt(key, percent);
		}
	}

	/// <summary>
	/// Same caching rule as achievements, keyed by category; the int score widens to long for
	/// UpdateScore.
	/// </summary>
	private void _uploadLeaderboard(string categoryID, int score) {
		string key = leaderboard_prefix + categoryID;
		int value = PlayerPrefs.GetInt(key, 0);
		ZENLANIX.Debug.Log("_uploadLeaderboard:  get prefx: "+key+"   value: "+value+"\n");
		if (bNewAccount || (value != score)) {
			innerView.UpdateScore(score, categoryID);
			PlayerPrefs.SetInt(key, score);
		}
	}
}
