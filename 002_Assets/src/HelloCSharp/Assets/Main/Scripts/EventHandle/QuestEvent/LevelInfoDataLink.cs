/*
 * Fills the quest map info panel: card collection count, progress percentage, title, description
 * and the state of the completion reward. Link caches the labels, wires the OK button and syncs.
 * OnDataChanged reads the "map" object and claimFullRewards. The OK button asks the parent
 * QuestMainState to claim the reward for the map id last shown. SetParent has to be called with
 * that state before the button can send anything.
 */
using UnityEngine;
using System;

using ZENLANIX; 
using ZENLANIX.UI; 
using FC.DS;
using Newtonsoft.Json.Linq;

public class LevelInfoDataLink : UIDataLink
{
    //进度条   
    UILabel mCollectText;
    UILabel mProgressText;
    UILabel mTitleText;
    UILabel mAreaDesText;
    //未领取 已领取
    UILabel mFinishiText;
    UINode mOkButton;
    UILabel mOkText;
    string mMapId;
    /// <summary>
    /// Owner set by SetParent; OnClickOk casts it to QuestMainState to send the claim.
    /// </summary>
    public object mParents;

    public void SetParent(object parent)
    {
        mParents = parent;
    }

    public override void OnDataChanged(object data)
    {
        try
        {
            JObject jobj = data as JObject;
            if (jobj != null)
            {
                JObject mapData = jobj.SelectToken("map") as JObject;

                // For example, current_card 4 and total_card 10 show "4/10"; a missing "map"
                // object throws, and the exception is logged.
                mCollectText.text = mapData.Value<string>("current_card") + "/" + mapData.Value<string>("total_card");
                mProgressText.text = mapData.Value<string>("stepProgress") + "%";
                mMapId = mapData.Value<string>("id");
                mTitleText.text = StringUtil.GetString("quest.map.name." + mMapId, string.Empty);
                mAreaDesText.text = StringUtil.GetString("quest.map.desc." + mMapId, string.Empty);
                // claimFullRewards sets the reward display: 0 shows the unclaimed text, 1 the
                // claimed text, and 2 clears the text and shows the OK button. Any other value
                // leaves the widgets as they were.
                int isFinish = jobj.Value<int>("claimFullRewards");

                //deal with discription, progress, finish

                if (isFinish == 0)
                {
                    mFinishiText.text = StringUtil.GetString("quest.completionReward.unclaimed");
                    mOkButton.gameObject.SetActive(false);
                    mOkText.gameObject.SetActive(false);
                }
                else if (isFinish == 1)
                {
                    mFinishiText.text = StringUtil.GetString("quest.completionReward.claimed");
                    mOkButton.gameObject.SetActive(false);
                    mOkText.gameObject.SetActive(false);
                }
                else if (isFinish == 2)
                {
                    mFinishiText.text = string.Empty;
                    mOkButton.gameObject.SetActive(true);
                    mOkText.gameObject.SetActive(true);
                }


            }
        }
        catch(Exception e)
        {
            ZENLANIX.Debug.LogError("LevelInfoDataLink errorDes is " + e.Message + "stack is " + e.StackTrace);
        }
    }

    public static LevelInfoDataLink Link(UINode go, string dsID, string path)
    {
        LevelInfoDataLink link = go.GetComponent<LevelInfoDataLink>();
        if (link == null)
        {
            link = go.gameObject.AddComponent<LevelInfoDataLink>();
        }

        link.mCollectText = go.GetUINode("qt_card_collection") as UILabel;
        link.mProgressText = go.GetUINode("qt_level_progress") as UILabel;
        link.mTitleText = go.GetUINode("qm_level_title_txt") as UILabel;
        link.mAreaDesText = go.GetUINode("qt_level_intro") as UILabel;
        link.mFinishiText = go.GetUINode("qm_level_finish_txt") as UILabel;

        link.mOkButton = go.GetUINode("qm_level_ok");
        link.mOkText = go.GetUINode("qm_level_ok_text") as UILabel;
        // Assigning onClick replaces any handler from an earlier Link on the same node.
        UIEventListener.Get(link.mOkButton.gameObject).onClick = link.OnClickOk;

        link.dataStoreID = dsID;
        link.dataPath = path;
        link.Sync();
        return link;
    }

    void OnClickOk(UnityEngine.GameObject go)
    {
        var screen = mParents as QuestMainState;
        // mMapId comes from the last OnDataChanged, so the claim is for the map shown now.
        screen.SendReciveReworadMsg(mMapId);
    }
}
