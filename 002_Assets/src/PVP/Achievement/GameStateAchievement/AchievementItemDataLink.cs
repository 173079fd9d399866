/*
 * Binds one achievement row to an AchievementItemVO and animates the row when its reward list is
 * opened or closed. Link resolves the row's child nodes, links the reward grid and card icon to
 * sub-paths of the same data path, hooks the button, then calls Sync. OnDataChanged copies the VO
 * fields into the labels, progress bar and button state. A click may send the claim request, then
 * toggles the reward grid. The CalcParentSize coroutine grows or shrinks the row height frame by
 * frame and calls mParent.Updateview each frame, so mParent must be set before the first click.
 */
using System.Text;
using System.Collections;
using ZENLANIX.UI;
using FC.DS;
using ZENLANIX.Net;
using ZENLANIX.State;
using ZENLANIX;

public class AchievementItemDataLink : UIDataLink
{
	private UILabel mTitle;
	private UILabel mDescription;
	private UILabel mTips;
	private UIProgressBar mProgressBar;
	private UILabel mProgressBarText;
	private UILabel mButtonText;
	private UINode mCompleteMask;
	private UIGrid mItemRoot;
	private UINode mArrow;
	private UINode mCardIcon;
	private UINode mySelf;
	public AchievementListLink mParent;
	
	private bool mFinished;
	
	private int ID;
	private int DependencyAchievementID;
	private bool bClaimed;
	private int CurrentStep;
	private int TotalStep;
	private string GlobalKey;
	private bool ClaimMsg;
	
	private float mLastClickTime;
	
	public override void OnDataChanged(object data)
	{
		AchievementItemVO vo = data as AchievementItemVO;
		if (vo != null)
		{
			ID = vo.ID;
			DependencyAchievementID = vo.DependencyAchievementID;
			bClaimed = vo.bClaimed;
			CurrentStep = vo.CurrentStep;
			TotalStep = vo.TotalStep;
			
			// The cast to float keeps the fraction: with 3 of 4 steps the bar gets 0.75, where
			// integer division would give 0.
			float process = ((float)CurrentStep) / TotalStep;
			mProgressBar.SetProgress(process); 
			mProgressBarText.text = CurrentStep.ToString() + "/" + 	TotalStep.ToString();
			
			// InitKey must run before the three lookups below, because they read GlobalKey.
			InitKey();
			mTitle.text = StringUtil.GetString(GlobalKey + "name", string.Empty);	
			mTips.text = StringUtil.GetString(GlobalKey + "tips", string.Empty);	
			mDescription.text = StringUtil.GetString(GlobalKey + "exp", string.Empty);	
			
			// Reset on every bind so a reused row does not keep the claimable state of the data it
			// showed before.
			ClaimMsg = false;
			if (!bClaimed)
			{
                mCompleteMask.gameObject.SetActive(false);
				// An unclaimed item whose steps have reached the total is claimable, and ClaimMsg
				// tells OnButtonClick to send the reward request.
				if (CurrentStep >= TotalStep)
				{
					mButtonText.text = StringUtil.GetString("common.achi.claim", string.Empty);
					
					ClaimMsg = true;
				}
				else
				{
					mButtonText.text = StringUtil.GetString("common.achi.rewards", string.Empty);
				}
			}
			else
			{
                mCompleteMask.gameObject.SetActive(true);
				mButtonText.text = StringUtil.GetString("common.achi.rewards", string.Empty);
				
			}
        }
	}

    /// <summary>
    /// Builds the text key prefix "Achievement." plus the ID padded with leading zeros to four
    /// digits plus ".": for ID 42 the digit loop counts 2, so 4 - 2 = 2 zeros are added, giving
    /// "Achievement.0042.". IDs above 9999 log an error and still append every digit, because the
    /// padding count goes negative and the while loop is skipped.
    /// </summary>
    private void InitKey()
    {
        GlobalKey = "Achievement.";
        int maxLen = 4;

        if (ID > 9999)
        {
            UnityEngine.Debug.LogError("The achievement ID is too large, it should be smaller than 10000!");
        }

        int len = 0;
        for (int i = ID; i > 0; i /= 10)
        {
            len++;
        }
        len = maxLen - len;

        while (len > 0)
        {
            GlobalKey += "0";
            len--;
        }

        GlobalKey += ID;
        GlobalKey  += ".";

    }
	
