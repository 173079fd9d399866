/*
 * Drives one quest area row, switching between a normal level view and a boss view based on the
 * area JSON, and handles clicks on the row. Link caches the child nodes, wires the click handler
 * and syncs. For a timed boss, OnDataChanged works out how many attacks have recharged and starts
 * coroutines that fill the current slot once a second while "questmain" is the top state. When the
 * countdown ends, OnTimeFinsh resyncs, which works everything out again from the stored data. A
 * click enters a normal level through SendEnterLevelMsg, starts the boss battle, or asks the
 * player to use an item when no attacks are left.
 */
using UnityEngine;
using System;
using System.Collections;


using ZENLANIX; 
using ZENLANIX.UI; 
using FC.DS; 
using ZENLANIX.State; 
using Newtonsoft.Json.Linq;

public class LevelDataLink : UIDataLink
{
    /// <summary>
    /// Callback set by the list; a click on a normal level calls it with the area id.
    /// </summary>
    public ZENLANIX.Action<string> SendEnterLevelMsg = null;
    UILabel mProgresText = null;
    UIProgressBar mProgressBar = null;
    UILabel mCostAPText = null;
    UILabel mAreaName = null;
    string mId = null;
    UITimer mBossTimer;
    UINode mBossTimeGrid;
    UINode mGeneric;
    UINode mBoss;
    UINode mBossItemGrid;
    UILabel mBossName = null;
    UILabel mBossSay = null;
    UILabel mNoLimitBossDes = null;
    UINode mBossIcon = null;
    UINode mNormalGrid = null;
    UINode mBossGrid = null;
    UINode mBorderEffect = null;
    /// <summary>
    /// Boss battle id from the limit data; while it is -1, Do_BossBattle does nothing.
    /// </summary>
    int mBossBattleId = -1;
    UINode mNodeSelf = null;
    private string mRewardItemPath;
    int mMaxBattleCount;
    /// <summary>
    /// Attacks available now, after OnDataChanged adds those recharged since the last attack,
    /// capped at mMaxBattleCount.
    /// </summary>
    int mCurrentBattleCount;
    int mAttackCD;
    /// <summary>
    /// First the time elapsed since the last attack, then the remainder within the current
    /// cooldown; UpdateProgress adds one each second.
    /// </summary>
    int mCurrentAttackTime;
    BossTimeListLink bossItem = null;
    int mCurrentLevelCost = 0;
    bool mBossLevel = false;
    /// <summary>
    /// Position in the area array, used to build the "areas[i]" paths for the item and picture
    /// links.
    /// </summary>
    public int mIndex;
    /// <summary>
    /// Stops OnDataChanged from starting a second UpdateProgress while one is marked as running.
    /// </summary>
    bool mUpdateProgressRun = false;

    public string itemDataPath
    {
        set
        {
            mRewardItemPath = value;
        }
    }

    public static LevelDataLink Link(UINode go, string dsID, string path, int index)
    {
        LevelDataLink link = go.GetComponent<LevelDataLink>();
        if (link == null)
        {
            link = go.gameObject.AddComponent<LevelDataLink>();
        }

        link.mIndex = index;
        // The lookups run on every Link call, so a reused row takes the children it has now.
        link.mGeneric = go.GetUINode("cityitem_normal");
        link.mBoss = go.GetUINode("cityitem_boss");
        link.mBossItemGrid = go.GetUINode("boss_itemroot");
        link.mBossName = go.GetUINode("cityitem_bossname") as UILabel;
        link.mBossSay = go.GetUINode("cityitem_bossdes") as UILabel;
        link.mBossIcon = go.GetUINode("boss_itemicon");
        link.mNormalGrid = go.GetUINode("city_norm_itemroot");
        link.mBossGrid = go.GetUINode("boss_itemroot");
        link.mNoLimitBossDes = go.GetUINode("cityitem_nolimitbossdes") as UILabel;
        link.mBorderEffect = go.GetUINode("qv_lv_effects");
        link.mProgressBar = go.GetUINode("cityitem_progress") as UIProgressBar;
        link.mProgresText = go.GetUINode("cityitem_progresstext") as UILabel;
        link.mCostAPText = go.GetUINode("cityitem_cost") as UILabel;
        link.mAreaName = go.GetUINode("cityitem_areaname") as UILabel;
        link.mNodeSelf = go;
        link.mBossTimeGrid = go.GetUINode("boss_time_root");
        link.mBossTimer = go.GetUINode("boss_timer") as UITimer;

        // Assigning onClick replaces any earlier handler, so linking the same row again does not
        // stack handlers.
        UIEventListener.Get(go.gameObject).onClick = link.OnClickLevel;
        link.dataStoreID = dsID;
        link.dataPath = path;

        link.Sync();
        return link;
    }

