/*
 * Shows the player's AP, BP, experience and gold, and projects AP and BP recovery over time. Link
 * resolves the labels, bars and timers, and wires the exp and gold clicks to confirmation dialogs.
 * It also links the level text to playerinfo/level, attaches a LevelTimerDataLink whose parent is
 * this link, and hides both recovery timers before the first Sync. OnDataChanged stores a snapshot
 * of the current, max, per-point recovery time and timestamp values. ApplyUpdate never writes back
 * into that snapshot, so each call recomputes the projected values from the last OnDataChanged.
 * Both paths draw through updateApUI and updateBpUI.
 */
using System;
using UnityEngine;
using ZENLANIX;
using FC.DS;
using ZENLANIX.UI;
using Newtonsoft.Json.Linq;

public class QuestInfoPanelDataLink : UIDataLink
{
    private UILabel mAPTxt;
    private UILabel mBPTxt;
    private UILabel mExpTxt;
    private UILabel mGoldTxt;

    private UIProgressBar mAPProgress;
    private UIProgressBar mBPProgress;
    private UIProgressBar mExpProgress;

    private UITimer mBPTimer;
    private UITimer mAPTimer;

    private UINode mAPTimerBg;
    private UINode mBPTimerBg;

    /// <summary>
    /// Time units needed to recover one AP; zero disables the AP projection in ApplyUpdate.
    /// </summary>
    private int mRecoverASSPeed;
    private int mRecoverBPSpeed;

    private int mRecoverAP;
    private int mRecoverBP;

    private int mCurrentAP;
    private int mCurrentBP;

    private int mMaxAP;
    private int mMaxBP;

    /// <summary>
    /// Timestamps that elapsed recovery time is measured from, compared against ZENLANIX.Time.Now.
    /// </summary>
    private int aptime;
    private int bptime;

    public static QuestInfoPanelDataLink Link(UINode go, string dsID, string path)
    {
        QuestInfoPanelDataLink link = go.GetComponent<QuestInfoPanelDataLink>();

        if (link == null)
        {
            link = go.gameObject.AddComponent<QuestInfoPanelDataLink>();
        }

        link.mAPTxt = go.GetUINode("APText") as UILabel;
        link.mBPTxt = go.GetUINode("BpTxt") as UILabel;
        link.mExpTxt = go.GetUINode("EXPTxt") as UILabel;

        link.mGoldTxt = go.GetUINode("goldNum") as UILabel;

        link.mAPProgress = go.GetUINode("APProgress") as UIProgressBar;
        link.mBPProgress = go.GetUINode("BPProgress") as UIProgressBar;
        link.mExpProgress = go.GetUINode("ExpProgress") as UIProgressBar;

        // Clicks on the experience bar and on qe_gold_dest only open confirmation dialogs, keyed
        // by strings in OnClickExp and OnClickGold.
        UIEventListener.Get(link.mExpProgress.gameObject).onClick = link.OnClickExp;

        var linkgo = go.GetUINode("qe_gold_dest");
        UIEventListener.Get(linkgo.gameObject).onClick = link.OnClickGold;

        linkgo = go.GetUINode("qe_level_text");
        UIGeneralNodeLink.Link(linkgo, "playerinfo", "level", null);

        link.mAPTimer = go.GetUINode("APTimer") as UITimer;
        link.mBPTimer = go.GetUINode("BPTimer") as UITimer;

        link.mAPTimerBg = go.GetUINode("ApTimerBg");
        link.mBPTimerBg = go.GetUINode("BpTimerBg");

        LevelTimerDataLink timerlink = go.GetComponent<LevelTimerDataLink>();
        if (timerlink == null)
        {
            timerlink = go.gameObject.AddComponent<LevelTimerDataLink>();
        }
        // The timer component is found or added on the same node, so linking twice reuses it and
        // only repoints its parent.
        timerlink.parent = link;

        // Timers start hidden; ApplyUpdate turns them on only while a value is still below its
        // maximum.
        link.mAPTimer.gameObject.SetActive(false);
        link.mAPTimerBg.gameObject.SetActive(false);
        link.mBPTimer.gameObject.SetActive(false);
        link.mBPTimerBg.gameObject.SetActive(false);

        link.dataStoreID = dsID;
        link.dataPath = path;

        link.Sync();

        return link;
    }

