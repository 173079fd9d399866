/*
 * Shows the arena rewards dialog over the previous state, fed by the SmallArenaVO handed to
 * OnEnter, with two tabs that list either the might rewards or the rank rewards. OnEnter caches
 * the arena's rank, collected and total counts and both reward arrays, registers the data stores,
 * wires the close and tab buttons, then builds the Might tab before pushing a mask screen and the
 * dialog screen into one screen group. A tab switch clears the grid, rewrites the header labels
 * from the cached numbers, and refills the reward list data store that the grid is linked to.
 * OnLeave clears that screen group and deletes the data stores.
 */
using System.Linq;
using UnityEngine;
using ZENLANIX.UI;
using ZENLANIX.State;
using FC.DS;
using ZENLANIX;


/// <summary>
/// Arena rewards dialog state.
/// </summary>
class GameStatePVPRewardDialog : GameState
{
	public const string StateName = "PVPReward";
	
	/// <summary>
	/// Data store names shared with the list item links; the small item name gets an index
	/// appended, so index 2 gives "DataStoreSmallItems2".
	/// </summary>
	public const string DataStore_RewardItems = "DataStoreRewardItems";
	public const string DataStore_SmallItems = "DataStoreSmallItems";
	public const string DataStore_RewardCard = "DataStoreRewardCard";

	/// <summary>
	/// Screen group id that holds both the mask and the dialog, so that OnLeave can remove them
	/// together with one ClearScreenGroup call.
	/// </summary>
	private const int DialogScreenGroup = 22;

	AllRewardsVO allRewards;
	ArenaRewardVO[] curRewards;
	int curRank;
	int collectedRewards;
	int numOfRewards;
	TabIndex curTabIndex;
	UIGrid rewardItemListGrid;
	/// <summary>
	/// Count of indexed small item stores that unregisterDataStore deletes, covering suffixes 0 up
	/// to this value minus one.
	/// </summary>
	int smallItemDsNum = 0;
	UINode tabMightSelectedTex;
	UINode tabRankSelectedTex;
	UILabel tabNoticeTitle;
	UILabel tabNoticeContent;
	UIScreen backMaskScreen;

	/// <summary>
	/// The name of the state.
	/// </summary>
	public override string id { get { return StateName; } }
	/// <summary>
	/// Returning false leaves the calling state's screens shown behind the dialog.
	/// </summary>
	public override bool HidePrevious { get { return false; } }


	private enum TabIndex
	{
		Might = 0,
		Rank = 1,
	};

	public override void Initialize()
	{
	}

	public override void Dispose()
	{
		base.Dispose();
	}

    protected override void OnEnter(object data)
    {
		// Any other kind of data returns before any screen or data store is created, so the state
		// stays empty.
		SmallArenaVO smallArenaData = data as SmallArenaVO;
		if (smallArenaData == null)
		{
			return;
		}

		// Cached at entry because SetHeaderContent reads them again on every tab switch.
		curRank = smallArenaData.rank;
		collectedRewards = smallArenaData.GetCollectedNum();
		numOfRewards = smallArenaData.GetTotalNum();

		// Starts on the Might tab; createAllRewardItem picks curRewards again from curTabIndex, so
		// this assignment only sets its value before the first build.
		allRewards = smallArenaData.rewards;
		curRewards = allRewards.might;
		curTabIndex = TabIndex.Might;

		// setup datastore
		registerRewardItemDataStore();

		// create all screens
        var dialogScreen = CreateScreen(StateName);
		// These nodes are kept in fields because the tab handlers and SetHeaderContent change them
		// after OnEnter returns.
		rewardItemListGrid = dialogScreen.GetUINode("RewardItemList") as UIGrid;
		tabMightSelectedTex = dialogScreen.GetUINode("TagMightSelectedTex");
		tabRankSelectedTex = dialogScreen.GetUINode("TabRankSelectedTex");
		tabNoticeTitle = dialogScreen.GetUINode("TabNoticeTitle") as UILabel;
		tabNoticeContent = dialogScreen.GetUINode("TabNoticeContent") as UILabel;


		// setup titles
		var title = dialogScreen.GetUINode("RewardTitle") as UILabel;
		string titleName = StringUtil.GetString("pvp.Title.Rewards");
		title.SetData(titleName);

		var tabMighValue = dialogScreen.GetUINode("TagMightValue") as UILabel;
		string tabMighValueName = StringUtil.GetString("pvp.rewards.tab.might");
		tabMighValue.SetData(tabMighValueName);

		var tabRankValue = dialogScreen.GetUINode("TabRankValue") as UILabel;
		string tabRankValueName = StringUtil.GetString("pvp.rewards.tab.rank");
		tabRankValue.SetData(tabRankValueName);
		
		// setup button listener
		// close button event
		var closeClick = dialogScreen.GetUINode("CloseBtn");
		var closeListener = UIEventListener.Get(closeClick.gameObject);
		closeListener.onClick = OnClickCloseBtn;

		// tab Might
		var tabMighClick = dialogScreen.GetUINode("TabMight");
		var tabMightListener = UIEventListener.Get(tabMighClick.gameObject);
		tabMightListener.onClick = OnClickTabMight;

		// tab Rank
		var tabRankClick = dialogScreen.GetUINode("TabRank");
		var tabRankListener = UIEventListener.Get(tabRankClick.gameObject);
		tabRankListener.onClick = OnClickTabRank;

		// setup content of rewards
		OnTabClick(curTabIndex, true);
		// setup background
		SetMenuAndBackground();
		// add transparent mask
		ShowMask(true);

		// The dialog is pushed after ShowMask, into the same group as the mask.
		PushScreen(dialogScreen, DialogScreenGroup);
    }

