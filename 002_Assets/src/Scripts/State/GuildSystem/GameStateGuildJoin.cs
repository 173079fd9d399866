/*
 * Lists the guilds from a lookup result handed in on entry and lets the player open one guild's
 * details and ask to join it. OnEnter binds the labels and buttons, registers a data store, fills
 * it with one row per guild plus a trailing "show more" row, and links the grid to it. Clicking a
 * row opens the detail panel and stores that guild in curGuildItem, which the join button then
 * reads. A "GuildService.join" reply swaps this state for "GuildMain", and OnLeave pops the screen
 * and deletes the store.
 */
using UnityEngine;
using ZENLANIX.DS;
using ZENLANIX.Net;
using ZENLANIX.UI;
using ZENLANIX.State;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

class GameStateGuildJoin : GameState
{
  public const string StateName = "GuildJoin";
  /// <summary>
  /// Key under which the row list lives; initDataStore and the grid link both find the store by
  /// this name at the "list" path.
  /// </summary>
  public const string DataStore_GuildJoin = "DataStoreGuildJoin";

  private GuildLookupVO guildLookupData;
  /// <summary>
  /// Set when a detail panel opens and read by onClickJoinBtn; it is never cleared, so it keeps the
  /// last guild opened.
  /// </summary>
  private GuildItem curGuildItem;
  private GuildItemDataList itemDataList;

  private UIGrid guildItemGrid;
  private UINode detailInfoNode;
  private UINode maskNode;
  private UINode joinBtnNode;

  private UILabel guildNameLabel;
  private UILabel leaderLabel;
  private UILabel rankLabel;
  private UILabel mightLabel;
  private UILabel membersLabel;
  private UILabel levelsLabel;
  private UILabel descLabel;
  private UILabel joinBtnLabel;

  private UIScreen backMaskScreen;

  public GameStateGuildJoin ()
  {
  }

  public override string id {
    get { return StateName; }
  }

  public override void Initialize()
  {
  }

  public override void Dispose()
  {
    base.Dispose();
  }

  protected override void OnEnter(object data)
  {
    // Any entry data that is not a GuildLookupVO becomes null here.
    guildLookupData = data as GuildLookupVO;
    if (guildLookupData == null) {
      ZENLANIX.Debug.LogWarning ("The guildLookupData is null! Cann't enter GuildJoin!");
      PopState ();
    }

    UIScreen screen = CreateScreen (StateName);

    detailInfoNode = screen.GetUINode ("DetailInfo");
    maskNode = screen.GetUINode ("Mask");

    guildNameLabel = screen.GetUINode ("detailInfo_title") as UILabel;
    leaderLabel = screen.GetUINode ("value_leader") as UILabel;
    rankLabel = screen.GetUINode ("value_rank") as UILabel;
    mightLabel = screen.GetUINode ("value_might") as UILabel;
    membersLabel = screen.GetUINode ("value_mem") as UILabel;
    levelsLabel = screen.GetUINode ("value_level") as UILabel;
    descLabel = screen.GetUINode ("GuildDescLabel") as UILabel;
    joinBtnLabel = screen.GetUINode ("Join_label") as UILabel;
    guildItemGrid = screen.GetUINode ("GuildItemList") as UIGrid;
    // The store must exist before CreateGuildItemList, because initDataStore fetches it by name.
    registerDataStore ();
    itemDataList = new GuildItemDataList ();
    CreateGuildItemList ();

    UINode closeBtn = screen.GetUINode ("CloseBtn");
    if (closeBtn != null) {
      UIEventListener listener = UIEventListener.Get(closeBtn.gameObject);
      listener.onClick = onClickCloseBtn;
    }
    UINode detailInfoCloseBtn = screen.GetUINode ("detailInfo_CloseBtn");
    if (detailInfoCloseBtn != null) {
      UIEventListener listener = UIEventListener.Get(detailInfoCloseBtn.gameObject);
      listener.onClick = onClickDetailInfoCloseBtn;
    }
    joinBtnNode = screen.GetUINode ("JoinBtn");
    if (joinBtnNode != null) {
      UIEventListener listener = UIEventListener.Get(joinBtnNode.gameObject);
      listener.onClick = onClickJoinBtn;
    }

    PushScreen (screen);
  }

  protected override void OnLeave()
  {
    PopScreen ();
    unregisterDataStore ();
  }

