/*
 * Shows the post-battle reward screen for non-arena battles, reading everything from the battle
 * data store that GameStateBattle filled. OnEnter builds the screen in one pass: the item reward
 * list, three base reward numbers, the win or loss label and fixed localized captions. It then
 * activates a menu with party and OK buttons over a common background. Leaving restores the music
 * saved before the battle, pops the popup and disables the menu, and returning from the party
 * screen rebuilds the menu through OnContinued.
 */
using ZENLANIX;
using FC.DS;
using ZENLANIX.State;
using ZENLANIX.UI;
using Newtonsoft.Json.Linq;
using UnityEngine;

internal class GameStatePVEResult : GameState
{
    public const string StateName = "PVEResult";

    public override string id 
    {
        get { return StateName; }
    }

    public override void Initialize()
    {
    }

    public override void Dispose()
    {
        base.Dispose();
    }

    /// <summary>
    /// Runs when a state pushed on top, such as MainParty from the party button, is popped, and
    /// puts this state's menu and background back.
    /// </summary>
    protected override void OnContinued(string prevID)
    {
        SetMenuAndBackground();
    }

    #region Methods

    protected override void OnEnter(object data)
    {
        DataStore ds = GetDataStore(GameStateBattle.DataStore_Battle);
        UIScreen resultScreen = CreateScreen(StateName);

        //set reward list;
        UINode resultRewardList = resultScreen.GetUINode("ItemList");
        UIGrid resultRewardGrid = resultRewardList as UIGrid;
        // With no "reward" value the grid is emptied; otherwise CommonItemListDataLink fills it
        // from that entry.
        if(null == ds.GetValue("reward"))
        {
            resultRewardGrid.count = 0;
        }
        else
        {
            CommonItemListDataLink.Link(resultRewardList, GameStateBattle.DataStore_Battle, "reward");
        }

        UILabel lootDropNullTip = resultScreen.GetUINode("LootDropNullTip") as UILabel;
        // The empty-loot tip shows whenever the grid ends up with no items.
        if(resultRewardGrid.count == 0)
        {
            lootDropNullTip.gameObject.SetActive(true);
            string lootDropNullTipContent = StringUtil.GetString("pve.result.lootdrops");
            lootDropNullTip.SetData(lootDropNullTipContent);
        }
        else
        {
            lootDropNullTip.gameObject.SetActive(false);
        }

        var expValue = resultScreen.GetUINode("ExpValue") as UILabel;
        var goldValue = resultScreen.GetUINode("GoldValue") as UILabel;
        var fpValue = resultScreen.GetUINode("FpValue") as UILabel;

        // A missing baseReward shows all three values as 0.
        if (null == ds.GetValue("baseReward"))
        {
            expValue.SetData("0");
            goldValue.SetData("0");
            fpValue.SetData("0");
        }
        else
        {
            // Entries 0, 1 and 2 of baseReward fill the exp, gold and fp labels in that fixed
            // order, each with its decimal part cut off by getResultStr.
            string rewardResultSrc = ds.GetValue<string>("baseReward[0].count");
            string rewardResult = string.Empty;
            getResultStr(rewardResultSrc, out rewardResult);
            expValue.SetData(rewardResult);
            rewardResultSrc = ds.GetValue<string>("baseReward[1].count");
            getResultStr(rewardResultSrc, out rewardResult);
            goldValue.SetData(rewardResult);
            rewardResultSrc = ds.GetValue<string>("baseReward[2].count");
            getResultStr(rewardResultSrc, out rewardResult);
            fpValue.SetData(rewardResult);
        }
       
        
        var resultLabel = resultScreen.GetUINode("ResultLable") as UILabel;
        var resultDesc = resultScreen.GetUINode("ResultDesc") as UILabel;

        int winnerIndicator = ds.GetValue<int>("battle.winner");
        // Only 1 and 2 set the label; any other winner value leaves it as the screen defines it.
        if(winnerIndicator == 1)
        {
            string resultContent = StringUtil.GetString("pve.result.victory");
            resultLabel.SetData(resultContent);
        }
        else if(winnerIndicator == 2)
        {
            string resultContent = StringUtil.GetString("pve.result.defeated");
            resultLabel.SetData(resultContent);
        }

        var headLine = resultScreen.GetUINode("HeadLine") as UILabel;
        string contentHeadLine = StringUtil.GetString("pve.result.headtitle");
        headLine.SetData(contentHeadLine);

        var goldLabel = resultScreen.GetUINode("GoldLabel") as UILabel;
        string contentGoldLabel = StringUtil.GetString("pve.result.gold");
        goldLabel.SetData(contentGoldLabel);

        var goldDesc = resultScreen.GetUINode("GoldDesc") as UILabel;
        string contentGoldDesc = StringUtil.GetString("pve.result.golddesc");
        goldDesc.SetData(contentGoldDesc);


        var summonCharms = resultScreen.GetUINode("SummonCharms") as UILabel;
        string contentSummonCharms = StringUtil.GetString("pve.result.summon");
        summonCharms.SetData(contentSummonCharms);

        var summonCharmsDesc = resultScreen.GetUINode("SummonCharmsDesc") as UILabel;
        string contentSummonCharmsDesc = StringUtil.GetString("pve.result.summondesc");
        summonCharmsDesc.SetData(contentSummonCharmsDesc);
        var rewardItemLabel = resultScreen.GetUINode("RewardItemLabel") as UILabel;
        string contentRewardItemLabel = StringUtil.GetString("pve.result.rewardItem");
        rewardItemLabel.SetData(contentRewardItemLabel);


        SetMenuAndBackground();
        PushScreen(resultScreen, UILayer.PopUI);

        ShowAppIRater(ds);
    }

