// The game server stand-in: session requests (getUrl, login, updateSeed, BI logs, first-time experience, profile).
using Newtonsoft.Json.Linq;

namespace GameServer;

public sealed partial class World
{
	void Session()
	{
		H["getUrl"] = c => c.Ev("getUrl", new JObject { ["cdnUrl"] = c.host + "/cdn/", ["serverUrl"] = c.baseUrl, ["appUrl"] = c.host + "/app/" });
		H["login"] = c => {
			var p = c.p;
			p.SendState(c, "playerinfo");
			c.Ev("login", LoginStore(p));
			p.SendState(c, "item", "deck", "card");
			c.Ev("gds", Gds());
			if (Strings(c.S("lang")) is JObject str) c.Ev("string", str);
			c.Ev("globalinfo", GlobalInfo(p));
			c.Ev("gachaList", GachaList());
			c.Ev("mapList", MapList(p));
			c.Ev("bossList", BossList(p));
			p.SendState(c, "inventory", "giftbox");
			c.Ev("fteStepData", new JArray(Enumerable.Range(1, 5).Select(i => new JObject { ["fteId"] = i, ["fteStep"] = p.fteDone.Contains(i) ? 99999 : p.fteAt.GetValueOrDefault(i), ["fteStatus"] = p.fteDone.Contains(i) ? 1 : 0 })));
			c.Ev("loginTest", new JObject { ["world"] = "1", ["uid"] = p.uid, ["naid"] = "na" + p.uid, ["access_token"] = Token(p),
				["loginToken"] = NewSession(p), ["upgrade"] = Older(c, latest), ["cdnUrl"] = c.host + "/cdn/", ["playerCertificate"] = null });
		};
		H["updateSeed"] = c => {
			c.p.SendState(c, "playerinfo");
			c.Ev("getMsg", new JObject { ["msg"] = WbOffer(c.p) ? new JArray(Notices().Prepend(WbNotice())) : Notices() });
			LoginReward(c);
			c.Ev("getInbox", Inbox(c.p, c.I("mailMaxId"))); c.Ev("getAttachmentList", Attachments(c.p, c.I("attachmentMaxId")));
		};
		H["custom"] = c => Console.Error.WriteLine($"[GameServer] custom {c.S("type")} {string.Join(" ", c.q.Where(kv => kv.Key == "path" || kv.Key == "selection").Select(kv => kv.Key + "=" + kv.Value))}".TrimEnd());
		H["clientError"] = c => Console.Error.WriteLine($"[GameServer] clientError {c.S("type")}: {c.S("msg")}");
		H["fteStep"] = c => { };
		H["FTESetRace"] = c => { c.p.race = Math.Clamp(c.I("race", 1), 1, 4); c.p.SendState(c, "playerinfo"); c.Ev("FTESetRace", new JObject { ["race"] = c.p.race }); };
		H["completeFTE"] = c => {
			if (c.S("race") != null) c.p.race = Math.Clamp(c.I("race", 1), 1, 4);
			if (c.p.race == 0) c.p.race = 1;
			if (c.S("race") != null && c.I("fteId", 1) == 1 && !c.p.fteDone.Contains(1)) FteGrant(c.p);
			c.p.fteDone.Add(c.I("fteId", 1));
			c.p.SendState(c, "playerinfo", "deck", "card", "item", "inventory", "giftbox");
		};
		H["changeName"] = c => {
			var n = (c.S("name") ?? "").Trim();
			if (n.Length < 2 || n.Length > 16) { c.Fail(4); return; }
			if (!c.p.Spend(5)) { c.Fail(2); return; }
			c.p.name = n;
			c.p.SendState(c, "playerinfo", "inventory", "item");
			c.Ev("changeName", new JObject { ["name"] = n });
		};
		H["getOtherInfo"] = c => {
			var o = Other(c.S("other"));
			var info = o != null ? o.Info() : RivalInfo(c.S("other"));
			if (info == null) { c.Fail(4); return; }
			c.Ev("getOtherInfo", new JObject { ["info"] = info, ["guild"] = null, ["isOtherPlayer"] = true });
		};
	}

	// the system notices of world.json that are still running (each lasts its hours from the server's start)
	readonly int opened = Now;
	JArray Notices() => new JArray(data["notices"].Select(n => new JObject { ["id"] = n["id"], ["read"] = 0, ["title"] = n["title"], ["body"] = n["body"],
		["type"] = "1", ["link"] = "", ["important"] = n["important"], ["priorit"] = n["priorit"], ["targetType"] = n["targetType"],
		["targetDetail"] = n["targetDetail"], ["leftTime"] = opened + 3600 * (int)n["hours"] - Now }).Where(n => (int)n["leftTime"] > 0));

