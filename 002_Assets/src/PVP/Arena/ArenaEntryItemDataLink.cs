/*
 * Fills one arena entry row from ArenaEntranceData: the name, countdown and player count labels,
 * and the selection mask. It also remembers smallArenaID, and clicking the row emits
 * ClickArenaEntry with that ID on the shared actions.
 */
using ZENLANIX.UI;
using FC.DS;
using ZENLANIX;

public class ArenaEntryItemDataLink : UIDataLink
{
    public const string	Event_ClickArenaEntry  = "ClickArenaEntry";

    private UINode selectedMask;
    public int smallArenaID;
    public override void OnDataChanged(object data)
    {
        ArenaEntranceData eData = data as ArenaEntranceData;
        UINode go = GetComponent<UINode>();

        UILabel arenaName = go.GetUINode("ArenaName") as UILabel;
        arenaName.SetData(eData.arenaName);
        
        UILabel downCount = go.GetUINode("DownCount") as UILabel;
        downCount.SetData(eData.downCount);

        UILabel playerNum = go.GetUINode("PlayerNum") as UILabel;
        playerNum.SetData(eData.playerCount);

        // The mask is cached here, so EnableSelectedMask does nothing until the first bind has set
        // it.
        selectedMask = go.GetUINode("SelectedMask");
        EnableSelectedMask(eData.showMask);

        smallArenaID = eData.smallArenaID;

        UIEventListener uiListener = UIEventListener.Get(go.gameObject);
        // Assigning onClick replaces the previous handler, so binding again does not add more
        // handlers.
        uiListener.onClick = OnClickArenaEntry;

        
    }
    public void EnableSelectedMask(bool flag)
    {
        if(this.selectedMask)
        {
            this.selectedMask.gameObject.SetActive(flag);
        }
    }

    public void OnClickArenaEntry(UnityEngine.GameObject obj)
    {
        actions.Emit(ArenaEntryItemDataLink.Event_ClickArenaEntry, smallArenaID);
    }
}
