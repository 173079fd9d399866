/*
 * Covers buying gems and the offers that lead to it. A purchase takes one of two paths. Through
 * the payment screen, KPayMgr.testPays decides whether the store reports a payment. Through Ask,
 * the test signs a receipt itself and sends it straight to the server to test the server's check.
 * Console.Error is captured where the game logs client errors and tracking events, and each static
 * or stored switch a test changes is reset in finally or set before use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;
using UnityEngine;
using ValnoVia.KPay;
using Xunit;

// buying gems, the shop, the beginner offer, the rate-the-app prompt, the rewards wall
public class JobsShopTests
{

	// a request of the device "broke" straight to the server stand-in; answers the data of the reply event
	static JToken Ask(GameSession game, string id, string reply, Dictionary<string, string> data)
	{
		// Ask writes mobileId and gameVersion into the caller's dictionary, so every request acts
		// for broke; its URL has no cardserver/public prefix, unlike the other request helpers.
		data["mobileId"] = "broke"; data["gameVersion"] = "1.0.0";
		using (var h = new HttpClient(new HttpClientHandler { UseProxy = false })) {
			var body = h.PostAsync(game.server.Url + "/" + id, new FormUrlEncodedContent(data)).Result.Content.ReadAsStringAsync().Result;
			// The reply holds a list of events; Ask returns the data of the first whose id equals
			// reply, or null when none matches, and the caller's indexing then throws.
			foreach (var e in JObject.Parse(body)["events"]) if ((string)e["id"] == reply) return e["data"];
		}
		return null;
	}

	[Fact]
	public void TheGemShopListsTheStoreProductsAndAnUnpaidPurchaseIsReported()
	{
		var err = new StringWriter(); var old = Console.Error;
		Console.SetError(err);
		try {
			using (var game = new GameSession("broke")) {
				game.CloseLoginReward();
				game.Do("click BuyGems", "wait 2");
				var s = game.Screens;
				Assert.Contains("stack: payment, chrome", game.States);
				Assert.Contains("pm_i_currency (UILabel) \"60\"", s);
				Assert.Contains("pm_i_currency (UILabel) \"330\"", s);
				// pm_item_root[1] selects a product; without testPays no payment is reported, so
				// gems stay 5 and the game logs clientError 3003.
				game.Do("click pm_item_root[1]", "click pm_buy", "wait 2");
				Assert.Contains("pm_gem_num (UILabel) \"5\"", game.Screens);
				Assert.Contains("[GameServer] clientError 3003", err.ToString());
			}
		} finally { Console.SetError(old); }
	}

	[Fact]
	public void APaidPurchaseIsVerifiedByTheServerAndGrantsTheGems()
	{
		// testPays is static and shared by all tests, so it is reset in finally even when an
		// assertion fails.
		KPayMgr.testPays = true;
		try {
			using (var game = new GameSession("broke")) {
				game.CloseLoginReward();
				// With a payment reported, the 60-gem product takes broke from 5 to 65 gems.
				game.Do("click BuyGems", "wait 2", "click pm_buy", "wait 2");
				Assert.Contains("pm_gem_num (UILabel) \"65\"", game.Screens);
			}
		} finally { KPayMgr.testPays = false; }
	}

	[Fact]
	public void TheServerGrantsOnlyForAStoreSignedReceiptAndOnlyOnce()
	{
		// The session only supplies the server URL; no account logs in, and Ask acts for broke.
		using (var game = new GameSession()) {
			string naid = (string)Ask(game, "login", "loginTest", new Dictionary<string, string>())["naid"];
			string trk = (string)Ask(game, "payouts", "payouts", new Dictionary<string, string>())["result"]["externalTrkid"];
			// The payload is the lowercase hex MD5 of the naid from login, and the signature is a
			// Base64 HMAC-SHA256 of the exact receipt JSON, keyed with STORE_KEY.
			string payload = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(naid))).ToLowerInvariant();
			string data = "{\"orderId\":\"o1\",\"productId\":\"gems_60\",\"developerPayload\":\"" + payload + "\"}";
			string sign = Convert.ToBase64String(HMACSHA256.HashData(Encoding.UTF8.GetBytes(KPayMgr.STORE_KEY), Encoding.UTF8.GetBytes(data)));
			// verify sends the same receipt, tracking id and payout each time; only the signature
			// changes.
			Func<string, JToken> verify = sig => Ask(game, "verifyreceipt", "verifyreceipt", new Dictionary<string, string> {
				["cents"] = "99", ["response-data"] = data, ["response-signature"] = sig, ["externalTrkid"] = trk, ["payoutid"] = "1" });
			// A forged signature is rejected, and gems stay at broke's 5.
			var r = verify("forged");
			Assert.Equal("false", (string)r["result"]["success"]);
			Assert.Equal(5, (int)r["gems"]);
			// The correct signature grants the product: 5 + 60 = 65.
			r = verify(sign);
			Assert.Equal("true", (string)r["result"]["success"]);
			Assert.Equal(65, (int)r["gems"]);
			// Replaying the same receipt reports alreadyactivated and grants nothing more, so gems
			// stay 65.
			r = verify(sign);
			Assert.Equal("alreadyactivated", (string)r["result"]["success"]);
			Assert.Equal(65, (int)r["gems"]);
		}
	}

	[Fact]
	public void TheShopOpensTheGemPackagesAndTheInventoryComesBackToIt()
	{
		using (var game = new GameSession("veteran")) {
			game.CloseLoginReward();
			// Menu_Desc 5 on home opens the shop with the gem packages on top of it.
			game.Do("click Menu_Desc 5", "wait 2");
			Assert.Contains("stack: payment, shop", game.States);
			// Closing the packages shows the shop itself, with veteran's 500 gems.
			game.Do("click pm_close", "wait 1");
			Assert.Contains("CurGems (UILabel) \"500\"", game.Screens);
			game.Do("click Inventory", "wait 2");
			Assert.Contains("stack: inventory", game.States);
			// Backing out of the inventory returns to the shop, with the packages on top again.
			game.Do("click Menu_Desc 1", "wait 2");
			Assert.Contains("stack: payment, shop", game.States);
		}
	}

	// the day's login reward comes with it, in either order: close it wherever it is above the offer
	static void CloseLoginRewardAbove(GameSession game, string state)
	{
		// Clicks close at most three times and stops once the wanted state is on top; the bound
		// keeps a missing state from looping forever and leaves the failure to the caller's
		// assertion.
		for (int i = 0; i < 3 && !game.States.StartsWith("stack: " + state); i++) game.Do("click Close_Btn", "wait 1");
	}

	[Fact]
	public void TheBeginnerOfferShowsItsRewardAndCountdownAndLeadsToTheGemShop()
	{
		using (var game = new GameSession("newbie")) {
			// the login reward's mask lies over the offer: close the reward, then open the offer from its button
			CloseLoginRewardAbove(game, "chrome");
			game.Do("click BeginnerOffer", "wait 1");
			var s = game.Screens;
			Assert.Contains("stack: BeginnerOffer", game.States);
			// The offer lists each reward on its own line, and its countdown reads 71 hours.
			Assert.Contains("50 Gems\n1x Shieldmaiden\n2x Arena Ticket\n10x AP Potion\n5x BP Potion", s);
			Assert.Contains("HourValue (UILabel) \"71H\"", s);
			// The gem shop button replaces the offer with payment instead of stacking on it.
			game.Do("click GemShop", "wait 2");
			Assert.Contains("stack: payment", game.States);
			Assert.DoesNotContain("BeginnerOffer", game.States);
		}
	}

	[Fact]
	public void TheBeginnerOfferShowsItselfOnThreeLaunchesADayThenOnlyFromItsButton()
	{
		using (var game = new GameSession("newbie")) {
			for (int launch = 1; launch <= 4; launch++) {
				// Each launch after the first restarts the game and logs in again, so it counts as
				// a new launch that day.
				if (launch > 1) { game.Relaunch(); game.Login("newbie"); }
				CloseLoginRewardAbove(game, "BeginnerOffer");
				// The offer opens by itself on launches 1 to 3 and not on launch 4.
				Assert.Equal(launch <= 3, game.States.StartsWith("stack: BeginnerOffer"));
				game.Do("click CloseBtn", "wait 1");
				CloseLoginRewardAbove(game, "chrome");
				Assert.StartsWith("stack: chrome", game.States);
			}
			// Past that limit, its button still opens it over chrome.
			game.Do("click BeginnerOffer", "wait 1");
			Assert.Contains("stack: BeginnerOffer, chrome", game.States);
		}
	}

	static GameSession TenPremiumSummons(int freezeUntil)
	{
		var game = new GameSession("rich");
		game.CloseLoginReward();
		// The freeze time is written before summoning so the prompt check sees it; 0 writes
		// nothing.
		if (freezeUntil > 0) PlayerPrefs.SetInt("irater_freeze_time", freezeUntil);
		// Menu_Desc 1 opens summoning and Do_Summon 4 starts the ten summons; the long wait covers
		// their results.
		game.Do("click Menu_Desc 1", "wait 2", "click Do_Summon 4", "wait 18");
		return game;
	}

	/// <summary>
	/// Seconds since the Unix epoch, counted from the local clock.
	/// </summary>
	static int Now { get { return (int)DateTime.Now.Subtract(new DateTime(1970, 1, 1)).TotalSeconds; } }

	[Fact]
	public void AFiveStarSummonAsksForARatingAndRatingFreezesItForThirtyDays()
	{
		var err = new StringWriter(); var old = Console.Error;
		Console.SetError(err);
		try {
			using (var game = TenPremiumSummons(0)) {
				Assert.Contains("stack: AppIRater, summonResult", game.States);
				// The prompt sets a freeze about 5 days ahead (432000 seconds), allowing up to a
				// minute for the time the test took.
				Assert.InRange(PlayerPrefs.GetInt("irater_freeze_time", 0) - Now, 5 * 86400 - 60, 5 * 86400);
				game.Do("click Rate", "wait 1");
				Assert.Contains("stack: summonResult", game.States);
				// Choosing Rate pushes the freeze to about 30 days ahead (2592000 seconds).
				Assert.InRange(PlayerPrefs.GetInt("irater_freeze_time", 0) - Now, 30 * 86400 - 60, 30 * 86400);
				// Opening the prompt and the choice made are both sent as custom events, which
				// appear on Console.Error.
				Assert.Contains("[GameServer] custom appirater_open", err.ToString());
				Assert.Contains("[GameServer] custom appirater_select selection=ac_rate_now", err.ToString());
			}
		} finally { Console.SetError(old); }
	}

	[Fact]
	public void TheRatingPromptStaysAwayWhileFrozen()
	{
		// With the freeze an hour ahead the prompt stays closed and summonResult is on top; the
		// state text is the failure message.
		using (var game = TenPremiumSummons(Now + 3600)) Assert.True(game.States.StartsWith("stack: summonResult"), game.States);
	}

	[Fact]
	public void ASummonWithAFullCardStorageIsRefused()
	{
		using (var game = new GameSession("broke")) {
			game.CloseLoginReward();
			// broke's storage is full at 45 of 45, so the summon is refused with a notice.
			game.Do("click Menu_Desc 1", "wait 2", "click Do_Summon", "wait 3");
			Assert.Contains("ConfirmDialoge_Desc (UILabel) \"Your card storage is full.\"", game.Screens);
			Assert.Contains("ID_Card (UILabel) \"45/45\"", game.Screens);
		}
	}

	[Fact]
	public void TheRewardsWallStaysOffWithoutAPlayerCertificate()
	{
		using (var game = new GameSession("veteran")) {
			game.CloseLoginReward();
			Assert.Contains("stack: chrome", game.States);
			Assert.Contains("BuyGems (UIButton)", game.Screens);
			// Without a player certificate no Soda button is shown, and SODAImpl keeps bombVisual
			// false.
			Assert.DoesNotContain("Soda (UIButton)", game.Screens);
			Assert.False(SODAImpl.Instance.bombVisual);
		}
	}
}
