// The game server stand-in: quest maps, levels, exploring (AP, exp, gold, drops, talks, npc/boss events), boss list, stat points.
using Newtonsoft.Json.Linq;

namespace GameServer;

public sealed partial class World
{
	IEnumerable<JObject> Maps => data["maps"].Cast<JObject>();
	JObject MapOf(string levelId) => Maps.FirstOrDefault(m => m["levels"].Any(l => (string)l["id"] == levelId));
	JObject Level(string id) => (JObject)Maps.SelectMany(m => m["levels"]).FirstOrDefault(l => (string)l["id"] == id);
	static int Prog(Player p, string id) => p.progress.TryGetValue(id, out var v) ? v : 0;
	int MapStep(Player p, JObject m) => (int)m["levels"].Average(l => Prog(p, (string)l["id"]));
	bool Locked(Player p, JObject m) { var all = Maps.ToList(); int i = all.IndexOf(m); return i > 0 && MapStep(p, all[i - 1]) < 100; }
	int[] MapCards(JObject m) => m["levels"].SelectMany(l => l["drop"] ?? new JArray()).Select(x => (int)x).Distinct().ToArray();
	int MapCardsHave(Player p, JObject m) => MapCards(m).Count(id => p.claimed.Contains("card:" + id));

	JObject MapList(Player p) => new JObject { ["maps"] = new JArray(Maps.Select(m => new JObject {
		["id"] = m["id"], ["x"] = m["x"], ["y"] = m["y"], ["locked"] = Locked(p, m), ["stepProgress"] = MapStep(p, m),
		["cardProgress"] = MapCards(m).Length == 0 ? 100 : 100 * MapCardsHave(p, m) / MapCards(m).Length, ["mapType"] = "city",
		["extraMapInfo"] = new JObject { ["cityIconName"] = "", ["eventIconName"] = "" } })) };

	JObject Area(Player p, JObject m)
	{
		int step = MapStep(p, m);
		return new JObject {
			["id"] = m["id"],
			["map"] = new JObject { ["id"] = m["id"], ["current_card"] = MapCardsHave(p, m).ToString(), ["total_card"] = MapCards(m).Length.ToString(), ["stepProgress"] = step.ToString() },
			["claimFullRewards"] = p.claimed.Contains("map:" + m["id"]) ? 1 : step >= 100 ? 2 : 0,
			["collectFullRewards"] = new JArray(m["reward"].Select(Show)),
			["areas"] = new JArray(m["levels"].Select(l => {
				var a = new JObject { ["id"] = l["id"], ["questType"] = l["boss"] != null ? "1" : "0", ["progress"] = Prog(p, (string)l["id"]), ["costAP"] = l["costAP"],
					["card"] = new JArray((l["drop"] ?? new JArray()).Select(x => Asset(2, (int)x, 1, NewCard((int)x)))), ["reward"] = new JArray() };
				if (l["boss"] != null) a["limit"] = Limit(p, (int)l["boss"]);
				return a;
			})) };
	}

	JObject Limit(Player p, int battleId)
	{
		var b = data["battles"][battleId.ToString()];
		return new JObject { ["bossId"] = b["bossId"], ["battleId"] = battleId, ["maxAttackCount"] = 5, ["attackCount"] = Prog(p, "attack:" + battleId),
			["attackCD"] = 0, ["lastAttackTime"] = Prog(p, "attackTime:" + battleId), ["reviveTimes"] = 0, ["cardId"] = b["bossId"] };
	}

	public JObject Show(JToken a) => Asset((int)a["type"], (int)a["subType"], (int)a["count"], (int)a["type"] == 2 ? NewCard((int)a["subType"]) : null);

	JObject Enter(Player p, JObject l)
	{
		var m = MapOf((string)l["id"]); var ls = m["levels"].ToList(); int i = ls.IndexOf(l);
		bool boss = l["boss"] != null;
		var e = new JObject { ["id"] = l["id"], ["progress"] = Prog(p, (string)l["id"]), ["canAdvance"] = !boss, ["questType"] = boss ? 1 : 0,
			["hasNext"] = i + 1 < ls.Count ? "true" : "false", ["nextId"] = i + 1 < ls.Count ? (string)ls[i + 1]["id"] : "", ["costAP"] = l["costAP"],
			["card"] = new JArray((l["drop"] ?? new JArray()).Select(x => Asset(2, (int)x, 1, NewCard((int)x)))),
			["QuestSoundName"] = "AMB/Quest/Forest", ["QuestMusicName"] = "MUS/Quest/Forest" };
		if (boss) e["limitedBoss"] = new JArray(Limit(p, (int)l["boss"]));
		if (m["res"] != null) e["res"] = m["res"];
		return e;
	}

