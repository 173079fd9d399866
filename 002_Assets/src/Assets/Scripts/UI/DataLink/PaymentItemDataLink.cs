/*
 * Binds one purchase package row to a JSON entry. When the store pushes the entry, it fills the
 * currency and guild point labels, shows or hides the special-offer text, and keeps the product id
 * and reward assets for the list to read. The price and gem icon are not part of that entry:
 * PaymentItemListDataLink matches rows by productId and sets them later through SetCost and
 * SetGemIcon. Clicks go to the owning list, which drives the highlight and arrow through
 * SetLightActive and SetArrow.
 */
using ZENLANIX.UI;
using FC.DS;
using ZENLANIX;
using UnityEngine;
using Newtonsoft.Json.Linq;
using Debug = FC.Debug;

public class PaymentItemDataLink : UIDataLink {

    private UILabel mCurrencyText;
    private UILabel mPartyText;
    private UILabel mDesText;
    private UILabel mCost;
    private UINode mArrow;
    private UISpriteAtlas mGemIcon;
    private int mIndex;
    private PaymentItemListDataLink mParent;
    private string mProcductId;
    private GameObject mLight;
    private UINode mSpecialBk;
    private string mItemObject;

    public PaymentItemListDataLink parent {
        set {
            mParent = value;
        }
    }

    public int index {
        get{ return mIndex; }
        set { mIndex = value;  }
    }

    public string productId {
        get { return mProcductId; }
    }

    public string rewardItem {
        get { return mItemObject; }
    }

    /// <summary>
    /// Data that is not a JObject is ignored, and every label keeps its current text.
    /// </summary>
    public override void OnDataChanged (object data) {
        JObject jsonData = data as JObject;
        if(jsonData != null) {
            mCurrencyText.text = jsonData.Value<string>("currency");
            int partyPoint = jsonData.Value<int>("guildGiftPoint");
            // Zero or negative guild points clear the label, so a reused row does not show an
            // earlier value.
            if(partyPoint > 0) {
                mPartyText.text = StringUtil.GetString("guild.gift.getPoints", partyPoint.ToString());
            }
            else {
                mPartyText.text = string.Empty;
            }
            mProcductId = jsonData.Value<string>("itunes_productid");
            // A missing special key and an empty special string are handled the same way: both
            // hide the description label and its background node.
            JToken specialToken = jsonData.SelectToken("special");
            if(specialToken != null) {
                string specialStr = jsonData.Value<string>("special");
                if(!string.IsNullOrEmpty(specialStr)) {
                    mDesText.gameObject.SetActive(true);
                    mSpecialBk.gameObject.SetActive(true);
                    mDesText.text = specialStr;
                }
                else {
                    mDesText.gameObject.SetActive(false);
                    mSpecialBk.gameObject.SetActive(false);
                }
            }
            else {
                mDesText.gameObject.SetActive(false);
                mSpecialBk.gameObject.SetActive(false);
            }
            JArray assetsArr = jsonData.SelectToken("assets") as JArray;
            // The assets array is stored as JSON text. When it is missing or empty, the value from
            // an earlier entry stays in place.
            if(assetsArr != null && assetsArr.HasValues) {
                mItemObject = assetsArr.ToString();
            }
        }
    }

    /// <summary>
    /// Attaches the component to the row node or reuses an existing one, then looks up the child
    /// widgets by name. It sets the store id and path and calls Sync last, so the widgets exist
    /// before the first OnDataChanged fills them.
    /// </summary>
    public static PaymentItemDataLink Link (UINode go, string dsID, string path) {
        PaymentItemDataLink itemLink = go.GetComponent<PaymentItemDataLink>();
        if (itemLink == null)
            itemLink = go.gameObject.AddComponent<PaymentItemDataLink>();
        itemLink.mCurrencyText = go.GetUINode("pm_i_currency") as UILabel;
        itemLink.mPartyText = go.GetUINode("pm_i_partynum") as UILabel;
        itemLink.mDesText = go.GetUINode("pm_i_selltext") as UILabel;
        itemLink.mCost = go.GetUINode("gm_i_money") as UILabel;
        // The cost stays blank until the list supplies a price through SetCost.
        itemLink.mCost.text = string.Empty;
        itemLink.mSpecialBk = go.GetUINode("pm_i_special_bk");
        itemLink.mLight = go.GetUINode("pm_i_light").gameObject;
        itemLink.mArrow = go.GetUINode("pm_i_arrow");
        itemLink.mGemIcon = go.GetUINode("pm_i_gemicon") as UISpriteAtlas;
        // onClick is assigned rather than added to, so a row linked twice still fires the handler
        // only once.
        UIEventListener.Get(go.gameObject).onClick = itemLink.OnItemClick;
        if(itemLink.mArrow != null) {
            itemLink.SetArrow(false);
        }
        itemLink.dataStoreID = dsID;
        itemLink.dataPath = path;
        itemLink.Sync();
        return itemLink;
    }

    public void OnItemClick(GameObject go) {
        if(mParent != null) {
            mParent.OnItemClick(this);
        }
    }

    public void SetCost(string val) {
        if(mCost != null) {
            mCost.text = val;
        }
        else {
             Debug.LogError("SetCost Null mCost");
        }
    }

    public void SetLightActive(bool active) {
        if(mLight != null) {
            mLight.SetActive(active);
        }
    }

    public void SetArrow(bool active) {
        if(mArrow != null) {
            mArrow.gameObject.SetActive(active);
        }
    }

    public void SetGemIcon(string icon) {
        if(mGemIcon != null && !string.IsNullOrEmpty(icon)) {
            mGemIcon.spriteName = icon;
        }
    }
}
