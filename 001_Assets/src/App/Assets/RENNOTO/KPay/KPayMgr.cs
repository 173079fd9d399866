// Stand-in for the ValnoVia store plugin (StoreKit / Google Play billing bridge), answering as a desktop build:
// the product list is made from the requested ids (prices unknown) and every purchase ends unpaid.
// Only a test's own call (testPays = true) makes a purchase report a transaction awaiting confirmation.
using System;
using UnityEngine;

namespace ValnoVia.KPay
{
	public class KPayMgr : MonoBehaviour
	{
		public const string STORE_NOT_AVAILABLE = "store not available";

		public static bool testPays;

		static KPayMgr _instance;
		static IKPayObserver observer;

		public static KPayMgr getInstance()
		{
			if (_instance == null) {
				GameObject go = new GameObject("KPayMgr");
				DontDestroyOnLoad(go);
				_instance = go.AddComponent<KPayMgr>();
			}
			return _instance;
		}

		public static void InitWithObserver(IKPayObserver _observer, bool dontDestroyOnLoad)
		{
			observer = _observer;
			getInstance();
		}

		public static void DestoryAll()
		{
			observer = null;
			if (_instance != null) Destroy(_instance.gameObject);
			_instance = null;
		}

		public static void AddNativePaymentObserver()
		{
		}

		public static void RequestProducts(string[] ids)
		{
			KPayProduct[] products = new KPayProduct[ids.Length];
			for (int i = 0; i < ids.Length; i++) {
				products[i] = new KPayProduct();
				products[i].productIdentifier = ids[i];
				products[i].title = ids[i];
				products[i].price = string.Empty;
				products[i].formattedPrice = string.Empty;
			}
			if (observer != null) observer.productListReceived(products);
		}

		public static void AddPayment(string productId, int quantity, string externalTrkid, string payoutid, string developerPayload)
		{
			if (!testPays) {
				getInstance().productPurchaseFailedError(STORE_NOT_AVAILABLE);
				return;
			}
			KPayTransaction t = new KPayTransaction();
			t.productIdentifier = productId;
			t.transactionIdentifier = Guid.NewGuid().ToString("N");
			t.externalTrkid = externalTrkid;
			t.payoutid = payoutid;
			t.purchaseData = Newtonsoft.Json.JsonConvert.SerializeObject(new { orderId = t.transactionIdentifier, productId = productId, developerPayload = developerPayload });
			t.dataSignature = string.Empty;
			if (observer != null) observer.productPurchaseAwaitingConfirmation(t);
		}

		public static void FinishTransaction(string transactionId)
		{
		}

		// callbacks of the native store
		public void productsRequestDidFail(string error)
		{
			if (observer != null) observer.productListRequestFailed(error);
		}

		public void productPurchaseFailedError(string error)
		{
			if (observer != null) observer.purchaseFailedError(error);
		}

		public void storeUserIdReceived(string param)
		{
			if (observer != null) observer.storeUserIdReceived(param);
		}
	}
}
