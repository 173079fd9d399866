/*
 * Builds the settings screen. OnEnter looks up the music and sound-effect toggle nodes and wires
 * click handlers for them and for the navigation links. It then seeds the local on/off flags from
 * SoundHelper and replaces fixed label text with localized strings. Each switch is drawn by four
 * nodes, whose active states updateMusicUI or updateSfxUI set together. The toggle handlers act
 * only when a click changes the flag, and then write both the local flag and SoundHelper.
 * SetMenuAndBackground fills the side menu with account items and a back entry, and runs again in
 * OnContinued when a pushed state returns. OnLeave pops screen group 10 and disables the menu
 * state.
 */
using ZENLANIX;
using ZENLANIX.UI;
using FC.DS;
using ZENLANIX.State;

using ValnoVia.Core;

using Newtonsoft.Json.Linq;

using UnityEngine;



internal class GameStateSettings : GameState {
	
	public const string StateName = "Settings";

	/// <summary>
	/// Each switch has selected and unselected images for both its On and Off buttons.
	/// updateMusicUI and updateSfxUI set the four nodes of a switch in one step, so within each
	/// button exactly one image is active.
	/// </summary>
	UINode musicOnSelNode;
	UINode musicOnUnSelNode;
	UINode musicOffSelNode;
	UINode musicOffUnSelNode;

	UINode sfxOnSelNode;
	UINode sfxOnUnSelNode;
	UINode sfxOffSelNode;
	UINode sfxOffUnSelNode;
	
	/// <summary>
	/// Local copies of SoundHelper's flags, refreshed in OnEnter. The click handlers compare
	/// against them, so a click on the option already chosen does nothing and plays no tap sound.
	/// </summary>
	private bool isMusicOn = true;
	private bool isSfxOn = true;

	string pvivacyURL = "https://privacy.example/mobile/app/en/privacy-policy.html";
	string termOfServiceURL = "https://publisher.example/terms-of-service";
	
	public GameStateSettings()
	{
	}
	
	public override string id 
	{
		get 
		{
			return StateName;
		}
	}

	public override void Initialize()
	{
		
	}
	
	public override void Dispose()
	{
		base.Dispose();
	}
	
	override protected void OnContinued(string prevID)
	{
		SetMenuAndBackground();
	}
	
