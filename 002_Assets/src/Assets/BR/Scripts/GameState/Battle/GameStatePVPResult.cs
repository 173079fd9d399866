/*
 * Shows the arena result screen after an arena battle, reading the winner and the point breakdown
 * from the battle data store that GameStateBattle filled. OnEnter sets the title from the winner
 * value and copies four point values and the localized captions into labels. It then activates the
 * party and OK menu and the background before pushing the popup. Leaving restores the music saved
 * before the battle, pops the popup and disables the menu.
 */
using ZENLANIX;
using ZENLANIX.State;
using FC.DS;
using ZENLANIX.UI;
using Newtonsoft.Json.Linq;
using UnityEngine;

internal class GameStatePVPResult : GameState
{
    public const string StateName = "PVPResult";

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
    /// Rebuilds the menu and background when a state pushed over this one, such as MainParty, is
    /// popped.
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
        var resultLabel = resultScreen.GetUINode("ResultLable") as UILabel;

        int winnerIndicator = ds.GetValue<int>("battle.winner");
        // Winner 1 is a win and 2 a loss; any other value leaves the title label untouched.
        if (winnerIndicator == 1)   //you win
        {
            string resultStr = StringUtil.GetString("pvp.result.title.victory");
            resultLabel.SetData(resultStr);
        }
        else if (winnerIndicator == 2)
        {
            string resultStr = StringUtil.GetString("pvp.result.title.defeat");
            resultLabel.SetData(resultStr);
        }


        var resultValue = resultScreen.GetUINode("ResultValue") as UILabel;
        // thirdResult entries 0 to 3 map in fixed order to ResultValue, DominationValue,
        // StreakBounsValue and TotalPointsValue. Values are shown exactly as stored, without the
        // decimal trimming the PVE screen applies.
        string resultValueStr = ds.GetValue<string>("thirdResult[0].point");
        resultValue.SetData(resultValueStr);

        var dominationValue = resultScreen.GetUINode("DominationValue") as UILabel;
        string dominationValueStr = ds.GetValue<string>("thirdResult[1].point");
        dominationValue.SetData(dominationValueStr);

        var streakBounsValue = resultScreen.GetUINode("StreakBounsValue") as UILabel;
        string streakBounsValueStr = ds.GetValue<string>("thirdResult[2].point");
        streakBounsValue.SetData(streakBounsValueStr);

        var totalPointsValue = resultScreen.GetUINode("TotalPointsValue") as UILabel;
        string totalPointsValueStr = ds.GetValue<string>("thirdResult[3].point");
        totalPointsValue.SetData(totalPointsValueStr);


        //label
        var survivalDesc = resultScreen.GetUINode("SurvivalDesc") as UILabel;
        string survivalDescStr = StringUtil.GetString("pvp.result.desc.survive");
        survivalDesc.SetData(survivalDescStr);

        var streakDesc = resultScreen.GetUINode("StreakDesc") as UILabel;
        string streakDescStr = StringUtil.GetString("pvp.result.desc.streak");
        streakDesc.SetData(streakDescStr);

        var totalPoints = resultScreen.GetUINode("TotalPoints") as UILabel;
        string totalPointsStr = StringUtil.GetString("pvp.result.TotalPoints");
        totalPoints.SetData(totalPointsStr);

        var survivalLable = resultScreen.GetUINode("SurvivalLable") as UILabel;
        // The caption keys do not follow the node names: SurvivalLable gets the DominationBonus
        // string and streakBonusLabel gets the CumulativePoints string.
        string survivalLableStr = StringUtil.GetString("pvp.result.DominationBonus");
        survivalLable.SetData(survivalLableStr);

        var streakBonusLabel = resultScreen.GetUINode("streakBonusLabel") as UILabel;
        string streakBonusLabelStr = StringUtil.GetString("pvp.result.CumulativePoints");
        streakBonusLabel.SetData(streakBonusLabelStr);

        var titleLable = resultScreen.GetUINode("title_ArenaResult") as UILabel;
        string titleLableStr = StringUtil.GetString("pvp.result.BattleResults");
        titleLable.SetData(titleLableStr);

        SetMenuAndBackground();
        PushScreen(resultScreen, UILayer.PopUI);
    }

    protected override void OnLeave()
    {
        // Restores the music saved when the battle began, which GameStateBattle left alone because
        // showingResults was set.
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
        // Marks "FTEendingStory" as handled with no action; other ids return false.
        switch (id)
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
        // Opens the party editor for arena parties; coming back here runs OnContinued.
        PushState("MainParty", new GameStateBaseParty.PartyParam(DeckProxy.PartyType.ARENA));
    }

    private void OnClickOK(GameStateMenu.MenuDataItem item)
    {
        // OK closes the result by popping this state.
        PopState();
    }

    #endregion
}
