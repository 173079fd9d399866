/*
 * Game state that pops up a card reward screen over the previous one and tells the quest event
 * manager when it has finished. OnEnter shows the mask, binds the card figure and boss name from
 * the backup move store at the path passed in as data, then pushes the screen. OnLeave hides the
 * mask, pops the screen and calls ActionFinished so the next quest action runs. If OnEnter throws,
 * it hides the mask and calls ActionFinished itself, so the quest flow is not left waiting.
 */
using System;
using ZENLANIX;
using ZENLANIX.UI;
using ZENLANIX.State;
using Newtonsoft.Json.Linq;

public class CardRewardState : GameState
{
    public const string StateName = "cardreward";

    public const string DataStore_MoveBak = "questmove_bak";
    
    float mBeginTime = 0.0f;

    UILabel mBossName = null;

    public override string id
    {
        get { return StateName; }
    }
    
    public override bool HidePrevious
    {
        get
        {
            // False keeps the previous screen visible under this pop-up.
            return false;
        }
    }

    public override void Initialize()
    {
        CreateDataStoreJson(DataStore_MoveBak);
    }

    /// <summary>
    /// 加载界面，加上动画效果
    /// </summary>
    /// <param name="data"></param>
    protected override void OnEnter(object data = null)
    {
        try
        {
            QuestEventMgr.ShowMask(true, 17);
            UIScreen screen = CreateScreen(id);

            UINode mask = screen.GetUINode("Panel");
            UIEventListener.Get(mask.gameObject).onClick = OnItemClick;

            UINode card = screen.GetUINode("Card");
            UIEventListener.Get(card.gameObject).onClick = OnItemClick;
            mBossName = screen.GetUINode("card_bossname") as UILabel;
            // Data is the path of the card inside the backup store; any other type skips the
            // figure and the name.
            string str = data as string;
            if (str != null)
            {
                UIDataLinkFigure.Link(card, DataStore_MoveBak, str, 0.8f);
                JToken idjs = CardRewardState.GetDataStore(DataStore_MoveBak).GetValue(str + ".id") as JToken;
                if (idjs != null)
                {
                    // The name key is "card.name." plus the card's id; when the id is missing the
                    // label keeps its old text.
                    mBossName.text = StringUtil.GetString("card.name." + idjs.ToString(), string.Empty);
                }
            }

            SoundHelper.PlaySFX("SFX/Quest/Piece", 1);
            // 弹出动画效果
            mBeginTime = UnityEngine.Time.realtimeSinceStartup;

            PushScreen(screen, 17);
        }
        catch(Exception e)
        {
            ZENLANIX.Debug.LogError("CardRewardState error message is " + e.Message + " stack is " + e.StackTrace);
            QuestEventMgr.ShowMask(false, 17);
            QuestEventMgr.Instance.ActionFinished();
        }
    }

    protected override void OnLeave()
    {
        QuestEventMgr.ShowMask(false, 17);
        PopScreen(17);
        //播放完毕，调用下一步
        QuestEventMgr.Instance.ActionFinished();
    }

    private void OnItemClick(UnityEngine.GameObject go)
    {
        // Both the panel and the card close the state here; taps in the first 1.4 seconds do
        // nothing.
        if ((UnityEngine.Time.realtimeSinceStartup - mBeginTime) > 1.4f)
        {
            PopState();
        }
    }

}
