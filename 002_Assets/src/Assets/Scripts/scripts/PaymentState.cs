/*
 * Drives the gem store screen. A "payouts" server message stores the package list, opens this
 * state and asks KPayMgr for the matching store products. SetProducts then pushes the screen and
 * keeps only the packages the store returned, each with the store's price. Tapping an item records
 * its product id and intro text, and the buy button starts a KPayMgr payment for it. The receipt
 * goes out through SendPaymentResuest as a "verifyreceipt" request, and OnNetEvent hands the reply
 * to StoreKitListener. The static product list exists only between OnEnter and OnLeave, and
 * StoreKitListener reads it through allProduct.
 */
using System;
using System.Collections.Generic;
using ZENLANIX;
using Net = ZENLANIX.Net;
using ZENLANIX.State;
using ZENLANIX.UI;
using ValnoVia.KPay;
using ValnoVia.Util;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class PaymentState : GameState
{
	public PayoutVO payout
	{
		get
		{
			return this.mPayout;
		}
	}

	/// <summary>
	/// Static so StoreKitListener can look up the store product of a purchase; it is null before
	/// the first OnEnter and after OnLeave.
	/// </summary>
	public static List<KPayProduct> allProduct
	{
		get
		{
			return PaymentState.mAllProduct;
		}
	}

	/// <summary>
	/// Write-only; OnItemClick sets it and OnBuyClick reads the backing field to pick the payout to
	/// buy.
	/// </summary>
	public string activeProductId
	{
		set
		{
			this.mActiveItemProductId = value;
		}
	}

	public override string id
	{
		get
		{
			return "payment";
		}
	}

	public override bool HidePrevious
	{
		get
		{
			return false;
		}
	}

	/// <summary>
	/// Registers the callback that StoreKitListener.productListRequestFailed invokes, and creates
	/// the three data stores that OnEnter later binds UI nodes to.
	/// </summary>
	public override void Initialize()
	{
		StoreKitListener.payoutListFailedCallback = new System.Action(this.OnProductListFailed);
		base.CreateDataStoreJson("payment");
		base.CreateDataStoreJson(PaymentState.DataStore_PaymentReward_Card);
		base.CreateDataStoreJson(PaymentState.DataStore_PaymentReward_Item);
	}

	protected override void OnEnter(object data = null)
	{
		DisableState("ChatDialoge");
		// The screen is created here but only pushed in SetProducts, once the store product list
		// arrives.
		this.crs = base.CreateScreen(this.id);
		ZENLANIX.UI.UINode uinode = this.crs.GetUINode("pm_gem_num");
		UIGeneralNodeLink.Link(uinode, "playerinfo", "gems", null);
		uinode = this.crs.GetUINode("pm_close");
		UIEventListener.Get(uinode.gameObject).onClick = new UIEventListener.VoidDelegate(this.OnClickClose);
		uinode = this.crs.GetUINode("pm_buy");
		UIEventListener.Get(uinode.gameObject).onClick = new UIEventListener.VoidDelegate(this.OnBuyClick);
		uinode = this.crs.GetUINode("pm_item_root");
		// Binds the item list to the "result.packages" path of the "payment" store, which
		// OnNetEvent fills with the raw "payouts" reply.
		this.mItemListDataLink = PaymentItemListDataLink.Link(uinode, "payment", "result.packages");
		this.mItemListDataLink.parent = this;
		this.mCardNode = this.crs.GetUINode("pm_r_card");
		this.mItemRewardDataLink = PaymentRewardDataLink.Link(this.mCardNode, PaymentState.DataStore_PaymentReward_Card, string.Empty);
		uinode = this.crs.GetUINode("pm_reward_item");
		CommonItemListDataLink.Link(uinode, PaymentState.DataStore_PaymentReward_Item, string.Empty, false);
		this.mRewardItemNode = uinode;
		this.mBuyLight = this.crs.GetUINode("qm_buy_light");
		this.mFreeIcon = this.crs.GetUINode("pm_reward_free_icon");
		this.mIntro = (this.crs.GetUINode("pm_item_introl") as UILabel);
		this.firstEnter = true;
		GameState.DisableState("menu");
		// A fresh list on each entry; SetProducts appends to it, so SetProducts depends on this
		// having run.
		PaymentState.mAllProduct = new List<KPayProduct>();
	}

	/// <summary>
	/// Clears both product lists so the next entry starts empty; 17 is the same value passed to
	/// PushState and PushScreen.
	/// </summary>
	protected override void OnLeave()
	{
		if (this.payoutList != null)
		{
			this.payoutList.Clear();
		}
		this.firstEnter = false;
		if (PaymentState.mAllProduct != null)
		{
			PaymentState.mAllProduct.Clear();
		}
		PaymentState.mAllProduct = null;
		base.PopScreen(17);
	}

	/// <summary>
	/// Two messages are handled: "payouts" loads the package list and starts the product request,
	/// and "verifyreceipt" is the server's answer to SendPaymentResuest, passed on to
	/// StoreKitListener. Any other id returns false so it is not treated as handled.
	/// </summary>
	public override bool OnNetEvent(string id, JToken data)
	{
		if (id != "payouts")
		{
			if (id == "verifyreceipt")
			{
				StoreKitListener.OnTransactionResponse(data);
				return true;
			}
			return false;
		}
		GameState.GetDataStore("payment").SetValue(string.Empty, data);
		this.mPayout = JSON.ParseObject<PayoutVO>(data.ToString());
		GameState.PushState("payment", 17);
		this.OnPayment(data);
		// Raises the connecting indicator; SetProducts, OnPaymentError and the StoreKitListener
		// failure handlers lower it again with false.
		Facade.Instance.emitter.Emit<bool>("OnConnecting", true);
		return true;
	}

	/// <summary>
	/// Requests store data for every package id, in package order; if mPayout is null it only logs
	/// and nothing is requested.
	/// </summary>
	private void OnPayment(JToken data)
	{
		if (this.mPayout != null)
		{
			KPayMgr.RequestProducts(this.mPayout.ProductIds());
		}
		else
		{
			ZENLANIX.Debug.LogError("OnPayment mPayout is null", new object[0]);
		}
	}

	/// <summary>
	/// Syncs the item views first and then selects the default item.
	/// </summary>
	public void OnShowFinished()
	{
		this.mItemListDataLink.SynItem();
		this.mItemListDataLink.SetDefaultActiveItem();
	}

	private void Finish()
	{
		this.mBuyLight.gameObject.SetActive(false);
	}

	private void OnClickClose(GameObject go)
	{
		base.PopState();
	}

	/// <summary>
	/// Ignores presses less than 3 apart on ZENLANIX.Time.realtimeSinceStartup; for example, an
	/// accepted press at 10.0 blocks further presses until 13.0.
	/// </summary>
	private void OnBuyClick(GameObject go)
	{
		if (ZENLANIX.Time.realtimeSinceStartup - this.mLastClickTime < 3f)
		{
			return;
		}
		this.mLastClickTime = ZENLANIX.Time.realtimeSinceStartup;
		this.mBuyLight.gameObject.SetActive(false);
		ZENLANIX.Debug.Log("buy product", new object[0]);
		// payoutList holds only packages matched to a store product in SetProducts, so an
		// unmatched id logs an error and buys nothing.
		PayoutVO.Payout payout = this.GetPayout(this.mActiveItemProductId);
		if (payout == null)
		{
			ZENLANIX.Debug.LogError("GetPayout cann't find payout " + this.mActiveItemProductId, new object[0]);
			return;
		}
		// The account hash stays empty when GameStateLogin.naid is null or empty; otherwise it is
		// the hash from KUtil.getMD5Hash.
		string text = string.Empty;
		if (!string.IsNullOrEmpty(GameStateLogin.naid))
		{
			text = KUtil.getMD5Hash(GameStateLogin.naid);
		}
		ZENLANIX.Debug.Log("naidHash = " + text + "\n", new object[0]);
		// Buys quantity 1, passing the package list's externalTrkid and the payout id as a string;
		// the outcome arrives through the StoreKitListener callbacks.
		KPayMgr.AddPayment(this.mActiveItemProductId, 1, this.mPayout.result.externalTrkid, payout.payoutid.ToString(), text);
		SoundHelper.PlaySFX("UI/BuyGem", 1);
	}

	/// <summary>
	/// Linear search by itunes_productid; returns null when payoutList has not been built yet or
	/// holds no match.
	/// </summary>
	private PayoutVO.Payout GetPayout(string productId)
	{
		if (this.payoutList != null)
		{
			foreach (PayoutVO.Payout result in this.payoutList)
			{
				if (productId == result.itunes_productid)
				{
					return result;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Removes this state only when it is on top of the stack, then shows the localized
	/// purchase-failed dialog in either case.
	/// </summary>
	public void OnProductListFailed()
	{
		if (Facade.Instance.stateManager.GetTopStateName() == "payment")
		{
			base.PopState();
		}
		ConfirmDialogeData confirmDialogeData = new ConfirmDialogeData(StringUtil.GetString("Google.PurchaseFailed", new object[0]), string.Empty, ConfirmDialogeData.ButtonFlag.OK, null, false, 0);
		GameState.PushState("confirmDialoge", confirmDialogeData);
	}

	/// <summary>
	/// Each store product is matched to a package by itunes_productid. A match gets the store's
	/// formatted price and is appended to payoutList; the break stops the search after the first
	/// match for that product. Example: packages A, B, C and store products C, A give payoutList C,
	/// A. payoutList is only emptied in OnLeave. Any exception, such as a null mPayout, is logged
	/// and not rethrown.
	/// </summary>
	public void SetProducts(KPayProduct[] allProducts)
	{
		try
		{
			Facade.Instance.emitter.Emit<bool>("OnConnecting", false);
			// Shows the screen that OnEnter created but did not push.
			base.PushScreen(this.crs, 17);
			foreach (KPayProduct item in allProducts)
			{
				PaymentState.mAllProduct.Add(item);
			}
			int count = this.mPayout.result.packages.Count;
			if (this.payoutList == null)
			{
				this.payoutList = new List<PayoutVO.Payout>();
			}
			foreach (KPayProduct kpayProduct in allProducts)
			{
				for (int j = 0; j < count; j++)
				{
					if (kpayProduct.productIdentifier == this.mPayout.result.packages[j].itunes_productid)
					{
						this.mPayout.result.packages[j].price = kpayProduct.formattedPrice;
						this.payoutList.Add(this.mPayout.result.packages[j]);
						break;
					}
				}
			}
			// The item list is refreshed only when at least one package matched a store product.
			if (this.payoutList.Count > 0)
			{
				this.mItemListDataLink.OnProductList(this);
			}
		}
		catch (Exception ex)
		{
			ZENLANIX.Debug.LogError("SetProducts error msg is " + ex.Message + " statck is " + ex.StackTrace, new object[0]);
		}
	}

	/// <summary>
	/// Lowers the connecting indicator raised in OnNetEvent.
	/// </summary>
	public void OnPaymentError()
	{
		Facade.Instance.emitter.Emit<bool>("OnConnecting", false);
	}

	/// <summary>
	/// Lights the buy button, remembers the product to buy and shows the intro text for the item's
	/// position.
	/// </summary>
	public void OnItemClick(PaymentItemDataLink item)
	{
		this.mBuyLight.gameObject.SetActive(true);
		this.activeProductId = item.productId;
		this.mIntro.text = StringUtil.GetString(this.GetIntroString(item.index), new object[] { string.Empty });
	}

	/// <summary>
	/// Maps an item position to a localization key; for example, index 2 gives
	/// "payment.item.desc.tier20", and any position outside 0 to 5 gets the fallback text.
	/// </summary>
	private string GetIntroString(int index)
	{
		switch (index)
		{
		case 0:
			return "payment.item.desc.tier5";
		case 1:
			return "payment.item.desc.tier10";
		case 2:
			return "payment.item.desc.tier20";
		case 3:
			return "payment.item.desc.tier30";
		case 4:
			return "payment.item.desc.tier50";
		case 5:
			return "payment.item.desc.tier60";
		default:
			return "no payment des";
		}
	}

	public void ShowFreeReward(PaymentItemDataLink item)
	{
		if (!string.IsNullOrEmpty(item.rewardItem))
		{
			// item.rewardItem is parsed as a JSON array of reward entries, each read for its
			// "type".
			JArray jarray = JSON.ParseObject<JArray>(item.rewardItem);
			JArray jarray2 = new JArray();
			bool flag = false;
			for (int i = 0; i < jarray.Count; i++)
			{
				// Type 2 entries are kept out of the item list and instead turn on the card node
				// and free icon. Example: [{type:1},{type:2}] puts only the type 1 entry in the
				// item store, shows the card and icon, and the card store receives both entries.
				if (jarray[i].Value<int>("type") != 2)
				{
					jarray2.Add(jarray[i]);
				}
				else
				{
					flag = true;
				}
			}
			if (jarray2.Count > 0)
			{
				this.mRewardItemNode.gameObject.SetActive(true);
				GameState.GetDataStore(PaymentState.DataStore_PaymentReward_Item).SetValue(string.Empty, jarray2);
			}
			else
			{
				this.mRewardItemNode.gameObject.SetActive(false);
			}
			if (flag)
			{
				this.mCardNode.gameObject.SetActive(true);
				this.mFreeIcon.gameObject.SetActive(true);
			}
			else
			{
				this.mCardNode.gameObject.SetActive(false);
				this.mFreeIcon.gameObject.SetActive(false);
			}
			// The card store always receives the whole array, type 2 entries included.
			GameState.GetDataStore(PaymentState.DataStore_PaymentReward_Card).SetValue(string.Empty, jarray);
			return;
		}
		// With no reward data, all three reward nodes are hidden.
		this.mCardNode.gameObject.SetActive(false);
		this.mRewardItemNode.gameObject.SetActive(false);
		this.mFreeIcon.gameObject.SetActive(false);
	}

	/// <summary>
	/// Copies every key and value into a "verifyreceipt" request; the reply returns through
	/// OnNetEvent. StoreKitListener.productPurchaseAwaitingConfirmation calls this.
	/// </summary>
	public static void SendPaymentResuest(Dictionary<string, string> dic)
	{
		Net.Request request = GameState.GetRequest("verifyreceipt");
		foreach (KeyValuePair<string, string> keyValuePair in dic)
		{
			request.AddData(keyValuePair.Key, keyValuePair.Value);
		}
		GameState.SendRequest(request, null);
	}

	public const string StateName = "payment";

	public const string DataStore_Payment = "payment";

	public const string DataStore_PaymentReward_Card = "payment_reward_card";

	public const string DataStore_PaymentReward_Item = "payment_reward_item";

	/// <summary>
	/// Parsed "payouts" reply; SetProducts overwrites the price field of its matched packages.
	/// </summary>
	private PayoutVO mPayout;

	/// <summary>
	/// Packages the store returned a product for, in store order; GetPayout searches it.
	/// </summary>
	private List<PayoutVO.Payout> payoutList;

	private UINode mBuyLight;

	private UINode mCardNode;

	private bool firstEnter;

	private string mActiveItemProductId;

	private static List<KPayProduct> mAllProduct;

	private PaymentItemListDataLink mItemListDataLink;

	private PaymentRewardDataLink mItemRewardDataLink;

	private UINode mRewardItemNode;

	private UIScreen crs;

	private UINode mFreeIcon;

	private UILabel mIntro;

	private bool tryLogin;

	/// <summary>
	/// Time of the last accepted buy press; it starts at 0.
	/// </summary>
	private float mLastClickTime;
}
