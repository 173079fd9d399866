// The game server stand-in: one player's state (kept in memory per mobileId) and the data stores sent to the client.
using Newtonsoft.Json.Linq;

namespace GameServer;

public sealed class Player
{
	readonly World w;
	public string mobileId, uid, name, guild;
	public int race, exp, gold, gems, fp, curAP, maxAP, curBP, maxBP, points, aptime, bptime, pvewin, pvpwin, pvplose, arenaLock, created;
	public int level => w.LevelOf(exp);
	public int maxCard => 40 + 5 * level;
	public readonly List<JObject> cards = new List<JObject>();
	public int[] deck = Enumerable.Repeat(-1, 12).ToArray(), arenaDeck = Enumerable.Repeat(-1, 12).ToArray();
	public string[] profile = { "", "" };
	public int[] nProfile = { 3, 3 };
	public readonly SortedDictionary<int, int> items = new SortedDictionary<int, int>();
	public readonly List<JObject> gifts = new List<JObject>();
	public readonly Dictionary<string, int> progress = new Dictionary<string, int>();
	public readonly HashSet<string> claimed = new HashSet<string>();
	public readonly List<JObject> inbox = new List<JObject>(), sent = new List<JObject>(), notices = new List<JObject>();
	public readonly List<string> blacklist = new List<string>();
	public readonly HashSet<int> achieved = new HashSet<int>(), fteDone = new HashSet<int>();
	public readonly Dictionary<int, int> fteAt = new Dictionary<int, int>();
	public int loginDay, lastReward, offerEnd;
	public JObject arena;
	public int nextGid = 1, nextGift = 1, slots = 20, nextMail = 1;
	public string payTrk;
	public readonly HashSet<string> orders = new HashSet<string>();

