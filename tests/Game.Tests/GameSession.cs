// Boots the real game (start) in the engine stand-in the way the player does, against the server stand-in started in
// this process on a free loopback port; the game's own server addresses reach it through http_proxy.
using System;
using System.IO;
using System.Text;
using UnityEngine;

public sealed class GameSession : IDisposable
{
	public readonly GameServer.StandIn server;
	public readonly Player.Host host = new Player.Host();

	// mobileId null: stop at the server choice; else choose a server and log in as that device account.
	public GameSession(string mobileId = null)
	{
		// Reset and clear the statics before Boot, so nothing from an earlier session in this test
		// process leaks into the new game.
		EngineLoop.Reset();
		NewProcess();
		// A new folder for each session means no save from another test is found; Relaunch keeps
		// this folder, like a restart on the same device.
		var dir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", dir);
		// Port 0 lets the system pick a free port; server.Url then carries the port actually
		// bound.
		server = GameServer.StandIn.Start("http://127.0.0.1:0", 0);
		Environment.SetEnvironmentVariable("http_proxy", server.Url);
		host.Boot();
		Do("wait 2");
		if (mobileId != null) Login(mobileId);
	}

	public void Login(string mobileId)
	{
		Do("click select_url2", "click select_ok", "wait 1", "type Login_mobileId " + mobileId, "click Login_submit", "wait 4");
	}

	// the app started again on the same device (data folder) and server
	public void Relaunch()
	{
		EngineLoop.Reset();
		NewProcess();
		host.Boot();
		Do("wait 2");
	}

	static void NewProcess()
	{
		// a new process: the game's statics that outlive a restart (server choice, updateSeed throttle, notices read)
		Fresh("GameStateSelectServer", "mServerPath", "");
		Fresh("GameStateChrome", "m_updateSeedTime", -100000000f);
		Fresh("GameStateChrome", "beginnerOfferHaveShowed", false);
		Fresh("LoginMessageDataLink", "m_lstRead", new System.Collections.Generic.List<int>());
		Fresh("LoginMessageDataLink", "m_OpenState", false);
		Fresh("LoginMessageDataLink", "m_sysMsgList", new SystemMsgListVO());
	}

	public static void Fresh(string type, string field, object value)
	{
		// A renamed type or field makes GetType or GetField return null, so this throws
		// NullReferenceException instead of quietly skipping the reset.
		typeof(start).Assembly.GetType(type).GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, value);
	}

	// Closes the daily login reward popups (its detail, then the grid) that a first login of the day opens.
	public void CloseLoginReward() { Do("click Close_Btn", "wait 1", "click Close_Btn", "wait 1"); }

	// Runs player commands; answers what they printed.
	public string Do(params string[] commands)
	{
		var sb = new StringBuilder();
		foreach (var c in commands) sb.AppendLine(host.Execute(c));
		return sb.ToString();
	}

	// runs frames until the condition holds or the seconds pass; answers whether it holds
	public bool WaitFor(Func<GameSession, bool> done, float seconds = 15)
	{
		// Each wait is 0.5 s, so the default 15 s allows at most 30 waits. The condition is
		// checked once more after the loop, so a last wait that made it true still counts.
		for (float t = 0; !done(this) && t < seconds; t += 0.5f) Do("wait 0.5");
		return done(this);
	}

	public string Screens { get { return host.Screens(); } }
	public string States { get { return host.States(); } }

	public void Dispose()
	{
		EngineLoop.Reset();
		server.Dispose();
	}
}
