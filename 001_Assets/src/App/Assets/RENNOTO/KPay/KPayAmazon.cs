/*
 * Adapts the Amazon in-app purchase plugin to the IKPayMgr interface. InitWithObserver stores the
 * observer, attaches handlers to the static AmazonIAPManager events and adds that manager
 * component to the KPayMgr game object; Destory detaches the same handlers. Requests for the user
 * id, item data and purchases go out through AmazonIAP, and the replies come back as events. The
 * AmazonExtension methods turn those replies into KPayProduct and KPayTransaction objects, which
 * are passed either to the stored observer or to the KPayMgr singleton, depending on the event.
 * InitWithObserver has to run before the other calls so that replies have handlers and an
 * observer.
 */
using System.Collections.Generic;
using ProjectParadise;
using ProjectParadise.Purchasing;


namespace ValnoVia.KPay
{
	public class KPayAmazon : IKPayMgr
	{
		/// <summary>
		/// Receives product lists and purchases awaiting confirmation, and is set by
		/// InitWithObserver. Only the item-data handler checks it for null.
		/// </summary>
		private IKPayObserver payObserver;

		/// <summary>
		/// The dontDestroyOnLoad parameter is not read here. The events are static, so calling this
		/// twice attaches every handler twice.
		/// </summary>
		public void InitWithObserver(IKPayObserver _observer, bool dontDestroyOnLoad = true)
		{
			payObserver = _observer;
			// Listen for when item data is available
			AmazonIAPManager.itemDataRequestFailedEvent += itemDataRequestFailedEvent;
			AmazonIAPManager.itemDataRequestFinishedEvent += itemDataRequestFinishedEvent;

			// Listen for purchase events
			AmazonIAPManager.purchaseFailedEvent += purchaseFailedEvent;
			AmazonIAPManager.purchaseSuccessfulEvent += purchaseSuccessfulEvent;

			// Listen for receipt request events
			AmazonIAPManager.purchaseUpdatesRequestFailedEvent += purchaseUpdatesRequestFailedEvent;
			AmazonIAPManager.purchaseUpdatesRequestSuccessfulEvent += purchaseUpdatesRequestSuccessfulEvent;

			// Listen for SDK availability events
			AmazonIAPManager.onSdkAvailableEvent += onSdkAvailableEvent;

			AmazonIAPManager.onGetUserIdResponseEvent += onGetUserIdResponseEvent;

			// Unity runs the new component's Awake inside AddComponent, so attaching the handlers
			// first means every event it raises from then on reaches them.
			KPayMgr.getInstance().gameObject.AddComponent<AmazonIAPManager>();
		}

		/// <summary>
		/// Detaches exactly the handlers attached in InitWithObserver, one subscription each. It
		/// leaves the AmazonIAPManager component on the game object.
		/// </summary>
		public void Destory() {
			// Remove all Amazon event listeners
			AmazonIAPManager.itemDataRequestFailedEvent -= itemDataRequestFailedEvent;
			AmazonIAPManager.itemDataRequestFinishedEvent -= itemDataRequestFinishedEvent;
			AmazonIAPManager.purchaseFailedEvent -= purchaseFailedEvent;
			AmazonIAPManager.purchaseSuccessfulEvent -= purchaseSuccessfulEvent;
			AmazonIAPManager.purchaseUpdatesRequestFailedEvent -= purchaseUpdatesRequestFailedEvent;
			AmazonIAPManager.purchaseUpdatesRequestSuccessfulEvent -= purchaseUpdatesRequestSuccessfulEvent;
			AmazonIAPManager.onSdkAvailableEvent -= onSdkAvailableEvent;
			AmazonIAPManager.onGetUserIdResponseEvent -= onGetUserIdResponseEvent;
		}

		public void InitAwake() {
			// nothing
		}

		/// <summary>
		/// For this store, registering the payment observer means asking for the store user id. The
		/// reply arrives through onGetUserIdResponseEvent and is passed on to
		/// KPayMgr.storeUserIdReceived.
		/// </summary>
		public void AddNativePaymentObserver()
		{
			AmazonIAP.initiateGetUserIdRequest();
		}

