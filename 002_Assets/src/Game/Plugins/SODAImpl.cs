/*
 * Connects the game to the Privetor SODA rewards service through a persistent singleton built on
 * PrivetorSODA. DoInit configures the sandbox or live endpoint by build type and starts the SDK
 * outside the editor. The SDK callbacks parse JSON messages: a reward starts Redeem, which asks
 * the game server to redeem and then fulfils the reward; an expired certificate asks the server
 * for a new one and logs in again; a visibility change updates bombVisual. PurchaseVerified copies
 * verified store purchase fields into a revenue record. Server replies with any other event id are
 * re-emitted as "OnNetEvent" for AppMgr to handle.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Privetor;
using ZENLANIX;
using ZENLANIX.Net;
using ValnoVia.KPay;
using ValnoVia.Sys;
using ValnoVia.Core;
using ValnoVia.Util;

public class SODAImpl : PrivetorSODA
{
	private static SODAImpl _instance;
	private string gameCurrency = String.Empty;
	private string _playerId;
	private bool _bombVisual = false;
	public SODAImpl()
		: base()
	{
	}

	public static SODAImpl Instance
	{
		get
		{
			// Creates a "PrivetorSoda" object on first access; its Awake registers the new
			// component.
			if (_instance == null)
			{
				GameObject go = new GameObject("PrivetorSoda");
				_instance = go.AddComponent<SODAImpl>();
			}
			return _instance;
		}
	}

	private void Awake()
	{
		UnityEngine.Debug.Log("Soda Awake");
		// Only the first instance is kept as the singleton, and each instance's object survives
		// scene loads.
		if (_instance == null)
			_instance = this;
		DontDestroyOnLoad(gameObject);
	}

	public void DoInit()
	{
		if (!Application.isEditor)
		{
			if (ValnoVia.SSBuild.isDebug)
			{
				// Extra HTTP logging applies only to debug builds on a device.
				IncreaseLogging();
			}
            UnityEngine.Debug.Log("bDevelop = " + ValnoVia.SSBuild.isDebug);
			if (ValnoVia.SSBuild.isDebug)
			{
				SODAConfig("lotr",
							"YOUR_SODA_SANDBOX_KEY",
							"https://api-sandbox.rewards.example");
			}
			else
			{
				SODAConfig("lotr",
							"YOUR_SODA_KEY",
							"https://api.rewards.example");
			}

			SODAInit();
		}
	}

	public void OnBombClick()
	{
		SODAStartGUI();
	}

	public void IncreaseLogging()
	{
		// Raises the java.util.logging level of the Apache HTTP loggers to FINEST through Unity's
		// Android Java bridge.
		AndroidJavaClass Level = new AndroidJavaClass("java.util.logging.Level");
		AndroidJavaObject FINEST = Level.CallStatic<AndroidJavaObject>("parse", "FINEST");
		AndroidJavaClass Logger = new AndroidJavaClass("java.util.logging.Logger");
		AndroidJavaObject logger = Logger.CallStatic<AndroidJavaObject>("getLogger", "org.apache.http.wire");
		logger.Call("setLevel", FINEST);
		logger = Logger.CallStatic<AndroidJavaObject>("getLogger", "org.apache.http");
		logger.Call("setLevel", FINEST);
	}

	public bool bombVisual
	{
		get
		{
			return _bombVisual;
		}
	}

	public string playerId
	{
		get
		{
			return _playerId;
		}
		set
		{
			_playerId = value;
		}
	}

	public void PurchaseVerified(KPayTransaction transaction)
	{
		// All seven keys must be present in purchaseData, since the dictionary indexer throws on a
		// missing key.
		Dictionary<string, string> dict = JsonFx.Json.JsonReader.Deserialize<Dictionary<string, string>>(transaction.purchaseData);
		PrivetorTransactionData data = new PrivetorTransactionData();
		data.PackageName = dict["packageName"];
		data.OrderId = dict["orderId"];
		data.ProductId = dict["productId"];
		data.DeveloperPayload = dict["developerPayload"];
		data.PurchaseTime = dict["purchaseTime"];
		data.PurchaseState = dict["purchaseState"];
		data.PurchaseToken = dict["purchaseToken"];

		KDebug.Log("KPayTransaction jsonString:{0}", dict.toJson());
		SODALogRevenue(data);
	}

	override protected void SODAOnReward(String message)
	{
		UnityEngine.Debug.Log("Privetor SODA Reward Redeemed: " + message);

		Dictionary<string, string> dict = JsonFx.Json.JsonReader.Deserialize<Dictionary<string, string>>(message);
		// The reward message must contain both "signature" and "receipt".
		string signature = dict["signature"];
		string receipt = dict["receipt"];
		Redeem(signature, receipt);
	}

	override protected void SODAOnVisibilityChange(String message)
	{
		UnityEngine.Debug.Log("Privetor SODA Visibility Changed: " + message);

		Dictionary<string, bool> dict = JsonFx.Json.JsonReader.Deserialize<Dictionary<string, bool>>(message);
		// Tracks whether the SDK's bomb is currently visible.
		_bombVisual = dict["visible"];
	}

	override protected void SODAOnCertificateExpired(String message)
	{
		UnityEngine.Debug.Log("Privetor SODA Player Certificate Expired: " + message);

        Request request = NetEventsFactory.CreateRequest("renewPlayerCertificate");
        // With needRetry false, AppMgr.onNetError shows no retry dialog if the renewal fails.
        request.needRetry = false;
        request.actionCallBack = (h, data) =>
        {
            switch (h.id)
            {
                case "renewPlayerCertificate":
                    if (data.SelectToken("playerCertificate") != null)
                    {
                        string playerCertificate = data.Value<string>("playerCertificate");
                        if (!string.IsNullOrEmpty(playerCertificate))
                        {
                            // Logs in again only when the reply holds a non-empty certificate,
                            // using the stored uid, app language and device country code.
                            this.SODALogin(KID.uid, playerCertificate, AppMgr.GetAppLang(), KPlatform.getDeviceInfo().country_code);
                        }
                    }
                    break;
                default:
                    Facade.Instance.emitter.Emit<ResponseHead, Newtonsoft.Json.Linq.JToken>("OnNetEvent", h, data);
                    break;
            }
        };
        Facade.Instance.apiEndPoint.Service(request);
	}

	public void Redeem(string signature, string receipt)
	{
		Request request = NetEventsFactory.CreateRequest("redeem");
        request.AddData("signature", signature);
        request.AddData("receipt", receipt);
		request.needRetry = false;
		request.actionCallBack = (h, data) =>
		{
			switch (h.id)
			{
				case "redeem":
					try
					{
						// The transaction id comes from the original receipt, not from the server
						// reply.
						Dictionary<string, string> dict = JSON.ParseObject<Dictionary<string, string>>(receipt);
						this.SODAFulfillReward(dict["transactionId"]);
					}
					catch(Exception e)
					{
						// Parse or key failures are reported as client error type "104" without
						// forcing a restart.
						AppMgr.Instance.ReportCLientError(e.ToString(), "104");
					}
				break;
				default:
					Facade.Instance.emitter.Emit<ResponseHead, Newtonsoft.Json.Linq.JToken>("OnNetEvent", h, data);
				break;
			}
		};
		Facade.Instance.apiEndPoint.Service(request);
	}
}
