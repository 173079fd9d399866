/*
 * Connects the Facebook SNS plugin to the game's server login. KBFacebook is a lazily created
 * MonoBehaviour that initialises the plugin, starts login and feed posts, and forwards plugin
 * callbacks as FacebookConstants actions to its actionHandler. KBFacebookMgr is that handler, and
 * its Iniliaze must run first to create the view and register itself. After that, a successful
 * login sets mAuthed, and arriving user info sends one getOpenIdInfo request with the Facebook id.
 * LoginFacebook checks both the local flag and the stored id before opening the login dialog.
 */
using UnityEngine;
using ZENLANIX;

/// <summary>
/// Action ids passed from KBFacebook to its handler; KBFacebookMgr.handleAction switches on them.
/// </summary>
public class FacebookConstants
{
    public const string AC_LOGIN_WITH_FACEBOOK = "ac_login_with_facebook";
    public const string AC_ON_FACEBOOK_LOGIN_OK = "ac_on_facebook_login_ok";
    public const string AC_ON_FACEBOOK_LOGIN_FAIL = "ac_on_facebook_login_fail";
}
public class KBFacebook : MonoBehaviour
{
    //IActionHandler for mediator
    public ValnoVia.Core.IActionHandler actionHandler;

    static KBFacebook instance;
    public bool _debug = true;
    /// <summary>
    /// Created on first access on a new GameObject; the same component is returned afterwards while
    /// it exists.
    /// </summary>
    public static KBFacebook Instance
    {
        get
        {
            if (instance == null)
                instance = new GameObject("FacebookSNSListener").AddComponent<KBFacebook>();

            return instance;
        }

    }

    /// <summary>
    /// Touches the plugin singleton on Awake so it exists before Start calls Init on it.
    /// </summary>
    private void Awake()
    {
        FacebookSNS.Instance();
    }


    /// <summary>
    /// Subscriptions to the static plugin events are added on enable and removed on disable in
    /// matching pairs, so a disabled or destroyed component is not called by them.
    /// </summary>
    void OnEnable()
    {
        FacebookSNSAgent.OnUserLoggedIn += OnUserLoggedIn;
        FacebookSNSAgent.OnUserFailedToLogIn += OnUserFailedToLogIn;
        FacebookSNSAgent.OnUserInfoArrived += OnUserInfoArrived;
        FacebookSNSAgent.OnFailedToGetUserInfo += OnFailedToGetUserInfo;
        FacebookSNSAgent.OnStoryPostedWithFeedDialog += OnStoryPostedWithFeedDialog;
        FacebookSNSAgent.OnFailedToPostStoryWithFeedDialog += OnFailedToPostStoryWithFeedDialog;
    }

    void OnDisable()
    {
        FacebookSNSAgent.OnUserLoggedIn -= OnUserLoggedIn;
        FacebookSNSAgent.OnUserFailedToLogIn -= OnUserFailedToLogIn;
        FacebookSNSAgent.OnUserInfoArrived -= OnUserInfoArrived;
        FacebookSNSAgent.OnFailedToGetUserInfo -= OnFailedToGetUserInfo;
        FacebookSNSAgent.OnStoryPostedWithFeedDialog -= OnStoryPostedWithFeedDialog;
        FacebookSNSAgent.OnFailedToPostStoryWithFeedDialog -= OnFailedToPostStoryWithFeedDialog;
    }
    
    void Start()
    {
        FacebookSNS.Instance()
            .Init("YOUR_FACEBOOK_APP_ID", "YOUR_FACEBOOK_APP_SECRET", false, false, true, true, true, false, false, false, false, string.Empty, string.Empty);
            
        ZENLANIX.Debug.Log("FacebookSNS Init\n");
    }
    

    public void login()
    {
        ZENLANIX.Debug.Log("login with facebook\n");
        FacebookSNS.Instance().Login();

    }

    private void OnUserLoggedIn()
    {
        if (_debug)
            ZENLANIX.Debug.Log(this.GetType().ToString() + " - OnUserLoggedIn() Fired.");
        // Login success only marks the handler as authorised; the user id comes later with
        // OnUserInfoArrived.
        actionHandler.handleAction(FacebookConstants.AC_ON_FACEBOOK_LOGIN_OK, null, this);
    }


    private void OnUserFailedToLogIn(string err)
    {
        if (_debug)
            ZENLANIX.Debug.Log(this.GetType().ToString() + " - OnUserFailedToLogIn() Fired. Error: " + err);
        actionHandler.handleAction(FacebookConstants.AC_ON_FACEBOOK_LOGIN_FAIL, null, this);
    }

    private void OnUserInfoArrived(FacebookUserInfo userInfo)
    {
        if (_debug)
            ZENLANIX.Debug.Log(this.GetType().ToString() + " - OnUserInfoArrived Fired. id -> " + userInfo.id + ", userName -> " + userInfo.userName + ", firstName -> " + userInfo.firstName + ", middleName -> " + userInfo.middleName + ", lastName -> " + userInfo.lastName + ", name -> " + userInfo.name + ", gender -> " + userInfo.gender + ", email -> " + userInfo.email + ", locale -> " + userInfo.locale + ", birthday -> " + userInfo.birthday + ", link -> " + userInfo.link + ", country -> " + userInfo.country + ", state -> " + userInfo.state + ", city -> " + userInfo.city);
            
        // User info is what triggers the server request, through AC_LOGIN_WITH_FACEBOOK with the
        // info object as data.
        actionHandler.handleAction(FacebookConstants.AC_LOGIN_WITH_FACEBOOK, userInfo, this);
    }

