/*
 * Shows the level-up popup over the current state. A "levelUP" net event stores its payload in a
 * JSON data store and, half a second later, queues a level-up command with QuestEventMgr, plus an
 * apply-point command if points remain. OnEnter reads that store, links up to three reward items,
 * keeps the talent-point and card-unlock changes and pushes the screen under a mask. When the
 * "levelup1" animation ends, tween-finished callbacks reveal the items one by one, then the talent
 * panel, then the unlock panel. Clicking the background pops the state and ends the quest action.
 */
using System;
using System.Collections;
using Newtonsoft.Json.Linq;
using UnityEngine;

using ZENLANIX.UI;
using ZENLANIX.State;

public class GameStateLevelup : ZENLANIX.State.GameState {
	public const string StateName = "levelup";

	private UINode mAnim;
	private UINode mUnlock;
	private UINode mTianFu;

	private UILabel mTianLabel = null;
	private UILabel mUnLockLabel = null;

	private	int mTianFuNum = 0;
	private int mUnLockUnm = 0;

	private string DataStore_LevelUp = "ds_levelup";
	
	/// <summary>
	/// Three reward slots; OnEnter indexes them with the count of the rewards array.
	/// </summary>
	private UINode[] mItem = new UINode[3];

	int mItemCount = 0;

	public override string id { get { return StateName; } }

    public override bool HidePrevious { get { return false; } }

	public override void Initialize() {
		CreateDataStoreJson( DataStore_LevelUp );
	}

	protected override void OnEnter(object data = null) {
		QuestEventMgr.ShowMask( true, (int)ScreenGroupEnum.Levelup );

		UIScreen screen = CreateScreen(id);
		UIEventListener listener = UIEventListener.Get( screen.gameObject );
		listener.onAnimationEnd = OnAnimationEnd;

		mAnim = screen.GetUINode ("lv_anim_light");
		mUnlock = screen.GetUINode ("lv_unlock");
		mTianFu = screen.GetUINode ("lv_tianfu");
		mItem[0] =  screen.GetUINode( "showitem1" );
		mItem[1] =  screen.GetUINode( "showitem2" );
		mItem[2] =  screen.GetUINode( "showitem3" );
		// The empty path reads the whole payload that OnNetEvent stored.
		JToken jdata =  GetDataStore( DataStore_LevelUp ).GetValue( string.Empty ) as JToken;
		if ( jdata != null ) {
			JArray rewards = jdata.SelectToken( "rewards" ) as JArray;
			if ( rewards != null ) {
				mItemCount = rewards.Count;
				for( int i = 0; i < mItemCount; i++ )
				{
					CommonItemDataLink.Link(mItem[i], DataStore_LevelUp, "rewards[" + i + "]" ); 
				}
			}
			mTianFuNum = jdata.Value<int>("pointsChange");
			mUnLockUnm = jdata.Value<int>("maxCardChange");
		} else {
			ZENLANIX.Debug.LogError("GameStateLevelup Level Data is NULL !!!!");
		}
	
		UINode node_tianfu = screen.GetUINode ("lv_tianfu_text");
		mTianLabel = node_tianfu as UILabel;
		node_tianfu = screen.GetUINode ("lv_unlock_num");
		mUnLockLabel = node_tianfu as UILabel;

		node_tianfu = screen.GetUINode ("lv_level_text");
		UIGeneralNodeLink.Link(node_tianfu, "playerinfo", "level");


		node_tianfu = screen.GetUINode ("lv_main");
		UIEventListener listenerbk = UIEventListener.Get(node_tianfu.gameObject);
		listenerbk.onClick = OnClickBK;

        SoundHelper.PlaySFX("SFX/LevelUp");

		PushScreen(screen, (int)ScreenGroupEnum.Levelup);
	}

	protected override void OnLeave() {
		QuestEventMgr.ShowMask( false, (int)ScreenGroupEnum.Levelup );
		PopScreen( (int)ScreenGroupEnum.Levelup );
	}

	protected override void OnPaused() {
	}

	protected override void OnContinued(string prevID) {
	}

	public override bool OnNetEvent(string id, JToken data) {
		switch (id) {
		case "levelUP":
			// At level 2 outside offline FTE the event is reported as handled and no popup is
			// queued.
			if( PlayerInfoUtil.level == 2 && !GameStateFTE.IsOfflineFte )
			{
				return true;
			}
			// Stored before the delayed push so the payload is ready whenever OnEnter reads it.
			GetDataStore( DataStore_LevelUp ).SetValue( string.Empty, data );

            ZENLANIX.Coroutines.Run(WaitPush(0.5f, data));
			break;
		}

		return false;
	}