	protected override void OnEnter (object data)
	{
		UIScreen screen = CreateScreen(StateName);
		
		musicOnSelNode = screen.GetUINode ("MusicOnSel");
		musicOnUnSelNode = screen.GetUINode ("MusicOnUnSel");
		UINode musicOnBtn = screen.GetUINode ("MusicOn");
		UIEventListener uiListener = UIEventListener.Get(musicOnBtn.gameObject);
		uiListener.onClick = OnClickMusicOn;
		
		musicOffSelNode = screen.GetUINode ("MusicOffSel");
		musicOffUnSelNode = screen.GetUINode ("MusicOffUnSel");
		UINode musicOffBtn = screen.GetUINode ("MusicOff");
		uiListener = UIEventListener.Get(musicOffBtn.gameObject);
		uiListener.onClick = OnClickMusicOff;
		
		sfxOnSelNode = screen.GetUINode ("SFXOnSel");
		sfxOnUnSelNode = screen.GetUINode ("SFXOnUnSel");
		UINode sfxOnBtn = screen.GetUINode ("SFXOn");
		uiListener = UIEventListener.Get(sfxOnBtn.gameObject);
		uiListener.onClick = OnClickSfxOn;
		
		sfxOffSelNode = screen.GetUINode ("SFXOffSel");
		sfxOffUnSelNode = screen.GetUINode ("SFXOffUnSel");
		UINode sfxOffBtn = screen.GetUINode ("SFXOff");
		uiListener = UIEventListener.Get(sfxOffBtn.gameObject);
		uiListener.onClick = OnClickSfxOff;

        UINode goChrome = screen.GetUINode ("GoChrome");
        uiListener = UIEventListener.Get(goChrome.gameObject);
        uiListener.onClick = OnGoToChrome;

		UINode privacyNode =screen.GetUINode ("Privacy");
		uiListener = UIEventListener.Get(privacyNode.gameObject);
        uiListener.onClick = OnClickPrivacyBtn;

		UINode termOfServiceNode =screen.GetUINode ("TermService");
		uiListener = UIEventListener.Get(termOfServiceNode.gameObject);
		uiListener.onClick = OnClickTermOfServiceBtn;
		
		// The flags are read before the images are updated, so the selected images match the
		// current sound settings when the screen opens.
		this.isMusicOn = SoundHelper.isMusicOn;
		this.isSfxOn = SoundHelper.isSFXOn;
		
		updateMusicUI (this.isMusicOn);
		updateSfxUI (this.isSfxOn);

        UIEventListener uilanguage = UIEventListener.Get(screen.GetUINode("ID_Language").gameObject);
        uilanguage.onClick = this.OnClickLanguage;

		UIEventListener uihelp = UIEventListener.Get(screen.GetUINode("ID_Help").gameObject);
		uihelp.onClick = this.OnClickHelp;

		// Each call swaps a label's designed text for the localized string of the given key. The
		// On and Off labels of both switches reuse the same two keys.
		fixHardCodeStr (screen, "Title_Setting", "setting.title");
		fixHardCodeStr (screen, "MusicLabel", "setting.music");
		fixHardCodeStr (screen, "SFX_label", "setting.sfx");
		fixHardCodeStr (screen, "on1_lablel", "setting.on");
		fixHardCodeStr (screen, "off1_label", "setting.off");
		fixHardCodeStr (screen, "on2_label", "setting.on");
		fixHardCodeStr (screen, "off2_label", "setting.off");
		fixHardCodeStr (screen, "PrivacyPolicyLabel", "setting.privacypolicy");
		fixHardCodeStr (screen, "TermOfServiceLabel", "setting.link.termofservice");

		// The menu and background are set before the screen is pushed. OnContinued repeats this
		// step because a pushed state, such as Language, activates the menu with its own items.
		SetMenuAndBackground();
		PushScreen(screen,10);
	}

	/// <summary>
	/// Looks up the node at nodePath under root and sets it to the localized string for keyStr. The
	/// cast uses as, so a node that is not a UILabel yields null and the SetData call then throws.
	/// </summary>
	void fixHardCodeStr(UINode root, string nodePath, string keyStr)
	{
		UILabel targetLabel = root.GetUINode (nodePath) as UILabel;
		string retStr = StringUtil.GetString (keyStr);
		targetLabel.SetData (retStr);
	}
	
	protected override void OnLeave()
	{
		PopScreen(10);
		DisableState("menu");
	}
	
	void SetMenuAndBackground()
	{
		GameStateMenu.MenuData menuData = new GameStateMenu.MenuData();
		menuData.AddMenuItem("privetorID", "sidebar.PrivetorID", null, OnGotoPrivetorID , false, false);
		menuData.AddMenuItem("facebook", "sidebar.Facebook", null, OnGotoFaceBook, false, false);
		menuData.AddMenuItem("googleGameCenter", "sidebar.GoogleGameCenter", null, OnGotoGameCenter, false, false);
		int wbStatus = GameState.GetDataStore("globalinfo").GetValue<int>("wbStatus");
		menuData.AddMenuItem("back", "sidebar.common.back", "GotoChrome");
		
		ActiveState("menu", menuData);
		ActiveState("Background","Art/Common/background/common_bg");
	}
	
	private void OnGoToChrome(GameObject obj)
	{
		GameState.GotoState("chrome", null, true);
        SoundHelper.PlaySFX("UI/Button/Tap");
	}

    private void OnGotoFaceBook(GameStateMenu.MenuDataItem go)
	{
		KBFacebookMgr.Instance.LoginFacebook();
	}