    /// <summary>
    /// Failures to read user info or to post a story are only logged when _debug is set; nothing is
    /// forwarded.
    /// </summary>
    private void OnFailedToGetUserInfo(string err)
    {
        if (_debug)
            ZENLANIX.Debug.Log(this.GetType().ToString() + " - OnFailedToGetUserInfo() Fired. Error: " + err);
    }

    public void Share(string name, string caption, string description, string pictureURL)
    {
		// The story link is always the app URL; the caller supplies the name, caption, description
		// and picture.
		string url = AppMgr.Instance.GetAppUrl();
        ZENLANIX.Debug.Log("Share, name: " + name + ", caption: " + caption + ", description: " + description + ", pictureURL: " + pictureURL + ", link:" + url);
        FacebookSNS.Instance().PostStoryWithFeedDialog(null, name, caption, description, url, pictureURL, null);
    }

    private void OnStoryPostedWithFeedDialog(string storyId)
    {
        if (_debug)
            ZENLANIX.Debug.Log(this.GetType().ToString() + " - OnStoryPostedWithFeedDialog() Fired. storyId: " + storyId);
    }

    private void OnFailedToPostStoryWithFeedDialog(string err)
    {
        if (_debug)
            ZENLANIX.Debug.Log(this.GetType().ToString() + " - OnFailedToPostStoryWithFeedDialog() Fired. Error: " + err);
    }
}
/// <summary>
/// Singleton action handler for KBFacebook; callbacks reach it only after Iniliaze has stored it in
/// the view.
/// </summary>
public class KBFacebookMgr : ValnoVia.Core.IActionHandler
{
    static KBFacebookMgr mInstance;
    public static KBFacebookMgr Instance
    {
        get
        {
            if (mInstance == null)
            {
                mInstance = new KBFacebookMgr();
            }
            return mInstance;
        }
    }
    protected KBFacebook innerView;
    /// <summary>
    /// Must run before any plugin callback fires, since the view calls actionHandler without
    /// checking it.
    /// </summary>
    public void Iniliaze()
    {
        innerView = KBFacebook.Instance;
        innerView.actionHandler = this;
    }

    /// <summary>
    /// Set by a successful login callback and never cleared in this class.
    /// </summary>
    bool mAuthed = false;
    public void handleAction(string action, object data, object sender)
    {
        switch (action)
        {
            //loginWithFacebook
            case FacebookConstants.AC_LOGIN_WITH_FACEBOOK:
                {
                    FacebookUserInfo _facebookUserInfo = data as FacebookUserInfo;
                    OnLoginFaceBook(_facebookUserInfo.id);
                }
                break;
            case FacebookConstants.AC_ON_FACEBOOK_LOGIN_OK:
                mAuthed = true;
                break;
            case FacebookConstants.AC_ON_FACEBOOK_LOGIN_FAIL:
                ZENLANIX.Debug.Log("facebook login failed!!");
                break;
        }

    }
    /// <summary>
    /// Guards OnLoginFaceBook so getOpenIdInfo is sent at most once per manager instance. It is set
    /// only when a request object was obtained, so a null request leaves later attempts possible.
    /// </summary>
    bool mSendFlag = false;
    void OnLoginFaceBook(string id)
    {
        if (!string.IsNullOrEmpty(id))
        {
            if (!mSendFlag)
            {
                ZENLANIX.Net.Request request = Facade.Instance.GetRequest("getOpenIdInfo");
                if (request != null)
                {
                    mSendFlag = true;
                    // The request pairs the game's naid with the Facebook id as openid, typed
                    // "facebook".
                    request.AddData("naid", KID.naid);
                    request.AddData("openid", id);
                    request.AddData("type", "facebook");
                    Facade.Instance.SendRequest(request);
                }
            }
            else
                ZENLANIX.Debug.Log("OnLoginFaceBook Refuse Duplication Send");
        }
        else
            ZENLANIX.Debug.LogError("OnLoginFaceBook not valid id param!!");
    }

    #region [send msg]
    /// <summary>
    /// Opens the login dialog only when neither this session's login flag nor a stored facebookId
    /// is set; otherwise it pushes an already-logged-in notice.
    /// </summary>
    public void LoginFacebook()
    {
        string facebookId = GlobalInfoUtil.facebookId;
        //fb已经授权 服务器有返回值
        if (mAuthed || !string.IsNullOrEmpty(facebookId))
        {
            ZENLANIX.Debug.Log("can not pop  up the facebook dialog\n");
            string txtContent = StringUtil.GetString("facebook.alreadylogin", string.Empty);
            ConfirmDialogeData confirmdata = new ConfirmDialogeData(txtContent, string.Empty, ConfirmDialogeData.ButtonFlag.OK, null);
            Facade.Instance.stateManager.PushState("confirmDialoge", confirmdata);
        }
        else
        {
            ZENLANIX.Debug.Log("can pop  up the facebook dialog\n");
            innerView.login();
        }
    }
    #endregion
    
}