	public static AchievementItemDataLink Link(UINode go, string dsID, string path)
	{
		AchievementItemDataLink link = go.GetComponent<AchievementItemDataLink>() ;
		if( link == null )
		{
			link = go.gameObject.AddComponent<AchievementItemDataLink>();
		}


		link.mTitle = go.GetUINode("ach_titles") as UILabel;
		link.mDescription = go.GetUINode("ach_des") as UILabel;
		link.mTips = go.GetUINode("ach_tips") as UILabel;
		link.mProgressBar = go.GetUINode("ach_progressbar") as UIProgressBar;
		link.mProgressBarText = go.GetUINode("ach_progressText") as UILabel;
		link.mButtonText = go.GetUINode("ach_button_text") as UILabel;
        link.mCompleteMask = go.GetUINode("ach_completeMask");
		link.mItemRoot = go.GetUINode("ach_itemroots") as UIGrid;
		// The reward grid binds to the ".reward" child of this row's path, so it follows the same
		// data store as the row.
		CommonItemListDataLink.Link (link.mItemRoot, dsID, path + ".reward", false);
		link.mArrow = go.GetUINode("ach_button_arrow");
		UINode button = go.GetUINode("ach_buttons");
		UIEventListener.Get(button.gameObject).onClick = link.OnButtonClick;
		
		link.mySelf = go;
		link.mCardIcon = go.GetUINode("CardIcons");
		UIDataLinkPicture.Link(link.mCardIcon, dsID, path + ".ID");
		
		link.dataStoreID = dsID;
		link.dataPath = path;
		link.Sync();
		
		return link;
	}
	
	/// <summary>
	/// The claim request is sent before the debounce check, so it goes out on every click while the
	/// item is claimable. The 0.5 second check only gates the expand and collapse toggle.
	/// </summary>
	private void OnButtonClick(UnityEngine.GameObject go)
	{
		if (ClaimMsg)
		{
			Request req = Facade.Instance.GetRequest("getAchieveReward");
			if (req != null)
			{
				req.AddData("id", ID);
				Facade.Instance.SendRequest(req, null);			
			}	
		}

        float time = Time.realtimeSinceStartup;
        if (time - mLastClickTime < 0.5f)
        {
            return;
        }
        mLastClickTime = time;

		// When the grid is opened, its scale is set to zero before the coroutine starts, so it
		// does not appear at full size for a frame.
		if(mItemRoot.gameObject.activeSelf == false) 
		{
			mItemRoot.gameObject.SetActive(true); 
			mItemRoot.scaleSize = new UnityEngine.Vector2(0.0f, 0.0f);
            Coroutines.Run(CalcParentSize(true));
		}
		else
		{
            Coroutines.Run(CalcParentSize(false));
		}
		
	}
	
	/// <summary>
	/// Waits one frame, then plays a 0.2 second scale tween on each reward item: forward when
	/// opening and in reverse when closing. It then moves the row height toward 380 when opening or
	/// toward 240 when closing.
	/// </summary>
	private IEnumerator CalcParentSize(bool foward)
	{
		yield return 0;
			
		CommonItemDataLink[] items = mItemRoot.GetComponentsInChildren<CommonItemDataLink>();
		if (items != null && items.Length > 0)
		{	
			foreach (CommonItemDataLink item in items)
			{
				UITweenScale scale = item.gameObject.GetComponent<UITweenScale>();
                if( scale == null )
                {
				    scale = item.gameObject.AddComponent<UITweenScale>();
                }
				scale.duration = 0.2f;
                scale.from = new UnityEngine.Vector2(0.0f, 0.0f);
                scale.to = new UnityEngine.Vector2(1.0f, 1.0f);
                scale.style = UITweener.Style.Once;
                if (foward)
				    scale.PlayForward();
                else
                    scale.PlayReverse();
			}
		}
		mItemRoot.scaleSize = new UnityEngine.Vector2(1.0f, 1.0f);

        // The height changes by 140 / 0.2 = 700 units per second, so the full 140 span takes about
        // 0.2 s, the same as the tween. At 60 fps that is about 11.7 units per frame. The limit is
        // checked before each step, so the loop ends on the frame after the height reaches it.
        while (true)
        {
			UnityEngine.Vector2 size = mySelf.size;
			
			float height = size.y;
			if (foward)
			{
	            if (height >= 380)
	                break;
			}
			else
			{
                if(height <= 240)
    	            break;
			}
            if (foward)
            {
                height += Time.deltaTime * 140 / 0.2f;
                if (height > 380)
                    height = 380;
            }
            else
            {
                height -= Time.deltaTime * 140 / 0.2f;
				if ( height < 240 )
					height = 240;
				
				// When closing, the grid is hidden on the first shrink step, before the height
				// reaches 240.
				mItemRoot.gameObject.SetActive(false);
            }
			size.y = height;
			mySelf.size = size;
			
			mySelf.UpdateSize();
			// The parent list repositions its rows after every height change, so the rows below
			// follow the animation.
			mParent.Updateview();
			yield return 0;
        }
    }
	
}
