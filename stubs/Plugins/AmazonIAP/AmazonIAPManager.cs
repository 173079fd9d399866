// Stand-in for the Amazon In-App Purchasing Unity plugin v1 (renamed ProjectParadise.Purchasing): the component whose
// static events carry the store's answers. The Amazon store is not available on a desktop: it reports the SDK unavailable.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectParadise.Purchasing
{
	public class AmazonIAPManager : MonoBehaviour
	{
		public static event Action itemDataRequestFailedEvent;
		public static event Action<List<string>, List<AmazonItem>> itemDataRequestFinishedEvent;
		public static event Action<string> purchaseFailedEvent;
		public static event Action<AmazonReceipt> purchaseSuccessfulEvent;
		public static event Action purchaseUpdatesRequestFailedEvent;
		public static event Action<List<string>, List<AmazonReceipt>> purchaseUpdatesRequestSuccessfulEvent;
		public static event Action<bool> onSdkAvailableEvent;
		public static event Action<string> onGetUserIdResponseEvent;

		void Start()
		{
			if (onSdkAvailableEvent != null) onSdkAvailableEvent(false);
		}

		internal static void ItemDataRequestFailed()
		{
			if (itemDataRequestFailedEvent != null) itemDataRequestFailedEvent();
		}

		internal static void PurchaseFailed(string reason)
		{
			if (purchaseFailedEvent != null) purchaseFailedEvent(reason);
		}

		internal static void GetUserIdResponse(string userId)
		{
			if (onGetUserIdResponseEvent != null) onGetUserIdResponseEvent(userId);
		}
	}
}
