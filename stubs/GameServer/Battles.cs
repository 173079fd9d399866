// The game server stand-in: versus info and battles (rounds computed from the two sides' squads), and the PvP arena.
using Newtonsoft.Json.Linq;

namespace GameServer;

public sealed partial class World
{
	JObject Battle(string id) => data["battles"][id ?? ""] as JObject;
	JObject BossCard(JObject b) { var c = NewCard((int)b["bossId"], (int)b["level"]); if ((string)b["type"] == "normal") { c["HP"] = 2 * (int)c["HP"]; } return c; }
	int BossHP(Player p, int id) => p.progress.TryGetValue("bosshp:" + id, out var hp) ? hp : (int)BossCard(Battle(id.ToString()))["HP"];

	static List<List<JObject>> SquadsOf(Player p, int[] deck) => Enumerable.Range(0, 3).Select(s => p.Squad(deck, s)).ToList();

	List<List<JObject>> RivalSquads(string uid, out string name, out string rank)
	{
		var o = Other(uid);
		if (o != null) { name = o.name; rank = o.Rank(o.arenaDeck); return SquadsOf(o, o.arenaDeck); }
		var r = data["rivals"].FirstOrDefault(x => (string)x["uid"] == uid);
		name = (string)r?["name"]; rank = "c";
		if (r == null) return null;
		return new List<List<JObject>> { r["cards"].Select(x => NewCard((int)x[0], (int)x[1])).ToList(), new List<JObject>(), new List<JObject>() };
	}

	static JObject SquadJson(List<List<JObject>> sq, int[] hp = null)
	{
		var o = new JObject();
		for (int i = 0; i < 3; i++) {
			var cards = i < sq.Count ? sq[i] : new List<JObject>();
			int max = cards.Sum(c => (int)c["HP"]);
			var cs = new JArray(cards.Select(c => { var x = (JObject)c.DeepClone(); x["cellCount"] = 1; return x; }));
			o["squad_" + (i + 1)] = new JObject { ["squadId"] = "squad_" + (i + 1), ["cards"] = cs, ["HP"] = hp?[i] ?? max, ["maxHP"] = max, ["ATK"] = cards.Sum(c => (int)c["ATK"]),
				["buff"] = new JObject(), ["buffList"] = new JArray() };
		}
		return o;
	}

	// the gds skill of a squad's first card and its percentage ("atk+10%" is 10)
	JObject Skill(JObject card) => card == null ? null : data["skills"][(string)card["skillId"] ?? ""] as JObject;
	static int Pct(JObject sk) => int.Parse(new string(((string)sk["effects"]).Where(char.IsDigit).ToArray()));
	static JObject Effect(string side, IEnumerable<int> squads, string type, int n, int effectId) =>
		new JObject { ["effectTeam"] = side, ["effectSquads"] = new JArray(squads.Select(i => "squad_" + (i + 1))), ["effectType"] = type, ["effectNum"] = n, ["effectId"] = effectId };

	// plays the fight: the first living squad of each side attacks the other's first living squad in turn. A squad casts the
	// skill of its first card once: ATK raises its ATK, Teambuff the ATK of every living squad of its side (by the caster's
	// ATK), HP heals it (when hurt). Answers the battle object and the rival's HP left.
	JObject Fight(List<List<JObject>> self, List<List<JObject>> rival, int[] rivalHP, out int[] left, out int winner)
	{
		var sides = new[] { self, rival };
		var js = new[] { SquadJson(self), SquadJson(rival, rivalHP) };
		int[][] Col(string k) => js.Select(j => Enumerable.Range(1, 3).Select(i => (int)j["squad_" + i][k]).ToArray()).ToArray();
		int[][] hp = Col("HP"), max = Col("maxHP"), atk = Col("ATK");
		var cast = new HashSet<(int, int)>();
		string[] team = { "self", "rival" };
		var rounds = new JArray();
		for (int turn = 0; rounds.Count < 60; turn ^= 1) {
			int a = Array.FindIndex(hp[turn], h => h > 0), d = Array.FindIndex(hp[turn ^ 1], h => h > 0);
			if (a < 0 || d < 0) break;
			string sa = "squad_" + (a + 1), sd = "squad_" + (d + 1);
			var skills = new JArray();
			var sk = Skill(a < sides[turn].Count ? sides[turn][a].FirstOrDefault() : null);
			string type = (string)sk?["skillType"];
			if (sk != null && !cast.Contains((turn, a)) && (type != "HP" || hp[turn][a] < max[turn][a])) {
				cast.Add((turn, a));
				JObject eff;
				if (type == "HP") { int n = Math.Min(max[turn][a] - hp[turn][a], max[turn][a] * Pct(sk) / 100); hp[turn][a] += n; eff = Effect(team[turn], new[] { a }, "HP", n, 3); }
				else {
					var on = type == "Teambuff" ? Enumerable.Range(0, 3).Where(i => hp[turn][i] > 0).ToArray() : new[] { a };
					int n = Math.Max(1, atk[turn][a] * Pct(sk) / 100);
					foreach (int i in on) atk[turn][i] += n;
					eff = Effect(team[turn], on, "addBuff", n, 2);
					eff["buff"] = new JObject { ["buffId"] = sk["skillId"], ["buffNum"] = n, ["buffType"] = "ATK", ["effectId"] = 2 };
				}
				skills.Add(new JObject { ["type"] = "skill", ["triggerTeam"] = team[turn], ["triggerSquad"] = sa, ["triggerSkillId"] = sk["skillId"], ["effects"] = new JArray(eff) });
			}
			int dmg = Math.Max(1, atk[turn][a]);
			hp[turn ^ 1][d] = Math.Max(0, hp[turn ^ 1][d] - dmg);
			skills.Add(new JObject { ["type"] = "normal", ["triggerTeam"] = team[turn], ["triggerSquad"] = sa, ["effects"] = new JArray(Effect(team[turn ^ 1], new[] { d }, "normalAttack", dmg, 1)) });
			rounds.Add(new JObject { ["attackTeam"] = team[turn], ["attackSquad"] = sa, ["defendTeam"] = team[turn ^ 1], ["defendSquad"] = sd, ["skills"] = skills });
		}
		winner = hp[1].All(h => h <= 0) ? 1 : 2;
		left = hp[1];
		return new JObject { ["winner"] = winner, ["selfSquads"] = js[0], ["rivalSquads"] = js[1], ["rounds"] = rounds };
	}

