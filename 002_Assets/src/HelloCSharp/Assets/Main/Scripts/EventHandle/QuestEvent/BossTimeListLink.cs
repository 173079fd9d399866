/*
 * Shows a row of boss attack slots and a countdown timer, and keeps values that arrive before the
 * slot nodes exist. SetItemProgress writes into mItemsCache when a slot has no linked item.
 * SetTimer writes into mLimitTime when no timer node is known yet. LinkListItem and Link apply
 * these stored values when they later run. Link clears mItems so slot links from an earlier
 * binding are dropped, while the cache stays on the component.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using ZENLANIX;
using ZENLANIX.UI;

public class BossTimeListLink : UIGeneralListLink
{
	private Dictionary<int, BossTimeItemLink> mItems = new Dictionary<int, BossTimeItemLink> ();
	/// <summary>
	/// Pending values per slot index for slots that had no linked item. Entries are never removed
	/// here, so a relinked index gets its cached values again.
	/// </summary>
	private Dictionary<int, BossItemCacheData> mItemsCache = new Dictionary<int, BossItemCacheData> ();
    UITimer mBossTimer = null;
    /// <summary>
    /// Timer duration saved while no timer node is known; zero means nothing is pending.
    /// </summary>
    float mLimitTime = 0;

    public struct BossItemCacheData
    {
        public float progress;
        public bool effect;
    } ;

    public override void LinkListItem(UINode go, int index)
    {
		//逐个加载Item
		BossTimeItemLink link = BossTimeItemLink.Link(go, dataStoreID, dataPath + "[" + index + "]");

		//缓存一份
		if (!mItems.ContainsKey(index))
		{
			// Later SetItemProgress calls for this index go straight to the linked slot instead of
			// the cache.
			mItems.Add(index, link);
		}
		else
		{
			mItems[index] = link;
		}

        //命中缓存
        if (mItemsCache.ContainsKey(index))
        {
            // An entry written only by SetItemProgress has effect false, so this hides the slot's
            // effect node.
            link.SetProgress(mItemsCache[index].progress);
            link.PlayEffect(mItemsCache[index].effect);
        }
        link.Sync();
    }

    public static BossTimeListLink Link( UINode go, string dsID, string path )
    {
        BossTimeListLink link = go.GetComponent<BossTimeListLink>();
        if( link == null )
        {
            link = go.gameObject.AddComponent<BossTimeListLink>();
        }
		link.mItems.Clear();
		link.dataStoreID = dsID;
        link.dataPath = path;
        link.mBossTimer = go.GetUINode("boss_timer") as UITimer;
        // Applies a duration that SetTimer stored before this node had a timer.
        if (link.mLimitTime > 0)
        {
            link.mBossTimer.SetTimer(link.mLimitTime, UITimer.TimerFormat.ShortTime);
        }
        link.Sync(); 
        return link;
    }

	/// <summary>
	/// 设置某项的进度 
	/// </summary>
	/// <param name="index">Index.</param>
	/// <param name="progress">Progress.</param>
	public void SetItemProgress(int index, float progress)
	{
		if (mItems.ContainsKey (index)) 
		{
			mItems[index].SetProgress( progress);
		}
        else
        {
            //是否有缓存值
            if (mItemsCache.ContainsKey(index))
            {
                BossItemCacheData tempdata = mItemsCache[index];
                tempdata.progress = progress;
                mItemsCache[index] = tempdata;
            }
            else
            {
                 BossItemCacheData tempdata = new BossItemCacheData();
                tempdata.progress = progress;
                mItemsCache.Add(index, tempdata);
            }  
        }
	}
	
	/// <summary>
	/// 特效是否播放
	/// </summary> 
	/// <param name="index">Index.</param>
	/// <param name="play">If set to <c>true</c> play.</param>
	public void PlayEffect(int index, bool play = true)
	{
	}

	/// <summary>
	/// 设置Boss倒计时时间 
	/// </summary>
	/// <param name="val">Value.</param>
	public void SetTimer(float val)
	{
        if (mBossTimer != null)
        {
            // The value goes straight to the timer, so any pending duration is dropped.
            mLimitTime = 0;
            mBossTimer.SetTimer(val, UITimer.TimerFormat.ShortTime);
        }
        else 
        {
            mLimitTime = val;
        }
	} 
    
}