    #region InherUIDataLink
    public override void OnDataChanged(object data)
    {
        try
        {
            JObject jobj = data as JObject;
            if (jobj == null)
                return;
            // A missing or empty questType counts as 0, a normal level; any other number shows the
            // boss view, and a value that is not a number throws into the log.
            int type = 0;
            if (jobj.SelectToken("questType") != null)
            {
                string temp = jobj.Value<string>("questType");
                if ((temp != null) && (temp.Length > 0))
                {
                    type = int.Parse(temp);
                }
            }
            //node id
            mNodeSelf.id = "quest_level_" + jobj.Value<string>("id");
            UINode mSelf = GetComponent<UINode>();

            if (type == 0)
            {
                mBossLevel = false;
                // 不是boss层
                mGeneric.gameObject.SetActive(true);
                mBoss.gameObject.SetActive(false);

                int progress = jobj.Value<int>("progress");
                int costAP = jobj.Value<int>("costAP");
                mCurrentLevelCost = costAP;
                mId = jobj.Value<string>("id");

                mProgressBar.SetProgress(progress);
                mProgresText.text = progress.ToString() + "%";
                mCostAPText.text = "-" + costAP.ToString();
                mAreaName.text = StringUtil.GetString("quest.map.name." + mId, string.Empty);

                // Progress is a percentage: below 100 the border effect is on, and at 100 or more
                // it is off.
                if (progress < 100)
                {
                    if (mBorderEffect != null)
                    {
                        mBorderEffect.gameObject.SetActive(true);
                    }
                }
                else
                {
                    if (mBorderEffect != null)
                    {
                        mBorderEffect.gameObject.SetActive(false);
                    }
                }

                //设置数据
                UINode normalNode = mSelf.GetUINode("city_norm_itemroot");
                if (normalNode != null)
                {
                    var gridNormal = normalNode as UIGrid;
                    if (gridNormal != null)
                    {
                        gridNormal.limitCount = 3;
                    }
                    // Card items bind to the "areaUpdate" store by array position, not to this
                    // link's own store and path.
                    CommonItemListDataLink.Link(normalNode, "areaUpdate", "areas[" + mIndex + "].card", false);
                }
            }
            else
            {
                mBossLevel = true;
                mGeneric.gameObject.SetActive(false);
                mBoss.gameObject.SetActive(true);
                var limit = (JToken)jobj.SelectToken("limit");
                if (limit != null)
                {
                    mBossName.text = StringUtil.GetString("boss.name." + limit.Value<string>("bossId"));
                    mBossSay.text = StringUtil.GetString("boss.desc." + limit.Value<string>("bossId"));
                    if (limit != null)
                    {
                        mBossBattleId = limit.Value<int>("battleId");
                    }
                    else
                    {
                        mBossBattleId = -1;
                    }

                    mMaxBattleCount = limit.Value<int>("maxAttackCount");
                    mCurrentBattleCount = limit.Value<int>("attackCount");
                    mAttackCD = limit.Value<int>("attackCD");
                    mCurrentAttackTime = limit.Value<int>("lastAttackTime");
                    // Turns the last attack time into the time elapsed since then, on the same
                    // clock as ZENLANIX.Time.Now.
                    mCurrentAttackTime = ZENLANIX.Time.Now - mCurrentAttackTime;
                    int reviveTimes = limit.Value<int>("reviveTimes");
                    // The border effect shows only while reviveTimes is zero or less.
                    if (reviveTimes > 0)
                    {
                        if (mBorderEffect != null)
                        {
                            mBorderEffect.gameObject.SetActive(false);
                        }
                    }
                    else
                    {
                        if (mBorderEffect != null)
                        {
                            mBorderEffect.gameObject.SetActive(true);
                        }
                    }

                    // An attackCD of zero means unlimited attacks: the slots and timer are hidden,
                    // and OnClickLevel starts the battle straight away.
                    if (mAttackCD == 0)
                    {
                        mNoLimitBossDes.gameObject.SetActive(false);
                        mBossTimeGrid.gameObject.SetActive(false);
                        mBossTimer.gameObject.SetActive(false);
                    }
                    else
                    {
                        mBossTimeGrid.gameObject.SetActive(true);
                        mBossTimer.gameObject.SetActive(true);
                        int lineupCD = 0;
                        // Example: attackCD 300, 750 elapsed, attackCount 1 and max 3 give
                        // lineupCD 2, so the count becomes 3 and the remainder is 750 % 300 = 150.
                        // With max 2, the count is capped at 2.
                        if (mAttackCD > 0)
                        {
                            lineupCD = mCurrentAttackTime / mAttackCD;
                        }
                        if (lineupCD + mCurrentBattleCount > mMaxBattleCount)
                        {
                            mCurrentBattleCount = mMaxBattleCount;
                        }
                        else
                        {
                            mCurrentBattleCount += lineupCD;
                        }

                        if (mAttackCD > 0)
                        {
                            mCurrentAttackTime = mCurrentAttackTime % mAttackCD;
                        }
                        //初始化列表
                        bossItem = BossTimeListLink.Link(mBossTimeGrid, string.Empty, string.Empty);

                        // Creates one slot per possible attack; progress set before the slots are
                        // linked waits in BossTimeListLink's cache.
                        mBossTimeGrid.SetData(mMaxBattleCount);
                        int index = 0;
                        // Available attacks show as full slots and the rest start empty.
                        for (; index < mCurrentBattleCount; index++)
                        {
                            bossItem.SetItemProgress(index, 1);
                        }
                        for (; index < mMaxBattleCount; index++)
                        {
                            bossItem.SetItemProgress(index, 0);
                            if (!mUpdateProgressRun)
                            {
                                // The one-second updater starts only while empty slots remain and
                                // no earlier run is marked as active.
                                Coroutines.Run(UpdateProgress(1f));
                            }
                        }

                        if (mCurrentBattleCount < mMaxBattleCount)
                        {
                            // The slot now recharging shows the fraction of the cooldown that has
                            // passed; for example, 150 of 300 gives 0.5.
                            bossItem.SetItemProgress(mCurrentBattleCount, mCurrentAttackTime / (float)mAttackCD);
                            // Half a second later the countdown is set to the time left, and
                            // OnTimeFinsh takes over when it ends.
                            Coroutines.Run(DelayTimer(0.5f));
                            mBossTimer.timeEndEvent = OnTimeFinsh;
                        }
                        else
                        {
                            // Every attack is available, so the countdown stops and the label
                            // shows fixed text.
                            mBossTimer.StopTimer();
                            mBossTimer.text = "10/10";
                        }

                        mNoLimitBossDes.gameObject.SetActive(false);
                    }
                }

                //设置数据
                UINode bossNode = mSelf.GetUINode("boss_itemroot");
                if (bossNode != null)
                {
                    CommonItemListDataLink.Link(bossNode, "areaUpdate", "areas[" + mIndex + "].reward", false);
                }

                bossNode = mSelf.GetUINode("boss_card_image");
                if (bossNode != null)
                {
                    UIDataLinkPicture.Link(bossNode, "areaUpdate", "areas[" + mIndex + "].limit");
                    // Turns off the click flag on the picture's child nodes so they do not act as
                    // click targets.
                    UINode[] nodes = bossNode.GetComponentsInChildren<UINode>();
                    foreach (var node in nodes)
                    {
                        if (node.click == true)
                        {
                            node.click = false;
                        }
                    }
                }
            }
        }
        catch(Exception e)
        {
            ZENLANIX.Debug.LogError("LevelDataLink ErrorDes is " + e.Message + " stack " + e.StackTrace);
        }
    }

