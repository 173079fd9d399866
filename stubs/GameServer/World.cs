// The game server stand-in: request dispatch, seed data, players kept in memory, and the data stores built from them.
using Newtonsoft.Json.Linq;

namespace GameServer;

public sealed class Ctx
{
	public Player p; public string id, host, baseUrl; public Dictionary<string, string> q;
	public JArray ev = new JArray();
	public string S(string k) => q.TryGetValue(k, out var v) ? v : null;
	public int I(string k, int d = 0) => int.TryParse(S(k), out var v) ? v : d;
	public void Ev(string id, JToken data) => ev.Add(new JObject { ["id"] = id, ["data"] = data ?? new JObject() });
	public void Fail(int code) => Ev("serverLogicError", new JObject { ["code"] = code, ["restart"] = false });
}

public sealed partial class World
{
	public readonly Dictionary<int, JObject> cardDefs = new Dictionary<int, JObject>();
	public readonly JObject data, seeds;
	public readonly int[] levels;
	readonly Dictionary<string, Player> byMobile = new Dictionary<string, Player>();
	public readonly Dictionary<string, Player> byUid = new Dictionary<string, Player>();
	readonly Dictionary<string, Action<Ctx>> H = new Dictionary<string, Action<Ctx>>();
	readonly Chat chat;
	public readonly Random rnd = new Random(1);
	int nextUid = 10001;
	public static int Now => (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();

	public World(Chat chat)
	{
		this.chat = chat;
		foreach (JObject c in Load("cards.json")["cards"]) cardDefs[(int)c["id"]] = c;
		data = (JObject)Load("world.json");
		seeds = (JObject)Load("players.json");
		levels = data["levels"].ToObject<int[]>();
		Session(); Accounts(); Cards(); Quests(); Battles(); Items(); Mail(); Guild();
	}

	static JToken Load(string f) => JToken.Parse(File.ReadAllText(Path.Combine(StandIn.DataDir, f)));

	public JObject Serve(string id, Dictionary<string, string> q, string host, string url)
	{
		lock (this) {
			var c = new Ctx { id = id, q = q, host = host };
			// a base url without its closing '/' glues the id to the last folder (e.g. ".../publicgetUrl")
			if (!H.ContainsKey(id)) id = H.Keys.Where(id.EndsWith).OrderByDescending(k => k.Length).FirstOrDefault() ?? id;
			c.id = id; c.baseUrl = url.Substring(0, url.Length - id.Length).TrimEnd('/') + "/";
			if (!H.TryGetValue(id, out var h))
				return new JObject { ["ts"] = Now, ["events"] = new JArray(), ["error"] = "unknown request " + id, ["retry"] = false };
			c.p = Find(q);
			c.p.Regen();
			if (Gate(c) is JObject stop) return new JObject { ["ts"] = Now, ["events"] = new JArray(stop) };
			try { h(c); } catch (Exception e) {
				Console.Error.WriteLine($"[GameServer] {id}: {e}");
				return new JObject { ["ts"] = Now, ["events"] = new JArray(), ["error"] = id + " failed: " + e.Message, ["retry"] = false };
			}
			// the server finishes every step a request carries (before the step's own events, as the offline replay does); a committed step is kept for fteStepData
			if (c.S("fteStep") != null && !c.ev.Any(e => (string)e["id"] == "serverLogicError")) {
				if (string.Equals(c.S("fteStepCommit"), "true", StringComparison.OrdinalIgnoreCase)) c.p.fteAt[c.I("fteId", 1)] = c.I("fteStep");
				c.ev.Insert(0, new JObject { ["id"] = "fteStepFinish", ["data"] = new JObject { ["fteId"] = c.I("fteId", 1), ["fteStep"] = c.I("fteStep") } });
			}
			return new JObject { ["ts"] = Now, ["events"] = c.ev };
		}
	}

	Player Find(Dictionary<string, string> q)
	{
		if (ByToken(q) is Player pt) return pt;
		q.TryGetValue("mobileId", out var m); q.TryGetValue("uid", out var uid);
		if (string.IsNullOrEmpty(m) && uid != null && byUid.TryGetValue(uid, out var pu)) return pu;
		if (string.IsNullOrEmpty(m)) m = "guest";
		if (!byMobile.TryGetValue(m, out var p)) {
			p = new Player(this, m, (nextUid++).ToString(), seeds["seed"]?[m] as JObject);
			byMobile[m] = p; byUid[p.uid] = p;
		}
		return p;
	}

	public Player Other(string uid) => uid != null && byUid.TryGetValue(uid, out var p) ? p : null;

	// ---- shared helpers ----
	public int LevelOf(int exp) { int l = 1; while (l < levels.Length && exp >= levels[l]) l++; return l; }
	public static double Grow(int level) => 1 + 0.1 * (level - 1);
	public static int Grown(int v, int level) => v * (9 + level) / 10;
	public static int GrowExp(int level, int star) => 10 * level * (star + 1);
	public static JObject Asset(int type, int sub, int count, JToken extra = null) =>
		new JObject { ["type"] = type, ["subType"] = sub, ["count"] = count, ["extra"] = extra };

	public JObject NewCard(int id, int lv = 1)
	{
		var d = CardDef(id);
		int baseId = (int?)d["baseId"] ?? id, star = (int)d["star"];
		var c = new JObject {
			["name"] = d["name"], ["baseId"] = baseId, ["gid"] = 0, ["id"] = id, ["level"] = lv, ["count"] = 1, ["maxLevel"] = d["maxLevel"],
			["HP"] = 0, ["ATK"] = 0, ["skillId"] = d["skill"], ["clan"] = d["clan"], ["gender"] = 1, ["cost"] = d["cost"], ["star"] = star,
			["timestamp"] = World.Now, ["gold"] = 0, ["exp"] = 0, ["EXP"] = 0, ["evolveLevel"] = (int?)d["evolveLevel"] ?? 0, ["imgID"] = id,
			["maxEvolveLevel"] = cardDefs.Values.Count(x => ((int?)x["baseId"] ?? (int)x["id"]) == baseId) - 1,
			["baseHP"] = d["HP"], ["baseATK"] = d["ATK"], ["resType"] = 1, ["specieType"] = "human", ["isGiant"] = 0 };
		return Player.Refresh(c);
	}

	// help topics by section (a section key and each topic's texts are string keys); buttonId 99 opens support, 100 UserVoice
	static JObject Help()
	{
		JObject T(int id, int b) => new JObject { ["label"] = "", ["button"] = "help.button." + b, ["title"] = "help.title." + b, ["content"] = "help.content." + b, ["buttonId"] = id };
		return new JObject { ["help.label.1"] = new JArray(T(1, 1), T(2, 2), T(3, 3)), ["help.label.2"] = new JArray(T(99, 99), T(100, 100)) };
	}

	public JObject CardDef(int id) => cardDefs.TryGetValue(id, out var d) ? d : null;

	public JObject Gds()
	{
		var card = new JObject(); var grow = new JObject(); var rare = new JObject(); var pl = new JObject();
		foreach (var d in cardDefs.Values) {
			int id = (int)d["id"];
			card[id.ToString()] = new JObject {
				["ID"] = id, ["baseId"] = (int?)d["baseId"] ?? id, ["evolveLevel"] = (int?)d["evolveLevel"] ?? 0, ["nextEvolve"] = (int?)d["next"] ?? 0,
				["Name"] = d["name"], ["Star"] = d["star"], ["BPCOST"] = d["cost"], ["Clan"] = d["clan"], ["GrowType"] = "Type1", ["Gender"] = 1,
				["SkillID"] = d["skill"], ["HP"] = d["HP"], ["ATK"] = d["ATK"], ["MaxLevel"] = d["maxLevel"], ["Description"] = "card.desc." + id,
				["imgID"] = id, ["OTAVersion"] = 0, ["resType"] = 1, ["specieType"] = "human", ["isGiant"] = 0 };
		}
		for (int l = 1; l <= 30; l++) {
			var g = new JObject { ["Level"] = l, ["exp"] = GrowExp(l, 1), ["sellPrice"] = 50 * l, ["Type1_grow"] = Grow(l).ToString("0.0#", System.Globalization.CultureInfo.InvariantCulture),
				["Type1_trans"] = "1", ["Type2_grow"] = Grow(l).ToString("0.0#", System.Globalization.CultureInfo.InvariantCulture), ["Type2_trans"] = "1",
				["fatherprice"] = 100 * l, ["motherprice"] = 50 * l, ["targetprice"] = 20 * l, ["feederprice"] = 10 * l };
			for (int s = 1; s <= 8; s++) { g["exp" + s] = GrowExp(l, s); g["feederprice" + s] = 10 * l * s; }
			grow[l.ToString()] = g;
		}
		for (int s = 1; s <= 8; s++) rare[s.ToString()] = new JObject { ["Star"] = s, ["BaseExp"] = 30 * s, ["BasePrice"] = 100 * s, ["BaseMergeCost"] = 50 * s, ["BaseEvolveCost"] = 300 * s };
		for (int l = 1; l < levels.Length; l++)
			pl[l.ToString()] = new JObject { ["level"] = l, ["exp"] = levels[l - 1], ["maxCard"] = 40 + 5 * l, ["maxSquad"] = l >= 10 ? 3 : l >= 5 ? 2 : 1, ["maxFriend"] = 20, ["maxTicket"] = 5 };
		var items = new JArray(data["items"].Select(i => new JObject { ["itemId"] = i["id"], ["stack"] = i["stack"], ["inventoryUse"] = (int)i["use"] == 1 }));
		return new JObject {
			["skill"] = data["skills"], ["skillEffect"] = data["skillEffects"], ["rare"] = rare, ["grow"] = grow, ["card"] = card,
			["evolveLevel"] = new JObject { ["0"] = new JObject { ["level"] = 0, ["BaseExp"] = 1, ["sellPrice"] = 1 }, ["1"] = new JObject { ["level"] = 1, ["BaseExp"] = 1.5, ["sellPrice"] = 1.5 } },
			["specialEnhance"] = new JObject(), ["help"] = Help(),
			["CrestStyle"] = new JArray(), ["CrestColor"] = new JArray(), ["CrestEmblem"] = new JArray(), ["CrestShape"] = new JArray(),
			["imgBoss"] = new JArray(), ["imgQuest"] = new JArray(), ["playerLevel"] = pl, ["ota"] = new JArray(), ["item"] = items };
	}
}
