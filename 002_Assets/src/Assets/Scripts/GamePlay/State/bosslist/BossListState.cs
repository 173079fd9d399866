/*
 * Shows the boss list screen. The state's list link binds one row to each entry of the "bossList"
 * array in the data store, and each row shows the boss name, level, battle count and a countdown
 * until the boss goes away. Rows keep a reference back to the state: a battle click starts a PVE
 * battle by battle id, and a finished countdown asks the state to request the list again. The
 * state also binds a party-style top info header, pushes its screen at depth 10 on enter and pops
 * depth 10 on leave.
 */
using ZENLANIX.Net;
using ZENLANIX.UI;
using FC.DS;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class BossItemLink : UIDataLink
{
    /// <summary>
    /// Must be assigned before index, because the index setter reads mParent.bossCount.
    /// </summary>
    public BossListState mParent;

    int mIndex = 0;

    UILabel mBossName;
    UITimer mBossTime;
    UILabel mLevel;
    UILabel mBattles;
    int mBattleId = 0;

    /// <summary>
    /// Cleared when the boss's time has already run out or its countdown ends. Battle clicks are
    /// ignored while it is false.
    /// </summary>
    bool mCanBattle = true;

    public int index
    {
        set
        {
            mIndex = value;
            // Selects the last row automatically. With 4 bosses, assigning index 3 gives 3 + 1 ==
            // 4, so it runs the same handler as a click on the row.
            if (value + 1 == mParent.bossCount)
            {
                OnItemClick(gameObject);
            }
        }
    }

    public override void OnDataChanged(object data)
    {
        JToken jt = data as JToken;
        if (null != jt)
        {
            string bossId = jt.Value<string>("bossId");
            mBossName.text = StringUtil.GetString("boss.name." + bossId, string.Empty);
            mBattleId = jt.Value<int>("battleId");
            string downcount = jt.Value<string>("downCount");
            int dieTime = jt.Value<int>("dieTime");
            mCanBattle = true;
            // A downCount of "-1" shows the undying text instead of a countdown, and that boss
            // stays battleable.
            if (downcount == "-1")
            {
                mBossTime.text = StringUtil.GetString("boss.downcount.undying", string.Empty);
            }
            else
            {
                // Remaining time is dieTime minus the current ZENLANIX time. For example, dieTime
                // 1000 and now 1030 give -30: battling is disabled and the value is raised to 1,
                // so the timer still starts and fires its end event.
                int timer = dieTime - ZENLANIX.Time.Now;
                if (timer <= 0)
                {
                    mCanBattle = false;
                }
                timer = Mathf.Max(1, timer);
                mBossTime.SetTimer(timer);
                mBossTime.timeEndEvent = OnTimerEnd;
            }
            mLevel.text = jt.Value<string>("level");
            // The "as UILabel" lookup leaves this field null when the node is not a UILabel, so
            // the battles label is written only when it is present.
            if (null != mBattles)
            {
                mBattles.text = jt.Value<string>("battles");
            }
        }
    }

    public static BossItemLink Link(UINode go, string dsID, string path)
    {
        // Reuses a component already on the node, so relinking the same row rebinds it instead of
        // adding a second component.
        BossItemLink link = go.GetComponent<BossItemLink>();
        if (null == link)
        {
            link = go.gameObject.AddComponent<BossItemLink>();
        }
        UINode temp = go.GetUINode("boss_battle");
        UIEventListener.Get(temp.gameObject).onClick = link.OnBattleClick;
        UIEventListener.Get(go.gameObject).onClick = link.OnItemClick;

        link.mLevel = go.GetUINode("boss_levelValue") as UILabel;
        link.mBattles = go.GetUINode("boss_battle_val") as UILabel;

        temp = go.GetUINode("boss_list_avtar");
        // The avatar picture binds to the same store and path as the row itself.
        UIDataLinkPicture.Link(temp, dsID, path);
        link.mBossName = go.GetUINode("boss_bossname") as UILabel;
        link.mBossTime = go.GetUINode("boss_time") as UITimer;

        link.dataStoreID = dsID;
        link.dataPath = path;
        link.Sync();
        return link;
    }

    void OnBattleClick(GameObject go)
    {
        if (null != mParent && mCanBattle)
        {
            mParent.OnBossBattle(mBattleId);
        }
    }

    void OnItemClick(GameObject go)
    {
        if (null != mParent)
        {
            mParent.OnItemClick(mIndex);
        }
    }

    void OnTimerEnd()
    {
        // Blocks battling until the state's new list request has been sent and its data arrives.
        mCanBattle = false;
        if (null != mParent)
        {
            mParent.SendBossListMsg();
        }
    }
}

