// The game server stand-in: the chat socket (TCP frames: big-endian int32 type, int32 length, UTF-8 JSON), a relay.
using System.Net;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json.Linq;

namespace GameServer;

public sealed class Chat : IDisposable
{
	sealed class Client { public TcpClient tcp; public NetworkStream s; public JObject user; public string[] groups = new string[0]; public bool login; }
	readonly TcpListener listener;
	readonly List<Client> clients = new List<Client>();
	public int Port { get; }

	public Chat(int port)
	{
		listener = new TcpListener(IPAddress.Loopback, port);
		listener.Start();
		Port = ((IPEndPoint)listener.LocalEndpoint).Port;
		_ = Accept();
	}

	async Task Accept()
	{
		while (true) {
			TcpClient t;
			try { t = await listener.AcceptTcpClientAsync(); } catch { return; }
			var c = new Client { tcp = t, s = t.GetStream() };
			lock (clients) clients.Add(c);
			_ = Serve(c);
		}
	}

	async Task Serve(Client c)
	{
		try {
			var head = new byte[8];
			while (true) {
				await c.s.ReadExactlyAsync(head);
				int type = Int(head, 0), len = Int(head, 4);
				var body = new byte[len];
				await c.s.ReadExactlyAsync(body);
				On(c, type, JObject.Parse(Encoding.UTF8.GetString(body)));
			}
		} catch { }
		lock (clients) clients.Remove(c);
		c.tcp.Dispose();
	}

	void On(Client c, int type, JObject o)
	{
		var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		switch (type) {
		case 10: case 15:
			c.user = o["userInfo"] as JObject ?? new JObject();
			c.groups = ((string)o["groups"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries);
			c.login = true;
			Send(c, type == 10 ? 10 : 16, new JObject { ["msg"] = "", ["group"] = "", ["ts"] = now, ["userInfo"] = c.user });
			break;
		case 20: {
			if (!c.login) return;
			var g = (string)o["group"];
			var m = new JObject { ["msg"] = o["msg"], ["group"] = g, ["ts"] = now, ["userInfo"] = c.user };
			foreach (var x in Others(c)) if (x.groups.Contains(g)) Send(x, 20, m);
			break;
		}
		case 30: {
			if (!c.login) return;
			var m = new JObject { ["msg"] = o["msg"], ["group"] = "NULL", ["ts"] = now, ["userInfo"] = c.user };
			foreach (var x in Others(c)) if ((string)x.user["userId"] == (string)o["targetId"]) Send(x, 30, m);
			break;
		}
		}
	}

	List<Client> Others(Client c) { lock (clients) return clients.Where(x => x != c && x.login).ToList(); }

	static void Send(Client c, int type, JObject body)
	{
		var b = Encoding.UTF8.GetBytes(body.ToString(Newtonsoft.Json.Formatting.None));
		var f = new byte[8 + b.Length];
		Put(f, 0, type); Put(f, 4, b.Length); b.CopyTo(f, 8);
		lock (c) try { c.s.Write(f); } catch { }
	}

	static int Int(byte[] b, int i) => (b[i] << 24) | (b[i + 1] << 16) | (b[i + 2] << 8) | b[i + 3];
	static void Put(byte[] b, int i, int v) { b[i] = (byte)(v >> 24); b[i + 1] = (byte)(v >> 16); b[i + 2] = (byte)(v >> 8); b[i + 3] = (byte)v; }

	public void Dispose()
	{
		listener.Stop();
		lock (clients) foreach (var c in clients) c.tcp.Dispose();
	}
}
