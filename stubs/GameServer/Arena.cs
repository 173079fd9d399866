// The game server stand-in: the PvP arena (lobby, room with rivals, arena battles, ladder, refresh).
using Newtonsoft.Json.Linq;

namespace GameServer;

public sealed partial class World
{
	static JObject ArenaOf(Player p) => p.arena ??= new JObject { ["points"] = 0, ["win"] = 0, ["fail"] = 0, ["streak"] = 0, ["longest"] = 0, ["timestamp"] = Now, ["status"] = new JObject() };
	static int WeekEnd => (int)(DateTimeOffset.UtcNow.Date.AddDays(7 - (int)DateTime.UtcNow.DayOfWeek) - DateTimeOffset.UnixEpoch).TotalSeconds;

	List<(string uid, string name, int points)> Ladder()
	{
		var l = byUid.Values.Where(x => x.arena != null).Select(x => (x.uid, x.name, (int)x.arena["points"]))
			.Concat(data["rivals"].Select(r => ((string)r["uid"], (string)r["name"], 20 * (int)r["level"])));
		return l.OrderByDescending(x => x.Item3).ToList();
	}

	JObject Small(Player p, JObject child)
	{
		var a = ArenaOf(p); var lad = Ladder();
		int rank = lad.FindIndex(x => x.uid == p.uid) + 1, pts = (int)a["points"], streak = (int)a["streak"];
		JObject Tier(int i, int pt, JToken content) => new JObject { ["index"] = i, ["points"] = pt, ["ratingName"] = "Tier " + (i + 1), ["highRank"] = i + 1, ["lowRank"] = i + 1,
			["content"] = new JArray(content.Select(Show)) };
		return new JObject {
			["bigArena"] = data["arena"]["bigArenaId"], ["childId"] = child["childId"], ["name"] = child["name"], ["arenaStatus"] = 1, ["playerCount"] = lad.Count,
			["downCount"] = WeekEnd - Now, ["startDownCount"] = 0, ["points"] = pts, ["rank"] = rank, ["win"] = a["win"], ["fail"] = a["fail"], ["streak"] = streak,
			["streakBonus"] = 5 * streak, ["chainEnd"] = Math.Max(0, ((int?)a["chainEnd"] ?? 0) - Now), ["canRefresh"] = 1, ["refreshGems"] = 5, ["refreshTime"] = 600, ["timestamp"] = a["timestamp"],
			["limit"] = new JArray(child["limit"].Select(l => new JObject { ["type"] = l["type"], ["min"] = l["min"], ["max"] = l["max"],
				["locked"] = (string)l["type"] == "Level" && (p.level < (int)l["min"] || p.level > (int)l["max"]) })),
			["rewards"] = new JObject {
				["might"] = new JArray(Tier(0, 50, new JArray(Asset(3, 6, 10))), Tier(1, 150, new JArray(Asset(2, 14004, 1)))),
				["rank"] = new JArray(Tier(0, 0, new JArray(Asset(2, 15001, 1))), Tier(1, 0, new JArray(Asset(3, 6, 50)))) } };
	}

	JObject Room(Player p, JObject child)
	{
		var st = (JObject)ArenaOf(p)["status"];
		var rivals = data["rivals"].Select(r => ((string)r["uid"], (string)r["name"], (string)r["leader"], (int)r["difficulty"]))
			.Concat(byUid.Values.Where(o => o != p && o.race != 0 && o.Card(o.arenaDeck[0]) != null).Take(2).Select(o => (o.uid, o.name, (string)o.Card(o.arenaDeck[0])["id"], 2)));
		return new JObject { ["smallArena"] = Small(p, child), ["rivals"] = new JArray(rivals.Select(r => new JObject { ["uid"] = r.Item1, ["name"] = r.Item2, ["leader"] = r.Item3,
			["difficulty"] = r.Item4, ["winPoint"] = 10 * r.Item4, ["costTicket"] = 1, ["status"] = (int?)st[r.Item1] ?? 0, ["dsName"] = "" })) };
	}

	JObject Child(Ctx c) => data["arena"]["children"].FirstOrDefault(x => (string)x["childId"] == (c.S("childArena") ?? "1")) as JObject;