    IEnumerator WaitPush(float sec, JToken data)
    {
        yield return new WaitForSeconds(sec);
        QuestEventMgr.Instance.PushLevelUpCommand(data);
        // The apply-point command is queued only while unspent points remain.
        if (PlayerInfoUtil.points > 0)
        {
            QuestEventMgr.Instance.PushApplyPointCommand(null);
        }
        yield return 0;
    }


	/// <summary>
	/// Second and third squad unlocks are announced to FTE when the popup closes at levels 5 and
	/// 10.
	/// </summary>
	private void OnClickBK(GameObject go)
	{
		PopState ();
		QuestEventMgr.Instance.ActionFinished ();
		if( PlayerInfoUtil.level == 5 )
		{
			SendEvent( "FTE_Event_Msg", "UnlockSecondSquad" );
		}
		if( PlayerInfoUtil.level == 10 )
		{
			SendEvent( "FTE_Event_Msg", "UnlockThirdSquad" );
		}
	}

	private void OnAnimationEnd( string who ){
		if (who == "levelup1") {
			PlayItemAnimation ();
		}
	}

		/// <summary>
		/// Starts the reveal chain and spaces the items across the screen. Example with two
		/// rewards: item 0 scales in at x 415, its tween ends in Item1Finish, which shows item 1 at
		/// x 580 and, since the count is not 3, chains to Item3Finish. With zero rewards no case
		/// matches and the talent and unlock panels stay hidden.
		/// </summary>
		private void PlayItemAnimation(){
		switch (mItemCount) {
		case 1:
			mItem[0].gameObject.SetActive(true);
			mItem[0].position = new Vector2(493, 270);
			UITweenScale scale = mItem[0].GetComponent<UITweenScale>();
			if(scale != null)
			{
				scale.finishedFunction = Item3Finish;
			}
			break;
		case 2:
			mItem[0].gameObject.SetActive(true);
			UITweenScale scale1 = mItem[0].GetComponent<UITweenScale>();
			if(scale1 != null)
			{
				scale1.finishedFunction = Item1Finish;
			}
                mItem[0].position = new Vector2(415, 270);
                mItem[1].position = new Vector2(580, 270);
			break;
		case 3:
			mItem[0].gameObject.SetActive(true);
			UITweenScale scale2 = mItem[0].GetComponent<UITweenScale>();
			if(scale2 != null)
			{
				scale2.finishedFunction = Item1Finish;
			}
                mItem[0].position = new Vector2(314, 270);
                mItem[1].position = new Vector2(493, 270);
                mItem[2].position = new Vector2(668, 270);
			break;
		}
	}
	
	/// <summary>
	/// Second link of the chain; goes on to item 3 only when three rewards exist, otherwise
	/// straight to the talent panel.
	/// </summary>
	private void Item1Finish(){
		mItem [1].gameObject.SetActive (true);
		UITweenScale scale = mItem[1].GetComponent<UITweenScale>();
		if(scale != null)
		{
			if(mItemCount == 3)
			{
				scale.finishedFunction = Item2Finish;
			}else
			{
				scale.finishedFunction = Item3Finish;
			}
		}
	}
	
	private void Item2Finish(){		
		mItem [2].gameObject.SetActive (true);
		UITweenScale scale = mItem[2].GetComponent<UITweenScale>();
		if(scale != null)
		{
			scale.finishedFunction = Item3Finish;
		}
	}

	/// <summary>
	/// Runs after the last item whatever the count, showing the talent-point change and then
	/// waiting for its position tween.
	/// </summary>
	private void Item3Finish(){
		mTianFu.gameObject.SetActive (true);
		mTianLabel.text = System.Convert.ToString( mTianFuNum );

		UITweenPosition position = mTianFu.GetComponent<UITweenPosition>();
		if(position != null)
		{
			position.finishedFunction = OnTianFuAniFinish;
		}
	}
	
	/// <summary>
	/// A card-unlock change of zero skips the unlock panel and its tween.
	/// </summary>
	private void OnTianFuAniFinish(){
		if (mUnLockUnm > 0) {
			mUnlock.gameObject.SetActive (true);
			mUnLockLabel.text = System.Convert.ToString( mUnLockUnm );
		
			UITweenPosition position = mUnlock.GetComponent<UITweenPosition>();
			if(position != null)
			{
				position.finishedFunction = OnUnLockAniFinish;
			}
		} else {
			OnUnLockAniFinish();
		}
	}
	
	private void OnUnLockAniFinish(){
		if (mUnLockUnm > 0) {
			mUnlock.gameObject.SetActive (true);
		}
	}
	
}
