/*
 * Shows a ladder ranking dialog over the previous UI from the ArenaRankingListVO passed on entry.
 * Each ranking entry is copied into a data store list bound to a grid, and the local player's row
 * is filled separately from the self field. A mask screen and the dialog share screen group 22,
 * which OnLeave clears along with the store. Viewing a player pushes the playerInfo state, either
 * at once with an empty PlayerInfo for the local player, or after a getOtherInfo request whose
 * reply OnNetEvent parses.
 */
using UnityEngine;
using ZENLANIX.UI;
using ZENLANIX;
using FC.DS;
using ZENLANIX.Net;
using ZENLANIX.State;
using Newtonsoft.Json.Linq;

class GameStatePVPRankingDialog : GameState
{
    public const string StateName = "PVPRanking";
    public const string DataStore_PVPRanking = "DataStorePVPRanking";
    
    private ArenaRankingListVO rankingData;
    private UIGrid rankingGrid;
    private UIScreen backMaskScreen;    
    
    public override string id
    {
        get 
        {
            return GameStatePVPRankingDialog.StateName;
        }
    }

    /// Returns True if this state should hide all other UI.
    public override bool HidePrevious
    {
        get
        {
            return false;
        }
    }

    public override void Initialize()
    {
        // nothing to do at initialization
    }

	public override void Dispose()
	{
		base.Dispose();
	}

    protected override void OnContinued( string prevID )
    {
        SetMenuAndBackground();
    }

    protected override void OnEnter( object data )
    {       
        rankingData = data as ArenaRankingListVO;

        // The store must exist before createAllRankingItem fills it and binds the grid to it.
        registerDataStore();
        UIScreen root = CreateScreen(StateName);
        rankingGrid = root.GetUINode("RankingItemList") as UIGrid;
        createAllRankingItem();
        createMyself(root);

        UINode closeBtn = root.GetUINode("CloseBtn");
        UIEventListener listener = UIEventListener.Get(closeBtn.gameObject);
        listener.onClick = OnClickCloseBtn;

        UILabel label = root.GetUINode("Title_Ladder") as UILabel;
        string labelText = StringUtil.GetString("pvp.Title.Ladder");
        label.SetData(labelText);

        SetMenuAndBackground();
        // The mask goes into group 22 before the dialog screen is pushed on the next line.
        ShowMask(true);

        PushScreen(root, 22);
    }

    protected override void OnLeave()
    {
        // Clearing group 22 removes the dialog; ShowMask(false) then removes the mask screen by
        // name.
        ClearScreenGroup(22);
        unregisterDataStore();
        ShowMask(false);
    }

    private void SetMenuAndBackground()
    {
        // pop up dialog not need to display bottom menu
        // background keep displaying previous info
    }

	public override bool OnNetEvent ( string id, JToken data )
	{
		switch ( id )
		{
            //"other" vo data returned when the request is done
            case "getOtherInfo":
            {
                PlayerInfo player = JSON.ParseObject<PlayerInfo>(data.ToString());
                // The parsed player is marked with isOtherPlayer before playerInfo is pushed; the
                // local player's path leaves this flag unset.
                player.isOtherPlayer = true;
                GameState.PushState("playerInfo", player);
                return true;
            }
        }

        return false;
    }

    private void registerDataStore()
    {
        CreateDataStoreClass<ArenaRankingItemList> ( DataStore_PVPRanking );  
    }

    private void unregisterDataStore()
    {
        DeleteDataStore( DataStore_PVPRanking );
    }

    private void initDataStore(ArenaRankingItemList itemList)
    {
        //set data to datastore
        DataStore store = GetDataStore( DataStore_PVPRanking );
        store.SetValue("list", itemList.list);
    }

    private void ShowMask(bool show)
    {
        if (show)
        {
            backMaskScreen = CreateScreen("ScreenMask");
            PushScreen(backMaskScreen, 22);
        }
        else
        {
            RemoveScreen("ScreenMask", 22);
        }
    }

    private void OnClickCloseBtn(GameObject obj)
    {
        PopState();
    }

    private void destroyAllRankingItem()
    {
        if (rankingGrid != null)
        {
            // Resets the grid's item count to zero; a grid that was never found is skipped.
            rankingGrid.count = 0;
        }
    }

    /// <summary>
    /// Copies every result entry into a new list, stores it, and binds grid rows to it; a row's
    /// ClickView action passes a player id string to OnViewPlayer.
    /// </summary>
    private void createAllRankingItem()
    {
        if (rankingData == null)
        {
            return;
        }
        
        ArenaRankingItemList data = new ArenaRankingItemList();

        foreach (ArenaRankingVO d in rankingData.result)
        {
            data.list.Add(d);
        }

        initDataStore(data);

        UICustomListLink link = UICustomListLink.Link<ArenaRankingItemDataLink>(rankingGrid, DataStore_PVPRanking, "list");        
        link.actions.On<string>("ClickView", OnViewPlayer);
    }

    private void createMyself(UIScreen root)
    {
        UIReference reference = root.GetUINode("MyRef") as UIReference;
        UINode parent = reference.refObject;        
        UILabel rank = parent.GetUINode("RankValue") as UILabel;
        // Rank, name and points come from the payload's self entry, not from the grid list.
        rank.SetData(rankingData.self.rank);
        UILabel nickname = parent.GetUINode("PlayerName") as UILabel;
        nickname.SetData(rankingData.self.name);
        UILabel might = parent.GetUINode("MightValue") as UILabel;
        might.SetData(rankingData.self.points);       
        UINode btnView = parent.GetUINode("VewPlayer");
        UIEventListener listener = UIEventListener.Get(btnView.gameObject);        
        listener.onClick = OnClickViewMySelf;

        UILabel labelView = parent.GetUINode("Arena_ViewPlayer") as UILabel;
        string labelText = StringUtil.GetString("Arena.viewplayer");
        labelView.SetData(labelText);
    }

    private void OnClickViewMySelf(GameObject obj)
    {
        // Same as OnViewPlayer's own-id branch: an empty PlayerInfo is pushed with no request.
        PlayerInfo player = new PlayerInfo();
        GameState.PushState("playerInfo", player);
    }

    public void OnViewPlayer(string playerID)
    {
        // The local uid is compared as a string with the row's id; a match skips the server
        // request.
        if (PlayerInfoUtil.uid.ToString() == playerID)
        {
            PlayerInfo player = new PlayerInfo();
            GameState.PushState("playerInfo", player);
        }
        else
        {
            Request request = GetRequest("getOtherInfo");
            request.AddData("other", playerID);
            SendRequest(request, null);
        }
    }
}
