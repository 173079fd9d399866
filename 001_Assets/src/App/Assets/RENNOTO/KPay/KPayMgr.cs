// Stand-in for the ValnoVia store plugin (StoreKit / Google Play billing bridge), answering as a desktop build:
// the product list is made from the requested ids (prices unknown) and every purchase ends unpaid (billing unavailable).
// Only a test's own call (testPays = true) makes a purchase report a transaction awaiting confirmation, its receipt
// signed with the store's key (the server stand-in grants only for receipts carrying that signature).
using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace ValnoVia.KPay
{
	public class KPayMgr : MonoBehaviour
	{
		public const string STORE_KEY = "store stand-in key";
		const int BILLING_UNAVAILABLE = 3;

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
			Later(() => observer.productListReceived(products));
		}

		public static void AddPayment(string productId, int quantity, string externalTrkid, string payoutid, string developerPayload)
		{
			KPayTransaction t = new KPayTransaction();
			t.productIdentifier = productId;
			t.externalTrkid = externalTrkid;
			t.payoutid = payoutid;
			if (!testPays) {
				t.error_code = BILLING_UNAVAILABLE;
				Later(() => observer.purchaseFailed(t));
				return;
			}
			t.transactionIdentifier = Guid.NewGuid().ToString("N");
			t.purchaseData = Newtonsoft.Json.JsonConvert.SerializeObject(new { orderId = t.transactionIdentifier, productId = productId, developerPayload = developerPayload });
			t.dataSignature = Convert.ToBase64String(HMACSHA256.HashData(Encoding.UTF8.GetBytes(STORE_KEY), Encoding.UTF8.GetBytes(t.purchaseData)));
			Later(() => observer.productPurchaseAwaitingConfirmation(t));
		}

		// the native store answers in a later frame
		static void Later(Action answer)
		{
			getInstance().StartCoroutine(Answer(answer));
		}

		static System.Collections.IEnumerator Answer(Action answer)
		{
			yield return null;
			if (observer != null) answer();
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