public class BossListLink : UIGeneralListLink
{
    BossListState mParent;

    public void SetParent(BossListState parent)
    {
        mParent = parent;
    }

    public override void LinkListItem(UINode go, int index)
    {
        // Each row's path indexes into the list path; the third row, for example, reads
        // "bossList[2]".
        BossItemLink link = BossItemLink.Link(go, dataStoreID, dataPath + "[" + index + "]");
        link.mParent = mParent;
        // Link has already synced once before parent and index are set, so Sync runs again with
        // them in place. mParent has to come before index because the setter reads the parent's
        // boss count.
        link.index = index;
        link.Sync();
    }

    public static BossListLink Link(UINode go, string dsID, string path)
    {
        BossListLink link = go.GetComponent<BossListLink>();
        if (null == link)
        {
            link = go.gameObject.AddComponent<BossListLink>();
        }
        link.dataStoreID = dsID;
        link.dataPath = path;
        link.Sync();
        return link;
    }
}

public class BossListState : ZENLANIX.State.GameState
{
    public const string StateName = "bosslist";

    const string DataStore_BossTop = "bosstopinfo";
    const string DataStore_BossList = "bossList";

    /// <summary>
    /// Number of entries in the stored boss array, read once in OnEnter. It is 0 when the store
    /// holds no array.
    /// </summary>
    int mBossCount = 0;

    DeckTopInfoDataLink.DeckTopInfoData mDeckTopInfoData;
    BossListLink mList;
    public override string id { get { return BossListState.StateName; } }

    public int bossCount { get { return mBossCount; } }

    public override void Initialize()
    {
        CreateDataStoreClass<DeckTopInfoDataLink.DeckTopInfoData>(DataStore_BossTop);

        mDeckTopInfoData = new DeckTopInfoDataLink.DeckTopInfoData();
    }

    protected override void OnEnter(object data)
    {
        
        UIScreen screen = CreateScreen(BossListState.StateName);
        // 读取头像、顶部
        UINode go = screen.GetUINode("boss_head");
        DeckTopInfoDataLink link = DeckTopInfoDataLink.Link(go, DataStore_BossTop, string.Empty, DeckTopInfoDataLink.TopInfoType.PARTY);

        link.topInfoType = DeckTopInfoDataLink.TopInfoType.PARTY;

        go = screen.GetUINode("boss_roots");
        // The data store id and the path are both "bossList", so the list reads the array stored
        // under that key in that store.
        BossListLink listLink = BossListLink.Link(go, DataStore_BossList, DataStore_BossList);
        listLink.SetParent(this);
        mList = listLink;

        // Counts the array straight from the store. A missing value or one that is not an array
        // counts as zero bosses.
        JArray datas = GetDataStore(DataStore_BossList).GetValue(DataStore_BossList) as JArray;
        if (null != datas)
        {
            mBossCount = datas.Count;
        }
        else
        {
            mBossCount = 0;
        }

        go = screen.GetUINode("Home");
        UIEventListener.Get(go.gameObject).onClick = OnClickHome;
        // Depth 10 here pairs with PopScreen(10) in OnLeave.
        PushScreen(screen ,10);
    }

    protected override void OnLeave()
    {
        mDeckTopInfoData = null;
        // Turns off the menu and background states that SetMenu activates in OnShow.
        DisableState("menu");
        DisableState("Background");
        PopScreen(10);
    }

    protected override void OnPaused()
    {
    }

    protected override void OnContinued(string prevID)
    {
        // Re-syncs the list when this state resumes, so rows reflect store changes made while
        // another state was on top.
        if (null != mList)
        {
            mList.Sync();
        }
    }

    protected override void OnShow()
    {
        SetMenu();
    }

    public override bool OnNetEvent(string id, JToken data)
    {
        return false;
    }

    public void OnBossBattle(int battleId)
    {
        GameStateVersus.BattleVersusPVE(battleId);
    }

    public void OnItemClick(int index)
    {
        
    }

    void SetMenu()
    {
        GameStateMenu.MenuData menuData = new GameStateMenu.MenuData();
        menuData.AddMenuItem("back", "sidebar.common.back", null, OnReturnClick);
        menuData.bShowBuyGems = true;
        ActiveState("menu", menuData);

        ActiveState("Background", "Art/Common/background/common_bg");
    }

    void OnReturnClick(GameStateMenu.MenuDataItem go)
    {
        PopState();
    }

    void OnClickHome(GameObject go)
    {
        PopState();
    }

    public void SendBossListMsg()
    {
        // Nothing is sent when no "getBossList" request is available.
        Request request = GetRequest("getBossList");
        if (null != request)
        {
            SendRequest(request);
        }
    }
}
