/*
 * Receives KPayMgr store callbacks and connects them to PaymentState. A received product list goes
 * to PaymentState.SetProducts, and after the first list following each enable the native payment
 * observer is added. A purchase awaiting confirmation is kept in savedTransaction, and its
 * receipt, signature and price in cents are sent to the server. The server's reply comes back
 * through OnTransactionResponse, which finishes the saved transaction. Failures and cancels lower
 * the connecting indicator and report an error code to AppMgr.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using ZENLANIX;
using ValnoVia.Adx;
using ValnoVia.KPay;
using ValnoVia.Util;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class StoreKitListener : MonoBehaviour, IKPayObserver
{
	private static void DebugPut(string method, string msg)
	{
		ZENLANIX.Debug.Log(string.Concat(new string[]
		{
			"@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@\n",
			method,
			"\n",
			msg
		}), new object[0]);
	}

	/// <summary>
	/// firstLoad is reset on every enable, so the native observer is added again after the next
	/// product list.
	/// </summary>
	private void OnEnable()
	{
		StoreKitListener.firstLoad = true;
		this.RegisterCallback();
	}

	private void RegisterCallback()
	{
		KPayMgr.InitWithObserver(this, false);
	}

	/// <summary>
	/// Tears down KPayMgr only on iPhone; on other platforms nothing is released here.
	/// </summary>
	private void OnDisable()
	{
		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			KPayMgr.DestoryAll();
		}
	}

	public void storeUserIdReceived(string param)
	{
	}

	public void purchaseFailedError(string error)
	{
		Facade.Instance.emitter.Emit<bool>("OnConnecting", false);
	}

	/// <summary>
	/// Takes the "payment" state from the state manager; SetProducts also needs OnEnter to have
	/// run, since it fills the list created there.
	/// </summary>
	public void productListReceived(KPayProduct[] allProducts)
	{
		ZENLANIX.Debug.Log("productListReceived:{0}", allProducts);
		PaymentState paymentState = Facade.Instance.stateManager.GetState("payment") as PaymentState;
		paymentState.SetProducts(allProducts);
		if (StoreKitListener.firstLoad)
		{
			KPayMgr.AddNativePaymentObserver();
			StoreKitListener.firstLoad = false;
		}
		ZENLANIX.Debug.Log("received total products: " + allProducts.Length, new object[0]);
	}

	/// <summary>
	/// Runs PaymentState.OnProductListFailed when it has been registered, then reports code "1000".
	/// </summary>
	public void productListRequestFailed(string error)
	{
		Facade.Instance.emitter.Emit<bool>("OnConnecting", false);
		if (StoreKitListener.payoutListFailedCallback != null)
		{
			StoreKitListener.payoutListFailedCallback();
		}
		AppMgr.Instance.ReportCLientError(error, "1000", false);
	}

	public void purchaseCanceled(KPayTransaction transaction)
	{
		Facade.Instance.emitter.Emit<bool>("OnConnecting", false);
		// Cancels report 2000 plus the store's error_code (for example, error_code 5 gives
		// "2005"), and failures report 3000 plus it.
		AppMgr.Instance.ReportCLientError(transaction.ToString(), (2000 + transaction.error_code).ToString(), false);
	}

	public void purchaseFailed(KPayTransaction transaction)
	{
		ZENLANIX.Debug.LogError("productListRequestFailed: " + transaction.ToString(), new object[0]);
		Facade.Instance.emitter.Emit<bool>("OnConnecting", false);
		AppMgr.Instance.ReportCLientError(transaction.ToString(), (3000 + transaction.error_code).ToString(), false);
	}

	/// <summary>
	/// Takes the tier from KString.GetTierFromId minus 0.01, times 100 when isCents and times 0.63
	/// when isNet. Example: tier 5 with both flags false gives 4.99; with both true it gives about
	/// 314.37.
	/// </summary>
	public static string GetNanigansProductValue(string productid, bool isNet = true, bool isCents = true)
	{
		float num = 0f;
		float num2 = (!isNet) ? 1f : 0.63f;
		float num3 = (!isCents) ? 1f : 100f;
		int tierFromId = KString.GetTierFromId(productid);
		num = (float)tierFromId - 0.01f;
		return (num * num3 * num2).ToString();
	}

	public void productPurchaseAwaitingConfirmation(KPayTransaction transaction)
	{
		ZENLANIX.Debug.Log("Purchase successful:" + transaction.ToString(), new object[0]);
		Facade.Instance.emitter.Emit<bool>("OnConnecting", false);
		// Only the latest transaction is kept; OnTransactionResponse finishes whichever one is
		// stored here.
		StoreKitListener.savedTransaction = transaction;
		PaymentState paymentState = Facade.Instance.stateManager.GetState("payment") as PaymentState;
		// allProduct is null once the payment state has been left; in that case the error is
		// reported and no receipt is sent.
		if (PaymentState.allProduct == null)
		{
			ZENLANIX.Debug.LogError("productPurchaseAwaitingConfirmation allProducts is null!!", new object[0]);
			AppMgr.Instance.ReportCLientError("productPurchaseAwaitingConfirmationEvent failed:  PaymentProxy.allProducts is null", "1000", false);
			return;
		}
		KPayProduct kpayProduct = PaymentState.allProduct.Find((KPayProduct p) => p.productIdentifier == transaction.productIdentifier);
		if (kpayProduct == null)
		{
			return;
		}
		Dictionary<string, string> dictionary = null;
		decimal num = 0;
		// The price is parsed as a currency string in the current culture, so "4.99" becomes 499
		// cents; if parsing fails, num is 0 and "0" is sent.
		if (!decimal.TryParse(kpayProduct.price, NumberStyles.Currency, null, out num))
		{
			ZENLANIX.Debug.Log("Payment parse cents error!!!!!!!!!!", new object[0]);
		}
		Dictionary<string, string> dictionary2 = new Dictionary<string, string>();
		dictionary2.Add("cents", ((int)(num * 100)).ToString());
		dictionary2.Add("response-data", transaction.purchaseData);
		dictionary2.Add("response-signature", transaction.dataSignature);
		dictionary2.Add("externalTrkid", transaction.externalTrkid);
		dictionary2.Add("payoutid", transaction.payoutid);
		dictionary = dictionary2;
		PaymentState.SendPaymentResuest(dictionary);
	}

	/// <summary>
	/// On "true" or "alreadyactivated" it finishes the transaction and sends a "Sale" event valued
	/// by GetNanigansProductValue with both flags false. On "false" it only finishes the
	/// transaction, and any other value leaves it open. A missing "success" key or any other
	/// exception goes to AppMgr.HandleException.
	/// </summary>
	public static void OnTransactionResponse(JToken token)
	{
		try
		{
			ZENLANIX.Debug.Log("Pay response returned", new object[0]);
			PayResultVO payResultVO = JSON.ParseObject<PayResultVO>(token.ToString());
			PaymentState paymentState = Facade.Instance.stateManager.GetState("payment") as PaymentState;
			string text = payResultVO.result["success"];
			if (text != null)
			{
				if (!(text == "true") && !(text == "alreadyactivated"))
				{
					if (text == "false")
					{
						ZENLANIX.Debug.Log("Payment Server Return Error", new object[0]);
						KPayMgr.FinishTransaction(StoreKitListener.savedTransaction.transactionIdentifier);
					}
				}
				else
				{
					KPayMgr.FinishTransaction(StoreKitListener.savedTransaction.transactionIdentifier);
					ADX.SendAdXEvent("Sale", StoreKitListener.GetNanigansProductValue(StoreKitListener.savedTransaction.productIdentifier, false, false), "USD");
				}
			}
		}
		catch (Exception ex)
		{
			ZENLANIX.Debug.Log("OnTransactionResponse error msg is " + ex.Message + " stack " + ex.StackTrace, new object[0]);
			AppMgr.Instance.HandleException(ex, "1000", false);
		}
	}

	public const string PAY_TYPE_GETLIST_ERROR = "10";

	public static System.Action<List<PayoutVO.Payout>> payoutListCallback;

	public static System.Action payoutListFailedCallback;

	public static bool firstLoad;

	public static KPayTransaction savedTransaction;
}