	void Quests()
	{
		H["getBossList"] = c => c.Ev("bossList", BossList(c.p));
		H["areaUpdate"] = c => {
			var m = Maps.FirstOrDefault(x => (string)x["id"] == c.S("id"));
			if (m == null || Locked(c.p, m)) { c.Fail(4); return; }
			c.Ev("areaUpdate", Area(c.p, m));
		};
		H["questEnter"] = c => {
			var l = Level(c.S("id"));
			if (l == null || Locked(c.p, MapOf((string)l["id"]))) { c.Fail(4); return; }
			var ls = MapOf((string)l["id"])["levels"].ToList(); int i = ls.IndexOf(l);
			if (i > 0 && Prog(c.p, (string)ls[i - 1]["id"]) < 100) { c.Fail(4); return; }
			c.Ev("questEnter", Enter(c.p, l));
		};
		H["questMove"] = c => {
			var p = c.p; var l = Level(c.S("id"));
			if (l == null || l["boss"] != null) { c.Fail(4); return; }
			string id = (string)l["id"]; int cost = (int)l["costAP"];
			if (p.curAP < cost) { c.Fail(4); return; }
			if (p.curAP >= p.maxAP) p.aptime = Now;
			p.curAP -= cost;
			int before = p.level, prog = Prog(p, id);
			int step = (99 + (int)l["steps"]) / (int)l["steps"];
			prog = Math.Min(100, prog + step);
			p.progress[id] = prog;
			int xp = (int)l["exp"], gold = (int)l["gold"];
			p.exp += xp; p.gold += gold;
			var events = new JObject();
			var drops = l["drop"]?.Select(x => (int)x).ToArray();
			if (drops != null && drops.Length > 0 && prog >= 50 && p.claimed.Add((prog == 100 ? "drop100:" : "drop50:") + id)) {
				int cid = drops[(prog / 50 - 1) % drops.Length];
				var card = p.AddCard(cid); p.claimed.Add("card:" + cid);
				events["drop"] = new JObject { ["asset"] = new JArray(Asset(2, cid, 1, card)) };
			}
			if (l["talk"] != null && prog == Math.Min(100, step))
				events["talk"] = new JObject { ["stringId"] = l["talk"], ["talkerId"] = (int)Leader(p), ["reward"] = new JArray() };
			if (l["npc"] != null && prog >= 50 && !p.claimed.Contains("npc:" + id)) { p.claimed.Add("npc:" + id); events["npc"] = new JObject { ["battleId"] = l["npc"] }; }
			var m = MapOf(id); var ls = m["levels"].ToList(); int i = ls.IndexOf(l);
			p.SendState(c, "playerinfo", "card");
			LevelUp(c, before); // its playerinfo comes before questMove, whose gold the client counts up from the stored gold
			c.Ev("questMove", new JObject { ["id"] = id, ["progress"] = prog, ["exp"] = xp, ["gold"] = gold, ["events"] = events,
				["card"] = new JArray(drops?.Select(x => Asset(2, x, 1, NewCard(x))) ?? new JObject[0]),
				["hasNext"] = i + 1 < ls.Count ? "true" : "false", ["nextId"] = i + 1 < ls.Count ? (string)ls[i + 1]["id"] : "" });
			if (prog == 100) MapChanged(c);
		};
		H["claimFullReward"] = c => {
			var p = c.p; var m = Maps.FirstOrDefault(x => (string)x["id"] == c.S("id"));
			if (m == null || MapStep(p, m) < 100 || p.claimed.Contains("map:" + m["id"])) { c.Fail(4); return; }
			p.claimed.Add("map:" + m["id"]);
			var got = new JArray(m["reward"].Select(p.Give));
			p.SendState(c, "playerinfo", "card", "inventory", "item");
			c.Ev("claimFullReward", new JObject { ["claimFullRewards"] = 1, ["reward"] = got });
		};
		H["allocatePoints"] = c => {
			var p = c.p; int ap = c.I("AP"), bp = c.I("BP");
			if (ap < 0 || bp < 0 || ap + bp > p.points) { c.Fail(4); return; }
			p.points -= ap + bp; p.maxAP += ap; p.maxBP += bp; p.curAP += ap; p.curBP += bp;
			p.SendState(c, "playerinfo");
			c.Ev("allocatePoints", new JObject { ["AP"] = ap, ["BP"] = bp });
		};
	}

	void MapChanged(Ctx c) { c.Ev("mapList", MapList(c.p)); c.Ev("mapUpdate", MapList(c.p)); }

	static int Leader(Player p) => (int?)p.Leader()?["id"] ?? 0;

	// after exp was added: the levelUP event when the level passed nextExp
	public void LevelUp(Ctx c, int before)
	{
		var p = c.p; int now = p.level;
		if (now <= before) return;
		int n = now - before;
		p.points += 3 * n; p.curAP = p.maxAP; p.curBP = p.maxBP; p.aptime = p.bptime = Now;
		if (now >= 5) p.arenaLock = 1;
		var rewards = new JArray(p.Give(Asset(3, 6, 5 * n)), p.Give(Asset(1, 2, n)));
		p.SendState(c, "playerinfo", "inventory", "item");
		c.Ev("levelUP", new JObject { ["level"] = now, ["rewards"] = rewards, ["pointsChange"] = 3 * n, ["maxCardChange"] = 5 * n, ["APChange"] = 0, ["BPChange"] = 0 });
	}

	JObject BossList(Player p) => new JObject { ["bossList"] = new JArray(data["battles"].Cast<JProperty>()
		.Where(b => (bool?)b.Value["boss"] == true && BossHP(p, int.Parse(b.Name)) > 0 && p.created + (int)b.Value["dieAfter"] > Now).Select(b => {
		int id = int.Parse(b.Name), hp = BossHP(p, id), die = p.created + (int)b.Value["dieAfter"];
		return new JObject { ["bossId"] = b.Value["bossId"], ["battleId"] = id, ["downCount"] = (die - Now).ToString(), ["dieTime"] = die,
			["level"] = b.Value["level"], ["battles"] = Prog(p, "attack:" + id), ["HP"] = hp, ["cardId"] = b.Value["bossId"] };
	})) };
}