    void OnTimeFinsh()
    {
        // Marks the updater as stopped, then Sync runs OnDataChanged again, which counts recharged
        // attacks from the same timestamps at the new current time.
        mUpdateProgressRun = false;
        Coroutines.Stop(UpdateProgress(1f));
        Sync();
    }

    IEnumerator DelayTimer(float sec)
    {
        yield return new WaitForSeconds(sec);
        // Time left in the cooldown; for example, 300 - 150 = 150.
        mBossTimer.SetTimer(mAttackCD - mCurrentAttackTime, UITimer.TimerFormat.ShortTime);
        yield return 0;
    }

    IEnumerator UpdateProgress(float sec)
    {
        mUpdateProgressRun = true;
        // Ticks once a second until the cooldown is full and updates the recharging slot each
        // time; it stops early when "questmain" is not the top state or no slot list exists.
        while (mCurrentAttackTime < mAttackCD)
        {
            yield return new WaitForSeconds(sec);
            mCurrentAttackTime++;
            if (Facade.Instance.stateManager.GetTopGameStateID() == "questmain" && bossItem != null)
            {
                bossItem.SetItemProgress(mCurrentBattleCount, mCurrentAttackTime / (float)mAttackCD);
            }
            else
            {
                break;
            }
        }
        mUpdateProgressRun = false;
        yield return 0;
    }

