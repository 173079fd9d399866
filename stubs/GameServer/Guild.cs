// The game server stand-in: guilds (lookup, create, join, members, leave, disband).
using Newtonsoft.Json.Linq;

namespace GameServer;

public sealed partial class World
{
	readonly List<JObject> guilds = new List<JObject>();
	const int GuildGold = 5000, GuildLevel = 5;

	JObject GuildOf(Player p) => guilds.FirstOrDefault(g => (string)g["id"] == p.guild);
	string MemberName(string uid) => Other(uid)?.name ?? (string)data["rivals"].FirstOrDefault(r => (string)r["uid"] == uid)?["name"] ?? uid;

	JObject GuildInfo(JObject g, Player p)
	{
		var mem = (JObject)g["members"];
		return new JObject { ["id"] = int.Parse((string)g["id"]), ["joinType"] = g["joinType"], ["mights"] = mem.Properties().Sum(m => Other(m.Name)?.Sum(Other(m.Name).deck, "ATK") ?? 500),
			["guildStatus"] = g["disband"] != null ? 2 : 1, ["name"] = g["name"], ["desc"] = g["desc"], ["announcement"] = g["desc"], ["leader"] = MemberName((string)g["leader"]),
			["rank"] = guilds.IndexOf(g) + 1, ["members"] = mem.Count, ["maxMember"] = 20, ["officers"] = mem.Properties().Count(m => (int)m.Value == 2), ["maxOfficer"] = 3, ["crest"] = 0,
			["memberType"] = (int?)mem[p.uid] ?? 0, ["guildEvents"] = g["events"], ["disbandLeftSecs"] = g["disband"] != null ? Math.Max(0, (int)g["disband"] - Now) : 0,
			["leaderAlias"] = g["leaderAlias"] ?? "", ["officerAlias"] = g["officerAlias"] ?? "", ["memberAlias"] = g["memberAlias"] ?? "", ["level"] = g["level"], ["curMights"] = 0, ["maxMights"] = 1000,
			["maxLevel"] = 10, ["giftLevel"] = 1, ["disbandExpireTime"] = 24 };
	}

	JObject GuildVO(Player p) { var g = GuildOf(p); return new JObject { ["status"] = g == null ? 0 : 1, ["needGold"] = GuildGold, ["needLevel"] = GuildLevel, ["guildInfo"] = g == null ? null : GuildInfo(g, p) }; }

	void Event(JObject g, int type, params string[] actors) =>
		((JArray)g["events"]).Add(new JObject { ["date"] = DateTime.UtcNow.ToString("yyyy-MM-dd"), ["events"] = new JArray(new JObject { ["actor"] = new JArray(actors), ["type"] = type, ["create"] = Now }) });