		public void RemoveNativePaymentObserver()
		{
			// nothing
		}

		public void RequestProducts(string[] ids)
		{	
			AmazonIAP.initiateItemDataRequest(ids);			
		}

		/// <summary>
		/// Only the product id reaches the store; quantity, externalTrkid and payoutid are dropped.
		/// The outcome comes back through purchaseSuccessfulEvent or purchaseFailedEvent.
		/// </summary>
		public void AddPayment(string productid, int quantity, string externalTrkid, string payoutid)
		{
			AmazonIAP.initiatePurchaseRequest(productid);
		}

		/// <summary>
		/// Nothing is sent to the store when a transaction is finished.
		/// </summary>
		public void FinishTransaction(string transactionId)
		{
			return;
		}
		


		protected void itemDataRequestFailedEvent()
		{
			KPayMgr.getInstance().productsRequestDidFail(null);
		}
		
		/// <summary>
		/// Builds one KPayProduct per returned item, in the store's order. SKUs listed in unaviable
		/// are not reported, and an empty list gives the observer an empty array.
		/// </summary>
		protected void itemDataRequestFinishedEvent(List<string> unaviable, List<AmazonItem> list)
		{
			KPayProduct[] products = new KPayProduct[list.Count];
			for (var i = 0; i < list.Count; i++) {
				products[i] = list[i].toKPayProduct();
			}
			if(payObserver != null) {
				payObserver.productListReceived(products);
			}
		}

		protected void purchaseFailedEvent(string reason)
		{
			KPayMgr.getInstance().productPurchaseFailedError(reason);
		}

		protected void purchaseSuccessfulEvent(AmazonReceipt receipt)
		{
			payObserver.productPurchaseAwaitingConfirmation(receipt.toKPayTransaction());
		}

		/// <summary>
		/// A failed purchase-updates request is reported to KPayMgr as a purchase failure with a
		/// null reason.
		/// </summary>
		protected static void purchaseUpdatesRequestFailedEvent()
		{
			KPayMgr.getInstance().productPurchaseFailedError(null);
		}
		
		/// <summary>
		/// Each returned receipt goes to the observer as a separate transaction awaiting
		/// confirmation; the skus list is not used.
		/// </summary>
		protected void purchaseUpdatesRequestSuccessfulEvent(List<string> skus, List<AmazonReceipt> receipts)
		{
			foreach (AmazonReceipt receipt in receipts) {
				payObserver.productPurchaseAwaitingConfirmation(receipt.toKPayTransaction());
			}
		}

		protected void onSdkAvailableEvent(bool param)
		{
		}
		
		protected void onGetUserIdResponseEvent(string param)
		{
			KPayMgr.getInstance().storeUserIdReceived(param);
		}
	}

	public static class AmazonExtension
	{
		/// <summary>
		/// formattedPrice is filled from the same raw price string as price, and the currency
		/// fields stay unset.
		/// </summary>
		public static KPayProduct toKPayProduct(this AmazonItem item)
		{
			var product = new KPayProduct();
			product.productIdentifier = item.sku;
			product.title = item.title;
			product.price = item.price;
			product.formattedPrice = item.price;
			product.description = item.description;			
			product.type = item.type;
			return product;
		}

		/// <summary>
		/// The receipt token is carried in base64EncodedTransactionReceipt, and the subscription
		/// start and end dates become the transaction's dates.
		/// </summary>
		public static KPayTransaction toKPayTransaction(this AmazonReceipt item)
		{
			var transaction = new KPayTransaction();
			transaction.productIdentifier = item.sku;
			transaction.type = item.type;
			transaction.startDate = item.subscriptionStartDate;
			transaction.endDate = item.subscriptionEndDate;
			transaction.base64EncodedTransactionReceipt = item.token;
			return transaction;
		}
	}
}
