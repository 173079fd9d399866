/*
 * Lets the player split a pool of unspent points between two pending counters, AP and BP, and
 * submits the split to the server as an "allocatePoints" request. OnEnter copies the pool from
 * PlayerInfoUtil.points, zeroes both counters, wires the six buttons and shows the screen above a
 * top-level mask. Each +/- handler changes one counter, undoes the change if it leaves the allowed
 * range, and otherwise calls OnAddChange to redraw the three labels. Save and close both end in
 * Finish, which pops the state and reports the quest action as finished; OnLeave removes the mask
 * and the screen.
 */
using UnityEngine;

using Newtonsoft.Json.Linq;
using ZENLANIX;
using ZENLANIX.Net;
using ZENLANIX.State;
using FC.DS;
using ZENLANIX.UI;

public class PointApplyState : GameState
{
    /// <summary>
    /// id returns this constant, and OnEnter passes it to CreateScreen to choose the screen layout.
    /// </summary>
    public const string StateName = "playeraddpoint";

    UILabel mApAddPoint;
    UILabel mBpAddPoint;
    /// <summary>
    /// Snapshot of PlayerInfoUtil.points taken in OnEnter; the counters are capped against this
    /// copy, so later changes to the player's points only show after re-entering.
    /// </summary>
    int mAvalibalePoints;
    /// <summary>
    /// Pending points to add to AP rather than the stat itself; reset to 0 on every entry.
    /// </summary>
    int mCurrentAp;
    int mCurrentBp;
    UILabel mAvilable;

    public override string id
    {
        get
        {
            return StateName;
        }
    }

    public override bool HidePrevious
    {
        get
        {
            return false;
        }
    }

    protected override void OnEnter(object data)
    {
        // The mask shown here at VERY_TOP is hidden again in OnLeave, so the two calls form a
        // pair.
        QuestEventMgr.ShowMask(true, (int)ScreenOrder.VERY_TOP);
        UIScreen screen = CreateScreen(this.id);
        mApAddPoint = screen.GetUINode("ps_stamina_addpoint") as UILabel;
        mBpAddPoint = screen.GetUINode("ps_mana_addpoint") as UILabel;

        var btn = screen.GetUINode("ps_ap_add");
        UIEventListener.Get(btn.gameObject).onClick = OnAddAp;

        btn = screen.GetUINode("ps_ap_minus");
        UIEventListener.Get(btn.gameObject).onClick = OnSubAp;

        btn = screen.GetUINode("ps_bp_add");
        UIEventListener.Get(btn.gameObject).onClick = OnAddBp;

        btn = screen.GetUINode("ps_bp_minus");
        UIEventListener.Get(btn.gameObject).onClick = OnSubBp;

        btn = screen.GetUINode("ps_close_btn");
        UIEventListener.Get(btn.gameObject).onClick = OnClose;

        btn = screen.GetUINode("ps_save");
        UIEventListener.Get(btn.gameObject).onClick = OnSave;

        //Init Data
        btn = screen.GetUINode("ps_stamina_nowpoint");
        // The current maximums come from the maxAP and maxBP fields of the "playerinfo" data store
        // through a data link, rather than from this class's fields.
        UIGeneralNodeLink.Link(btn, "playerinfo", "maxAP");
        btn = screen.GetUINode("ps_mana_nowpoint");
        UIGeneralNodeLink.Link(btn, "playerinfo", "maxBP");
        btn = screen.GetUINode("ps_avalible_point");
        mAvilable = btn as UILabel;
        mAvalibalePoints = PlayerInfoUtil.points;
        mAvilable.text = mAvalibalePoints.ToString();
        mCurrentAp = 0;
        mCurrentBp = 0;
        // Draws the starting state: both pending labels show 0 and the available label shows the
        // full pool.
        OnAddChange();
        
        SetMenu0();
        PushScreen(screen, (int)ScreenOrder.VERY_TOP);
    }

    protected override void OnLeave()
    {
        QuestEventMgr.ShowMask(false, (int)ScreenOrder.VERY_TOP);
        PopScreen((int)ScreenOrder.VERY_TOP);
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

    void SetMenu0()
    {
        GameState.DisableState("menu");
        GameState.DisableState("Background");
    }

    void OnAddAp(GameObject go)
    {
        mCurrentAp ++;
        // Increment first, then check: if the sum would exceed the pool, step back and skip the
        // redraw. For example, with a pool of 3, AP 2 and BP 1, pressing + makes AP 3, the sum 4 >
        // 3, so AP returns to 2.
        if (mCurrentAp + mCurrentBp > mAvalibalePoints)
        {
            mCurrentAp--;
            return;
        }

        OnAddChange();
    }

    void OnSubAp(GameObject go)
    {
        // Floors at 0: pressing minus at 0 leaves the counter at 0 and skips the redraw.
        mCurrentAp --;
        if (mCurrentAp < 0)
        {
            mCurrentAp = 0;
            return;
        }
        OnAddChange();
    }

    void OnAddBp(GameObject go)
    {
        mCurrentBp++;
        if (mCurrentBp + mCurrentAp > mAvalibalePoints)
        {
            mCurrentBp--;
            return;
        }

        OnAddChange();
    }

    void OnSubBp(GameObject go)
    {
        mCurrentBp--;
        if (mCurrentBp < 0)
        {
            mCurrentBp = 0;
            return;
        }
        OnAddChange();
    }

    void OnSave(GameObject go)
    {
        // If no request object is returned, nothing is sent, but the state still closes below.
        Request request = GetRequest("allocatePoints");
        if (request != null)
        {
            request.AddData("AP", mCurrentAp.ToString());
            request.AddData("BP", mCurrentBp.ToString());
            SendRequest(request);
        }
        Finish();
    }

    void OnAddChange()
    {
        mApAddPoint.text = mCurrentAp.ToString();
        mBpAddPoint.text = mCurrentBp.ToString();
        // Remaining = pool − AP − BP; for example a pool of 5 with AP 2 and BP 1 shows 2. The +/-
        // handlers keep the sum within the pool, so the clamp to 0 only guards the label.
        int temp = (int)mAvalibalePoints - (int)mCurrentAp - (int)mCurrentBp;
        if (temp < 0)
            temp = 0;
        mAvilable.text = temp.ToString();
    }

    void Finish()
    {
        // Shared by save and close, so the quest event flow moves on whether or not points were
        // submitted.
        base.PopState();
        QuestEventMgr.Instance.ActionFinished();
    }

    void OnClose(GameObject go)
    {
        Finish();
    }
}