	public Player(World w, string mobileId, string uid, JObject seed)
	{
		this.w = w; this.mobileId = mobileId; this.uid = uid;
		var t = (JObject)w.seeds["new"].DeepClone();
		if (seed != null) t.Merge(seed, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
		name = (string)t["name"]; if (string.IsNullOrEmpty(name)) name = "Player" + uid;
		race = (int)t["race"]; exp = Math.Max((int?)t["exp"] ?? 0, w.levels[Math.Min((int?)t["level"] ?? 1, w.levels.Length) - 1]);
		gold = (int)t["gold"]; gems = (int)t["gems"]; fp = (int)t["friendPoint"]; points = (int?)t["points"] ?? 0;
		maxAP = (int)t["maxAP"] + 2 * (level - 1); maxBP = (int)t["maxBP"] + (level - 1); curAP = Math.Min(maxAP, (int?)t["curAP"] ?? maxAP); curBP = Math.Min(maxBP, (int?)t["curBP"] ?? maxBP);
		arenaLock = (int?)t["arenaLock"] ?? (level >= 5 ? 1 : 0);
		created = aptime = bptime = World.Now;
		if (race != 0) for (int i = 1; i <= 5; i++) fteDone.Add(i);
		offerEnd = created + ((int?)t["offerDays"] ?? (race == 0 ? 3 : 0)) * 86400;
		foreach (var id in t["cards"]) AddCard((int)id);
		for (int i = 0; i < 3 && i < cards.Count; i++) deck[i] = arenaDeck[i] = (int)cards[i]["gid"];
		foreach (var kv in (JObject)t["items"]) items[int.Parse(kv.Key)] = (int)kv.Value;
		foreach (JObject g in t["gifts"]) AddGift((int)g["type"], (int)g["subType"], (int)g["count"]);
		foreach (JObject m in w.data["mails"]) inbox.Add(Mail.Make(nextMail++, (string)m["from"], (string)m["senderName"], (string)m["title"], (string)m["content"], m["attach"] as JArray, 0));
		foreach (JObject m in w.data["notifications"] ?? new JArray()) notices.Add(Mail.Make(nextMail++, "", (string)m["senderName"], (string)m["title"], (string)m["content"], null, 0));
	}

	public void Regen()
	{
		Tick(ref curAP, maxAP, ref aptime, 180);
		Tick(ref curBP, maxBP, ref bptime, 60);
	}

	static void Tick(ref int cur, int max, ref int t, int speed)
	{
		int now = World.Now;
		if (cur >= max) { t = now; return; }
		int n = (now - t) / speed;
		if (n <= 0) return;
		cur = Math.Min(max, cur + n); t += n * speed;
		if (cur >= max) t = now;
	}

	// ---- cards ----
	public JObject Card(int gid) => cards.FirstOrDefault(c => (int)c["gid"] == gid);

	public JObject NewCard(int id, int lv = 1) => w.NewCard(id, lv);

	public static JObject Refresh(JObject c)
	{
		int lv = (int)c["level"], star = (int)c["star"];
		c["HP"] = World.Grown((int)c["baseHP"], lv); c["ATK"] = World.Grown((int)c["baseATK"], lv);
		c["EXP"] = lv >= (int)c["maxLevel"] ? 1 : World.GrowExp(lv, star);
		c["gold"] = 50 * lv + 100 * star;
		return c;
	}

	public JObject AddCard(int id, int lv = 1)
	{
		var c = NewCard(id, lv); c["gid"] = nextGid++;
		cards.Add(c);
		return c;
	}

	public bool InDeck(int gid) => deck.Contains(gid) || arenaDeck.Contains(gid);

	public JObject Leader() => Card(deck[0]) ?? cards.FirstOrDefault();

	public List<JObject> Squad(int[] d, int s) => d.Skip(4 * s).Take(4).Select(Card).Where(c => c != null).ToList();

	// ---- items, gifts, rewards ----
	public void AddGift(int type, int sub, int count)
	{
		int id = nextGift++;
		gifts.Add(new JObject { ["id"] = sub, ["giftGid"] = id, ["getTime"] = World.Now, ["leftTime"] = 604800, ["type"] = type, ["subtype"] = sub, ["count"] = count,
			["extra"] = type == 2 ? NewCard(sub) : null });
	}

	public int Item(int id) => items.TryGetValue(id, out var n) ? n : 0;

	// spends one of an item, or its gem price when there is none left; false when neither can be paid
	public bool Spend(int id)
	{
		if (Item(id) > 0) { items[id]--; return true; }
		int gem = (int?)w.data["items"].FirstOrDefault(i => (int)i["id"] == id)?["gem"] ?? int.MaxValue;
		if (gems < gem) return false;
		gems -= gem; return true;
	}

	// gives an asset {type,subType,count}; answers the asset as shown to the client (cards carry extra)
	public JObject Give(JToken a)
	{
		int type = (int)a["type"], sub = (int?)a["subType"] ?? (int)a["subtype"], n = (int)a["count"];
		switch (type) {
		case 1: items[sub] = Item(sub) + n; break;
		case 2: { JObject c = null; for (int i = 0; i < n; i++) c = AddCard(sub); return World.Asset(2, sub, n, c); }
		case 3:
			switch (sub) {
			case 1: curAP += n; break; case 2: curBP += n; break; case 3: exp += n; break; case 4: gold += n; break;
			case 5: fp += n; break; case 6: gems += n; break; case 7: maxAP += n; break; case 8: maxBP += n; break;
			}
			break;
		}
		return World.Asset(type, sub, n);
	}

	// pays one cost {type,subType,count}; false when it cannot be paid
	public bool Pay(JToken a, int times = 1)
	{
		int type = (int)a["type"], sub = (int)a["subType"], n = (int)a["count"] * times;
		if (Has(a) < times) return false;
		if (type == 1) items[sub] = Item(sub) - n;
		else if (sub == 1) curAP -= n; else if (sub == 2) curBP -= n; else if (sub == 4) gold -= n; else if (sub == 5) fp -= n; else if (sub == 6) gems -= n;
		return true;
	}

	public int Has(JToken a)
	{
		int type = (int)a["type"], sub = (int)a["subType"], n = Math.Max(1, (int)a["count"]);
		int have = type == 1 ? Item(sub) : sub switch { 1 => curAP, 2 => curBP, 4 => gold, 5 => fp, 6 => gems, 9 => level, _ => 0 };
		return have / n;
	}

	// ---- stores ----
	public JObject Info()
	{
		int lv = level;
		return new JObject {
			["uid"] = uid, ["UDID"] = mobileId, ["name"] = name, ["createTime"] = created, ["clan"] = 1, ["race"] = race,
			["level"] = lv, ["exp"] = exp, ["lastExp"] = w.levels[lv - 1], ["nextExp"] = lv < w.levels.Length ? w.levels[lv] : w.levels[lv - 1],
			["gold"] = gold, ["gems"] = gems, ["curAP"] = curAP, ["maxAP"] = maxAP, ["curBP"] = curBP, ["maxBP"] = maxBP, ["aptime"] = aptime, ["bptime"] = bptime,
			["recoverAP"] = 1, ["recoverBP"] = 1, ["recoverAPSpeed"] = 180, ["recoverBPSpeed"] = 60,
			["maxCard"] = maxCard, ["curCard"] = cards.Count, ["curFriend"] = 0, ["maxFriend"] = 20, ["friendPoint"] = fp, ["points"] = points,
			["fte"] = race == 0 ? 0 : 1, ["rank"] = 0, ["deckRank"] = Rank(deck), ["deckATK"] = Sum(deck, "ATK"), ["deckHP"] = Sum(deck, "HP"),
			["star"] = deck.Select(Card).Where(c => c != null).Sum(c => (int)c["star"]), ["hero"] = (int?)Leader()?["id"] ?? 0, ["heroImg"] = (int?)Leader()?["id"] ?? 0,
			["totalCost"] = deck.Select(Card).Where(c => c != null).Sum(c => (int)c["cost"]), ["pvewin"] = pvewin, ["pvpwin"] = pvpwin, ["pvplose"] = pvplose,
			["arenaLock"] = arenaLock, ["arenaLocked"] = arenaLock == 0, ["longestStreak"] = (int?)arena?["longest"] ?? 0,
			["uniqueCards"] = cards.Select(c => (int)c["id"]).Distinct().Count(), ["maxSquad"] = lv >= 10 ? 3 : lv >= 5 ? 2 : 1,
			["dateJoined"] = DateTimeOffset.FromUnixTimeSeconds(created).ToString("yyyy-MM-dd"), ["lastLogin"] = DateTime.UtcNow.ToString("yyyy-MM-dd"),
			["countryCode"] = "US", ["leaderCard"] = Leader(), ["worldId"] = 1, ["newMail"] = inbox.Any(m => (int)m["status"] == 0) ? 1 : 0,
			["guildStatus"] = guild == null ? 0 : 1, ["lifeTimeSpent"] = 0, ["lastPurchase"] = "", ["facebookId"] = "", ["gamecenterId"] = "" };
	}

	public int Sum(int[] d, string k) => d.Select(Card).Where(c => c != null).Sum(c => (int)c[k]);
	public string Rank(int[] d) { int s = Sum(d, "HP") + 3 * Sum(d, "ATK"); return s > 6000 ? "a" : s > 4000 ? "b" : s > 2500 ? "c" : s > 1200 ? "d" : "e"; }

	public JObject DeckStore()
	{
		JObject Prof(int t) => new JObject { ["nProfile"] = nProfile[t], ["maxProfile"] = 6, ["profileStr"] = profile[t],
			["slotCost"] = new JArray(Enumerable.Range(0, 7).Select(i => new JObject { ["cost"] = new JArray(new JObject { ["type"] = 3, ["subType"] = "6", ["count"] = 50 * i, ["extra"] = "" }) })) };
		return new JObject { ["deck"] = new JArray(deck), ["arenaDeck"] = new JArray(arenaDeck), ["profileObj"] = Prof(0), ["arenaProfileObj"] = Prof(1) };
	}

	public JObject ItemStore() => new JObject { ["items"] = new JArray(w.data["items"].Select(i => new JObject {
		["id"] = i["id"], ["itemId"] = i["id"], ["itemName"] = "item.name." + i["id"], ["description"] = "item.desc." + i["id"], ["itemCount"] = Item((int)i["id"]),
		["baseGem"] = ((int)i["gem"]).ToString(), ["discount"] = 0, ["discountCountdown"] = 0, ["downCount"] = 0, ["enable"] = 1, ["points"] = 0 })) };

	public JObject Inventory() => new JObject { ["assets"] = new JArray(items.Where(kv => kv.Value > 0).Select(kv => World.Asset(1, kv.Key, kv.Value))),
		["slotDetail"] = new JArray(new JObject { ["slotNum"] = slots }) };

	public JObject GiftBox()
	{
		foreach (var g in gifts) g["leftTime"] = Math.Max(0, 604800 - (World.Now - (int)g["getTime"]));
		return new JObject { ["maxGift"] = 50, ["gifts"] = new JArray(gifts) };
	}

	public void SendState(Ctx c, params string[] stores)
	{
		foreach (var s in stores)
			c.Ev(s, s switch {
				"playerinfo" => Info(), "card" => new JArray(cards), "deck" => DeckStore(), "item" => ItemStore(),
				"inventory" => Inventory(), "giftbox" => GiftBox(), _ => null });
	}
}
