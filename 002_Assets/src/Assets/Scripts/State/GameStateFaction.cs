/*
 * Builds a four-entry faction list on each entry and publishes it to a named data store. It binds
 * four screen nodes to those entries by index, so a click opens "CardDesc" with the chosen entry.
 * Initialize registers the store class before OnEnter writes to it. OnEnter must fill dsFactions
 * before linking, because each link reads its entry through an index path from "[0]" to "[3]".
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using ZENLANIX.Net;
using ZENLANIX;
using ZENLANIX.UI;
using ZENLANIX.State;

using MessageHandler = ZENLANIX.Action<ZENLANIX.Net.Response>;

public class GameStateFaction : GameState {
	public const string StateName = "FactionSelect";
	
	private UINode humanNode;
	private UINode dwarfNode;
	private UINode hobbitNode;
	private UINode elfNode;
	
	public override string id {
		get{
			return StateName;
		}
	}
	
	public virtual bool IsStatic {
		get{
			return false;
		}
	}
	
	public override void Initialize(){
		// create a data store class
		CreateDataStoreClass<System.Collections.Generic.List<GameStateFaction.FactionInfo>>(DataStoreFactions);
	}
	
	public override void Dispose(){
		base.Dispose();
	}
	
	public override bool OnNetEvent(string id, JToken data){
		return false;
	}
	/// <summary>
	/// A plain record passed through the data store and then handed on to "CardDesc". The empty
	/// constructor lets it be built without arguments.
	/// </summary>
	public class FactionInfo
	{
		public string factionName;
		public int factionID;
		public DeckItemVO card;
		public FactionInfo(DeckItemVO data, string name, int faction)
		{
			factionName = name;
			factionID = faction;
			card = data;
		}
		public FactionInfo ()
		{
		}
	}
	/// <summary>
	/// The same list is reused on every entry and cleared at the top of OnEnter, so re-entering
	/// does not append a second set of four.
	/// </summary>
	public List<FactionInfo> dsFactions = new List<FactionInfo>();
	public const string DataStoreFactions = "DataStoreFactions";
	protected override void OnEnter(object data){
		dsFactions.Clear();
		// List order is not faction-ID order: index 0 holds faction 3, index 1 holds 1, index 2
		// holds 2 and index 3 holds 4. The node links below depend on these positions.
		DeckItemVO tmp = GDSUtil.GetCard("14005");
		dsFactions.Add(new FactionInfo(tmp, StringUtil.GetString("faction.name.3"), 3));
		tmp = GDSUtil.GetCard("24005");
		dsFactions.Add(new FactionInfo(tmp, StringUtil.GetString("faction.name.1"), 1));
		tmp = GDSUtil.GetCard("14004");
		dsFactions.Add(new FactionInfo(tmp, StringUtil.GetString("faction.name.2"), 2));
		tmp = GDSUtil.GetCard("24004");
		dsFactions.Add(new FactionInfo(tmp, StringUtil.GetString("faction.name.4"), 4));
		// The empty key sets the whole store value to the list, and the "[n]" paths index into it.
		GetDataStore(DataStoreFactions).SetValue(string.Empty, dsFactions);
		UIScreen screen = CreateScreen(id);
		PushScreen(screen);
		humanNode = screen.GetUINode("Human");
		dwarfNode = screen.GetUINode("Dwarf");
		hobbitNode = screen.GetUINode("Hobbit");
		elfNode = screen.GetUINode("Elf");
		// Each node gets its own link, and all four route "selectFaction" to the same handler,
		// which receives the entry at that node's index.
		DataLinkFaction dlf = DataLinkFaction.Link(humanNode,DataStoreFactions,"[0]");
		dlf.actions.On<FactionInfo>("selectFaction", OnSelect);
		dlf = DataLinkFaction.Link(dwarfNode,DataStoreFactions,"[1]");
		dlf.actions.On<FactionInfo>("selectFaction", OnSelect);
		dlf = DataLinkFaction.Link(hobbitNode,DataStoreFactions,"[2]");
		dlf.actions.On<FactionInfo>("selectFaction", OnSelect);
		dlf = DataLinkFaction.Link(elfNode,DataStoreFactions,"[3]");
		dlf.actions.On<FactionInfo>("selectFaction", OnSelect);
	}
	void OnSelect(FactionInfo info)
	{
		PushState("CardDesc", info);
	}
	protected override void OnLeave(){
		PopScreen();
	}
	protected override void OnShow(){
		// show background
		ActiveState("Background", "Art/Common/background/common_bg");
		// The background is activated and the "menu" state is disabled whenever this state is
		// shown.
		DisableState("menu");
	}
}
