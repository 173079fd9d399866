/*
 * Guild creation form. On entry it requires a GuildVO, enables the create button only if the
 * player's gold covers guildData.needGold, and colours the price label to match. Clicking create
 * trims and validates the name: a bad name opens a confirm dialog, and a good one sends
 * "GuildService.createGuild". The "createGuild" net event replaces this state with
 * "GuildEditCrest", carrying the guild data from the reply.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;
using ZENLANIX.Net;
using ZENLANIX;
using ZENLANIX.UI;
using ZENLANIX.State;

using MessageHandler = ZENLANIX.Action<ZENLANIX.Net.Response>;

internal class GameStateGuildCreate : GameState {
	
	public const string StateName = "GuildCreate";
	private GuildVO guildData;
	private CreateInfo createInfo = new CreateInfo();
	/// <summary>
	/// Sent as the guild "type". Nothing in this class changes it, so every request goes out with
	/// 0.
	/// </summary>
	private int joinType = 0;
	private UINode createBtn;
	private UIInput nameInput;
	private UIInput descInput;
	private UIScreen backMaskScreen;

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
		// Null or non-GuildVO data pops the state and returns before any screen is created.
		guildData = data as GuildVO;
		if (guildData == null)
		{
			ZENLANIX.Debug.LogWarning ("The guildData is null! Cann't enter GuildCreate!");
			PopState();
			return;
		}
		UIScreen screen = CreateScreen(id);
		
		UINode textbg = screen.GetUINode("NameTextBg");
		nameInput = textbg.GetComponent<UIInput>();

		UINode desc = screen.GetUINode("DescTextBg");
		descInput = desc.GetComponent<UIInput>();

		int playerMoney = PlayerInfoUtil.gold;
		// Example: 500 gold against needGold 1000 gives false, so the button is not clickable and
		// the price turns red. Equal amounts allow creation.
		bool mayCreate = playerMoney >= guildData.needGold;
		createBtn = screen.GetUINode("CreateBtn");
		if(createBtn != null)
		{	
			createBtn.click = mayCreate;
			
			UIEventListener listener = UIEventListener.Get(createBtn.gameObject);
			listener.onClick = OnClickCreateBtn;
		}
		UILabel priceStr = screen.GetUINode("price") as UILabel;
		if(priceStr != null)
		{
			priceStr.SetData(guildData.needGold.ToString());
			if(mayCreate)
				priceStr.color = Color.white;
			else
				priceStr.color = Color.red;
		}
		UINode closeBtn = screen.GetUINode("CloseBtn");
		if(closeBtn != null)
		{
			UIEventListener listener = UIEventListener.Get(closeBtn.gameObject);
			listener.onClick = OnClickCloseBtn;
		}
		PushScreen(screen);
	}
	void fixHardCodeStr(UIScreen root, string ui_id,string string_id){
		string tmp = StringUtil.GetString(string_id);
		UILabel tmpLabel = root.GetUINode(ui_id) as UILabel;
		tmpLabel.SetData(tmp);
	}
	protected override void OnLeave(){
		PopScreen();
	}
	
	public override bool OnNetEvent(string id, JToken data){
		
		switch(id){
		case "createGuild":
			// PopState runs before PushState, so the form is replaced by the crest editor rather
			// than left underneath it.
			var newGuildData = JSON.ParseObject<GuildVO>(data.ToString());
			PopState();
			PushState("GuildEditCrest", newGuildData);
			return false;
		default:
			return false;
		}
	}
	/// <summary>
	/// True pushes a fresh "ScreenMask" screen; false removes it by name.
	/// </summary>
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
		createInfo.joinType = joinType;
		// Only the name is trimmed; the description is sent exactly as typed.
		createInfo.name = nameInput.value.Trim();
		createInfo.desc = descInput.value;
		// The name must be 3 to 16 characters after trimming, using only letters, digits and
		// underscores. "ab_" passes, "my guild" fails on the space, and a 17-character name fails
		// on length. An empty name passes IsValidGuildString but fails the length check.
		if(IsValidGuildString(createInfo.name) == false || createInfo.name.Length < 3 || createInfo.name.Length > 16) 
		{
			string msgInvalidName = StringUtil.GetString("guild.create.nameTip");
			ConfirmDialogeData cdd = new ConfirmDialogeData(msgInvalidName,string.Empty,ConfirmDialogeData.ButtonFlag.OK,null,false,0);
			PushState("confirmDialoge",cdd);
			return;
		}
		Request req = GetRequest("GuildService.createGuild");
		req.AddData("name", createInfo.name);
		req.AddData("description", createInfo.desc);
		req.AddData("type", joinType);
		SendRequest(req);

	}
	
	private void OnClickCloseBtn(GameObject obj)
	{
		PopState();
	}
	
	/// <summary>
	/// char.IsLetterOrDigit also accepts non-Latin letters and digits, and underscore is the only
	/// other character allowed. A string with no characters returns true.
	/// </summary>
	public static bool IsValidGuildString(string name)
	{
		char[] chars = name.ToCharArray();
		foreach (char c in chars) {
			if(c == '_') continue;
			if(char.IsLetterOrDigit(c) == false)
				return false;
		}
		return true;		
	}
}
