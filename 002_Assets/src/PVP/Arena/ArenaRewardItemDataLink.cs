/*
 * Binds one reward tier row from an ArenaRewardVO. It resolves the child nodes, sets the "you are
 * here" label, and picks the header panel. It then links the small item grid to the
 * DataStoreRewardItems store at "list[index].content". Clicking a card in that grid pushes the
 * CardProfile state with the clicked item.
 */
using System;
using System.Text;
using ZENLANIX.UI;
using FC.DS;
using ZENLANIX;

public class ArenaRewardItemDataLink : UIDataLink
{
    private ArenaRewardVO rewardData;
    private UIGrid smallItemListGrid;
    private UILabel mightNum;
    private UILabel mightName;
    private UINode  mightPanel;
    private UINode  rankPanel;
    private UILabel mightTip;
    private UILabel rankTip;
    private UINode  rankGoself;

    public override void OnDataChanged(object data)
    {
        rewardData = data as ArenaRewardVO;
        if (rewardData == null) return;
        UINode go = GetComponent<UINode>();

        smallItemListGrid = go.GetUINode("SmallItemList") as UIGrid;

        mightNum = go.GetUINode("MightNum") as UILabel;
        mightName = go.GetUINode("MightName") as UILabel;
        mightPanel = go.GetUINode("MightPanel");
        rankPanel = go.GetUINode("RankPanel");

        mightTip = go.GetUINode("MightTip") as UILabel;
        rankTip = go.GetUINode("RankTip") as UILabel;
        rankGoself = go.GetUINode("RankGoself");

        UILabel yourPosLabel = go.GetUINode("YourPosLabel") as UILabel;
        String temp = StringUtil.GetString("pvp.YouAreHere");
        yourPosLabel.SetData(temp);

        SetHeader();

        // For index 2 this gives "list[2].content", so rewardData.index must match the tier's
        // position in that store's list.
        string path = "list[" + rewardData.index.ToString() + "].content";
        CommonItemListDataLink linkObj = CommonItemListDataLink.Link(smallItemListGrid, "DataStoreRewardItems", path);
        linkObj.ItemClickFunction = OnRewardClick;
    }

    private void SetHeader()
    {
        // A positive points value means a might-based tier, which shows the points, the rating
        // name and a delivered or more-might tip. Zero or less means a rank-based tier.
        if (rewardData.points > 0)
        {
            mightPanel.gameObject.SetActive(true);
            rankPanel.gameObject.SetActive(false);

            mightNum.SetData(rewardData.points);
            mightName.SetData(rewardData.ratingName);

            if (rewardData.bCollected)
            {
                String temp = StringUtil.GetString("Arena.deliver");
                mightTip.SetData(temp);
            }
            else
            {
                String temp = StringUtil.GetString("Arena.moreMight");
                mightTip.SetData(temp);
            }
        }
        else
        {
            mightPanel.gameObject.SetActive(false);
            rankPanel.gameObject.SetActive(true);

            // The rank range text takes lowRank and highRank as two format arguments. The self
            // marker shows only when bRankHere is set.
            string temp = StringUtil.GetString("Arena.rankReq", rewardData.lowRank, rewardData.highRank);
            rankTip.SetData(temp);
            rankGoself.gameObject.SetActive(rewardData.bRankHere);
        }
        
    }

    /// <summary>
    /// Clicks that carry no item are ignored.
    /// </summary>
    private void OnRewardClick(int index, DeckItemVO vo)
    {
        if (vo != null)
        {
            Debug.Log("ShowCardDetail  " + vo.gid + vo.name);
            CardProfileData data = new CardProfileData();
            data.item = vo;
            Facade.Instance.stateManager.PushState("CardProfile", data);
        }
    }
}