	protected override void OnLeave()
	{
		// Clearing the group also removes the dialog screen that OnEnter pushed.
		ClearScreenGroup(DialogScreenGroup);
		unregisterDataStore();
		ShowMask(false);
	}

	void SetMenuAndBackground()
	{
	}
	
	public override bool OnNetEvent(string id, Newtonsoft.Json.Linq.JToken data)
	{

		return false;
	}

	void registerRewardItemDataStore()
	{
		// These stores must exist before createAllRewardItem calls
		// GetDataStore(DataStore_RewardItems) and sets its list.
		CreateDataStoreClass<ArenaRewardItemList>(DataStore_RewardItems);
		CreateDataStoreClass<DeckItemVO>(DataStore_RewardCard);
	}

	void registerSmallItemDataStore(int index)
	{
		// Builds an indexed store name, for example "DataStoreSmallItems" plus "0".
		CreateDataStoreClass<ArenaRewardSmallItemList>(DataStore_SmallItems + index.ToString());
	}

	void unregisterDataStore()
	{
		DeleteDataStore(DataStore_RewardItems);

		DeleteDataStore(DataStore_RewardCard);

		// Deletes only the indexed stores counted by smallItemDsNum.
		for (int i = 0; i < smallItemDsNum; ++i)
		{
			DeleteDataStore(DataStore_SmallItems + i.ToString());
		}
	}

	void ShowMask(bool show)
	{
		if (show)
		{
			// The mask is a separate screen; it is kept in backMaskScreen and removed by name when
			// hidden.
			backMaskScreen = CreateScreen("ScreenMask");
			PushScreen(backMaskScreen, DialogScreenGroup);
		}
		else
		{
			RemoveScreen("ScreenMask", DialogScreenGroup);
		}
	}

	// event handler
	void OnClickCloseBtn(GameObject obj)
	{
		// Leaving this state runs OnLeave, which takes down the dialog, the mask and the data
		// stores.
		PopState();
	}

	//////////////////////////////////// tab logic /////////////////////////////
	void OnTabClick(TabIndex tabIndex, bool firstTime = false)
	{
		// refresh reward list
		if (curTabIndex == tabIndex && !firstTime)
		{
			// Picking the tab that is already shown does nothing; OnEnter passes firstTime as true
			// so the first build always runs, even though curTabIndex already equals the tab.
			return;
		}

		// Set before the rebuild because SetHeaderContent and createAllRewardItem both read
		// curTabIndex.
		curTabIndex = tabIndex;

		// delete origin childs
		destroyAllRewardItem();

		// refresh header content
		SetHeaderContent();
		
		// refresh child content
		createAllRewardItem();
	}

	void destroyAllRewardItem()
	{
		if (rewardItemListGrid != null)
		{
			// Setting the grid count to zero empties the list before the new rewards are linked.
			rewardItemListGrid.count = 0;
		}
	}

	void createAllRewardItem()
	{
		if (allRewards == null)
		{
			return;
		}

		ArenaRewardItemList rewardList = new ArenaRewardItemList();
		// The Might tab reads allRewards.might and the Rank tab reads allRewards.rank.
		curRewards = (curTabIndex == TabIndex.Might) ? allRewards.might : allRewards.rank;
		int i = 0;
		foreach (var reward in curRewards)
		{
			// Writes each reward's position into the shared VO objects, so a list of three rewards
			// gets indexes 0, 1 and 2; switching tabs renumbers the other array the same way.
			reward.index = i;
			rewardList.list.Add(reward);
			++i;
		}

		// set data to datastore
		DataStore ds = GetDataStore(DataStore_RewardItems);
		// The grid is filled from this "list" value by the custom list link made next.
		ds.SetValue("list", rewardList.list);

		// link up the custom list
		UICustomListLink rewardItemListLink = UICustomListLink.Link<ArenaRewardItemDataLink>(rewardItemListGrid, DataStore_RewardItems, "list");
	}

	void SetHeaderContent()
	{
		if (tabNoticeTitle == null || tabNoticeContent == null)
		{
			return;
		}

		string title = string.Empty;
		string content = string.Empty;
		if (curTabIndex == TabIndex.Might)
		{
			// The Might title is formatted with collected and total counts, for example 3 and 10
			// from GetCollectedNum and GetTotalNum.
			title = StringUtil.GetString("pvp.rewards.title.might", collectedRewards, numOfRewards);
			content = StringUtil.GetString("pvp.rewards.desc.might");
		}
		else
		{
			// A negative rank is clamped, so a rank of -1 is shown as 0.
			title = StringUtil.GetString("pvp.rewards.title.rank", Mathf.Max(0, curRank));
			content = StringUtil.GetString("pvp.rewards.desc.rank");
		}

		tabNoticeTitle.SetData(title);
		tabNoticeContent.SetData(content);
	}

	void OnClickTabMight(GameObject obj)
	{
		if (curTabIndex == TabIndex.Might)
		{
			return;
		}

		// The selected textures are switched here and not in OnTabClick, so the first build in
		// OnEnter does not change them.
		tabMightSelectedTex.gameObject.SetActive(true);
		tabRankSelectedTex.gameObject.SetActive(false);
		OnTabClick(TabIndex.Might);
		// The tap sound plays only when the tab actually changes, because the guard above returns
		// first.
		SoundHelper.PlaySFX("UI/Button/Tap");
	}

	void OnClickTabRank(GameObject obj)
	{
		if (curTabIndex == TabIndex.Rank)
		{
			return;
		}

		tabMightSelectedTex.gameObject.SetActive(false);
		tabRankSelectedTex.gameObject.SetActive(true);
		OnTabClick(TabIndex.Rank);
		SoundHelper.PlaySFX("UI/Button/Tap");
	}
}
