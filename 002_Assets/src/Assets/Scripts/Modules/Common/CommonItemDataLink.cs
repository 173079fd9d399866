/*
 * Renders one reward or item slot from bound data, which arrives either as a JObject from a data
 * store or as an ArenaRewardItemVO. Link attaches the component, BindControl caches child nodes by
 * name, and Sync delivers the data to OnDataChanged. OnDataChanged picks a layout by the numeric
 * type: an atlas sprite with an "X" count label for types 1 and 3, a linked portrait card for type
 * 2, and everything hidden for any other type. The cached type, id and count are fields that
 * persist between updates. The card id stored for type 2 is what OnClick later forwards to the
 * owning list through mParent and mIndex.
 */
using System;
using ZENLANIX;
using ZENLANIX.UI;
using Newtonsoft.Json.Linq;

public class CommonItemDataLink : UIDataLink
{

    /// <summary>
    /// Layout selector taken from the data's type value; 1, 2 and 3 have layouts, and any other
    /// value hides the slot.
    /// </summary>
    private int mType;
    /// <summary>
    /// Sprite name for type 1 and lookup key for type 3; keeps the value from the previous data
    /// when the incoming data has no subtype.
    /// </summary>
    private int mItemId;
    private int mItemCount;
    private int mItemStar;
    private UILabel mLabel ;
    private UISpriteAtlasGroup mSpriteGroup;
    private UIGrid mGrid;
    private UINode mCard;
    public UINode mCardDetail;
    /// <summary>
    /// Card id taken from a type 2 entry; OnClick acts only when it is non-empty.
    /// </summary>
    private string nCardID;
    private UINode mRing;
    /// <summary>
    /// False after an empty entry or an unknown type; in the JObject path that also hides the
    /// selection ring.
    /// </summary>
    protected bool mHasValidContent;
    /// <summary>
    /// When true, empty data hides the sprite instead of showing the placeholder sprite; exposed as
    /// showSignWhenNoting.
    /// </summary>
    protected bool mNotShowWhenHasNoting;
    /// <summary>
    /// Owning list, set by CommonItemListDataLink.LinkListItem together with mIndex, the slot's
    /// position in that list.
    /// </summary>
    public CommonItemListDataLink mParent;
    public int mIndex;
    public bool showSignWhenNoting
    {
        get { return mNotShowWhenHasNoting; }
        set { mNotShowWhenHasNoting = value; }
    }

    /// <summary>
    /// Reuses an existing component on the node or adds one, so repeated calls on the same node
    /// keep a single instance. BindControl has to run before Sync because OnDataChanged
    /// dereferences the cached sprite group, label and grid.
    /// </summary>
    static public CommonItemDataLink Link(UINode go,string dsID, string path,bool click = false)
    {
        CommonItemDataLink dataLink = go.GetComponent<CommonItemDataLink>();
        if (dataLink == null) 
        {
            dataLink = go.gameObject.AddComponent<CommonItemDataLink>();
        }

        dataLink.dataStoreID = dsID;
        dataLink.dataPath = path;
        dataLink.BindControl( go);
        go.click = click;

        dataLink.Sync();
        
        return dataLink;
    } 

    /// <summary>
    /// Finds children by fixed names. mCard, mCardDetail and mRing may be missing and are
    /// null-checked wherever they are used, while every later use of the sprite group, label and
    /// grid assumes they were found.
    /// </summary>
    public void BindControl( UINode go)
    {
        mSpriteGroup = go.GetUINode("itemParent") as UISpriteAtlasGroup;
        mLabel = go.GetUINode("itemNum") as UILabel;
        mGrid = go.GetUINode("itemStar") as UIGrid;
        mCard = go.GetUINode("itemcard");
        mCardDetail = go.GetUINode("Card");
        mRing = go.GetUINode("itemselect");
    }
    

