/*
 * Covers startup: server selection, login by device account, the loading bar, the version prompt
 * and the OTA download of the home scene. A GameSession built with no id starts at the server
 * selection screen, while one given an id goes on to the login reward over home. WaitFor returns a
 * bool that Assert.True checks, with the state or screen dump passed in as the failure message.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

// boot, server choice, device-account login, OTA download
public class StartJobTests
{
	[Fact]
	public void BootMountsTheBuiltInBundlesAndLoginDrivesTheLoadingBar()
	{
		// Standard error is captured for the whole session and restored in finally, so later tests
		// write to the real stream.
		var err = new StringWriter();
		var old = Console.Error;
		Console.SetError(err);
		try {
			using (var game = new GameSession()) {
				Assert.Contains("stack: selectserver", game.States);
				game.Do("click select_url2", "click select_ok", "wait 1", "type Login_mobileId veteran", "click Login_submit");
				Assert.Contains("static: loading", game.States);
				Assert.Contains("ID_Progress (UIProgressBar)", game.Screens);
				Assert.True(game.WaitFor(g => g.States.Contains("chrome") && !g.States.Contains("loading")), game.States);
			}
		} finally { Console.SetError(old); }
		// No AssetBundle message may have been written to standard error during boot and login.
		Assert.DoesNotContain("AssetBundle", err.ToString());
		foreach (var id in new[] { "Buff", "Card", "UI" }) {
			bool ok = false;
			// Each built-in bundle must mount by id and report success through the callback, which
			// is read right after the call.
			ZENLANIX.Bundles.Mount(id, (x, r) => ok = r);
			Assert.True(ok, id);
		}
	}

	[Fact]
	public void ChooseServerAndTransport()
	{
		using (var game = new GameSession()) {
			// Pressing OK without picking a server leaves the selection screen in place.
			game.Do("click select_ok", "wait 1");
			Assert.Contains("stack: selectserver", game.States);
			// url5 together with use_socket selects that server over the socket transport, so
			// apiEndPoint becomes a SocketEndPoint with the same Url.
			game.Do("click select_url5", "click use_socket");
			Assert.Contains("select_currentPath (UILabel) \"http://alpha.game-asia.example/cardserver/public/\"", game.Screens);
			game.Do("click select_ok", "wait 1");
			Assert.Contains("stack: login", game.States);
			Assert.IsType<ZENLANIX.Net.SocketEndPoint>(ZENLANIX.Facade.Instance.apiEndPoint);
			Assert.Equal("http://alpha.game-asia.example/cardserver/public/", ZENLANIX.Facade.Instance.apiEndPoint.Url);
			game.Do("type Login_mobileId veteran", "click Login_submit");
			Assert.True(game.WaitFor(g => g.States.Contains("chrome")), game.States);
		}
	}

	[Fact]
	public void LogInWithADeviceAccountReachesHome()
	{
		using (var game = new GameSession("veteran")) {
			Assert.True(game.WaitFor(g => g.States.Contains("stack: loginrewardDetail, loginreward, chrome")), game.Screens);
			Assert.Contains("ApValue (UILabel) \"30/30\"", game.Screens);
			// Logging in stores the account id in PlayerPrefs under mobileId.
			Assert.Equal("veteran", PlayerPrefs.GetString("mobileId"));
		}
	}

	[Fact]
	public void LoginOffersANewerVersionAndCancelGoesOn()
	{
		using (var game = new GameSession()) {
			using (var h = new System.Net.Http.HttpClient(new System.Net.Http.HttpClientHandler { UseProxy = false }))
				h.GetStringAsync(game.server.Url + "/gm/upgrade?version=1.2").Wait();
			game.Login("veteran");
			Assert.True(game.WaitFor(g => g.Screens.Contains("A new version is available. Upgrade now?")), game.Screens);
			// Cancel declines the upgrade, and login carries on to home.
			game.Do("click ButtonCancel");
			Assert.True(game.WaitFor(g => g.States.Contains("chrome")), game.States);
		}
	}

	[Fact]
	public void ANewDeviceAccountStartsTheStory()
	{
		using (var game = new GameSession()) {
			game.Do("click select_url2", "click select_ok", "wait 1");
			// With no id given, the login field is prefilled with this device's mobileId, and an
			// account the server has not seen starts the story instead of home.
			Assert.Contains("Login_mobileId (UILabel) \"" + ValnoVia.Core.KPlatform.getDeviceInfo().mobileId + "\"", game.Screens);
			game.Do("click Login_submit");
			Assert.True(game.WaitFor(g => g.States.Contains("stack: StoryBoard")), game.States);
		}
	}

	[Fact]
	public void LoginDownloadsTheHomeSceneBundleFromTheCdn()
	{
		var fm = RENNOTO.CoreOTA.fileMgr;
		using (var game = new GameSession()) {
			string cached = fm.GetFullCacheFileName("ArtOTA/Scene/homepage");
			// Deleting the cached bundle and the cache index, then clearing the default OTA
			// instance, makes login fetch the homepage bundle again.
			if (cached != null) File.Delete(cached);
			if (File.Exists(fm.CacheIndexFilePath)) File.Delete(fm.CacheIndexFilePath);
			RENNOTO.CoreOTA.GetInstance("default").Clear();
			game.Login("veteran");
			Assert.True(fm.remoteIndexLoaded);
			cached = fm.GetFullCacheFileName("ArtOTA/Scene/homepage");
			Assert.True(game.WaitFor(g => GameObject.Find("/homepage") != null), game.Screens);
			// The index file is written to disk with a cache_version, so the cache is known on the
			// next launch.
			Assert.Contains("\"cache_version\": \"", File.ReadAllText(fm.CacheIndexFilePath)); // for the next launch
			var head = File.ReadAllBytes(cached);
			Assert.Equal((byte)'P', head[0]);
			Assert.Equal((byte)'K', head[1]);
			Assert.NotNull(GameObject.Find("/homepage").GetComponentInChildren<Camera>());
			Assert.True(game.WaitFor(g => g.States.Contains("stack: loginrewardDetail, loginreward, chrome")), game.States);
		}
		// an index entry that points outside the cache is never written
		fm.AddAndUpdateKFile(new RENNOTO.KFile { id = "test/outside", name = "../../outside.unity3d", remote_version = "1" }, RENNOTO.FileType.Remote);
		Assert.Null(fm.GetFullCacheFileName("test/outside"));
	}
}