	JObject Hero(List<List<JObject>> sq, JObject leader, int? hp = null)
	{
		int max = sq.Sum(s => s.Sum(c => (int)c["HP"]));
		return new JObject { ["id"] = leader?["id"], ["HP"] = hp ?? max, ["maxHP"] = max };
	}

	void Battles()
	{
		H["getVSInfo"] = H["getVSInfoFTE"] = c => {
			var p = c.p; var self = SquadsOf(p, c.S("player") != null ? p.arenaDeck : p.deck);
			var r = new JObject { ["self"] = new JObject { ["deckRank"] = p.Rank(p.deck), ["name"] = p.name, ["hero"] = Hero(self, p.Leader()) } };
			string ev = c.id;
			if (c.S("player") != null) {
				var rs = RivalSquads(c.S("player"), out var name, out var rank);
				if (rs == null) { c.Fail(4); return; }
				r["player"] = new JObject { ["uid"] = c.S("player"), ["name"] = name, ["deckRank"] = rank, ["hero"] = Hero(rs, rs[0].FirstOrDefault()) };
				r["costLimit"] = 0;
			} else {
				var id = c.S("battleId") ?? "4"; var b = Battle(id);
				if (b == null) { c.Fail(4); return; }
				var boss = BossCard(b); var sq = new List<List<JObject>> { new List<JObject> { boss } };
				if ((string)b["type"] == "npc")
					r["npcBoss"] = new JObject { ["deckRank"] = "d", ["battleId"] = int.Parse(id), ["hero"] = Hero(sq, boss) };
				else {
					int die = p.created + (int?)b["dieAfter"] ?? 0;
					r["normalBoss"] = new JObject { ["bossId"] = b["bossId"], ["battleId"] = int.Parse(id), ["level"] = b["level"], ["downCountInt"] = b["dieAfter"] != null ? die - Now : -1,
						["downCount"] = b["dieAfter"] != null ? (die - Now).ToString() : "-1", ["hero"] = Hero(sq, boss, BossHP(p, int.Parse(id))) };
				}
				r["costLimit"] = b["bp"];
			}
			c.Ev(ev, r);
		};
		H["bossBattle"] = H["battle"] = H["FTEBattle"] = c => {
			var p = c.p; var id = c.S("battleId") ?? "4"; var b = Battle(id);
			if (b == null) { c.Fail(4); return; }
			int bid = int.Parse(id), cost = Math.Min((int)b["bp"], p.Sum(p.deck, "cost"));
			if (c.S("battleId") != null && p.curBP < cost) { c.Fail(4); return; }
			if (BossHP(p, bid) <= 0) { c.Fail(4); return; }
			if (c.S("battleId") != null) { if (p.curBP >= p.maxBP) p.bptime = Now; p.curBP -= cost; }
			var battle = Fight(SquadsOf(p, p.deck), new List<List<JObject>> { new List<JObject> { BossCard(b) } }, new[] { BossHP(p, bid), 0, 0 }, out var left, out var win);
			if ((bool?)b["boss"] == true) p.progress["bosshp:" + id] = left[0];
			p.progress["attack:" + id] = Prog(p, "attack:" + id) + 1; p.progress["attackTime:" + id] = Now;
			int before = p.level; var reward = new JArray(); int xp = 0, gold = 0, fpt = 0;
			if (win == 1) {
				p.pvewin++; xp = (int)b["exp"]; gold = (int)b["gold"]; fpt = (int)b["fp"];
				p.exp += xp; p.gold += gold; p.fp += fpt;
				foreach (var a in b["reward"]) reward.Add(p.Give(a));
				var lv = Maps.SelectMany(m => m["levels"]).FirstOrDefault(l => (int?)l["boss"] == bid);
				if (lv != null && Prog(p, (string)lv["id"]) < 100) { p.progress[(string)lv["id"]] = 100; MapChanged(c); }
			}
			p.SendState(c, "playerinfo", "card", "inventory", "item");
			c.Ev(c.id, new JObject { ["battle"] = battle, ["bossType"] = b["type"], ["bossSubType"] = (int?)b["subType"] ?? 1, ["reward"] = reward,
				["baseReward"] = new JArray(Asset(3, 3, xp), Asset(3, 4, gold), Asset(3, 5, fpt)) });
			LevelUp(c, before);
			if (win == 1) c.Ev("bossList", BossList(p));
		};
		H["selfBattle"] = c => {
			var p = c.p;
			var battle = Fight(SquadsOf(p, p.deck), SquadsOf(p, p.arenaDeck), null, out _, out var win);
			c.Ev("battle", new JObject { ["battle"] = battle, ["bossType"] = "npc", ["reward"] = new JArray(), ["baseReward"] = new JArray(Asset(3, 3, 0), Asset(3, 4, 0), Asset(3, 5, 0)) });
		};
		Arena();
	}
}