    private void OnGotoPrivetorID(GameStateMenu.MenuDataItem go)
	{
		GameState.PushState("PrivetorID");
	}

	void OnWBPlay(GameStateMenu.MenuDataItem go)
	{
		GameState.PushState(GameStateWBPlay.StateName);
	}

	private void OnGotoGameCenter(GameStateMenu.MenuDataItem go)
	{
		// Only an authenticated player reaches the gamecenter_dialog state. Otherwise the
		// manager's OnLoginSucess is called with false.
		if(!KBGameCenterMgr.Instance.IsAuthenticated())
		{
			KBGameCenterMgr.Instance.OnLoginSucess (false);
		}
		else
		{
			GameState.PushState("gamecenter_dialog");
		}
	}

	private void OnClickPrivacyBtn(GameObject obj)
	{
        SoundHelper.PlaySFX("UI/Button/Tap");
		Application.OpenURL (pvivacyURL);
	}

	void OnClickTermOfServiceBtn(GameObject obj)
	{
		SoundHelper.PlaySFX("UI/Button/Tap");
		Application.OpenURL(termOfServiceURL);
	}
	
	/// <summary>
	/// All four toggle handlers share one pattern. They act only when the click changes the current
	/// flag, then update the images, the local flag and SoundHelper together, and play the tap
	/// sound.
	/// </summary>
	private void OnClickMusicOn(GameObject obj)
	{
		if(!isMusicOn)
		{
			updateMusicUI(true);
			this.isMusicOn = true;
			SoundHelper.isMusicOn = true;
			
			//播放按钮音效
            SoundHelper.PlaySFX("UI/Button/Tap");
		}
	}
	
	private void OnClickMusicOff(GameObject obj)
	{
		if(isMusicOn)
		{
			updateMusicUI(false);
			this.isMusicOn = false;
			SoundHelper.isMusicOn = false;
			//播放按钮音效
            SoundHelper.PlaySFX("UI/Button/Tap");
		}
	}
	
	private void OnClickSfxOn(GameObject obj)
	{
		if(!isSfxOn)
		{
			updateSfxUI(true);
			this.isSfxOn = true;
			SoundHelper.isSFXOn = true;
			//播放按钮音效
            SoundHelper.PlaySFX("UI/Button/Tap");
		}
	}
	
	private void OnClickSfxOff(GameObject obj)
	{
		if(isSfxOn)
		{
			updateSfxUI(false);
			this.isSfxOn = false;
			SoundHelper.isSFXOn = false;
			
			//播放按钮音效
            SoundHelper.PlaySFX("UI/Button/Tap");
		}
	}
	
	/// <summary>
	/// The parameter shadows the isMusicOn field. This method changes only the images and leaves
	/// both flags to the caller. For example, passing false shows the On button's unselected image
	/// and the Off button's selected image.
	/// </summary>
	void updateMusicUI(bool isMusicOn)
	{
		musicOnSelNode.gameObject.SetActive(isMusicOn);
		musicOnUnSelNode.gameObject.SetActive(!isMusicOn);
		
		musicOffSelNode.gameObject.SetActive(!isMusicOn);
		musicOffUnSelNode.gameObject.SetActive(isMusicOn);
	}
	
	void updateSfxUI(bool isSfxOn)
	{
		sfxOnSelNode.gameObject.SetActive(isSfxOn);
		sfxOnUnSelNode.gameObject.SetActive(!isSfxOn);
		
		sfxOffSelNode.gameObject.SetActive(!isSfxOn);
		sfxOffUnSelNode.gameObject.SetActive(isSfxOn);
	}

    /// <summary>
    /// Language is pushed rather than entered with GotoState, and its ok and back items pop it.
    /// When it pops, OnContinued runs here and rebuilds this state's menu.
    /// </summary>
    void OnClickLanguage(GameObject obj)
    {
        GameState.PushState(GameStateLanguage.StateName);
    }

	void OnClickHelp(GameObject obj)
	{
		GameState.PushState("help");
	}

}