    /// <summary>
    /// Tries JObject first and then ArenaRewardItemVO; anything else, including null, is treated as
    /// an empty slot. Any exception inside, such as a failed int conversion of a field, is logged
    /// and swallowed, so the slot may be left partly updated.
    /// </summary>
    public override void OnDataChanged(object data)
    {
        try
        {
            JObject item = data as JObject;
            if (null == item)
            {
                ArenaRewardItemVO vo = data as ArenaRewardItemVO;
                if (null == vo)
                {
                    // Despite the property name showSignWhenNoting, true here hides the sprite and
                    // false shows the placeholder sprite.
                    if (mNotShowWhenHasNoting)
                    {
                        mSpriteGroup.gameObject.SetActive(false);
                    }
                    else
                    {
                        mSpriteGroup.gameObject.SetActive(true);
                        mSpriteGroup.atlasName = "Item";
                        mSpriteGroup.spriteName = "0";
                    }
                  
                    // The empty slot uses a fixed size with unified scaling turned off, the
                    // reverse of the settings applied for real content below.
                    mSpriteGroup.size = new UnityEngine.Vector2(42,73);
                    mSpriteGroup.unifiedSize = new UnityEngine.Vector2(0,0);
                    mLabel.text = string.Empty;
                    mGrid.gameObject.SetActive(false);
                    if (null != mCard)
                    {
                        mCard.gameObject.SetActive(false);
                    }
                    mHasValidContent = false;
                    return;
                }
                setArenaRewardData(vo);
                return;
            }

            // Set to true up front; only the unknown-type branch turns it back off.
            mHasValidContent = true;
            mSpriteGroup.size = new UnityEngine.Vector2(0,0);
            mSpriteGroup.unifiedSize = new UnityEngine.Vector2(1f,1f);
            mSpriteGroup.scaleSize = new UnityEngine.Vector2(1f,1f);
           
            mType = item.Value<int>("type");
            // Accepts either key spelling and checks "subType" first. If both are missing, mItemId
            // keeps the id from the previous data.
            if( null != item.SelectToken("subType"))
            {
                mItemId = item.Value<int>("subType");
            }
            else if(null != item.SelectToken("subtype"))
            {
                mItemId = item.Value<int>("subtype");
            }

            
            mItemCount = item.Value<int>("count");
            mSpriteGroup.gameObject.SetActive(true);
            
            if (mType == 1) //Item
            {
                
                mSpriteGroup.atlasName = "Item";
                mSpriteGroup.spriteName = mItemId.ToString();
                
                // The count label shows only for counts above one: a count of 5 gives "X5", and a
                // count of 1 or 0 gives an empty label.
                if(mItemCount > 1)
                {
                    mLabel.text = "X" + mItemCount.ToString();
                }
                else
                {
                    mLabel.text = string.Empty;
                }

                mGrid.gameObject.SetActive(false);
                if (null != mCard)
                {
                    mCard.gameObject.SetActive(false);
                }
            }
            else if (mType == 2)
            {
                mSpriteGroup.gameObject.SetActive(false);
                mGrid.gameObject.SetActive(false);
                mLabel.text = string.Empty;
                // A card entry with an "extra" object binds the portrait to that sub-path of the
                // same store and records its "id" for clicks. Without it, a "giftGid" field binds
                // the portrait by the entry's own numeric "id" with no store.
                var extra = item.SelectToken("extra");
                if (extra != null)
                {
                    nCardID = extra.Value<string>("id");

                    if (null != mCard)
                    {
                        mCard.gameObject.SetActive(true);
                        PortraitDataLink = UIDataLinkPortrait.Link(mCard, dataStoreID, dataPath + ".extra",-1);
                    }
                }
                else
                {
                    extra = item.SelectToken("giftGid");
                    if (extra != null && mCard != null)
                    {
                        mCard.gameObject.SetActive(true);
                        PortraitDataLink = UIDataLinkPortrait.Link(mCard, string.Empty, string.Empty, item.Value<int>("id"));
                    }
                }

                // Clicks on the card detail node are disabled for every type 2 entry.
                if (null != mCardDetail)
                {
                    mCardDetail.click = false;
                }
            }
            else if (mType == 3)
            {
                
                mSpriteGroup.atlasName = "Resource";
                // Resource ids map to sprite names through GetResourceNameByID; an unmapped id
                // gives an empty sprite name.
                mSpriteGroup.spriteName = GetResourceNameByID(mItemId);

                mGrid.gameObject.SetActive(false);
                if (null != mCard)
                {
                    mCard.gameObject.SetActive(false);
                }
                if(mItemCount > 1)
                {
                    mLabel.text = "X" + mItemCount.ToString();
                }
                else
                {
                    mLabel.text = string.Empty;
                }
            }
            else
            {
                mSpriteGroup.gameObject.SetActive(false);
                mGrid.gameObject.SetActive(false);
                mLabel.text = string.Empty;
                if (null != mCard)
                {
                    mCard.gameObject.SetActive(false);
                }
                mHasValidContent = false;
            }
            // Runs after every JObject layout, so an unknown type also clears a visible selection
            // ring. The empty path and the ArenaRewardItemVO path return earlier and leave the
            // ring as it was.
            if (!mHasValidContent && null != mRing && mRing.gameObject.activeSelf)
            {
                mRing.gameObject.SetActive(false);
            }
        }
        catch (Exception e)
        {
            Debug.LogError("ItemDataLink ErrorMessage is " + e.Message + " stack track is  " + e.StackTrace);
        }
    }