	JObject RivalInfo(string uid)
	{
		var r = data["rivals"].FirstOrDefault(x => (string)x["uid"] == uid);
		if (r == null) return null;
		var cards = r["cards"].Select(x => NewCard((int)x[0], (int)x[1])).ToList();
		return new JObject { ["uid"] = uid, ["name"] = r["name"], ["level"] = r["level"], ["worldId"] = 1, ["pvewin"] = 10 * (int)r["level"], ["longestStreak"] = 3, ["uniqueCards"] = cards.Count,
			["deckRank"] = "c", ["clan"] = 1, ["curAP"] = 20, ["maxAP"] = 20, ["curBP"] = 10, ["maxBP"] = 10, ["exp"] = levels[(int)r["level"] - 1],
			["lastExp"] = levels[(int)r["level"] - 1], ["nextExp"] = levels[(int)r["level"]], ["leaderCard"] = cards[0] };
	}

	void Arena()
	{
		H["getBigArena"] = c => {
			if (c.p.arenaLock == 0) { c.Fail(4); return; }
			c.Ev("getBigArena", new JObject { ["bigArenaId"] = data["arena"]["bigArenaId"], ["children"] = new JArray(data["arena"]["children"].Select(x => Small(c.p, (JObject)x))) });
		};
		H["enterSmallArena"] = c => {
			var ch = Child(c);
			if (ch == null || c.p.arenaLock == 0) { c.Fail(4); return; }
			c.Ev("enterSmallArena", Room(c.p, ch));
		};
		H["refreshSmallArena"] = c => {
			var p = c.p; var ch = Child(c); var a = ArenaOf(p);
			if (ch == null || p.arenaLock == 0) { c.Fail(4); return; }
			if (Now - (int)a["timestamp"] < 600) { if (p.gems < 5) { c.Fail(2); return; } p.gems -= 5; }
			a["timestamp"] = Now; a["status"] = new JObject();
			p.SendState(c, "playerinfo");
			c.Ev("refreshSmallArena", Room(p, ch));
		};
		H["getArenaRankList"] = c => {
			var lad = Ladder(); ArenaOf(c.p);
			int Uid(string u) => int.TryParse(u, out var v) ? v : 0;
			var me = lad.FindIndex(x => x.uid == c.p.uid);
			c.Ev("getArenaRankList", new JObject { ["result"] = new JArray(lad.Take(20).Select((x, i) => new JObject { ["rank"] = i + 1, ["name"] = x.name, ["points"] = x.points, ["uid"] = Uid(x.uid) })),
				["self"] = new JObject { ["rank"] = me + 1, ["name"] = c.p.name, ["points"] = lad[me].points, ["uid"] = Uid(c.p.uid) } });
		};
		H["arenaBattle"] = c => {
			var p = c.p; var a = ArenaOf(p); var st = (JObject)a["status"]; string uid = c.S("player");
			var rs = RivalSquads(uid, out _, out _);
			if (rs == null || uid == p.uid || p.arenaLock == 0 || ((int?)st[uid] ?? 0) != 0) { c.Fail(4); return; }
			if (!p.Spend(3)) { c.Fail(2); return; }
			var battle = Fight(SquadsOf(p, p.arenaDeck), rs, null, out _, out var win);
			int basePt = win == 1 ? 10 * ((int?)data["rivals"].FirstOrDefault(x => (string)x["uid"] == uid)?["difficulty"] ?? 2) : 0;
			var self = battle["selfSquads"]; int hpLeft = 0, hpMax = 0;
			int dom = 0, bonus = 0;
			if (win == 1) {
				a["streak"] = (int)a["streak"] + 1; a["win"] = (int)a["win"] + 1; a["longest"] = Math.Max((int)a["longest"], (int)a["streak"]); p.pvpwin++;
				hpLeft = battle["rounds"].SelectMany(r => r["skills"]).SelectMany(k => k["effects"]).Where(e => (string)e["effectType"] == "normalAttack" && (string)e["effectTeam"] == "self").Sum(e => (int)e["effectNum"]);
				hpMax = Enumerable.Range(1, 3).Sum(i => (int)self["squad_" + i]["maxHP"]);
				dom = hpMax > 0 ? 5 * Math.Max(0, hpMax - hpLeft) / hpMax : 0; bonus = 5 * ((int)a["streak"] - 1);
			} else { a["streak"] = 0; a["fail"] = (int)a["fail"] + 1; p.pvplose++; }
			int total = basePt + dom + bonus;
			a["points"] = (int)a["points"] + total; st[uid] = win;
			p.SendState(c, "playerinfo", "inventory", "item");
			c.Ev("arenaBattle", new JObject { ["battle"] = battle, ["bossType"] = "pvp", ["reward"] = new JArray(), ["baseReward"] = new JArray(Asset(3, 3, 0), Asset(3, 4, 0), Asset(3, 5, 0)),
				["thirdResult"] = new JArray(new JObject { ["point"] = basePt }, new JObject { ["point"] = dom }, new JObject { ["point"] = bonus }, new JObject { ["point"] = total }) });
		};
	}
}
