/*
 * Fills one ranking row with the rank, player name, points and a localized view label, and wires
 * the view button. A click emits ClickView with the player's uid as a string.
 */
using System.Text;
using ZENLANIX.UI;
using FC.DS;
using ZENLANIX;

public class ArenaRankingItemDataLink : UIDataLink
{
    public const string Event_ClickView = "ClickView";
    /// <summary>
    /// Kept so that a click uses the most recently bound row. Clicks before any bind are ignored by
    /// the null check in OnViewPlayer.
    /// </summary>
    private ArenaRankingVO rankingData;

    public override void OnDataChanged(object data)
    {
        rankingData = data as ArenaRankingVO;
        UINode go = GetComponent<UINode>();

        UILabel rankValue = go.GetUINode("RankValue") as UILabel;
        rankValue.SetData(rankingData.rank);

        UILabel playerName = go.GetUINode("PlayerName") as UILabel;
        playerName.SetData(rankingData.name);

        UILabel mightValue = go.GetUINode("MightValue") as UILabel;
        mightValue.SetData(rankingData.points);

        UINode button = go.GetUINode("VewPlayer");
        UIEventListener uiListener = UIEventListener.Get(button.gameObject);
        uiListener.onClick = OnViewPlayer;

        UILabel viewPlayer = go.GetUINode("Arena_ViewPlayer") as UILabel;
        string temp = StringUtil.GetString("Arena.viewplayer");
        viewPlayer.SetData(temp);
    }

    private void OnViewPlayer(UnityEngine.GameObject obj)
    {
        if(rankingData == null)
        {
            return;
        }

        actions.Emit(ArenaRankingItemDataLink.Event_ClickView, rankingData.uid.ToString());
    }
}