    /// <summary>
    /// Keeps the text before the first '.': "120.0" becomes "120", and "35" stays "35". A dot at
    /// position 0, as in ".5", is not cut, because idx must be greater than 0.
    /// </summary>
    private void getResultStr(string origiStr,out string resultStr)
    {
        int idx = origiStr.IndexOf('.');
        if (idx > 0)
        {
            resultStr = origiStr.Substring(0, idx);
        }
        else
        {
            resultStr = origiStr;
        }
    }

    protected override void OnLeave()
    {
        // Restores the music saved when the battle began; GameStateBattle did not restore it
        // because showingResults was set.
        SoundHelper.PlaySavedBG(1f);
        PopScreen(UILayer.PopUI);
        DisableState("menu");
    }

    private void SetMenuAndBackground()
    {
        var menu = new GameStateMenu.MenuData(); 
        menu.AddMenuItem("party", "sidebar.chrome.party", null, OnClickParty, false);
        menu.AddMenuItem("ok", "sidebar.common.ok", null, OnClickOK, false);
        ActiveState("menu", menu);
        ActiveState("Background", "Art/Common/background/common_bg");
    }

    public override bool OnNetEvent(string id, JToken data)
    {
       

        // Claims "FTEendingStory" as handled without acting on it; all other ids return false.
        switch(id)
        {
            case "FTEendingStory":
                return true;
        }

        return false;
    }

    private void OnClickCloseBtn(GameObject obj)
    {
        PopState();
    }

    private void OnClickParty(GameStateMenu.MenuDataItem item)
    {
        // Opens the party editor for quest parties; coming back here runs OnContinued.
        PushState("MainParty",new GameStateBaseParty.PartyParam(DeckProxy.PartyType.QUEST));
    }

    private void OnClickOK(GameStateMenu.MenuDataItem item)
    {
        // OK closes the result by popping this state.
        PopState();
    }


 

    /// <summary>
    /// Opens the rating dialog only after a win (winner 1) in a battle whose bossSubType is 2. A
    /// null store does nothing. The "AppIRater" state is expected to be a GameStateRate.
    /// </summary>
    private void ShowAppIRater(DataStore ds)
    {
        if (null == ds)
            return;

        bool isShowAppIRater = false;
        int winnerIndicator = ds.GetValue<int>("battle.winner");
        isShowAppIRater = ds.GetValue<int>("bossSubType") == 2 && winnerIndicator == 1;

        if (isShowAppIRater)
        {
            isShowAppIRater = false;
            GameStateRate appIRater = GetState("AppIRater") as GameStateRate;
            appIRater.OpenAppIRaterDlg();
        }
    }

    #endregion
}