	void Guild()
	{
		foreach (var s in data["guilds"]) guilds.Add(new JObject { ["id"] = s["id"].ToString(), ["name"] = s["name"], ["desc"] = s["desc"], ["joinType"] = s["joinType"], ["level"] = s["level"],
			["leader"] = "900001", ["members"] = new JObject { ["900001"] = 1 }, ["events"] = new JArray() });
		H["getGuild"] = H["GuildService.getGuild"] = c => c.Ev(c.id, GuildVO(c.p));
		H["GuildService.lookupGuild"] = c => {
			var pre = c.S("prefix") ?? ""; int page = c.I("page"), count = Math.Max(1, c.I("count", 16));
			var found = guilds.Where(g => g["disband"] == null && ((string)g["name"]).StartsWith(pre, StringComparison.OrdinalIgnoreCase)).ToList();
			var items = found.Skip(page * count).Take(count).Select(g => { var i = GuildInfo(g, c.p); return new JObject { ["id"] = i["id"], ["name"] = i["name"], ["leader"] = i["leader"],
				["members"] = i["members"], ["maxMember"] = i["maxMember"], ["mights"] = i["mights"], ["joinType"] = i["joinType"], ["rank"] = i["rank"], ["level"] = i["level"], ["desc"] = i["desc"],
				["crestStyleId"] = 1, ["crestBaseColor"] = 1, ["crestPrimaryColor"] = 1, ["crestEmblem"] = 1 }; });
			var r = new JObject { ["guilds"] = new JArray(items), ["nextPage"] = (page + 1) * count < found.Count ? page + 1 : 0, ["prefix"] = pre, ["status"] = 1, ["guildInfo"] = GuildVO(c.p)["guildInfo"] };
			c.Ev(c.q.ContainsKey("searchType") && c.S("searchType") == "1" && c.p.guild == null ? "lookupGuild" : "GuildService.lookupGuild", r);
		};
		H["GuildService.createGuild"] = c => {
			var p = c.p; var name = (c.S("name") ?? "").Trim();
			if (p.guild != null || name.Length < 3 || name.Length > 16 || !name.All(ch => char.IsLetterOrDigit(ch) || ch == '_') || p.level < GuildLevel) { c.Fail(4); return; }
			if (guilds.Any(g => string.Equals((string)g["name"], name, StringComparison.OrdinalIgnoreCase))) { c.Fail(20001); return; }
			if (p.gold < GuildGold) { c.Fail(3); return; }
			p.gold -= GuildGold;
			var g = new JObject { ["id"] = (guilds.Count + 1).ToString(), ["name"] = name, ["desc"] = c.S("description") ?? "", ["joinType"] = 1, ["level"] = 1, ["leader"] = p.uid,
				["members"] = new JObject { [p.uid] = 1 }, ["events"] = new JArray() };
			guilds.Add(g); p.guild = (string)g["id"]; Event(g, 1, p.name);
			p.SendState(c, "playerinfo");
			c.Ev("createGuild", GuildVO(p));
		};
		H["GuildService.join"] = H["GuildService.request"] = c => {
			var p = c.p; var g = guilds.FirstOrDefault(x => (string)x["id"] == c.S("guildId"));
			if (g == null || p.guild != null || g["disband"] != null || ((JObject)g["members"]).Count >= 20) { c.Fail(4); return; }
			if (c.id == "GuildService.request" && (int)g["joinType"] == 2) { ((JObject)(g["requests"] ??= new JObject()))[p.uid] = Now; c.Ev(c.id, new JObject { ["status"] = 1 }); return; }
			if ((int)g["joinType"] != 1) { c.Fail(4); return; }
			((JObject)g["members"])[p.uid] = 3; p.guild = (string)g["id"]; Event(g, 2, p.name);
			p.SendState(c, "playerinfo");
			c.Ev("GuildService.join", GuildVO(p));
		};
		H["GuildService.getMembers"] = c => {
			var g = GuildOf(c.p);
			if (g == null) { c.Fail(4); return; }
			int page = c.I("page"), count = Math.Max(1, c.I("count", 8));
			var mem = ((JObject)g["members"]).Properties().ToList();
			c.Ev("GuildService.getMembers", new JObject { ["status"] = 1, ["guildInfo"] = GuildInfo(g, c.p), ["nextPage"] = (page + 1) * count < mem.Count ? page + 1 : 0,
				["allMembers"] = new JArray(mem.Skip(page * count).Take(count).Select(m => { var o = Other(m.Name); return new JObject { ["uid"] = int.Parse(m.Name), ["name"] = MemberName(m.Name),
					["memberType"] = m.Value, ["title"] = "", ["mights"] = o?.Sum(o.deck, "ATK") ?? 500, ["rank"] = 0, ["level"] = o?.level ?? 6, ["lastLogin"] = Now }; })) });
		};
		H["GuildService.leave"] = c => {
			var p = c.p; var g = GuildOf(p);
			if (g == null || (string)g["leader"] == p.uid) { c.Fail(4); return; }
			((JObject)g["members"]).Remove(p.uid); p.guild = null; Event(g, 3, p.name);
			p.SendState(c, "playerinfo");
			c.Ev("GuildService.leave", new JObject { ["status"] = 1 });
		};
		H["GuildService.disband"] = H["GuildService.undisband"] = c => {
			var p = c.p; var g = GuildOf(p);
			if (g == null || (string)g["leader"] != p.uid) { c.Fail(4); return; }
			if (c.id == "GuildService.disband") { g["disband"] = Now + 86400; Event(g, 11, p.name); } else { g.Remove("disband"); Event(g, 12, p.name); }
			c.Ev(c.id, GuildVO(p));
		};
		H["GuildService.saveOption"] = c => {
			var g = GuildOf(c.p);
			if (g == null || (string)g["leader"] != c.p.uid) { c.Fail(4); return; }
			foreach (var k in new[] { "leaderAlias", "officerAlias", "memberAlias" }) g[k] = c.S(k) ?? "";
			g["joinType"] = Math.Clamp(c.I("joinType", 1), 1, 3); Event(g, 7, c.p.name, g["joinType"].ToString());
			c.Ev("GuildService.saveOption", GuildVO(c.p));
		};
		H["GuildService.editDesc"] = c => {
			var g = GuildOf(c.p);
			if (g == null || (int)g["members"][c.p.uid] > 2) { c.Fail(4); return; }
			g["desc"] = c.S("desc") ?? ""; Event(g, 16, c.p.name);
			c.Ev("GuildService.editDesc", new JObject { ["status"] = 1 });
		};
		H["editCrest"] = c => c.Ev("editCrest", GuildVO(c.p));
	}
}
