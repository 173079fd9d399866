/*
 * Runs a language-picker state. Initialize loads the config/Language text asset once. OnEnter
 * copies that text into a JSON data store, and a grid of language buttons is linked to that store.
 * SelectLanguage records the chosen id in a static field. The ok menu item compares that id with
 * the app's current language: if they match it just pops the state, otherwise it saves the new
 * language and shows a restart prompt. OnLeave removes the data store and pops screen group 10,
 * which OnEnter pushed.
 */
using ZENLANIX;
using ZENLANIX.State;
using FC.DS;
using ZENLANIX.UI;

using UnityEngine;

public class GameStateLanguage : GameState {
	/// <summary>
	/// SelectLanguage calls this optional callback before storing the id. OnEnter resets it to
	/// null, so a handler must be assigned after the state is entered.
	/// </summary>
	public static Select SelecfFunc;
	public const string StateName = "Language";
	public const string LangDataStore = "LanguageDataStore";
	public const string PlayerPrefLanguage = "Playerpref_Langauage";
	
	private string LanguageString = string.Empty;

	public GameStateLanguage() {
	}

    /// <summary>
    /// Static because SelectLanguage is static and has to write the pending choice. OnEnter seeds
    /// it with the current app language, so pressing ok without picking anything counts as no
    /// change.
    /// </summary>
    static string selectLangId = string.Empty;
	public override string id {
		get {
			return StateName;
		}
	}
	
	public override void Dispose ()
	{
		base.Dispose ();
	}

	public delegate void Select(string id);
	public static void SelectLanguage(string strlang)
	{
		if(SelecfFunc != null){
			SelecfFunc(strlang);
		}
        selectLangId = strlang;
	}
	
	public override void Initialize ()
	{
        TextAsset textAsset = Assets.Load<TextAsset>("config/Language");
        LanguageString = textAsset.text;
	}

	protected override void OnEnter(object data) 
	{
        selectLangId = AppMgr.GetAppLang();
        SelecfFunc = null;

		DataStoreJson langData = CreateDataStoreJson (LangDataStore);

        langData.SetValue(string.Empty, LanguageString);

        UIScreen screen = CreateScreen(StateName);

        UIGrid btnGrid = screen.GetUINode("gridLang") as UIGrid;
        UICustomListLink uicustomlist = UICustomListLink.Link<LanguageBtnDataLink>(btnGrid, LangDataStore, "lang");

        UINode close = screen.GetUINode("close");
        UIEventListener.Get(close.gameObject).onClick = Close;
        PushScreen(screen,10);

		SetMenuAndBackground ();
	}

    void OnSave(GameStateMenu.MenuDataItem go)
    {
        // If the pending id equals the current language, the state is simply popped and nothing is
        // saved.
        if (selectLangId == AppMgr.GetAppLang())
        {
            PopState();
            return;
        }

        AppMgr.SetLanguage(selectLangId);
		Facade.Instance.dataStoreManager.clearDataStoreVersion("string");
        AppMgr.ShowRestartGame(string.Empty, StringUtil.GetString("setting.tip.saveLanguage"));
    }


	protected override void OnLeave() 
	{
		DeleteDataStore(LangDataStore);
		PopScreen (10);
	}
	
	protected override void OnContinued(string prevID)
	{
		SetMenuAndBackground ();
	}
	
	void SetMenuAndBackground() 
	{
		GameStateMenu.MenuData menuData = new GameStateMenu.MenuData();
        menuData.AddMenuItem("ok", "sidebar.common.ok", null, OnSave, false, false);
        menuData.AddMenuItem("back", "sidebar.common.back", "PopState");
        ActiveState("menu", menuData);
		ActiveState("Background","Art/Common/background/common_bg");
	}
	
    private void Close(UnityEngine.GameObject obj)
    {
		GameState.GotoState ("chrome");
    }
	

}