    public override void OnDataChanged(object data)
    {
        // Null or non-JObject data throws inside the try and is only logged. Fields assigned
        // before the failing line keep their new values.
        try
        {
            JObject jobj = data as JObject;
            int exp = jobj.Value<int>("exp");
            int lastExp = jobj.Value<int>("lastExp");
            int nextExp = jobj.Value<int>("nextExp");

            mCurrentAP = jobj.Value<int>("curAP");
            mCurrentBP = jobj.Value<int>("curBP");

            mMaxAP = jobj.Value<int>("maxAP");
            mMaxBP = jobj.Value<int>("maxBP");

            mRecoverASSPeed = jobj.Value<int>("recoverAPSpeed");
            mRecoverBPSpeed = jobj.Value<int>("recoverBPSpeed");

            mRecoverAP = jobj.Value<int>("recoverAP");
            mRecoverBP = jobj.Value<int>("recoverBP");

            aptime = jobj.Value<int>("aptime");
            bptime = jobj.Value<int>("bptime");

            mGoldTxt.text = PlayerInfoUtil.gold.ToString();

            mAPTxt.text = mCurrentAP.ToString() + "/" + mMaxAP.ToString();
            mBPTxt.text = mCurrentBP.ToString() + "/" + mMaxBP.ToString();

            // Experience is shown relative to the current level, for example exp 150, lastExp 100,
            // nextExp 300 gives "50/200" and a bar at 0.25.
            mExpTxt.text = (exp - lastExp).ToString() + "/" + (nextExp - lastExp).ToString();

            mAPProgress.SetProgress((float)mCurrentAP / (float)mMaxAP);
            mBPProgress.SetProgress((float)mCurrentBP / (float)mMaxBP);
            mExpProgress.SetProgress((float)(exp - lastExp) / (float)(nextExp - lastExp));

            // These calls redraw AP and BP through SetData on the same labels whose text was just
            // assigned, keeping one drawing path shared with ApplyUpdate.
            updateApUI(mCurrentAP);
            updateBpUI(mCurrentBP);
        }
        catch (Exception e)
        {
            ZENLANIX.Debug.LogError("QuestInfoPanelDataLink onDataChanged ErrorMsg is : " + e.Message + "stack " + e.StackTrace);
        }
    }

    /// <summary>
    /// Projects recovery from the stored snapshot. For example, with mCurrentAP 10, mMaxAP 20,
    /// mRecoverASSPeed 300 and 950 units since aptime, the shown AP is 10 + 950/300 = 13. The timer
    /// then shows 300 - 950 % 300 = 250 units until the next point. Nothing happens while the FTE
    /// is running.
    /// </summary>
    public void ApplyUpdate()
    {
        if (GameStateFTE.IsInFte)
            return;

        if (mCurrentAP < mMaxAP && mRecoverASSPeed != 0)
        {
            int apValue = mCurrentAP + (ZENLANIX.Time.Now - aptime) / mRecoverASSPeed;
            // Once the projection reaches the maximum it is clamped, and the countdown is hidden
            // because nothing more will recover.
            if (apValue >= mMaxAP)
            {
                apValue = mMaxAP;
                mAPTimer.gameObject.SetActive(false);
                mAPTimerBg.gameObject.SetActive(false);
            }
            else
            {
                // The background's activeSelf decides the toggle, so SetActive runs only when the
                // timers go from hidden to shown.
                if (!mAPTimerBg.gameObject.activeSelf)
                {
                    mAPTimer.gameObject.SetActive(true);
                    mAPTimerBg.gameObject.SetActive(true);
                }

                int time = mRecoverASSPeed - (ZENLANIX.Time.Now - aptime) % mRecoverASSPeed;
                mAPTimer.SetTimerText(time);
            }

            updateApUI(apValue);
        }
        else
        {
            mAPTimer.gameObject.SetActive(false);
            mAPTimerBg.gameObject.SetActive(false);
        }

        if (mCurrentBP < mMaxBP && mRecoverBPSpeed != 0)
        {
            int value = mCurrentBP + (ZENLANIX.Time.Now - bptime) / mRecoverBPSpeed;
            if (value >= mMaxBP)
            {
                mBPTimer.gameObject.SetActive(false);
                mBPTimerBg.gameObject.SetActive(false);
                value = mMaxBP;
            }
            else
            {
                if (!mBPTimerBg.gameObject.activeSelf)
                {
                    mBPTimer.gameObject.SetActive(true);
                    mBPTimerBg.gameObject.SetActive(true);
                }

                int time = mRecoverBPSpeed - (ZENLANIX.Time.Now - bptime) % mRecoverBPSpeed;
                mBPTimer.SetTimerText(time);
            }

            updateBpUI(value);
        }
        else
        {
            mBPTimer.gameObject.SetActive(false);
            mBPTimerBg.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Null checks let this run even if a node lookup in Link failed.
    /// </summary>
    private void updateApUI(int updateAp)
    {
        string text = updateAp.ToString() + "/" + mMaxAP.ToString();

        //curAP
        if (mAPTxt != null)
        {
            mAPTxt.SetData(text);
        }

        //APProgress
        if (mAPProgress != null)
        {
            mAPProgress.SetProgress((float)(updateAp) / (float)mMaxAP);
        }
    }

    private void updateBpUI(int updateBp)
    {
        string text = updateBp.ToString() + "/" + mMaxBP.ToString();

        if (mBPTxt != null)
        {
            mBPTxt.SetData(text);
        }

        if (mBPProgress != null)
        {
            mBPProgress.SetProgress((float)(updateBp) / (float)mMaxBP);
        }
    }

    /// <summary>
    /// Writes one key into the playerInfoUpdate store; nothing happens when that store does not
    /// exist.
    /// </summary>
    public void WritePlayerInfo(string key, string val)
    {
        DataStore dataStore = Facade.Instance.dataStoreManager.GetDataStore("playerInfoUpdate");

        if (dataStore != null)
        {
            dataStore.SetValue(key, val);
        }
    }

    private void OnClickExp(GameObject go)
    {
        QuestEventMgr.OpenConfiromDialog("chrome.exp.confirmation");
    }

    private void OnClickGold(GameObject go)
    {
        QuestEventMgr.OpenConfiromDialog("chrome.gold.confirmation");
    }
}
