/*
 * Tests lower-level client services outside a GameSession: KByteStream byte order, ChatPackMgr
 * frame reassembly, KFileMgr version checks and downloads, and the KPay store reporting a
 * purchase. Work driven by the engine is advanced by calling EngineLoop.RunFrame, either directly
 * or through RunUntil, which pumps frames until a condition holds. The file-manager test runs its
 * own HTTP server thread. That server serves a file index and a gzipped body and records every
 * requested path, so the assertions can count network requests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using RENNOTO;
using UnityEngine;
using ValnoVia.KPay;
using ValnoVia.Net;
using ValnoVia.Util;
using Xunit;

public class PlatformTests
{
	/// <summary>
	/// Pumps a frame every 5 ms until done returns true, and fails the test once the elapsed time
	/// reaches the limit, 10 seconds by default.
	/// </summary>
	static void RunUntil(Func<bool> done, float seconds = 10f)
	{
		var sw = System.Diagnostics.Stopwatch.StartNew();
		while (!done()) {
			Assert.True(sw.Elapsed.TotalSeconds < seconds, "timed out");
			EngineLoop.RunFrame();
			Thread.Sleep(5);
		}
	}

	[Theory]
	[InlineData(Endian.BIG_ENDIAN, new byte[] { 1, 2, 3, 4 })]
	[InlineData(Endian.LITTLE_ENDIAN, new byte[] { 4, 3, 2, 1 })]
	public void ByteStreamWritesAndReadsBackInBothByteOrders(Endian endian, byte[] head)
	{
		var w = new KByteStream(4);
		w.Endian = endian;
		// 0x01020304 makes the first four bytes show the byte order: 1,2,3,4 for big-endian and
		// 4,3,2,1 for little-endian, as the InlineData rows expect.
		w.Write(0x01020304);
		w.Write((short)-2);
		// The string holds a non-ASCII character, so the round trip also covers multi-byte text.
		w.Write("chat ✓");
		byte[] bytes = w.CopyWritedBytes();
		Assert.Equal(head, bytes[..4]);

		var r = new KByteStream(bytes);
		// The reader is given the same Endian as the writer so that the values read back
		// unchanged.
		r.Endian = endian;
		Assert.Equal(0x01020304, r.ReadInt());
		Assert.Equal((short)-2, r.ReadShort());
		Assert.Equal("chat ✓", r.ReadString());
	}

	static byte[] Frame(int type, string msg)
	{
		// The JSON body is built by concatenation, so msg must hold no quotes or backslashes.
		var pack = new CBasePack("{\"msg\":\"" + msg + "\",\"group\":\"W_1\",\"ts\":1,\"userInfo\":{\"userId\":\"7\",\"userName\":\"ann\",\"avatar\":\"\"}}");
		pack.type = type;
		return pack.EncodeToSend();
	}

	[Fact]
	public void ChatPackMgrSplitsAndJoinsFramesArrivingInPieces()
	{
		byte[] first = Frame(20, "hello"), second = Frame(30, "whisper ✓");
		// The first four bytes carry the type 20 in big-endian order.
		Assert.Equal(new byte[] { 0, 0, 0, 20 }, first[..4]);
		byte[] all = new byte[first.Length + second.Length];
		first.CopyTo(all, 0);
		second.CopyTo(all, first.Length);

		// The joined frames are fed in 3-byte pieces, in 7-byte pieces and all at once, so frames
		// split across calls and two frames in one call must both decode.
		foreach (int piece in new[] { 3, 7, all.Length }) {
			var mgr = new ChatPackMgr();
			for (int i = 0; i < all.Length; i += piece) {
				// The last piece is cut to the bytes that remain, so no call reads past the end of
				// all.
				mgr.PackBuffer(all, i, Math.Min(piece, all.Length - i));
			}
			CBasePack a = mgr.PopPack(), b = mgr.PopPack();
			Assert.Equal(20, a.type);
			Assert.Equal("hello", a.recvContent.msg);
			Assert.Equal(30, b.type);
			Assert.Equal("whisper ✓", b.recvContent.msg);
			Assert.Equal("ann", b.recvContent.userInfo.userName);
			// Both frames have been popped, so a third pop finds nothing and returns null.
			Assert.Null(mgr.PopPack());
		}
	}

	[Fact]
	public void FileMgrComparesVersionsDownloadsGunzipsCachesAndKeepsToTheCacheFolder()
	{
		byte[] content = Encoding.UTF8.GetBytes("remote content v2 " + new string('x', 200));
		var gz = new MemoryStream();
		// leaveOpen true keeps gz usable after the GZipStream is disposed, and that disposal
		// writes the compressed data into gz.
		using (var z = new GZipStream(gz, CompressionMode.Compress, true)) z.Write(content, 0, content.Length);
		// Remote versions: a is 2 (newer than its built-in 1), b is 1 (the same), and e is 2 but
		// its name climbs out of the cache folder.
		string index = "[{\"id\":\"a\",\"name\":\"a.txt\",\"compressed\":true,\"remote_version\":\"2\"},"
			+ "{\"id\":\"b\",\"name\":\"b.txt\",\"compressed\":true,\"remote_version\":\"1\"},"
			+ "{\"id\":\"e\",\"name\":\"../../escape.txt\",\"compressed\":true,\"remote_version\":\"2\"}]";
		var requests = new List<string>();
		// A TcpListener on port 0 takes a free port from the OS and is stopped at once, so the
		// HttpListener can bind that port.
		var l = new TcpListener(IPAddress.Loopback, 0);
		l.Start();
		int port = ((IPEndPoint)l.LocalEndpoint).Port;
		var http = new HttpListener();
		l.Stop();
		http.Prefixes.Add("http://127.0.0.1:" + port + "/");
		http.Start();
		new Thread(() => {
			while (http.IsListening) {
				HttpListenerContext c;
				// GetContext throws once the listener is stopped in finally, and that ends the
				// thread.
				try { c = http.GetContext(); } catch (Exception) { return; }
				string path = c.Request.Url.AbsolutePath;
				lock (requests) requests.Add(path);
				// The index is served at /cdn/fileIndex.json and the gzipped body for any path
				// ending in .cz; every other path gets 404.
				byte[] body = path == "/cdn/fileIndex.json" ? Encoding.UTF8.GetBytes(index)
					: path.EndsWith(".cz") ? gz.ToArray() : null;
				c.Response.StatusCode = body == null ? 404 : 200;
				if (body != null) c.Response.OutputStream.Write(body, 0, body.Length);
				c.Response.Close();
			}
		}) { IsBackground = true }.Start();
		try {
			// A new random name on each run keeps this manager apart from any other instance.
			KFileMgr fm = KFileMgr.GetInstance("platformtest_" + Guid.NewGuid().ToString("N"));
			RunUntil(() => fm.buildInContentLoaded);
			foreach (string id in new[] { "a", "b", "e" }) {
				// All three files are registered as built-in at version 1 before the remote index
				// is loaded.
				fm.AddAndUpdateKFile(new KFile { id = id, name = id == "e" ? "../../escape.txt" : id + ".txt", compressed = true,
					buildIn_version = "1", remote_version = "1", unzipSize = content.Length }, FileType.BuildIn);
			}
			fm.RemoteDataPath = "http://127.0.0.1:" + port + "/cdn";
			fm.LoadRemoteFileIndexFromCDN();
			RunUntil(() => fm.remoteIndexLoaded);

			// remote newer than built-in and cache: the built-in copy is used until the download
			string cacheA = fm.GetFullCacheFileName("a");
			Assert.Equal(fm.GetFullBuildInFileName("a"), fm.GetFullFileName("a"));
			var results = new Dictionary<string, bool>();
			foreach (string id in new[] { "a", "b", "e" }) fm.DownLoadFile(id, (i, ok) => results[i] = ok);
			// The callbacks arrive as frames run, so frames are pumped until all three ids have
			// reported.
			RunUntil(() => results.Count == 3);

			Assert.True(results["a"]);
			Assert.Equal(content, File.ReadAllBytes(cacheA));
			Assert.Equal(cacheA, fm.GetFullFileName("a"));
			Assert.True(results["b"]);
			// e is refused, gets no cache name, and nothing is written outside the cache folder.
			Assert.False(results["e"]);
			Assert.Null(fm.GetFullCacheFileName("e"));
			Assert.False(File.Exists(Path.Combine(KFileMgr.LocalCachePath, "../escape.txt")));
			Assert.Equal(3, requests.Count);
			// b needs no download because its remote version equals its built-in one, so its .cz
			// file is never fetched.
			Assert.DoesNotContain("/cdn/b.txt.cz", requests);

			// cache now equals remote: no second download
			bool again = false;
			// The answer comes back during the call with no new request, because the cached copy
			// is now at the remote version.
			fm.DownLoadFile("a", (i, ok) => again = ok);
			Assert.True(again);
			Assert.Equal(3, requests.Count);
		} finally {
			http.Stop();
		}
	}

	/// <summary>
	/// Records only the product list, the last failure text and a transaction awaiting
	/// confirmation; the other callbacks do nothing.
	/// </summary>
	class Observer : IKPayObserver
	{
		public KPayProduct[] products;
		public string failed;
		public KPayTransaction paid;
		public void storeUserIdReceived(string param) { }
		public void productListReceived(KPayProduct[] allProducts) { products = allProducts; }
		public void productListRequestFailed(string error) { }
		public void purchaseFailedError(string error) { failed = error; }
		public void purchaseCanceled(KPayTransaction transaction) { }
		public void purchaseFailed(KPayTransaction transaction) { failed = "error " + transaction.error_code; }
		public void productPurchaseAwaitingConfirmation(KPayTransaction transaction) { paid = transaction; }
	}

	[Fact]
	public void StoreReportsAPurchaseUnpaid()
	{
		var obs = new Observer();
		KPayMgr.InitWithObserver(obs, false);
		KPayMgr.RequestProducts(new[] { "gems.tier5" });
		// Two frames after each store call give its callbacks time to reach the observer.
		EngineLoop.RunFrame(); EngineLoop.RunFrame();
		Assert.Equal("gems.tier5", obs.products[0].productIdentifier);
		KPayMgr.AddPayment("gems.tier5", 1, "trk", "7", KUtil.getMD5Hash("naid"));
		EngineLoop.RunFrame(); EngineLoop.RunFrame();
		// The purchase must end in a failure, never in awaiting confirmation, so failed is set and
		// paid stays null.
		Assert.NotNull(obs.failed);
		Assert.Null(obs.paid);

		obs.failed = null;
		// This second store reports the failure during AddPayment itself, since the checks follow
		// without running any frame.
		var amazon = new KPayAmazon();
		amazon.InitWithObserver(obs, false);
		amazon.AddPayment("gems.tier5", 1, "trk", "7");
		Assert.NotNull(obs.failed);
		Assert.Null(obs.paid);
		amazon.Destory();
	}
}
