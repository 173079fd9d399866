// The game server stand-in: items, inventory, gift box, shop (payouts, receipts), achievements and other rewards.
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace GameServer;

public sealed partial class World
{
	const string StoreKey = "store stand-in key"; // the store stand-in's signing key (KPayMgr.STORE_KEY)

	JObject ItemDef(int id) => data["items"].FirstOrDefault(i => (int)i["id"] == id) as JObject;

	// the effect of using an item; false when it has none here
	bool Use(Player p, int id, int battleId)
	{
		switch (id) {
		case 1: p.curBP = Math.Max(p.curBP, p.maxBP); p.bptime = Now; return true;
		case 2: p.curAP = Math.Max(p.curAP, p.maxAP); p.aptime = Now; return true;
		case 9: if (p.arena != null) p.arena["chainEnd"] = Now + 86400; return true;
		case 11: if (battleId <= 0) return false; p.progress["attack:" + battleId] = 0; return true;
		}
		return false;
	}

	void Items()
	{
		H["itemUse"] = H["inventoryUse"] = c => {
			var p = c.p; int id = c.I("itemId"), bid = c.I("battleId"); var def = ItemDef(id);
			if (def == null) { c.Fail(4); return; }
			bool usable = id is 1 or 2 or 9 or 11;
			if (p.Item(id) > 0 && usable) { if (!Use(p, id, bid)) { c.Fail(4); return; } p.items[id]--; }
			else if (c.id == "itemUse") {
				int cost = int.Parse((string)def["gem"]);
				if (p.gems < cost) { c.Fail(2); return; }
				if (usable && !Use(p, id, bid)) { c.Fail(4); return; }
				p.gems -= cost; if (!usable) p.items[id] = p.Item(id) + 1;
			} else { c.Fail(4); return; }
			p.SendState(c, "playerinfo", "inventory", "item");
			c.Ev(c.id, new JObject { ["itemId"] = id, ["itemCount"] = p.Item(id) });
			if (c.id == "inventoryUse") c.Ev("getPrivateInventory", p.Inventory());
		};
		H["getPrivateInventory"] = c => { c.p.SendState(c, "inventory"); c.Ev("getPrivateInventory", c.p.Inventory()); };
		H["unLockInventorySlots"] = c => {
			var p = c.p;
			if (p.gems < 20) { c.Fail(2); return; }
			p.gems -= 20; p.slots += 5;
			p.SendState(c, "playerinfo", "inventory");
			c.Ev("unLockInventorySlots", new JObject { ["slotNum"] = p.slots });
			c.Ev("getPrivateInventory", p.Inventory());
		};
		H["receiveGift"] = H["receiveAllGifts"] = c => {
			var p = c.p;
			var list = c.id == "receiveAllGifts" ? p.gifts.ToList() : p.gifts.Where(g => (string)g["giftGid"] == c.S("giftGid")).ToList();
			if (list.Count == 0) { c.Fail(4); return; }
			if (p.cards.Count + list.Count(g => (int)g["type"] == 2) > p.maxCard) { c.Fail(4); return; }
			var got = new JArray(list.Select(g => { p.gifts.Remove(g); return p.Give(g); }));
			p.SendState(c, "playerinfo", "card", "inventory", "item", "giftbox");
			c.Ev(c.id, new JObject { ["assets"] = got });
			c.Ev("giftUpdate", p.GiftBox());
		};
		H["payouts"] = c => c.Ev("payouts", new JObject { ["result"] = new JObject { ["startTime"] = Now - 3600, ["endTime"] = Now + 86400, ["externalTrkid"] = c.p.payTrk = Guid.NewGuid().ToString("N"),
			["packages"] = new JArray(data["payouts"].Select(x => new JObject { ["payoutid"] = x["payoutid"], ["currency"] = x["gems"], ["price"] = x["price"],
				["description"] = "payment.item.desc." + x["gems"], ["itunes_productid"] = x["itunes_productid"], ["card"] = null, ["guildGiftPoint"] = 0,
				["items"] = new JArray(new JObject { ["type"] = 3, ["subtype"] = 6, ["count"] = x["gems"], ["fix_icon"] = "", ["fix_name"] = "", ["fix_desc"] = "" }),
				["special"] = "", ["showOffer"] = false, ["offerTitle"] = "", ["bonus_description"] = "" })) } });
		// gems only for a receipt the store stand-in signed (it signs paid purchases only), for a package of this player's open
		// shop, carrying the player's payload; the same order twice is "alreadyactivated"
		H["verifyreceipt"] = c => {
			var p = c.p; string rd = c.S("response-data") ?? "", ok = "false";
			var pay = data["payouts"].FirstOrDefault(x => (string)x["payoutid"] == c.S("payoutid"));
			JObject r = null; try { r = JObject.Parse(rd); } catch (Newtonsoft.Json.JsonException) { }
			if (pay != null && r != null && c.S("response-signature") == Convert.ToBase64String(HMACSHA256.HashData(Encoding.UTF8.GetBytes(StoreKey), Encoding.UTF8.GetBytes(rd)))
				&& (string)r["productId"] == (string)pay["itunes_productid"] && c.S("externalTrkid") == p.payTrk
				&& (string)r["developerPayload"] == Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes("na" + p.uid))).ToLowerInvariant())
				ok = p.orders.Add((string)r["orderId"]) ? "true" : "alreadyactivated";
			if (ok == "true") { p.gems += (int)pay["gems"]; p.SendState(c, "playerinfo"); }
			c.Ev("verifyreceipt", new JObject { ["result"] = new JObject { ["success"] = ok }, ["gems"] = p.gems, ["card"] = new JArray() });
		};
		H["redeem"] = c => c.Ev("redeem", new JObject { ["result"] = "false" });
		H["renewPlayerCertificate"] = c => c.Ev("renewPlayerCertificate", new JObject { ["playerCertificate"] = null });
		H["getWBReward"] = c => {
			var p = c.p;
			if (!p.claimed.Add("wb")) { c.Fail(30004); return; }
			p.AddGift(3, 6, 20);
			p.SendState(c, "giftbox");
			c.Ev("getWBReward", new JObject { ["reward"] = new JArray(Asset(3, 6, 20)) });
		};
		H["getAchieve"] = c => c.Ev("getAchieve", Achieve(c.p));
		H["getAchieveReward"] = c => {
			var p = c.p; int id = c.I("id");
			var a = data["achievements"].FirstOrDefault(x => (int)x["ID"] == id);
			if (a == null || p.achieved.Contains(id) || Step(p, a) < (int)a["total"]) { c.Fail(4); return; }
			p.achieved.Add(id);
			var got = new JArray(a["reward"].Select(p.Give));
			p.SendState(c, "playerinfo", "card", "inventory", "item");
			c.Ev("getAchieveReward", new JObject { ["id"] = id, ["reward"] = got });
			c.Ev("getAchieve", Achieve(p));
		};
	}

	static int Step(Player p, JToken a) => Math.Min((int)a["total"], (int)p.Info()[(string)a["stat"]]);

	JObject Achieve(Player p) => new JObject { ["items"] = new JArray(data["achievements"].Select(a => new JObject { ["ID"] = a["ID"], ["DependencyAchievementID"] = 0,
		["CurrentStep"] = Step(p, a), ["TotalStep"] = a["total"], ["reward"] = new JArray(a["reward"].Select(Show)), ["bClaimed"] = p.achieved.Contains((int)a["ID"]) })) };
}
