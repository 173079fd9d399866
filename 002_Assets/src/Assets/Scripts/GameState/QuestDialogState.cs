/*
 * Shows a quest dialog popup built from the "questdialog" JSON data store: the talker's name and
 * portrait, an optional reward list and text that types out one character at a time. OnEnter reads
 * the reward array to size the panel and to set two flags that later trigger follow-up FTE events.
 * AddContent starts the ShowText coroutine, which reveals the text and resets the shared length
 * counter when it ends. Pressing OK reports the quest action as finished, pops the state, and then
 * sends each flagged event once.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;
using FC.DS;
using ZENLANIX;
using ZENLANIX.State;

using System.Collections;

using System.Collections.Generic;
using ZENLANIX.UI;

public class QuestDialogState : GameState
{
    /// <summary>
    /// Both constants hold the same string; id returns this one, and it also names the screen
    /// passed to CreateScreen.
    /// </summary>
    public const string DataStore_QuestDialog = "questdialog";


    public const string StateName = "questdialog";


    string mShowContent;
    int mCurrentLength = 0;

    UILabel mContentLabel;
    UILabel mTitle;
    UINode mPanel;
    bool openEnvolveFTE = false;
    bool openArenaFTE = false;

    public override bool HidePrevious
    {
        get{ return false; }
    }

    public override string id
    {
        get
        {
            return DataStore_QuestDialog;
        }
    }

    public override void Initialize()
    {
        // Creates the store that OnEnter reads; it must hold the dialog record before the state is
        // entered.
        CreateDataStoreJson(DataStore_QuestDialog);        
    }

    protected override void OnEnter(object data = null)
    {
        // Cleared on every entry so flags from an earlier dialog do not carry over.
        openEnvolveFTE = false;
        openArenaFTE = false;
        UIScreen screen = CreateScreen(this.id);
        mContentLabel = screen.GetUINode("qd_content_text") as UILabel;
        UINode btn = screen.GetUINode("qd_ok");
        UIEventListener.Get(btn.gameObject).onClick = OnOK;
        mPanel = screen.GetUINode("qd_panel");
        mTitle = screen.GetUINode("qd_name") as UILabel;
        DataStore ds = GetDataStore(DataStore_QuestDialog);
        JToken jToken = ds.GetValue(string.Empty) as JToken;
        JArray rewardArray = jToken.SelectToken("reward") as JArray;
        // Without rewards, the item row is hidden and the panel is 200 high; with rewards, it is
        // 300 high.
        if (rewardArray == null || rewardArray.Count == 0)
        {
            btn = screen.GetUINode("qd_itemroot");
            btn.gameObject.SetActive(false);
            mPanel.size = new Vector2(650, 200);
        }
        else
        {
            btn = screen.GetUINode("qd_itemroot");
            btn.gameObject.SetActive(true);
            CommonItemListDataLink.Link(btn,DataStore_QuestDialog,"reward",false);
            mPanel.size = new Vector2(650, 300);
            // Counts card rewards whose extra.id is 13001, and the flag is set only when there are
            // exactly two: one or three of them set nothing.
            int EvolveCount = 0;
            for (int i = 0; i < rewardArray.Count; i++)
            {
                JObject rewardItem = rewardArray[i] as JObject;
                int reType = rewardItem.Value<int>("type");
                if (reType == (int)RewardType.card)
                {
                    // Falls back to 0 when extra.id is missing or can't be parsed.
                    int cardId = Util.ParseInt(rewardItem.SelectToken("extra.id"), 0);
                    if (cardId == 13001)
                    {
                        EvolveCount++;
                    }
                }
                int subType = rewardItem.Value<int>("subType");
                
                // Any battler reward with the arena subtype sets the arena flag.
                if (reType == (int)RewardType.battler && subType == (int)BattlerMainType.arena)
                {
                    openArenaFTE = true;
                }

            }
            if(EvolveCount == 2)
            {
                openEnvolveFTE = true;
            }
        }
        

        string talkerId = jToken.Value<string>("talkerId");

        mTitle.text = StringUtil.GetString("card.name."+talkerId);

      

        btn = screen.GetUINode("qd_talk_icon");

        // The portrait is linked to the whole dialog record, since the path is empty.
        UIDataLinkPicture.Link(btn, DataStore_QuestDialog, string.Empty);
        AddContentKey(jToken.Value<string>("stringId"));
        SetMenu();
        PushScreen(screen, (int)ScreenOrder.QUEST_DIALOG);
        SoundHelper.PlaySFX("SFX/Quest/Appear/Scroll");
    }

    protected override void OnLeave()
    {
        PopScreen((int)ScreenOrder.QUEST_DIALOG);       
    }

    protected override void OnPaused()
    {
        
    }

    protected override void OnContinued(string prevID)
    {
       
    }


    public override bool OnNetEvent(string id, JToken data)
    {
        return false;
    }

    void SetMenu()
    {
        GameStateMenu.MenuData menu_data = new GameStateMenu.MenuData();
        menu_data.bShowBuyGems = true;
        GameState.ActiveState("menu", menu_data);
    }


    public void AddContentKey(string strKey)
    {
        AddContent(StringUtil.GetString(strKey, new object[] { string.Empty }));
    }

    public void AddContent(string content)
    {
        // A non-zero mCurrentLength means text is still typing, so a second call is ignored until
        // ShowText resets it; empty text or a missing label are ignored too.
        if ( string.IsNullOrEmpty(content) || mContentLabel == null || mCurrentLength > 0 )
        {
            return;
        }
        mShowContent = content;
        Coroutines.Run( ShowText(0.03f) );
    }

    public IEnumerator ShowText( float sec )
    {
        // Each pass shows one more character, so the loop runs Length + 1 times, from "" to the
        // full text; for "Hi" it shows "", "H", then "Hi", with a pause of sec between steps. It
        // stops early once isShow is false.
        while (mCurrentLength <= mShowContent.Length)
        {
            if (!isShow)
            {
                break;
            }
            string  content = string.Empty;
            content = mShowContent.Substring(0, mCurrentLength++);
            mContentLabel.text = content;
            yield return new WaitForSeconds(sec);
        }
        mCurrentLength = 0;
        yield return 1;
    }



    void OnOK(GameObject go)
    {
        // The action is reported and the state popped before either FTE event is sent; both events
        // can fire on the same press.
        QuestEventMgr.Instance.ActionFinished();
        PopState();
        if (openEnvolveFTE)
        {
            SendEvent("FTE_Event_Msg", "BeginEnvolveFTE");
            openEnvolveFTE = false;
        }
        if (openArenaFTE)
        {
            SendEvent("FTE_Event_Msg", "BeginArenaFTE");
            openArenaFTE = false;
        }
    }
}
