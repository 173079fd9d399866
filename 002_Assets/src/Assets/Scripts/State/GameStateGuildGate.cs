/*
 * Entry screen for choosing to create or join a guild. On entry it requires a GuildVO, enables
 * create only when player level reaches guildData.needLevel, and fills four labels with localized
 * text. Create replaces this state with "GuildCreate", passing the same GuildVO. Join sends
 * "GuildService.lookupGuild", and the "lookupGuild" reply replaces this state with "GuildJoin",
 * carrying the parsed GuildLookupVO.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;
using ZENLANIX.Net;
using ZENLANIX;
using ZENLANIX.UI;
using ZENLANIX.State;

using MessageHandler = ZENLANIX.Action<ZENLANIX.Net.Response>;

internal class GameStateGuildGate : GameState {
	#region Member
	public const string StateName = "GuildGate";
	/// <summary>
	/// Page size for the lookup, sent as a string. Being public static, one value applies to every
	/// instance.
	/// </summary>
	public static int LOOKUP_COUNT = 16;
	private GuildVO guildData;
	/// <summary>
	/// Sent as "searchType". Nothing in this class changes it, so it stays 1.
	/// </summary>
	private int searchType = 1; 
	private UINode createBtn;
	private UINode limitDesc;
	private UIScreen backMaskScreen;
	#endregion
	
	#region statemachine
	public override string id {
		get{
			return StateName;
		}
	}
	
	public override void Initialize(){
		
	}
	
	public override void Dispose(){
		base.Dispose();
	}
	
	protected override void OnEnter(object data){
		guildData = data as GuildVO;
		if (guildData == null)
		{
			ZENLANIX.Debug.LogWarning ("The guildData is null! Cann't enter GuildGate!");
			PopState();
			return;
		}
		
		int playerLevel = PlayerInfoUtil.level;	
		// Example: level 9 against needLevel 10 gives false; level 10 or higher allows creation.
		bool allowCreate = playerLevel >= guildData.needLevel;
		UIScreen screen = CreateScreen(id);
		createBtn = screen.GetUINode("CreateBtn");
		if(createBtn != null)
		{	
			createBtn.click = allowCreate;
			UIEventListener listener = UIEventListener.Get(createBtn.gameObject);
			listener.onClick = OnClickCreateBtn;
			
		}

		UINode joinBtn = screen.GetUINode("JoinBtn");
		if(joinBtn != null)
		{
			UIEventListener listener = UIEventListener.Get(joinBtn.gameObject);
			listener.onClick = OnClickJoinBtn;
		}
		UINode closeBtn = screen.GetUINode("CloseBtn");
		if(closeBtn != null)
		{
			UIEventListener listener = UIEventListener.Get(closeBtn.gameObject);
			listener.onClick = OnClickCloseBtn;
		}

		{
			// Each brace block scopes its own tmp and ui, so the same names can be reused for the
			// next label.
			string tmp = StringUtil.GetString("guild.descriptions.new");
			UILabel ui = screen.GetUINode("Desc") as UILabel;
			ui.SetData(tmp);
		}
		{
			string tmp = StringUtil.GetString("guild.new.createorjoin");
			UILabel ui = screen.GetUINode("title") as UILabel;
			ui.SetData(tmp);
		}
		{
			string tmp = StringUtil.GetString("guild.new.create");
			UILabel ui = screen.GetUINode("create") as UILabel;
			ui.SetData(tmp);
		}{
			string tmp = StringUtil.GetString("guild.new.join");
			UILabel ui = screen.GetUINode("join") as UILabel;
			ui.SetData(tmp);
		}
		PushScreen(screen);
	}
	
	protected override void OnLeave(){
		PopScreen();
	}
	
	public override bool OnNetEvent(string id, JToken data){
		
		switch(id){
		case "lookupGuild":
			// A null parse logs and returns false, leaving this state in place. Success returns
			// true, unlike the other net handlers in these states.
			var lookupResultData = JSON.ParseObject<GuildLookupVO>(data.ToString());
			if(lookupResultData == null) {
				ZENLANIX.Debug.Log ("shit..the GuildLookupData is null..");
				return false;
			}
			PopState();
			PushState("GuildJoin", lookupResultData);
			return true;
		default:
			return false;
		}
	}
	void ShowMask (bool show)
	{
		if (show) {
			backMaskScreen = CreateScreen ("ScreenMask");
			PushScreen (backMaskScreen);
		} else {
			RemoveScreen ("ScreenMask");
		}
	}
	
	private void OnClickCreateBtn(GameObject obj)
	{
		// Pop before push, so the gate is replaced rather than stacked under the create form.
		PopState();
		PushState("GuildCreate", guildData);
	}
	
	private void OnClickJoinBtn(GameObject obj)
	{
		
		Request req = GetRequest("GuildService.lookupGuild");
		// An empty prefix with page "0" asks for the first page of LOOKUP_COUNT results. Every
		// value is sent as a string.
		req.AddData("prefix", string.Empty);
		req.AddData("page", "0");
		req.AddData("count", LOOKUP_COUNT.ToString());
		req.AddData("searchType", searchType.ToString());
		SendRequest(req);
	}
	
	private void OnClickCloseBtn(GameObject obj)
	{
		PopState();
	}
	#endregion
}
