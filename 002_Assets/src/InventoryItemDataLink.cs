/*
 * A list-item link for the inventory that tells item entries from character-space entries by
 * whether "subType" is present. OnDataChanged reads the id and timers from the bound JSON, and
 * itemName and itemDes pick their string keys by that kind. Clicks and drags are forwarded to the
 * parent list. After a data change, the item re-selects itself if its index is the parent's
 * current selection.
 */
using Newtonsoft.Json.Linq;
using FC.DS;
using ZENLANIX.UI;
using UnityEngine;
public class InventoryItemDataLink : CommonItemDataLink {
	
	InventoryDataListLink mParant;
	int mItemId;
	int mGiftGid;
	int mLeftTime;
	int mGetTime;
	/// <summary>
	/// The index stays -1 until LinkMe sets it.
	/// </summary>
	int mIndex = -1;
	bool mIsItem = true;

	public InventoryDataListLink parent{
		set{
			mParant = value;
		}
	}
	public int index{
		get{return mIndex;}
		set{
			mIndex = value;
		}
	}

	public string itemDes
	{
		get {
			if(mIsItem){
			// An id below zero yields an empty string.
			if (mItemId > -1) {
				return StringUtil.GetString("item.desc." + mItemId,string.Empty );
			}
			}else{
				if (mItemId > -1) {
				return StringUtil.GetString("inventory.charspace.timer",string.Empty );
				}
			}
			return string.Empty;
		}
	}

	public string itemName
	{
		get {
			if(mIsItem){
				if (mItemId > -1) {
					return StringUtil.GetString("item.name." + mItemId,string.Empty );
				}
			}
			else{
				if (mItemId > -1) {
					return StringUtil.GetString("card.name." + mItemId,string.Empty );
				}
			}
			return string.Empty;
		}
	}

	public int itemId{
		get {return mItemId;}
	}

	public int giftGid{
		get {return mGiftGid;}
	}
	
	public int leftTime{
		get {return mLeftTime;}
	}
	
	public int getTime{
		get {return mGetTime;}
	}

	public override void OnDataChanged(object data)
	{
		base.OnDataChanged (data);
		JToken jdata = data as JToken;
		if(jdata != null){
			JToken jt = jdata.SelectToken ("subType");
			if(jt != null){
				// When subType is present only the id is read, and giftGid, leftTime and getTime
				// keep their earlier values.
				mItemId = jdata.Value<int>("subType");
				mIsItem = true;
			}else{
				mIsItem = false;
				mItemId	 = jdata.Value<int>("id");
				mGiftGid = jdata.Value<int>("giftGid");
				mLeftTime = jdata.Value<int>("leftTime");
				mGetTime = jdata.Value<int>("getTime");
			}
		}
		// The click is re-fired so the parent's selection detail follows the new data.
		if (mParant != null && mIndex == mParant.currentSelect) {
			OnItemClick(null);
		}
	}
	
	public static InventoryItemDataLink LinkMe(UINode go, string dsID, string path, int index)
	{	
		InventoryItemDataLink c = go.GetComponent<InventoryItemDataLink>();
		if (c == null) {
			c = go.gameObject.AddComponent<InventoryItemDataLink>();	
		}

		c.BindControl (go);
		UIEventListener.Get(go.gameObject).onClick = c.OnItemClick;
		UIEventListener.Get(go.gameObject).onDrag = c.OnItemDrag;
		go.click = true;
		c.dataStoreID = dsID;
		c.dataPath = path;
		c.mIndex = index;
		c.Sync();
		return c;
	}

	void OnItemClick(GameObject go){
		// Clicks are ignored when the parent is unset or the base link reports no valid content.
		if (mParant != null && mHasValidContent == true) {
			mParant.OnItemClick(mIndex,this);
		}
	}

	void OnItemDrag(GameObject go, Vector2 delta){
		if(mParant != null){
			mParant.OnItemDrag (delta);
		}
	}
}
