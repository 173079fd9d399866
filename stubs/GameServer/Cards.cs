// The game server stand-in: summons, decks and card upgrades (enhance, evolve, sell).
using Newtonsoft.Json.Linq;

namespace GameServer;

public sealed partial class World
{
	void Cards()
	{
		H["doGacha"] = c => {
			var g = data["gachas"].FirstOrDefault(x => (string)x["gachaId"] == c.S("gachaId"));
			if (g == null) { c.Fail(4); return; }
			var p = c.p; int max = (int)g["maxGachaTime"], n = 0;
			if (p.cards.Count >= p.maxCard) { c.Fail(10004); return; } // the card storage is full
			var costs = g["cost"].ToList();
			if ((int)g["isRetail"] == 0) {
				var cost = costs.FirstOrDefault(x => p.Has(x) >= max);
				if (cost != null && p.Pay(cost, max)) n = max;
			} else
				foreach (var cost in costs) { int k = Math.Min(max - n, p.Has(cost)); if (k > 0 && p.Pay(cost, k)) n += k; }
			if (n == 0) { c.Fail(4); return; }
			var pool = g["pool"].Select(x => (int)x).ToArray();
			var assets = new JArray();
			for (int i = 0; i < n; i++) { int id = pool[rnd.Next(pool.Length)]; assets.Add(Asset(2, id, 1, p.AddCard(id))); }
			p.SendState(c, "playerinfo", "card", "item", "inventory");
			c.Ev("doGacha", new JObject { ["gachaId"] = g["gachaId"], ["assets"] = assets });
		};
		H["setDeck"] = c => {
			var p = c.p; int t = c.I("partyType") == 1 ? 1 : 0;
			var ids = (c.S("deck") ?? "").Split(',').Select(x => int.TryParse(x, out var v) ? v : -1).ToList();
			while (ids.Count < 12) ids.Add(-1);
			var d = ids.Take(12).Select(g => p.Card(g) != null ? g : -1).ToArray();
			if (d[0] < 0 || d.Where(g => g >= 0).Distinct().Count() != d.Count(g => g >= 0)) { c.Fail(4); return; }
			if (d.Select(p.Card).Where(x => x != null).Sum(x => (int)x["cost"]) > p.maxBP) { c.Fail(4); return; }
			if (t == 0) p.deck = d; else p.arenaDeck = d;
			if (c.S("profile") != null) p.profile[t] = c.S("profile");
			p.SendState(c, "deck", "playerinfo");
			c.Ev("setDeck", new JObject { ["partyType"] = t, ["deck"] = new JArray(d) });
		};
		H["addNewDeckArchivesSlots"] = c => {
			var p = c.p; int t = c.I("partyType") == 1 ? 1 : 0, cost = 50 * p.nProfile[t];
			if (p.nProfile[t] >= 6) { c.Fail(4); return; }
			if (p.gems < cost) { c.Fail(2); return; }
			p.gems -= cost; p.nProfile[t]++;
			p.SendState(c, "deck", "playerinfo");
			c.Ev("addNewDeckArchivesSlots", new JObject { ["partyType"] = t, ["nProfile"] = p.nProfile[t] });
		};
		H["enhanceCard"] = c => {
			var p = c.p; var main = p.Card(c.I("enhanced"));
			var food = (c.S("enhancer") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(x => p.Card(int.Parse(x))).ToList();
			if (main == null || food.Count == 0 || food.Count > 8 || food.Any(f => f == null || f == main || p.InDeck((int)f["gid"]))) { c.Fail(4); return; }
			int star = (int)main["star"], lv = (int)main["level"];
			int cost = 50 * star + 20 * lv + food.Sum(f => 10 * (int)f["level"] * (int)f["star"]);
			if (p.gold < cost) { c.Fail(3); return; }
			var old = (JObject)main.DeepClone();
			int max = (int)main["maxLevel"];
			foreach (var f in food) {
				if ((int)main["level"] >= max) break;
				double fe = 30 * (int)f["star"] * ((int)f["evolveLevel"] > 0 ? 1.5 : 1) + TotalExp(f) * 0.7;
				main["exp"] = (int)main["exp"] + (int)fe;
				while ((int)main["level"] < max && (int)main["exp"] >= GrowExp((int)main["level"], star)) {
					main["exp"] = (int)main["exp"] - GrowExp((int)main["level"], star); main["level"] = (int)main["level"] + 1;
				}
				if ((int)main["level"] >= max) main["exp"] = 1;
			}
			Player.Refresh(main);
			p.gold -= cost;
			foreach (var f in food) p.cards.Remove(f);
			p.SendState(c, "card", "playerinfo");
			c.Ev("cardEnhance", new JObject { ["newCard"] = main, ["oldCard"] = old, ["costGold"] = cost });
		};
		H["evolveCard"] = c => {
			var p = c.p; JObject fa = p.Card(c.I("father")), mo = p.Card(c.I("mother"));
			if (fa == null || mo == null || fa == mo || (int)fa["baseId"] != (int)mo["baseId"] || p.InDeck((int)mo["gid"])) { c.Fail(4); return; }
			var next = (int?)CardDef((int)fa["id"])["next"];
			if (next == null) { c.Fail(4); return; }
			int cost = 300 * (int)fa["star"] + 100 * (int)fa["level"] + 50 * (int)mo["level"];
			if (p.gold < cost) { c.Fail(3); return; }
			double Rate(JObject x) => (int)x["level"] == (int)x["maxLevel"] ? 0.1 : 0.05;
			var nc = NewCard(next.Value);
			nc["baseHP"] = (int)nc["baseHP"] + (int)(Rate(fa) * (int)fa["HP"]) + (int)(Rate(mo) * (int)mo["HP"]);
			nc["baseATK"] = (int)nc["baseATK"] + (int)(Rate(fa) * (int)fa["ATK"]) + (int)(Rate(mo) * (int)mo["ATK"]);
			Player.Refresh(nc);
			nc["gid"] = fa["gid"];
			p.gold -= cost;
			p.cards[p.cards.IndexOf(fa)] = nc; p.cards.Remove(mo);
			p.SendState(c, "card", "playerinfo", "deck");
			c.Ev("cardEvolve", new JObject { ["newCard"] = nc, ["costGold"] = cost });
		};
		H["sellCard"] = c => {
			var p = c.p;
			var list = (c.S("cards") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(x => p.Card(int.Parse(x))).ToList();
			if (list.Count == 0 || list.Count > 9 || list.Any(x => x == null || p.InDeck((int)x["gid"]))) { c.Fail(4); return; }
			int add = list.Sum(x => (int)x["gold"]);
			p.gold += add;
			foreach (var x in list) p.cards.Remove(x);
			p.SendState(c, "card", "playerinfo");
			c.Ev("cardSell", new JObject { ["addGold"] = add });
		};
	}

	static int TotalExp(JObject card)
	{
		int e = (int)card["exp"];
		for (int i = 1; i < (int)card["level"]; i++) e += GrowExp(i, (int)card["star"]);
		return e;
	}
}