  public override bool OnNetEvent(string id, JToken data)
  {
    switch (id) {
      // Reply to the direct join sent by onClickJoinBtn; the parsed GuildVO goes to "GuildMain"
      // after this state is popped, and true marks the event handled, while other ids return
      // false.
      case "GuildService.join":
        GuildVO guild = ZENLANIX.JSON.ParseObject<GuildVO> (data.ToString ());
        PopState();
        PushState ("GuildMain", guild);
        return true;

      default:
        return false;
    }
  }
  //---------------------------------------------------------------GuildItemList start
  private void CreateGuildItemList()
  {
    if (guildLookupData == null) {
      return;
    }

    // Drops the last row, the earlier "show more" placeholder, so guilds are appended before one
    // new placeholder; e.g. 3 guilds plus placeholder, then 2 more guilds, gives 3 + 2 + 1 = 6
    // rows.
    int count = itemDataList.list.Count;
    if (count > 0) {
      itemDataList.list.RemoveAt (count - 1);
    }

    foreach (GuildItem item in guildLookupData.guilds) {
      GuildItemData itemData = new GuildItemData ();
      itemData.item = item;
      itemDataList.list.Add (itemData);
    }

    // Placeholder row with no guild and showMore set, always last.
    GuildItemData lastItem = new GuildItemData ();
    lastItem.showMore = true; 
    itemDataList.list.Add (lastItem);

    initDataStore (itemDataList);

    UICustomListLink guildItemLink = UICustomListLink.Link<GuildItemDataLink> (guildItemGrid, DataStore_GuildJoin, "list");
    // Rows raise "ClickNormalPal" with their GuildItem, which opens the detail panel for it.
    guildItemLink.actions.On<GuildItem> ("ClickNormalPal", OnOpenGuildDetailInfo);
  }
  //-------------------------------------------------------------- Utils-----
  private void ShowMask(bool show)
  {
    if (show) {
      // Shown and hidden by the same "ScreenMask" name, so hiding removes whatever screen has that
      // name.
      backMaskScreen = CreateScreen ("ScreenMask");
      PushScreen (backMaskScreen);
    } else {
      RemoveScreen ("ScreenMask");
    }
  }

  private void registerDataStore()
  {
    CreateDataStoreClass<GuildItemDataList> (DataStore_GuildJoin);
  }

  private void unregisterDataStore()
  {
    DeleteDataStore (DataStore_GuildJoin);
  }

  private void initDataStore(GuildItemDataList itemList)
  {
    ZENLANIX.DS.DataStore dataStore = GameState.GetDataStore (DataStore_GuildJoin);
    // Puts the list object itself into the store under "list", the path the grid link reads.
    dataStore.SetValue ("list", itemList.list);
  }

  private void onClickCloseBtn(GameObject obj)
  {
    PopState ();
  }

  private void onClickDetailInfoCloseBtn(GameObject obj)
  {
    maskNode.gameObject.SetActive (false);
    detailInfoNode.gameObject.SetActive (false);
  }

  public void OnOpenGuildDetailInfo(GuildItem item)
  {
    maskNode.gameObject.SetActive (true);
    detailInfoNode.gameObject.SetActive (true);

    curGuildItem = item; 

    setDetailInfoContent (item);
  }

  private void setDetailInfoContent(GuildItem item)
  {
    if (item == null) {
      return;
    }

    guildNameLabel.SetData (item.name);
    leaderLabel.SetData (item.leader);
    rankLabel.SetData (item.rank);
    mightLabel.SetData (item.mights);
    // Shows "members/maxMember", e.g. 12 and 30 give "12/30".
    membersLabel.SetData (item.members.ToString() + "/" + item.maxMember.ToString());
    levelsLabel.SetData (item.level);
    descLabel.SetData (item.desc);

    // joinType 1 means a direct join, 2 a join request; any other value turns the button node's
    // enabled flag off and shows the invite-only text.
    if (item.joinType == 1) {
      joinBtnNode.enabled = true;
      joinBtnLabel.SetData (StringUtil.GetString("guild.new.join"));
    } else if (item.joinType == 2) {
      joinBtnNode.enabled = true;
      joinBtnLabel.SetData (StringUtil.GetString("guild.join.request"));
    } else {
      joinBtnNode.enabled = false;
      joinBtnLabel.SetData (StringUtil.GetString("guild.rule.invite"));
    }
  }

  private void onClickJoinBtn(GameObject obj)
  {
    if (curGuildItem == null) {
      return;
    }

    // Mirrors setDetailInfoContent: type 1 sends "GuildService.join", whose reply OnNetEvent
    // handles, type 2 sends "GuildService.request", and other types send nothing; both send the id
    // as a string with no callback.
    if (curGuildItem.joinType == 1) {
      Request request = GameState.GetRequest ("GuildService.join");
      request.AddData ("guildId", curGuildItem.id.ToString());
      GameState.SendRequest(request, null);
    } else if (curGuildItem.joinType == 2) {
      Request request = GameState.GetRequest ("GuildService.request");
      request.AddData ("guildId", curGuildItem.id.ToString());
      GameState.SendRequest(request, null);
    }

    // The panel and mask close whether or not a request went out.
    maskNode.gameObject.SetActive (false);
    detailInfoNode.gameObject.SetActive (false);
  }
}
