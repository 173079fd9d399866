// The game server stand-in: the accounts beside the device account. A naid + access_token pair issued by a login finds its
// player again (so a bound account is played after the restart); Privetor ID (email + password), open ids (Facebook,
// Google Play, Game Center) linked to a player, and the partner (WB) SOAP account service, reached by the game through its
// http_proxy (see Tunnel).
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace GameServer;

public sealed partial class World
{
	readonly Dictionary<string, Player> byToken = new Dictionary<string, Player>();
	readonly Dictionary<string, (string pw, Player p)> privetor = new Dictionary<string, (string, Player)>(StringComparer.OrdinalIgnoreCase);
	readonly Dictionary<string, Player> openIds = new Dictionary<string, Player>();
	readonly Dictionary<string, string> wbAccounts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
	static bool IsEmail(string s) => s != null && Regex.IsMatch(s, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");

	string Token(Player p) { var t = Guid.NewGuid().ToString("N"); byToken[t] = p; return t; }

	Player ByToken(Dictionary<string, string> q) => q.TryGetValue("access_token", out var t) && t != null && byToken.TryGetValue(t, out var p)
		&& q.TryGetValue("naid", out var n) && n == "na" + p.uid ? p : null;

	string OpenId(Player p, string type) => openIds.FirstOrDefault(kv => kv.Value == p && kv.Key.StartsWith(type + ":")).Key?.Substring(type.Length + 1) ?? "";

	JObject Bound(Player p) => new JObject { ["access_token"] = Token(p), ["naid"] = "na" + p.uid };

	void Accounts()
	{
		H["loginPrivetor"] = c => {
			if (!privetor.TryGetValue(c.S("email") ?? "", out var a) || a.pw != c.S("password")) { c.Fail(30002); return; }
			c.Ev("loginPrivetor", Bound(a.p));
		};
		H["signupPrivetor"] = c => {
			var email = (c.S("email") ?? "").Trim();
			if (!IsEmail(email)) { c.Fail(30003); return; }
			if ((c.S("password") ?? "").Length < 7) { c.Fail(4); return; }
			if (privetor.ContainsKey(email)) { c.Fail(30001); return; }
			privetor[email] = (c.S("password"), c.p);
			c.Ev("signupPrivetor", Bound(c.p));
		};
		// an open id linked to a player answers that player's account; an unknown one answers none (the client then signs it up)
		H["getOpenIdInfo"] = c => {
			string type = c.S("type"), id = c.S("openid");
			openIds.TryGetValue(type + ":" + id, out var o);
			c.Ev("getOpenIdInfo", new JObject { ["player_openid"] = o == null ? null : id, ["naid"] = o == null ? null : "na" + o.uid,
				["access_token"] = o == null || o == c.p ? null : Token(o), ["openid"] = id, ["type"] = type });
			if (type != "facebook") c.Ev("getGameCenterInfo", GameCenterInfo(c.p));
		};
		H["signupOpenId"] = c => {
			string key = c.S("type") + ":" + c.S("openid");
			if (string.IsNullOrEmpty(c.S("openid")) || openIds.ContainsKey(key) || OpenId(c.p, c.S("type")) != "") { c.Fail(4); return; }
			openIds[key] = c.p;
			c.Ev("signupOpenId", new JObject { ["openid"] = c.S("openid"), ["type"] = c.S("type"), ["naid"] = "na" + c.p.uid });
			c.Ev("globalinfo", GlobalInfo(c.p));
		};
		H["getGameCenterInfo"] = c => c.Ev("getGameCenterInfo", GameCenterInfo(c.p));
	}

	// achievements in percent done and leaderboard scores, for the client to upload to Google Play
	JObject GameCenterInfo(Player p) => new JObject {
		["achievments"] = new JObject(data["achievements"].Select(a => new JProperty(((int)a["ID"]).ToString(), 100 * Step(p, a) / (int)a["total"]))),
		["leaderboard"] = new JObject { ["level"] = p.level, ["pvewin"] = p.pvewin } };

	// the partner (WB) reward is offered, by a notice, to the players the seed data marks, until they claim it
	bool WbOffer(Player p) => (int?)seeds["seed"]?[p.mobileId]?["wb"] == 1 && !p.claimed.Contains("wb");

	JObject WbNotice()
	{
		var n = (JObject)data["wbNotice"];
		return new JObject { ["id"] = n["id"], ["read"] = 0, ["title"] = n["title"], ["body"] = n["body"], ["type"] = "1", ["link"] = "", ["important"] = n["important"],
			["priorit"] = n["priorit"], ["targetType"] = n["targetType"], ["targetDetail"] = n["targetDetail"], ["leftTime"] = opened + 3600 * (int)n["hours"] - Now };
	}

	// the partner account service (SOAP 1.1): CreateAccount, AuthenticateWbid (answers a ticket), SetOptIn
	public string Soap(string path, string body)
	{
		lock (this) {
			string V(string tag) { var m = Regex.Match(body, "<(?:\\w+:)?" + tag + ">([^<]*)</"); return m.Success ? System.Net.WebUtility.HtmlDecode(m.Groups[1].Value) : null; }
			string Env(string inner) => "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>" + inner + "</soap:Body></soap:Envelope>";
			string Fault(string why) => Env("<soap:Fault><faultcode>soap:Client</faultcode><faultstring>" + why + "</faultstring></soap:Fault>");
			string service = Regex.Match(body, "<soap:Body>\\s*<(?:\\w+:)?(\\w+)").Groups[1].Value;
			Console.Error.WriteLine($"[GameServer] SOAP {path} {service} {V("WbEmail") ?? V("wbEmail") ?? V("consoleId")}");
			switch (service) {
			case "CreateAccount":
				string email = V("WbEmail"), pw = V("Password") ?? "";
				if (!IsEmail(email) || pw.Length < 6) return Fault("Invalid account info");
				if (wbAccounts.ContainsKey(email)) return Fault("Account exists");
				wbAccounts[email] = pw;
				return Env("<CreateAccountResponse xmlns=\"http://ams.example/SE/AMS\"><CreateAccountResult>" + email + "</CreateAccountResult></CreateAccountResponse>");
			case "AuthenticateWbid":
				if (!wbAccounts.TryGetValue(V("wbEmail") ?? "", out var p) || p != V("password")) return Fault("Authentication failed");
				return Env("<AuthenticateWbidResponse xmlns=\"http://ams.example/SE/AMS\"><AuthenticateWbidResult>" + Guid.NewGuid().ToString("N") + "</AuthenticateWbidResult></AuthenticateWbidResponse>");
			case "SetOptIn":
				return Env("<SetOptInResponse xmlns=\"http://ams.example/SE\"/>");
			}
			return Fault("Unknown service");
		}
	}
}
