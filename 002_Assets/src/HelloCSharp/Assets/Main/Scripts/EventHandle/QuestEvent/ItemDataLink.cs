/*
 * Shows one reward item as an icon, up to five star sprites and a count label, filled from a JSON
 * object with type, subtype, count and level. Link looks up the child nodes by name each time it
 * is called, then syncs. OnDataChanged reads the fields into the widgets. Any exception is logged
 * and not rethrown, so one bad item does not stop the rest of the list.
 */
using UnityEngine;
using System;

using ZENLANIX;
using ZENLANIX.UI;
using FC.DS;
using ZENLANIX.State;
using Newtonsoft.Json.Linq;
 
public class ItemDataLink : UIDataLink
{
    int mType;
    int mItemId;
    int mItemCount;
    int mItemStar = 0;
    UISpriteAtlas mSpriteAtlas;
    UILabel mLabel;
    UITexture mTexture;
    /// <summary>
    /// Star sprites in order, so slot i stands for star i + 1.
    /// </summary>
    UISprite[] mStar = new UISprite[5];

    public static ItemDataLink Link(UINode go, string dsID, string path)
    {
        ItemDataLink itemLink = go.GetComponent<ItemDataLink>();
        if( itemLink == null )
        {
            itemLink = go.gameObject.AddComponent<ItemDataLink>();
        }

        itemLink.mSpriteAtlas = go.GetChildByName("item_icon") as UISpriteAtlas;
        itemLink.mTexture = go.GetChildByName("item_icon") as UITexture;
        itemLink.mStar[0] = go.GetChildByName("itemLeve1") as UISprite;
        itemLink.mStar[1] = go.GetChildByName("itemLeve2") as UISprite;
        itemLink.mStar[2] = go.GetChildByName("itemLeve3") as UISprite;
        itemLink.mStar[3] = go.GetChildByName("itemLeve4") as UISprite;
        itemLink.mStar[4] = go.GetChildByName("itemLeve5") as UISprite;
        itemLink.mLabel = go.GetChildByName("num") as UILabel;

        itemLink.dataStoreID = dsID;
        itemLink.dataPath = path;

        itemLink.Sync();
        return itemLink;
    }

    public override void OnDataChanged(object data)
    {
        try
        {
            JObject jobj = data as JObject;
            if (jobj == null)
                return;

            mType = jobj.Value<int>("type");
            mItemId = jobj.Value<int>("subtype");
            mItemCount = jobj.Value<int>("count");
            mItemStar = jobj.Value<int>("level");

            // Type 1 sets the icon sprite name to the subtype and hides every star; other types
            // leave the icon as it is and show stars by level.
            if (mType == 1)
            {
                mSpriteAtlas.spriteName = mItemId.ToString();
                for (int i = 0; i < 5; ++i)
                {
                    mStar[i].gameObject.SetActive(false);
                }
            }
            else
            {
                // The first level stars are shown and the rest are hidden; for example, level 3
                // lights stars 0 to 2 and hides 3 and 4.
                for (int i = 0; i < mItemStar; ++i)
                {
                    mStar[i].gameObject.SetActive(true);
                }
                for (int i = mItemStar; i < 5; ++i)
                {
                    mStar[i].gameObject.SetActive(false);
                }
            }

            // A count of zero or less clears the label; a count of 4 shows "X4".
            if (mItemCount > 0)
            {
                mLabel.text = "X" + mItemCount.ToString();
            }
            else
            {
                mLabel.text = string.Empty;
            }
        }
        catch(Exception e)
        {
            ZENLANIX.Debug.LogError("ItemDataLink ErrorMessage is " + e.Message + " stack track is  " + e.StackTrace);
        }
    }

}
