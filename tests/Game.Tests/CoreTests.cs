/*
 * Tests the game's core services: the state manager's stack (goto, push, pop, hiding, static
 * states), how net events reach states, data-store paths with subscriber notification, and the
 * HTTP endpoint's handling of server replies. Each test begins with NewFacade, which resets
 * EngineLoop, clears the shared log and builds the Facade with a new emitter, two named stores and
 * a state manager holding the given states. Probe states write every lifecycle call into the
 * static log, so call order can be asserted as one list.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using FC.DS;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using ZENLANIX;
using ZENLANIX.DS;
using ZENLANIX.Net;
using ZENLANIX.State;

namespace Game.Tests
{
	public class CoreTests
	{
		/// <summary>
		/// Shared by every Probe and cleared by NewFacade; xUnit runs one class's tests one at a
		/// time, so no two tests write to it at once.
		/// </summary>
		static readonly List<string> log = new List<string>();

		/// <summary>
		/// A state whose id and flags come from the constructor; each callback appends "id.event"
		/// to the log, and OnNetEvent claims an event only when it is named "for-" plus its own id.
		/// </summary>
		class Probe : GameState
		{
			readonly string id_;
			readonly bool static_, hide_;
			public Probe(string id, bool isStatic = false, bool hidePrevious = true) { id_ = id; static_ = isStatic; hide_ = hidePrevious; }
			public override string id { get { return id_; } }
			public override bool IsStatic { get { return static_; } }
			public override bool HidePrevious { get { return hide_; } }
			protected override void OnEnter(object data) { log.Add(id + ".enter"); }
			protected override void OnLeave() { log.Add(id + ".leave"); }
			protected override void OnPaused() { log.Add(id + ".pause"); }
			protected override void OnContinued(string prevID) { log.Add(id + ".continue:" + prevID); }
			public override bool OnNetEvent(string ev, JToken data) { log.Add(id + ".net:" + ev); return ev == "for-" + id; }
		}

		/// <summary>
		/// Stores, as a string, the value at the subscriber's path in the notifying store each time
		/// it is told of a change.
		/// </summary>
		class Watcher : DataSubscriber
		{
			public readonly List<string> seen = new List<string>();
			public override void OnDataChanged(DataStore ds) { seen.Add(System.Convert.ToString(ds.GetValue(dataPath_))); }
		}

		/// <summary>
		/// Starts with two elements, so "list[1]" already exists when the class-backed store writes
		/// to it.
		/// </summary>
		class Bag { public List<int> list = new List<int> { 1, 2 }; }

		/// <summary>
		/// Replacing the emitter drops handlers that earlier tests hooked onto the singleton
		/// Facade; the stores are listed in the config before Initialize, and states are registered
		/// only after it.
		/// </summary>
		static Facade NewFacade(params GameState[] states)
		{
			EngineLoop.Reset();
			log.Clear();
			Facade f = Facade.Instance;
			f.emitter = new EventEmitter();
			var config = new FacadeConfig();
			config.dsConfig.stores.Add(new DataStoreConfig.StoreInfo { id = "playerinfo" });
			config.dsConfig.stores.Add(new DataStoreConfig.StoreInfo { id = "playerInfoUpdate" });
			f.dataStoreManager = new DataStoreManager();
			f.dataStoreManager.Initialize(f, config);
			f.stateManager = new GameStateManager();
			f.stateManager.Initialize(f, config);
			foreach (var s in states) f.stateManager.Register(s);
			return f;
		}

		[Fact]
		public void StateStackGoesPushesHidesPopsAndRefusesStaticStates()
		{
			Probe a = new Probe("a"), b = new Probe("b", hidePrevious: false), c = new Probe("c"), s = new Probe("s", isStatic: true);
			Facade f = NewFacade(a, b, c, s);
			var active = new List<string>();
			f.stateManager.emitter.On<string>(GameStateManager.EventStateActive, active.Add);
			GameStateManager m = f.stateManager;

			m.GotoState("a");
			m.PushState("b");
			// b was made with hidePrevious false, so a stays shown beneath it.
			Assert.True(a.isShow);
			m.PushState("c");
			Assert.False(a.isShow);
			Assert.False(b.isShow);
			m.PopState();
			// Popping c leaves it, then every state it had covered continues and is told c was on
			// top.
			Assert.Equal(new[] { "a.enter", "a.pause", "b.enter", "b.pause", "c.enter", "c.leave", "a.continue:c", "b.continue:c" }, log);
			Assert.True(a.isShow && b.isShow);
			// The active event reports the new top after each change: a, b, c, then b again after
			// the pop.
			Assert.Equal(new[] { "a", "b", "c", "b" }, active);

			log.Clear();
			// s is static, so GotoState and PushState both refuse it: nothing is logged and b
			// stays on top.
			m.GotoState("s");
			m.PushState("s");
			Assert.Empty(log);
			Assert.Equal("b", m.GetTopStateName());
			// Activating the same static state a second time leaves it and enters it again, giving
			// enter, leave, enter.
			GameState.ActiveState("s", null);
			GameState.ActiveState("s", null);
			Assert.Equal(new[] { "s.enter", "s.leave", "s.enter" }, log);

			log.Clear();
			// With the third argument true the whole stack is left from the top down (b, then a)
			// before c enters.
			m.GotoState("c", null, true);
			Assert.Equal(new[] { "b.leave", "a.leave", "c.enter" }, log);
			Assert.Equal("c", m.GetTopStateName());
		}

		[Fact]
		public void NetEventGoesToStackedStatesTopFirstThenToTheOthersUntilOneTakesIt()
		{
			// The stack ends up as c with a on top, while b and d are registered but not stacked.
			Facade f = NewFacade(new Probe("a"), new Probe("b"), new Probe("c"), new Probe("d"));
			f.stateManager.GotoState("c");
			f.stateManager.PushState("a");
			log.Clear();
			// Builds a reply head whose id is the event name, with no data.
			System.Action<string> send = ev => f.emitter.Emit<ResponseHead, JToken>("OnNetEvent", new ResponseHead(new JObject { { "id", ev } }), null);

			send("x");
			// No state claims "x", so the top state hears it first, then the rest of the stack,
			// then the unstacked states in the order they were registered.
			Assert.Equal(new[] { "a.net:x", "c.net:x", "b.net:x", "d.net:x" }, log);
			log.Clear();
			send("for-c");
			// Delivery stops at c because it returns true, so b and d never hear it.
			Assert.Equal(new[] { "a.net:for-c", "c.net:for-c" }, log);
			log.Clear();
			send("for-b");
			Assert.Equal(new[] { "a.net:for-b", "c.net:for-b", "b.net:for-b" }, log);
		}

		[Fact]
		public void StorePathsReadAndWriteAndNotifyTheBoundSubscriber()
		{
			Facade f = NewFacade();
			var ds = new DataStoreJson("shop", JObject.Parse("{\"items\":[{\"itemCount\":1},{\"itemCount\":2},{\"itemCount\":3}]}"));
			f.dataStoreManager.Register(ds);
			Watcher w = new GameObject("w").AddComponent<Watcher>();
			w.dataStoreID = "shop";
			w.dataPath = "items[2].itemCount";
			w.Sync();
			// Sync reads items[2].itemCount once, so the first value seen is 3.
			Assert.Equal(new[] { "3" }, w.seen);

			ds.SetValue("items[2].itemCount", 7);
			Assert.Equal(7, ds.GetValue<int>("items[2].itemCount"));
			Assert.Equal(new[] { "3", "7" }, w.seen);
			// "owner" is not in the JSON, yet reading it back is expected to give the new value.
			f.dataStoreManager.SetValue("shop", "owner.name", "kim");
			Assert.Equal("kim", f.dataStoreManager.GetValue("shop", "owner.name").ToString());

			w.gameObject.SetActive(false);
			ds.SetValue("items[2].itemCount", 9);
			// An inactive subscriber gets no notification, so the count stays at three.
			Assert.Equal(3, w.seen.Count);
			w.gameObject.SetActive(true);
			// Activating it again delivers the current value, 9.
			Assert.Equal("9", w.seen[3]);

			var bag = new DataStoreClass<Bag>("bag", new Bag());
			// The string "6" is expected to read back as the int 6 from the class-backed store.
			bag.SetValue("list[1]", "6");
			Assert.Equal(6, bag.GetValue<int>("list[1]"));
		}

		[Fact]
		public void EndPointDecodesEventsErrorRetryAndTsOfTheReplies()
		{
			// Binding to port 0 gets a free port from the OS; the listener is stopped so
			// HttpListener can use that port.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			var server = new HttpListener();
			server.Prefixes.Add("http://127.0.0.1:" + port + "/");
			server.Start();
			var bodies = new List<string>();
			var thread = new Thread(() =>
			{
				try
				{
					while (server.IsListening)
					{
						HttpListenerContext ctx = server.GetContext();
						string body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
						string url = ctx.Request.Url.PathAndQuery;
						lock (bodies) bodies.Add(url + " " + body);
						// doGacha first answers busy with retry, then sends an event once retry=1
						// is in the URL; sellCard refuses with no retry; all other paths, here
						// login, get three events.
						string reply =
							url.Contains("doGacha") && !url.Contains("retry=1") ? "{\"error\":\"busy\",\"retry\":true}" :
							url.Contains("doGacha") ? "{\"ts\":1700000100,\"events\":[{\"id\":\"doGacha\",\"data\":{\"card\":7}}]}" :
							url.Contains("sellCard") ? "{\"error\":\"refused\",\"retry\":false}" :
							"{\"ts\":1700000000,\"events\":[{\"id\":\"playerinfo\",\"version\":3,\"data\":{\"gold\":5,\"gems\":1}},"
							+ "{\"id\":\"playerInfoUpdate\",\"data\":{\"gold\":8}},{\"id\":\"loginTest\",\"data\":{\"ok\":1}}]}";
						byte[] b = System.Text.Encoding.UTF8.GetBytes(reply);
						ctx.Response.OutputStream.Write(b, 0, b.Length);
						ctx.Response.Close();
					}
				}
				catch (HttpListenerException) { }
			});
			thread.IsBackground = true;
			thread.Start();
			try
			{
				// a new process: no server time yet
				typeof(ZENLANIX.Time).GetField("valid_", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
				Facade f = NewFacade();
				var config = new NetEventsConfig();
				config.events.Add(new NetEventsConfig.NetEvent { id = "doGacha", path = "doGacha", numRetries = 2 });
				NetEventsFactory.Initialize(config);
				f.apiEndPoint = new WWWEndPoint("http://127.0.0.1:" + port + "/cardserver/public/", new EndPointOptions());
				// Endpoint data goes on every request, yet login's own mobileId is the only one in
				// its body, and the space is sent as %20.
				f.apiEndPoint.AddData("mobileId", "m 1");
				var seen = new List<string>();
				var errors = new List<string>();
				var done = new List<string>();
				// Reading gold inside the handler shows store updates applied in event order: 5
				// from playerinfo, then 8.
				f.emitter.On<ResponseHead, JToken>("OnNetEvent", (h, d) => seen.Add(h.id + ":" + f.dataStoreManager.GetValue("playerinfo", "gold")));
				f.emitter.On<Response>("net_error", r => errors.Add(r.request.url + " " + r.error));

				Request login = f.GetRequest("login");
				login.AddData("mobileId", "m2");
				f.SendRequest(login, r => done.Add("login"));
				Request gacha = f.GetRequest("doGacha");
				gacha.AddData("gachaId", 3);
				f.SendRequest(gacha, r => done.Add("gacha " + r.data["events"][0]["data"]["card"]));
				f.SendRequest(f.GetRequest("sellCard"), r => done.Add("sell"));
				// Runs up to 500 frames, about five seconds of sleeps, until sellCard's error
				// arrives.
				for (int i = 0; i < 500 && errors.Count == 0; i++) { EngineLoop.RunFrame(); Thread.Sleep(10); }

				Assert.Equal(new[] { "playerinfo:5", "playerInfoUpdate:8", "loginTest:8", "doGacha:8" }, seen);
				Assert.Equal(1, f.dataStoreManager.GetDataStore("playerinfo").GetValue<int>("gems"));
				Assert.Equal(3, f.dataStoreManager.versions["playerinfo"]);
				Assert.Equal(new[] { "login", "gacha 7" }, done);
				// Only sellCard's refusal reaches net_error; doGacha's busy reply is retried and
				// never shows up there.
				Assert.Single(errors);
				Assert.Contains("/cardserver/public/sellCard?ts=", errors[0]);
				Assert.EndsWith(" refused", errors[0]);
				Assert.True(ZENLANIX.Time.Valid);
				Assert.InRange(ZENLANIX.Time.Now, 1700000100, 1700000200);
				Assert.Equal("/cardserver/public/login mobileId=m2", bodies[0]);
				Assert.StartsWith("/cardserver/public/doGacha?ts=17000000", bodies[1]);
				Assert.EndsWith(" mobileId=m%201&gachaId=3", bodies[1]);
				Assert.Contains("retry=1", bodies[2]);
				// The four requests are login, doGacha, its retry and sellCard.
				Assert.Equal(4, bodies.Count);
			}
			finally
			{
				// Stopping the server makes GetContext throw HttpListenerException, which ends the
				// background loop.
				server.Stop();
			}
		}
	}
}
