/*
 * Binds one rival row: the name, "+" plus winPoint, the localized difficulty, "-" plus the ticket
 * cost, and the battle label. It also sets a color by difficulty, links the portrait to the
 * rival's own data store dsName, and shows the node that matches the status. Clicking battle emits
 * ClickBattle with the rival's uid.
 */
using System.Text;
using ZENLANIX.UI;
using FC.DS;
using ZENLANIX;

public class ArenaRivalItemDataLink : UIDataLink
{
    public const string Event_ClickBattle = "ClickBattle";

    private ArenaRivalItemVO rivalData;

    public override void OnDataChanged(object data)
    {
        rivalData = data as ArenaRivalItemVO;
        if (rivalData == null) return;

        UINode go = GetComponent<UINode>();

        UILabel nameValue = go.GetUINode("NameValue") as UILabel;
        nameValue.SetData(rivalData.name);

        UILabel mightValue = go.GetUINode("MightValue") as UILabel;
        mightValue.SetData("+" + rivalData.winPoint);

        UILabel difficutyValue = go.GetUINode("DifficutyValue") as UILabel;
        // The key ends in the difficulty number, for example "Arena.rival.difficulty.2" for
        // difficulty 2.
        string str = StringUtil.GetString("Arena.rival.difficulty." + rivalData.difficulty);
        difficutyValue.SetData(str);

        UILabel ticketCost = go.GetUINode("TicketCost") as UILabel;
        ticketCost.SetData("-" + rivalData.costTicket);

        UILabel toBattle = go.GetUINode("ToBattle") as UILabel;
        string temp = StringUtil.GetString("common.battle");
        toBattle.SetData(temp);

        UINode button = go.GetUINode("BattleBtn");
        UIEventListener uiListener = UIEventListener.Get(button.gameObject);
        uiListener.onClick = OnClickBattlePanel;

        UISprite diffColor = go.GetUINode("DiffColor") as UISprite;
        // Only difficulties 1 to 3 set a color. Any other value leaves the sprite's current color
        // as it is.
        switch (rivalData.difficulty)
        {
            case 1:
                diffColor.color = diffColor.setting.GetColor("lv_progress_blue");
                break;
            case 2:
                diffColor.color = diffColor.setting.GetColor("normal_diff_purple");
                break;
            case 3:
                diffColor.color = diffColor.setting.GetColor("combo_orange");
                break;
        }

        
        UIReference reference = go.GetUINode("CardPortrait") as UIReference;
        UINode portraitNode = reference.refObject;
        // The portrait reads the root of the store named by dsName.
        UIDataLinkPortrait.Link(portraitNode, rivalData.dsName, string.Empty);

        updateContent(go);
        
    }

    /// <summary>
    /// Status 0 shows the battle button, 1 shows victory and 2 shows defeated. Any other value
    /// hides all three nodes.
    /// </summary>
    private void updateContent(UINode root)
    {
        UINode battleBtn = root.GetUINode("BattleBtn");
        UINode defeated = root.GetUINode("Defeated");
        UINode victory = root.GetUINode("Victory");
        battleBtn.gameObject.SetActive(rivalData.status == 0);
        victory.gameObject.SetActive(rivalData.status == 1);
        defeated.gameObject.SetActive(rivalData.status == 2);

    }

    private void OnClickBattlePanel(UnityEngine.GameObject obj)
    {
        if (rivalData == null) return;
        actions.Emit(ArenaRivalItemDataLink.Event_ClickBattle, rivalData.uid);

    }
}
