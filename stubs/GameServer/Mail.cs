// The game server stand-in: mail between players (inbox, sent, attachments, blacklist, notifications).
using Newtonsoft.Json.Linq;

namespace GameServer;

public static class Mail
{
	public static JObject Make(int id, string from, string sender, string title, string content, JArray attach, int status) => new JObject {
		["mailId"] = id, ["senderId"] = from, ["senderName"] = sender, ["receiverName"] = "", ["title"] = title, ["content"] = content,
		["sendTime"] = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm"), ["leader"] = 0, ["status"] = status, ["month"] = DateTime.UtcNow.Month,
		["attachments"] = attach ?? new JArray(), ["select"] = false };
}

public sealed partial class World
{
	static List<int> Ids(string s) => (s ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(x => int.TryParse(x, out var v) ? v : -1).ToList();
	// a player by name: one who has logged in, or a seed player not yet met (made as on a first login)
	Player ByName(string name) => byUid.Values.FirstOrDefault(x => string.Equals(x.name, name, StringComparison.OrdinalIgnoreCase))
		?? (((JObject)seeds["seed"]).Properties().FirstOrDefault(s => string.Equals((string)s.Value["name"], name, StringComparison.OrdinalIgnoreCase)) is JProperty sp
			? Find(new Dictionary<string, string> { ["mobileId"] = sp.Name }) : null);
	static bool HasAttach(JObject m) => ((JArray)m["attachments"]).Count > 0;
	static JObject List(IEnumerable<JObject> mails) => new JObject { ["mails"] = new JArray(mails.OrderByDescending(m => (int)m["mailId"])) };

	// the mails above the id the client holds (updateSeed asks for them too, with mailMaxId and attachmentMaxId)
	static JObject Inbox(Player p, int maxId) => List(p.inbox.Where(m => !HasAttach(m) && (int)m["mailId"] > maxId).Select(m => { var x = (JObject)m.DeepClone(); m["status"] = 1; return x; }));
	static JObject Attachments(Player p, int maxId) => List(p.inbox.Where(m => HasAttach(m) && (int)m["mailId"] > maxId));

	void Mail()
	{
		H["getInbox"] = c => c.Ev("getInbox", Inbox(c.p, c.I("maxId")));
		H["getAttachmentList"] = c => c.Ev("getAttachmentList", Attachments(c.p, c.I("maxId")));
		H["getSentList"] = c => c.Ev("getSentList", List(c.p.sent));
		H["delMail"] = c => {
			var ids = Ids(c.S("mailIds"));
			int n = c.p.inbox.RemoveAll(m => ids.Contains((int)m["mailId"]) && !HasAttach(m));
			c.Ev("delMail", new JObject { ["mailIds"] = new JArray(ids), ["deleted"] = n });
		};
		H["LootAttachment"] = c => {
			var p = c.p; var m = p.inbox.FirstOrDefault(x => (int)x["mailId"] == c.I("mailId") && HasAttach(x));
			if (m == null) { c.Fail(4); return; }
			p.inbox.Remove(m);
			var got = new JArray(m["attachments"].Select(p.Give));
			p.SendState(c, "playerinfo", "card", "inventory", "item");
			c.Ev("LootAttachment", new JObject { ["mailId"] = m["mailId"], ["assets"] = got });
		};
		H["sendMail"] = c => {
			var p = c.p; var to = Other(c.S("to")) ?? ByName(c.S("to"));
			string title = c.S("title") ?? "", content = c.S("content") ?? "";
			if (to == null || to == p) { c.Fail(4); return; }
			if (content.Trim().Length == 0 || content.Length > 500) { c.Fail(4); return; }
			if (to.blacklist.Contains(p.uid)) { c.Fail(4); return; }
			var m = global::GameServer.Mail.Make(to.nextMail++, p.uid, p.name, title, content, null, 0);
			m["leader"] = (int?)p.Leader()?["id"] ?? 0; m["receiverName"] = to.name;
			to.inbox.Add(m);
			var s = (JObject)m.DeepClone(); s["mailId"] = p.sent.Select(x => (int)x["mailId"]).DefaultIfEmpty(0).Max() + 1; s["status"] = 1; p.sent.Add(s);
			c.Ev("sendMail", new JObject { ["mail"] = s });
		};
		H["getBlackList"] = c => c.Ev("getBlackList", new JObject { ["blackList"] = new JArray(c.p.blacklist.Select(u => {
			var o = Other(u); return new JObject { ["uid"] = int.Parse(u), ["name"] = o?.name ?? u, ["leader"] = ((int?)o?.Leader()?["id"] ?? 0).ToString(), ["timestamp"] = Now, ["select"] = false };
		})) });
		H["block"] = c => {
			// the inbox tab sends the selected mails' ids: their senders are blocked
			var ids = Ids(c.S("uids")).Select(i => (string)c.p.inbox.FirstOrDefault(m => (int)m["mailId"] == i)?["senderId"] ?? i.ToString()).Distinct().Where(u => Other(u) != null && u != c.p.uid).ToList();
			if (ids.Count == 0) { c.Fail(4); return; }
			foreach (var u in ids) if (!c.p.blacklist.Contains(u)) c.p.blacklist.Add(u);
			c.Ev("block", new JObject { ["uids"] = new JArray(ids) });
		};
		H["unblock"] = c => {
			var ids = Ids(c.S("uids")).Select(x => x.ToString()).ToList();
			c.p.blacklist.RemoveAll(ids.Contains);
			c.Ev("unblock", new JObject { ["uids"] = new JArray(ids) });
		};
		H["getNotification"] = c => {
			var ids = Ids(c.S("updateIds"));
			foreach (var m in c.p.notices.Where(m => ids.Contains((int)m["mailId"]))) m["status"] = 1;
			c.Ev("getNotification", List(c.p.notices));
		};
		H["delNotice"] = c => {
			var ids = Ids(c.S("noticeIds"));
			c.p.notices.RemoveAll(m => ids.Contains((int)m["mailId"]));
			c.Ev("delNotice", new JObject { ["noticeIds"] = new JArray(ids) });
		};
	}
}