    /// <summary>
    /// Uses the same layouts as the JObject path but reads typed fields. A subType of -1 keeps the
    /// previous mItemId. Unlike the JObject path, type 2 always activates the card and links its
    /// portrait to dataPath + ".extra", whether or not extra is null, and the selection ring is not
    /// touched.
    /// </summary>
    private void setArenaRewardData(ArenaRewardItemVO item)
    {
        mSpriteGroup.size = new UnityEngine.Vector2(0,0);
        mSpriteGroup.unifiedSize = new UnityEngine.Vector2(1f,1f);
        mSpriteGroup.scaleSize = new UnityEngine.Vector2(1f,1f);

        mType = item.type;
        if (item.subType != -1)
        {
            mItemId = item.subType;
        }



        mItemCount = item.count;
        mHasValidContent = true;
        mSpriteGroup.gameObject.SetActive(true);

        if (mType == 1)         //Item
        {

            mSpriteGroup.atlasName = "Item";
            mSpriteGroup.spriteName = mItemId.ToString();

            if (mItemCount > 1)
            {
                mLabel.text = "X" + mItemCount.ToString();
            }
            else
            {
                mLabel.text = string.Empty;
            }

            mGrid.gameObject.SetActive(false);
            if (null != mCard)
            {
                mCard.gameObject.SetActive(false);
            }
        }
        else if (mType == 2)
        {
            mSpriteGroup.gameObject.SetActive(false);
            mGrid.gameObject.SetActive(false);
            mLabel.text = string.Empty;


            
            DeckItemVO extra = item.extra;
            if (extra != null)
            {
                nCardID = extra.id.ToString();
                
            }

            if (null != mCardDetail)
            {
                mCardDetail.click = false;
            }

            if (null != mCard)
            {
                mCard.gameObject.SetActive(true);
                PortraitDataLink = UIDataLinkPortrait.Link(mCard, dataStoreID, dataPath + ".extra", -1);
            }
        }
        else if (mType == 3)
        {

            mSpriteGroup.atlasName = "Resource";
            mSpriteGroup.spriteName = GetResourceNameByID(mItemId);

            mGrid.gameObject.SetActive(false);
            if (null != mCard)
            {
                mCard.gameObject.SetActive(false);
            }
            if (mItemCount > 1)
            {
                mLabel.text = "X" + mItemCount.ToString();
            }
            else
            {
                mLabel.text = string.Empty;
            }
        }
        else
        {
            mSpriteGroup.gameObject.SetActive(false);
            mGrid.gameObject.SetActive(false);
            mLabel.text = string.Empty;
            if (null != mCard)
            {
                mCard.gameObject.SetActive(false);
            }
            mHasValidContent = false;
        }      
    }

    /// <summary>
    /// Maps resource ids 1 to 6 to sprite names in the Resource atlas; for example, id 4 gives
    /// "gold". Any other id returns an empty string.
    /// </summary>
    private string GetResourceNameByID(int id)
    {
        switch (id)
        {
            case 4:
                return "gold";                                      //gold
            case 3:
                return "exp";                                          //exp
            case 5:
                return "fp";                                           //fp
            case 1:                                         //ap
                return "ap";
            case 2:                                          //bp
                return "bp";
            case 6:
                return "gems";
        }
        return string.Empty;
    }

    /// <summary>
    /// Forwards a click only when the slot belongs to a list and holds a card id. The card is
    /// resolved by GDSUtil.GetCard and passed with mIndex to the list's OnItemClick.
    /// </summary>
    private void OnClick()
    {
        if (null != mParent && !string.IsNullOrEmpty(nCardID))
        {
            DeckItemVO vo = GDSUtil.GetCard(nCardID);
            mParent.OnItemClick(mIndex, vo);

        }
    }

    /// <summary>
    /// Does nothing when the slot has no itemselect child.
    /// </summary>
    public void ShowRing(bool show)
    {
        if (null != mRing)
        {
            mRing.gameObject.SetActive(show);
        }
    }
    
    /// <summary>
    /// Portrait link created for type 2 entries; each such update reassigns it.
    /// </summary>
    public UIDataLinkPortrait PortraitDataLink;
}