    IEnumerator DelayClick(float sec)
    {
        // Starts the boss battle after sec seconds.
        yield return new WaitForSeconds(sec);
        Do_BossBattle();
        yield return 0;
    }

    void Do_BossBattle()
    {
        if (mBossBattleId != -1)
        {
            // Sets QuestMainState's static flag, then starts the PVE battle for this boss.
            QuestMainState.mSendUpdateAreaMsg = true;
            GameStateVersus.BattleVersusPVE(mBossBattleId, true);
        }
    }

    void OnClickLevel(UnityEngine.GameObject go)
    {
        if (mBossLevel)
        {
            if (mAttackCD == 0)
            {
                //无限制次数
                Do_BossBattle();
            }
            else
            {
                // With attacks left, the battle starts. With none left, the UserItemPrompt state
                // is pushed with a callback that starts the battle only when the player confirms.
                if (mCurrentBattleCount > 0)
                {
                    Do_BossBattle();
                }
                else
                {
                    UseItemConfirmingData consumeData = new UseItemConfirmingData(11, string.Empty, 1, true, ok =>
                        {
                            if (ok == true)
                            {
                                Do_BossBattle();
                            }
                        }, UseItemConfirmingData.UserItemType.NormalType);
                    consumeData.battleId = mBossBattleId;
                    Facade.Instance.stateManager.PushState("UserItemPrompt", consumeData);
                }

            }
        }
        else
        {
            if (SendEnterLevelMsg != null)
            {
                //levelinfo消耗的体力 
                QuestMainState.mCurrentLevelCost = mCurrentLevelCost;
                SendEnterLevelMsg(mId);
            }
        }

    }
    #endregion
}
