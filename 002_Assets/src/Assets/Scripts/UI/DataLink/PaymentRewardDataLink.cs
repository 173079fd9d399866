/*
 * Scans a reward array for the first entry whose type is 2 and links this same node as a figure
 * display to that entry's path. For example, a type 2 entry at position 3 gives path + "[3]". Data
 * that is not an array links nothing, and exceptions are logged. Link follows the usual order: get
 * or add the component, set the path, then Sync.
 */
using System;
using ZENLANIX.UI;
using FC.DS;
using ZENLANIX;
using UnityEngine;
using Newtonsoft.Json.Linq;
using Debug = FC.Debug;

public class PaymentRewardDataLink : UIDataLink {

	public override void OnDataChanged (object data) {
		try {
			JToken dataArr = data as JToken;
			if(dataArr != null) {
				JArray dataSub = dataArr as JArray;
				if(dataSub != null) {
					int im = dataSub.Count;
					for(int i = 0; i < im; i++) {
						if(dataSub[i].Value<int>("type") == 2) {
							UINode go = gameObject.GetComponent<UINode>();
							string path = dataPath_ + "[" + i + "]";
							UIDataLinkFigure.Link(go, dataStoreID_, path);
							break;
						}
					}
				}
			}
		}
		catch(Exception e) {
			Debug.LogError("PaymentRewardDataLink msg is " + e.Message + " statck is " + e.StackTrace);
		}
	}

	public static PaymentRewardDataLink Link (UINode go, string dsID, string path) {
		PaymentRewardDataLink itemLink = go.GetComponent<PaymentRewardDataLink>();
		if (itemLink == null)
			itemLink = go.gameObject.AddComponent<PaymentRewardDataLink>();
		itemLink.dataStoreID = dsID;
		itemLink.dataPath = path;
		itemLink.Sync();
		return itemLink;
	}
}
