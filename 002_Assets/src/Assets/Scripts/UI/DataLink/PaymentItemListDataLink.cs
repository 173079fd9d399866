/*
 * Manages the purchase package list. Each row is linked as a PaymentItemDataLink and recorded once
 * by index. Prices and gem icons from the PaymentState payout are copied onto the rows whose
 * product id matches, and one row at a time is highlighted as selected. OnProductList can run
 * before any row is linked; in that case it sets mUpdateCost, and the prices are applied when the
 * row at the last package index is linked, after which the state is told the list is shown.
 */
using System;
using System.Collections.Generic;
using ZENLANIX.UI;
using FC.DS;
using ZENLANIX;
using UnityEngine;
using Newtonsoft.Json.Linq;
using Debug = FC.Debug;

public class PaymentItemListDataLink : UIGeneralListLink {

	private List<PaymentItemDataLink> mDataList;
	private PaymentItemDataLink mCurrentActive;
	private PaymentState mParent;
    private bool mUpdateCost;

	public PaymentState parent {
		set {
			mParent = value;
		}
	}

    public static PaymentItemListDataLink Link (UINode go, string dsID, string path) {
        PaymentItemListDataLink itemLink = go.GetComponent<PaymentItemListDataLink>();
        if (itemLink == null)
            itemLink = go.gameObject.AddComponent<PaymentItemListDataLink>();
		itemLink.mDataList = new List<PaymentItemDataLink>();
        itemLink.dataStoreID = dsID;
        itemLink.dataPath = path;
        itemLink.Sync();
        return itemLink;
    }

    public override void LinkListItem(UINode go, int index) {
		PaymentItemDataLink itemLink = PaymentItemDataLink.Link(go, dataStoreID, dataPath + "[" + index + "]");
		itemLink.parent = this;
		itemLink.index = index;
		// Casting the found item to bool uses Unity's object check, so a row is added only when no
		// live entry has the same index. Rows linked again are therefore not duplicated.
		if(((bool)(mDataList.Find(o => o.index == itemLink.index)) == false)) {
			mDataList.Add(itemLink);
		}
		go.click = true;
        itemLink.Sync();
        // With five packages, for example, the deferred pricing runs when index 4 is linked. Rows
        // not yet in mDataList at that point get no price from this pass. This path reads mParent,
        // so the parent must be set before rows are linked.
        if(mUpdateCost && (index == mParent.payout.result.packages.Count - 1)) {
            OnProductList(mParent);
            mUpdateCost = false;
            mParent.OnShowFinished();
        }
	}

	public void OnItemClick(PaymentItemDataLink item) {
		if(item == null || mParent == null) {
			return;
		}
		// The previous row is cleared first, so at most one row is lit and shows the arrow.
		if(mCurrentActive != null) {
			mCurrentActive.SetLightActive(false);
			mCurrentActive.SetArrow(false);
		}
		mCurrentActive = item;
		mCurrentActive.SetArrow(true);
		mCurrentActive.SetLightActive(true);
		mParent.OnItemClick(item);
		mParent.ShowFreeReward(item);
	}

	private void ShowFreeReward(PaymentItemDataLink item) {
	}

	public void OnProductList(PaymentState s) {
		try {
            if(mDataList.Count == 0) {
                mUpdateCost = true;
                return;
            }
			// Every row is compared against every package. An exception anywhere is logged and
			// stops the remaining matches.
			foreach(PaymentItemDataLink item in mDataList) {
				foreach(PayoutVO.Payout payItem in s.payout.result.packages) {
					if(payItem.itunes_productid == item.productId) {
						Debug.LogError("OnProductList id is " + payItem.itunes_productid);
						item.SetCost(payItem.price);
						item.SetGemIcon(payItem.itunes_productid);
					}
				}
			}
		}
		catch(Exception e) {
            Debug.LogError("OnProductList msg is " + e.Message + " statck " + e.StackTrace);
        }
	}

    public void SynItem() {
        if(mDataList != null) {
            int im = mDataList.Count;
            for(int i = 0; i < im; i++) {
                mDataList[i].Sync();
            }
        }
    }

    /// <summary>
    /// Selects the first row added to the list, which is not necessarily the row at index 0.
    /// </summary>
    public void SetDefaultActiveItem() {
        if(mDataList != null && mDataList.Count > 0) {
            OnItemClick(mDataList[0]);
        }
    }
}
