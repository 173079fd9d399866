// The game server stand-in: the operator's switches (GET /gm/maintaince?remainTime=<s>, /gm/forceUpgrade?version=<v>,
// /gm/upgrade?version=<v> (a newer version exists: login offers it), /gm/restart)
// and the checks every request passes before its handler: maintenance, minimum game version, a forced restart, and a session
// replaced by a newer login of the same account.
using Newtonsoft.Json.Linq;

namespace GameServer;

public sealed partial class World
{
	int maintEnd, restarts;
	Version minVersion = new Version(0, 0), latest = new Version(0, 0);
	readonly Dictionary<Player, string> tokens = new Dictionary<Player, string>();
	readonly Dictionary<Player, int> seen = new Dictionary<Player, int>();

	public string Gm(string cmd, Dictionary<string, string> q)
	{
		lock (this) {
			q.TryGetValue("remainTime", out var r); q.TryGetValue("version", out var v);
			switch (cmd) {
			case "maintaince": maintEnd = Now + (int.TryParse(r, out var s) ? s : 60); return $"maintenance for {maintEnd - Now} s";
			case "forceUpgrade": minVersion = Version.TryParse(v, out var m) ? m : new Version(0, 0); return "minimum game version " + minVersion;
			case "upgrade": latest = Version.TryParse(v, out var l) ? l : new Version(0, 0); return "latest game version " + latest;
			case "restart": restarts++; return "restart " + restarts;
			}
			return null;
		}
	}

	// the event that answers instead of the handler, or null
	JObject Gate(Ctx c)
	{
		JObject E(string id, JObject d) => new JObject { ["id"] = id, ["data"] = d };
		if (c.id == "clientError" || c.id == "custom") return null;
		if (Now < maintEnd) return E("maintaince", new JObject { ["remainTime"] = maintEnd - Now });
		if (c.id != "getUrl" && Older(c, minVersion)) return E("forceUpgrade", new JObject());
		if (c.id == "getUrl" || c.id == "login") return null;
		if (seen.TryGetValue(c.p, out var n) && n != restarts) { seen[c.p] = restarts; return E("restart", new JObject()); }
		if (tokens.TryGetValue(c.p, out var t) && c.S("loginToken") is string lt && lt != t)
			return E("serverLogicError", new JObject { ["code"] = 6, ["restart"] = true });
		return null;
	}

	bool Older(Ctx c, Version v) => !Version.TryParse(c.S("gameVersion"), out var g) || g < v;

	string NewSession(Player p)
	{
		seen[p] = restarts;
		return tokens[p] = Guid.NewGuid().ToString("N");
	}
}