	// the daily login reward: the first updateSeed of a day gives the next day's reward of the 7-day row and pushes getLoginReward
	void LoginReward(Ctx c)
	{
		var p = c.p; int today = Now / 86400;
		if (p.lastReward == today || p.race == 0) return;
		p.loginDay = p.lastReward == today - 1 ? p.loginDay % 7 + 1 : 1; p.lastReward = today;
		JObject Day(int d) => new JObject { ["day"] = d, ["qny"] = 1, ["reward"] = new JArray(d == 7 ? Asset(2, 14004, 1, NewCard(14004)) : d % 2 == 1 ? Asset(3, 4, 500 * d) : Asset(3, 6, 5 * d)) };
		var gds = new JArray(Enumerable.Range(1, 7).Select(Day)); gds.Add(new JObject { ["day"] = 8, ["qny"] = 1, ["reward"] = new JArray(Asset(2, 15001, 1, NewCard(15001))) });
		var r = Day(p.loginDay)["reward"][0];
		p.AddGift((int)r["type"], (int)r["subType"], (int)r["count"]);
		p.SendState(c, "giftbox");
		c.Ev("getLoginReward", new JObject { ["loginReward"] = new JObject { ["gds"] = gds, ["todayGot"] = 1, ["today"] = Day(p.loginDay), ["tomorrow"] = Day(p.loginDay % 7 + 1), ["TimeInSecForVIP"] = -1 } });
	}

	// the text of another language: the client's own table (strings/en.txt) with that language's translations laid over it
	static JObject Strings(string lang)
	{
		var f = Path.Combine(StandIn.DataDir, "strings", (lang ?? "en") + ".json");
		if (lang == "en" || !File.Exists(f)) return null;
		var t = (JObject)Load("strings/en.txt");
		t.Merge(Load("strings/" + lang + ".json"));
		return t;
	}

	// the offline first-time experience ran on canned events; its end state (level 2, cards, the guide's card in the party) becomes the player's
	void FteGrant(Player p)
	{
		var f = data["fte"];
		p.exp += (int)f["exp"]; p.gold += (int)f["gold"]; p.gems += (int)f["gems"]; p.fp += (int)f["friendPoint"]; p.points += (int)f["points"];
		p.maxBP += (int)f["maxBP"]; p.curBP = p.maxBP;
		foreach (var id in f["cards"]) p.AddCard((int)id);
		p.cards.Remove(p.cards.FirstOrDefault(x => (int)x["id"] == (int)f["fodder"] && !p.InDeck((int)x["gid"])));
		p.AddCard((int)f["summon"][p.race.ToString()]);
		p.deck[1] = (int)p.cards.Where(x => !p.InDeck((int)x["gid"])).OrderByDescending(x => (int)x["star"]).First()["gid"]; // EditParty's CardList[0]
	}

	JObject LoginStore(Player p)
	{
		var msg = new JObject { ["token"] = Guid.NewGuid().ToString("N"), ["groups"] = "W_1", ["userInfo"] = new JObject {
			["userId"] = p.uid, ["userName"] = p.name, ["avatar"] = ((int?)p.Leader()?["id"] ?? 0).ToString() } };
		return new JObject { ["world"] = "1", ["uid"] = p.uid, ["chat"] = new JObject { ["msg"] = msg.ToString(Newtonsoft.Json.Formatting.None),
			["serverInfo"] = new JObject { ["host"] = "127.0.0.1", ["port"] = chat.Port } } };
	}

	JObject GlobalInfo(Player p) => new JObject {
		["beginoffer"] = p.offerEnd <= Now ? new JArray() : new JObject { ["endTime"] = p.offerEnd, ["reward"] = new JArray(World.Asset(3, 1, 10), World.Asset(3, 2, 5), World.Asset(1, 3, 2),
			World.Asset(2, 14004, 1, p.NewCard(14004)), World.Asset(3, 6, 50)) },
		["facebookId"] = OpenId(p, "facebook"), ["lifeTimeSpent"] = 0, ["dateJoined"] = DateTimeOffset.FromUnixTimeSeconds(p.created).ToString("yyyy-MM-dd"), ["lastPurchase"] = "",
		["lastLogin"] = DateTime.UtcNow.ToString("yyyy-MM-dd"), ["countryCode"] = "US", ["wbStatus"] = WbOffer(p) ? 1 : 0, ["wbReward"] = new JArray(World.Asset(3, 6, 20)) };

	JObject GachaList()
	{
		var g = new JArray(data["gachas"].Select(x => { var o = (JObject)x.DeepClone(); o.Remove("pool"); return o; }));
		return new JObject { ["gacha"] = g, ["banner"] = new JArray(new JObject { ["card"] = NewCard(15001) }) };
	}
}
