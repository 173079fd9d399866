/*
 * Drives the in-game chat against a second client, a Peer that logs its own account in over HTTP
 * and opens a separate TCP connection to the chat port named in the login event. The Peer sends
 * and receives length-prefixed JSON frames, with a background thread collecting everything that
 * arrives. Each test starts a session at home through Home, then checks that world messages,
 * whispers and replies cross between the two ends, that sending is throttled and blank input is
 * dropped, and that a dropped socket reconnects. Field and Socket use reflection to reach the
 * game's private ChatSocket and its TcpClient.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

// the chat dialog over ChatSocket/KSocket and the server stand-in's chat relay
public class JobsChatTests
{
	// a second player on the same server: logs in over HTTP, then speaks the chat frames (int32 type, int32 length, JSON)
	sealed class Peer : IDisposable
	{
		readonly TcpClient tcp;
		/// <summary>
		/// Each received frame is stored as "type body"; the reader thread adds while tests read,
		/// so every access locks this list.
		/// </summary>
		readonly List<string> got = new List<string>();
		public readonly string uid;

		public Peer(GameSession game, string mobileId)
		{
			using (var h = new HttpClient(new HttpClientHandler { UseProxy = false })) {
				// The login reply is a JSON object whose events array holds an entry with id
				// "login"; the chat port and chat login message come from its data.
				var r = JObject.Parse(h.PostAsync(game.server.Url + "/public/login", new StringContent("gameVersion=1.0.0&mobileId=" + mobileId, Encoding.UTF8, "application/x-www-form-urlencoded")).Result.Content.ReadAsStringAsync().Result);
				var login = r["events"].First(e => (string)e["id"] == "login")["data"];
				uid = (string)login["uid"];
				tcp = new TcpClient("127.0.0.1", (int)login["chat"]["serverInfo"]["port"]);
				// The reader starts before the first Send so no reply to the chat login can be
				// missed; being a background thread, it does not keep the test process alive.
				new Thread(Read) { IsBackground = true }.Start();
				Send(10, (string)login["chat"]["msg"]);
			}
			// Gives the server time to accept the chat login before the test sends anything.
			Thread.Sleep(300);
		}

		void Read()
		{
			try {
				var s = tcp.GetStream(); var head = new byte[8];
				while (true) {
					s.ReadExactly(head);
					// Only header byte 3 is kept as the type, and bytes 4 to 7 are a big-endian
					// length; for example, bytes 0,0,1,44 give (1<<8)|44 = 300 body bytes.
					var body = new byte[(head[4] << 24) | (head[5] << 16) | (head[6] << 8) | head[7]];
					s.ReadExactly(body);
					lock (got) got.Add(head[3] + " " + Encoding.UTF8.GetString(body));
				}
			} catch { }
		}

		public void Send(int type, string json)
		{
			var b = Encoding.UTF8.GetBytes(json);
			// Builds the same 8-byte header the reader expects, with the type in the low byte and
			// the body length big-endian.
			var f = new byte[] { 0, 0, 0, (byte)type, (byte)(b.Length >> 24), (byte)(b.Length >> 16), (byte)(b.Length >> 8), (byte)b.Length }.Concat(b).ToArray();
			tcp.GetStream().Write(f, 0, f.Length);
			// Leaves time for the server to relay the frame before the caller checks either end.
			Thread.Sleep(200);
		}

		public void Say(string msg) { Send(20, new JObject { ["msg"] = msg, ["group"] = "W_1" }.ToString()); }
		/// <summary>
		/// Matches on the type prefix and on the compact serialized form "msg":"text", so it only
		/// finds messages whose text needs no JSON escaping.
		/// </summary>
		public bool Got(int type, string msg) { lock (got) return got.Any(g => g.StartsWith(type + " ") && g.Contains("\"msg\":\"" + msg + "\"")); }
		public int Count { get { lock (got) return got.Count; } }
		public void Dispose() { tcp.Dispose(); }
	}

	static GameSession Home(string mobileId = "veteran")
	{
		var game = new GameSession(mobileId);
		game.CloseLoginReward();
		return game;
	}

	/// <summary>
	/// GetField returns null for an unknown name, so a wrong name ends in a NullReferenceException
	/// here.
	/// </summary>
	static object Field(object o, string name) { return o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o); }

	static ChatSocket Socket(GameSession game)
	{
		return (ChatSocket)Field(ZENLANIX.Facade.Instance.stateManager.GetState("ChatDialoge"), "socket");
	}

	[Fact]
	public void TwoPlayersSeeEachOthersWorldMessagesAndATapOnASenderOpensTheirProfile()
	{
		using (var game = Home())
		using (var rich = new Peer(game, "rich")) {
			// The random suffix keeps these texts unique on a server that other tests also talk
			// to; b contains a, which is why the asserts match the quoted label.
			string a = "hi " + Guid.NewGuid().ToString("N").Substring(0, 6), b = "arena? " + a;
			rich.Say(a); rich.Say(b);
			game.Do("wait 1");
			var bar = game.Screens;
			Assert.Contains("Content (UILabel) \"" + a + "\"", bar);
			Assert.Contains("Content (UILabel) \"" + b + "\"", bar);

			game.Do("click ChatBtn", "wait 1", "type InputPanel hello " + a, "click SendBtn", "wait 1");
			Assert.True(rich.Got(20, "hello " + a));
			var list = game.Screens;
			Assert.Contains("ChatContent (UILabel) \"hello " + a + "\"", list);
			// n counts the PlayerIconClick entries in the dump before the label that is exactly a;
			// with three before it, Split yields four pieces and n is 3, the index passed to
			// click.
			int n = list.Substring(0, list.IndexOf("\"" + a + "\"")).Split("PlayerIconClick (").Length - 1;
			game.Do("click PlayerIconClick " + n, "wait 2");
			Assert.StartsWith("stack: playerInfo, chrome", game.States);
			Assert.Contains("PalyerInfo_Name (UILabel) \"Rich\"", game.Screens);
		}
	}

	[Fact]
	public void AMessageWithinASecondOfTheLastIsHeldBackAndABlankOneIsNeverSent()
	{
		using (var game = Home())
		using (var rich = new Peer(game, "rich")) {
			string tag = Guid.NewGuid().ToString("N").Substring(0, 6);
			// Both sends happen without a wait, so the second falls inside the one-second hold.
			game.Do("click ChatBtn", "wait 1", "type InputPanel first " + tag, "click SendBtn", "type InputPanel second " + tag, "click SendBtn", "wait 1");
			Assert.True(rich.Got(20, "first " + tag));
			Assert.False(rich.Got(20, "second " + tag));
			// The held text stays in the input field rather than being cleared.
			Assert.Contains("InputPanel (UIPanel) input=\"second " + tag + "\"", game.Screens);
			// After two seconds the hold has passed, and the same input goes out.
			game.Do("wait 2", "click SendBtn", "wait 1");
			Assert.True(rich.Got(20, "second " + tag));
			int heard = rich.Count;
			// "type InputPanel" with no text leaves the input empty, so the count taken just
			// before must not grow.
			game.Do("wait 2", "type InputPanel", "click SendBtn", "wait 1");
			Assert.Equal(heard, rich.Count);
		}
	}

	[Fact]
	public void WhispersReachOnlyTheirTarget()
	{
		using (var game = Home())
		using (var rich = new Peer(game, "rich"))
		using (var tired = new Peer(game, "tired")) {
			var socket = Socket(game);
			string uid = ZENLANIX.Facade.Instance.dataStoreManager.GetDataStore("login").GetValue<string>("uid");
			// A type 30 frame is a whisper addressed by targetId, here the game's own uid read
			// from the login data store.
			rich.Send(30, new JObject { ["msg"] = "psst", ["targetId"] = uid, ["targetName"] = "Veteran" }.ToString());
			game.Do("wait 1");
			var pack = socket.PopMsg(ChatSocket.WHISPER_GROUP);
			Assert.Equal("psst", pack.recvContent.msg);
			Assert.Equal("Rich", pack.recvContent.userInfo.userName);
			socket.SendMsgToUser("got it", rich.uid);
			game.Do("wait 1");
			Assert.True(rich.Got(30, "got it"));
			// The third peer must see neither the whisper nor the reply.
			Assert.False(tired.Got(30, "got it") || tired.Got(30, "psst"));
		}
	}

	[Fact]
	public void AfterTheSocketDropsTheChatReconnectsLogsInAgainAndReceives()
	{
		using (var game = Home())
		using (var rich = new Peer(game, "rich")) {
			((TcpClient)Field(Socket(game), "client")).Client.Shutdown(SocketShutdown.Both);
			game.Do("wait 1");
			Assert.Contains("ChatValueLabel (UILabel) \"Connecting to chat...\"", game.Screens);
			// Enough time for the chat to reconnect and send its login again, after which IsLogIn
			// is true and the input hint returns.
			game.Do("wait 31");
			Assert.True(Socket(game).IsLogIn);
			Assert.Contains("ChatValueLabel (UILabel) \"Say something (up to 140 characters)\"", game.Screens);
			rich.Say("welcome back");
			game.Do("wait 1");
			Assert.Contains("Content (UILabel) \"welcome back\"", game.Screens);
		}
	}
}
