/*
 * Binds the login-reward list, either as a row of day headers or as a row of reward items, chosen
 * by the isday flag given to Link. For each list entry, LinkListItem reads today's day from
 * "loginReward.today.day" in LoginRewardDataStore and compares it with the entry's day. Day
 * headers mark today with the selected arrow and a "today" caption, and show check and mark icons
 * on earlier days. Reward items link the first reward through CommonItemDataLink, ring today's
 * reward, and open the card profile state when a card is clicked. OnDataChanged hands the whole
 * data object to the UINode on the same GameObject.
 */
using UnityEngine;
using ZENLANIX.UI;
using ZENLANIX.State;
using ZENLANIX;
using FC.DS;
public class LoginRewardListDataLink : ZENLANIX.UI.UIDataListLink
{
    private bool isDay_;
    private ZENLANIX.UI.UINode node_;
    /// <summary>
    /// Reuses an existing component on the node; the mode flag must be set before Sync so that
    /// items are built in the right mode.
    /// </summary>
    public static LoginRewardListDataLink Link( ZENLANIX.UI.UINode go, string dsID, string path, bool isday)
    {
        LoginRewardListDataLink uig = go.GetComponent<LoginRewardListDataLink>();
        if (uig == null)
            uig = go.gameObject.AddComponent<LoginRewardListDataLink>();
        uig.isDay_ = isday;
        uig.dataStoreID = dsID;
        uig.dataPath = path;
        uig.Sync();
        return uig;
    }

    public override void LinkListItem(ZENLANIX.UI.UINode go, int index)
    {	
        var ds = Facade.Instance.dataStoreManager.GetDataStore("LoginRewardDataStore") as DataStoreClass<NewLoginRewardVO>;
        if(isDay_)
        {
            ZENLANIX.UI.UINode Node = go.GetUINode("day_id");
            ZENLANIX.UI.UIGeneralNodeLink.Link(Node, dataStoreID, dataPath + "[" + index + "].day", null);
            UISpriteAtlas spriteNode = go.GetUINode("sprite_id") as UISpriteAtlas;
            ZENLANIX.UI.UINode markNode = go.GetUINode("mark_id");
            ZENLANIX.UI.UINode checkNode = go.GetUINode("check_id");
            ZENLANIX.UI.UINode selectNode = go.GetUINode("select_id");
            if(null != spriteNode &&  ds != null)
            {	
                // With today on day 3, an entry for day 3 becomes the selected one, an entry for
                // day 2 shows its check and mark, and day 5 shows neither.
                int fromDay = (int)ds.GetValue("loginReward.today.day");
                // Reads the entry's day from LoginRewardDataStore with the list's own dataPath,
                // not from dataStoreID.
                int toDay = (int)ds.GetValue(dataPath + "[" + index + "].day");
                if (fromDay == toDay)
				{
					spriteNode.spriteName = "BtnArrowSelect";
					UIHelper.SetData(Node, StringUtil.GetString("login.reward.today"));
					UIHelper.SetData(selectNode, true);
				}
				else
				{
					spriteNode.spriteName = "BtnArrow";
					UIHelper.SetData(selectNode, false);
				}
                

                checkNode.gameObject.SetActive(toDay < fromDay);
                markNode.gameObject.SetActive(toDay < fromDay);
            }
        }
        else
        {
            // Only reward[0] of each entry is shown.
            var linkCI = CommonItemDataLink.Link(go, dataStoreID, dataPath + "[" + index + "].reward[0]", false);
            if(ds != null)
            {
                int fromDay = (int)ds.GetValue("loginReward.today.day");
                int toDay = (int)ds.GetValue(dataPath + "[" + index + "].day");
                linkCI.ShowRing(fromDay == toDay);
            }
            if (null != linkCI.PortraitDataLink)
            {
                linkCI.PortraitDataLink.actions.On<GameObject>("Event_OnClickCard", ShowCardDetail);
            }
            if (null != linkCI.mCardDetail)
            {
                linkCI.mCardDetail.click = true;
            }
        }
    }

    /// <summary>
    /// Leaves quietly unless the clicked object's listener parameter is a JObject. The JSON is
    /// written back to text and parsed as a DeckItemVO, which is passed to the "CardProfile" state.
    /// </summary>
    private void ShowCardDetail(GameObject obj)
    {
        var arg =UIEventListener.Get(obj);
        var param = arg.parameter;
        if(param == null)
            return ;
        var vo = param as Newtonsoft.Json.Linq.JObject;
        if(vo == null)
            return;
        var item = ZENLANIX.JSON.ParseObject<DeckItemVO>(vo.ToString());
        if(item != null)
        {
            var _data = new CardProfileData();
            _data.item = item;
            Facade.Instance.stateManager.PushState("CardProfile", _data);
        }
    }

    public override void OnDataChanged(object data)
    {
        // Looks up the UINode once and caches it; with no UINode present the data is dropped.
        if(node_ == null)
        {
            node_ = this.gameObject.GetComponent<UINode>();
        }
        if(node_ == null)
            return;
        node_.SetData(data);
    }
}
