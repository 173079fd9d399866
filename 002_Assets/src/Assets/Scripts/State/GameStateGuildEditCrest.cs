/*
 * Crest editor for a guild. On entry it builds fresh crest shape, style, emblem and colour lists
 * from the GDSUtil.gdsVO tables and looks up three list widgets on its screen. Both the save and
 * close buttons are routed to OnClickSaveBtn, which pops the state and sends "editCrest". The
 * "editCrest" reply is parsed as a GuildVO: status 0 pops a state, and any other status pushes
 * "GuildMain" with the reply.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;
using ZENLANIX.Net;
using ZENLANIX;
using ZENLANIX.UI;
using ZENLANIX.State;

using MessageHandler = ZENLANIX.Action<ZENLANIX.Net.Response>;

internal class GameStateGuildEditCrest : GameState {
	
	public const string StateName = "GuildEditCrest";
	/// <summary>
	/// Static, so it is shared by every instance and keeps its value between entries. Within this
	/// class it is read and cleared only in OnClickCloseBtn.
	/// </summary>
	public static bool bFirstTimeEditCrest = false;
	private GuildVO guildData;
	private CrestShapeList shapeList;
	private CrestStyleList styleList;
	private CrestEmblemList emblemList;
	private CrestColorList colorList;
	private CrestSetting curSetting;
	private UIGrid ui_shapeList;
	private UIScrollGrid ui_styleList;
	private UIScrollGrid ui_emblemList;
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
		guildData = data as GuildVO;
		if (guildData == null)
		{
			ZENLANIX.Debug.LogWarning ("The guildData is null! Cann't enter GuildEditCrest!");
			PopState();
		}
		// New list objects are created on every entry, so nothing from a previous visit carries
		// over.
		shapeList = new CrestShapeList();
		styleList = new CrestStyleList();
		emblemList = new CrestEmblemList();
		colorList = new CrestColorList();
		curSetting = new CrestSetting();
		UIScreen screen = CreateScreen(id);
		// The lookups use as-casts, so a node of another widget type leaves the matching field
		// null. A null root leaves all three fields unchanged.
		this.GetUIElement(screen);
		
		UINode saveBtn = screen.GetUINode("SaveBtn");
		UIEventListener listener;
		listener = UIEventListener.Get(saveBtn.gameObject);
		listener.onClick = OnClickSaveBtn;
		UINode closeBtn = screen.GetUINode("CloseBtn");
		listener = UIEventListener.Get(closeBtn.gameObject);
		listener.onClick = OnClickSaveBtn;
		// The lists are filled before the screen is pushed.
		this.SetUIContent();
		PushScreen(screen);
	}
	
	protected override void OnLeave(){
		PopScreen();
	}
	
	public override bool OnNetEvent(string id, JToken data){
		
		switch(id){
		case "editCrest":
			// Example: a reply with status 0 pops a state, while status 2 pushes "GuildMain" with
			// the reply. A null parse does neither, and every path returns false.
			var checkCrestResultData = JSON.ParseObject<GuildVO>(data.ToString());			
			if(checkCrestResultData != null)
			{
				if( checkCrestResultData.status == 0)
				{
					PopState();
				}
				else
				{
					PushState("GuildMain", checkCrestResultData);
				}
			}
			return false;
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
	
	private void OnClickCloseBtn(GameObject obj)
	{
		if(bFirstTimeEditCrest)
		{
			Request req = GetRequest("editCrest");
			PopState();
		}
		else
		{
			PopState();
			bFirstTimeEditCrest = false;
		}
	}
	
	/// <summary>
	/// The state is popped first, then "editCrest" is sent carrying only what GetRequest itself
	/// supplies.
	/// </summary>
	private void OnClickSaveBtn(GameObject obj)
	{
		PopState();
		Request req = GetRequest("editCrest");
		SendRequest(req);
	}
	/// <summary>
	/// Clearing first means refilling the same lists never duplicates their entries.
	/// </summary>
	private void ClearAllList()
	{
		shapeList.list.Clear();
		styleList.list.Clear();
		emblemList.list.Clear();
		colorList.list.Clear();
	}
	
	private void GetUIElement(UIScreen root){
		if(root!=null){
			ui_shapeList = root.GetUINode("ShapeList") as UIGrid;
			ui_styleList = root.GetUINode("StyleList") as UIScrollGrid;
			ui_emblemList = root.GetUINode("EmblemList") as UIScrollGrid;
		}
	}
	
	/// <summary>
	/// Copies each GDS table into its matching list, one entry per row, in table order.
	/// </summary>
	private void SetUIContent(){
		this.ClearAllList();
		var shapeDataList = GDSUtil.gdsVO.CrestShape;
		foreach (GDS_CrestShape shape in shapeDataList){
			shapeList.list.Add(shape);
		}
		var styleDataList = GDSUtil.gdsVO.CrestStyle;
		foreach (GDS_CrestStyle shape in styleDataList){
			styleList.list.Add(shape);
		}
		var emblemDataList = GDSUtil.gdsVO.CrestEmblem;
		foreach (GDS_CrestEmblem shape in emblemDataList){
			emblemList.list.Add(shape);
		}
		var colorDataList = GDSUtil.gdsVO.CrestColor;
		foreach (GDS_CrestColor shape in colorDataList){
			colorList.list.Add(shape);
		}
	}
}
