/*
 * Handles the server's answer about a third-party open ID (Game Center, Facebook or Google Play)
 * and decides what to do with it. For each provider type it keeps the last open ID seen and the
 * number of declined prompts in PlayerPrefs. If the server's account for the open ID is the
 * current one, nothing happens. If no account is tied to the open ID, it is registered against the
 * current naid. Otherwise the player is asked, at most three times per open ID, to log into or
 * create the linked account. Intialize must run first so both provider managers start.
 */
using UnityEngine;
using ZENLANIX.UI;
using Newtonsoft.Json;
using ZENLANIX;

public class OpenIdType
{
    public const string GAMECENTER = "gamecenter";
    public const string FACEBOOK = "facebook";
    public const string GOOGLEPLAY = "googleplay";
}

public class ThirdLoginMgr
{
    static private ThirdLoginMgr mInstance;
    static public ThirdLoginMgr Instance
    {
        get
        {
            if (mInstance == null)
            {
                mInstance = new ThirdLoginMgr();
            }
            return mInstance;
        }
    }

    /// <summary>
    /// Stored keys are prefix plus provider type, e.g. "promot_times_googleplay" and
    /// "promot_openid_googleplay", so each type keeps its own pair.
    /// </summary>
    private string prefix_times = "promot_times_";
    private string prefix_id = "promot_openid_";

    public void Intialize()
    {
        KBFacebookMgr.Instance.Iniliaze();
        KBGameCenterMgr.Instance.Iniliaze();
    }

    public class OpenIdInfoVO
    {
        public string player_openid;
        public string access_token;
        public string naid;
        public string openid;
        public string type;
    }

    /// <summary>
    /// Writes the open ID and its prompt count together so the counter always belongs to the stored
    /// open ID.
    /// </summary>
    private void SetPrefs(string openId, string type, int promotTimes) {

		ZENLANIX.Debug.Log("SetPrefs, openid="+openId+" type="+type+" times= "+promotTimes+"\n");
        string strSaveTimes = prefix_times + type;
        string strSaveId = prefix_id + type;
        PlayerPrefs.SetString(strSaveId, openId);
        PlayerPrefs.SetInt(strSaveTimes, promotTimes);
    }

    private int getPromotTimes(string type)
    {
        string strSaveTimes = prefix_times + type;
        return PlayerPrefs.GetInt(strSaveTimes, 0);
    }

    private string getPromotId(string type)
    {
        string strSaveId = prefix_id + type;
        return PlayerPrefs.GetString(strSaveId, string.Empty);
    }

    /// <summary>
    /// Returns true even when parsing fails; in that case only an error is logged.
    /// </summary>
    public bool OnOpenIdResponse(Newtonsoft.Json.Linq.JToken data)
    {
		OpenIdInfoVO info = ZENLANIX.JSON.ParseObject<OpenIdInfoVO>(data.ToString());
        if (info != null)
        {
            OnGameCenterInfo(info);
        }
        else
        {
            ZENLANIX.Debug.LogError("OnOpenIdResponse not valid data " + data.ToString());
        }
        return true;
    }

    public bool OnSignUpResponse(Newtonsoft.Json.Linq.JToken data)
    {
        ZENLANIX.Debug.Log("OnSignUpResponse received");
        return true;
    }

	private void OnGameCenterInfo(OpenIdInfoVO info)
    {
		string type = info.type;
		string openid = info.openid;
		int promot_times = this.getPromotTimes(type);
		string prev_id = this.getPromotId(type);
		ZENLANIX.Debug.Log("promot_id = "+prev_id+"  promot_times ="+promot_times+"\n");

		// The stored id defaults to empty, so the first open ID seen for a type also lands here;
		// the counter restarts at 0 both in storage and locally.
		if (prev_id != openid){
			//something wrong, clear!
			ZENLANIX.Debug.Log("clear promot info...\n");
			this.SetPrefs(openid, type, 0);
			promot_times = 0;
		}
		if (KID.naid == info.naid) {
			return;
		}
        // Neither a player nor a naid is linked to this open ID, so it is signed up under the
        // current naid instead of prompting.
        if ( string.IsNullOrEmpty(info.player_openid) && string.IsNullOrEmpty(info.naid))
        {
            this.SignupOpenId(openid, type);
        }
		else if (promot_times < 3) {
			string key;
			// An empty naid means there is no account to log into, so the text offers to create
			// one.
			if (string.IsNullOrEmpty(info.naid)) {
				key = "settings.gamecenter.tip.create";
			}else{
				key = "settings.gamecenter.tip.login";
			}
			ConfirmDialogeData data = new ConfirmDialogeData (StringUtil.GetString (key), string.Empty
                ,ConfirmDialogeData.ButtonFlag.Both,
			    delegate(bool yes)
			    {
				    // Accepting resets the counter, adopts the server's naid and token (null
				    // becomes empty) and asks for a restart. Declining stores promot_times + 1,
				    // using the value captured when the dialog was built.
				    if (yes){ 
						this.SetPrefs(openid, type, 0);
                        KID.naid = info.naid == null ? string.Empty : info.naid;
                        KID.access_token = info.access_token == null ? string.Empty : info.access_token;
                        AppMgr.ShowRestartGame(StringUtil.GetString("restartGame.title.openid", string.Empty), StringUtil.GetString("common.restartGame", string.Empty));
				    }else{
						this.SetPrefs(openid, type, promot_times + 1);
				    }
			    }, false, 0);
			ZENLANIX.Facade.Instance.stateManager.PushState("confirmDialoge", data);
		}
    }

    /// <summary>
    /// Null or empty arguments are sent as empty strings; nothing is sent if the facade returns no
    /// request object.
    /// </summary>
    public void SignupOpenId(string openId, string type)
    {
        ZENLANIX.Net.Request requestObj = ZENLANIX.Facade.Instance.GetRequest("signupOpenId");
        if (null != requestObj)
        {
			if (string.IsNullOrEmpty(openId)) {
				requestObj.AddData("openid", string.Empty);
			}else{
            	requestObj.AddData("openid", openId);
			}
			if (string.IsNullOrEmpty(type)){
				requestObj.AddData("type", string.Empty);
			}else{
            	requestObj.AddData("type", type);
			}
            requestObj.AddData("naid", KID.naid);
            ZENLANIX.Facade.Instance.SendRequest(requestObj, null);
        }
    }

    public void OnFinishFTE()
    {
        // Passing true makes this an automatic attempt, so it is subject to the three-attempt
        // limit in OnLoginSucess.
        KBGameCenterMgr.Instance.OnLoginSucess(true);
    }
}
