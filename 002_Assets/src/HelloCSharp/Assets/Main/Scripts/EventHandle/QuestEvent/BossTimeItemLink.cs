/*
 * Binds one boss attack slot in a list to a data path and gives its owning list direct control of
 * a progress bar and an effect node. Link reuses or adds the component, caches both nodes and
 * syncs. OnDataChanged ignores the data, so the slot's look comes only from SetProgress and
 * PlayEffect.
 */
using UnityEngine;
using ZENLANIX;
using ZENLANIX.UI;


public class BossTimeItemLink : UIDataLink
{
	//进度条
	UIProgressBar mProgressBar = null;
	//特效 
	UINode mEffect = null;

    public static BossTimeItemLink Link(UINode go, string dsID, string path)
    {
        BossTimeItemLink link = go.GetComponent<BossTimeItemLink>();
        if( link == null )
        {
            link = go.gameObject.AddComponent<BossTimeItemLink>();
        }
		if (link.mProgressBar == null) 
		{
			link.mProgressBar = go.gameObject.GetComponent<UIProgressBar>();
		}
		
		link.mEffect = go.GetUINode("bosstime_effects");
		
		link.dataStoreID = dsID;
        link.dataPath = path;
      
        link.Sync();
        return link;
    }

    public override void OnDataChanged(object data)
    {
    }

	#region for others
	/// <summary>
	/// 设置进度条部分
	/// </summary>
	public void SetProgress(float progress)
	{
		// The progress bar is looked up again on this object at every call, so the method works
		// even when Link never ran.
		mProgressBar = GetComponent<UIProgressBar>();
		if (mProgressBar != null) 
		{
			mProgressBar.SetProgress(progress);
		}
	}

	/// <summary>
	/// 播放特效
	/// </summary>
	/// <param name="play">If set to <c>true</c> play.</param>
	public void PlayEffect(bool play)
	{
		if (mEffect != null) 
		{
			if(play)
			{
				mEffect.gameObject.SetActive(true);
			}
			else
			{
				mEffect.gameObject.SetActive(false);
			}
		}
		else 
		{
			 ZENLANIX.Debug.LogError("PlayEffect mEffect is null !!!");
		}
	}
	
	#endregion
}
