// Stand-in for Unity 4's UnityEngine: WWW (HttpClient, follows http_proxy) and AssetBundle (a zip laid out as Resources). Keeps data, draws nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : IDisposable
	{
		static HttpClient client;
		static string clientProxy, clientCa;
		// The http_proxy setting is read for every request, so a test can point the game at its own server stand-in; so is
		// SSL_CERT_FILE, the certificate authorities the device trusts besides the system's (as OpenSSL reads it).
		static HttpClient Client()
		{
			string proxy = Environment.GetEnvironmentVariable("http_proxy") ?? Environment.GetEnvironmentVariable("HTTP_PROXY") ?? "";
			string ca = Environment.GetEnvironmentVariable("SSL_CERT_FILE") ?? "";
			lock (typeof(WWW))
			{
				if (client == null || proxy != clientProxy || ca != clientCa)
				{
					clientProxy = proxy; clientCa = ca;
					var h = new HttpClientHandler { AutomaticDecompression = DecompressionMethods.All, UseProxy = proxy != "" };
					if (proxy != "") h.Proxy = new WebProxy(proxy) { BypassProxyOnLocal = true };
					if (File.Exists(ca))
					{
						var roots = new X509Certificate2Collection();
						roots.ImportFromPemFile(ca);
						h.ServerCertificateCustomValidationCallback = (m, cert, chain, errors) =>
						{
							if (errors != SslPolicyErrors.RemoteCertificateChainErrors) return errors == SslPolicyErrors.None;
							chain.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
							chain.ChainPolicy.CustomTrustStore.AddRange(roots);
							chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
							return chain.Build(cert);
						};
					}
					client = new HttpClient(h) { Timeout = TimeSpan.FromSeconds(60) };
				}
				return client;
			}
		}
		readonly CancellationTokenSource cts = new CancellationTokenSource();
		volatile bool done;
		byte[] bytes_;
		string error_;
		public readonly string url;
		public Dictionary<string, string> responseHeaders { get; private set; }

		public WWW(string url) : this(url, null, null) { }
		public WWW(string url, byte[] postData) : this(url, postData, null) { }
		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			responseHeaders = new Dictionary<string, string>();
			Task.Run(() => Fetch(postData, headers));
		}

		async Task Fetch(byte[] postData, Dictionary<string, string> headers)
		{
			try
			{
				if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("/"))
				{
					string path = url.StartsWith("/") ? url : new Uri(url).LocalPath;
					if (File.Exists(path)) bytes_ = File.ReadAllBytes(path);
					else error_ = "Couldn't open file " + path;
					return;
				}
				var req = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
				if (postData != null)
				{
					req.Content = new ByteArrayContent(postData);
					req.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
				}
				if (headers != null)
					foreach (var h in headers)
						if (!req.Headers.TryAddWithoutValidation(h.Key, h.Value) && req.Content != null)
						{ req.Content.Headers.Remove(h.Key); req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value); }
				using (HttpResponseMessage resp = await Client().SendAsync(req, cts.Token))
				{
					bytes_ = await resp.Content.ReadAsByteArrayAsync();
					var hs = new Dictionary<string, string>();
					foreach (var h in resp.Headers) hs[h.Key.ToUpperInvariant()] = string.Join(",", h.Value);
					foreach (var h in resp.Content.Headers) hs[h.Key.ToUpperInvariant()] = string.Join(",", h.Value);
					responseHeaders = hs;
					if (!resp.IsSuccessStatusCode) error_ = (int)resp.StatusCode + " " + resp.ReasonPhrase;
				}
			}
			catch (Exception e) { error_ = e is TaskCanceledException ? "Request timeout" : e.GetBaseException().Message; if (bytes_ == null) bytes_ = new byte[0]; }
			finally { done = true; }
		}

		public bool isDone { get { return done; } }
		/// <summary>
		/// In this stub progress and uploadProgress jump from 0 to 1 when the request ends, unlike
		/// Unity, which reports fractional progress while the transfer runs.
		/// </summary>
		public float progress { get { return done ? 1f : 0f; } }
		public float uploadProgress { get { return done ? 1f : 0f; } }
		public string error { get { return done ? error_ : null; } }
		public byte[] bytes { get { return done ? bytes_ ?? new byte[0] : new byte[0]; } }
		public int size { get { return bytes.Length; } }
		public string text { get { return done && bytes_ != null ? Prefabs.Text(bytes_) : ""; } }
		public AssetBundle assetBundle { get { return done && bytes_ != null ? AssetBundle.CreateFromMemoryImmediate(bytes_) : null; } }
		/// <summary>
		/// This stub ignores the downloaded bytes and always returns a new blank 2x2 texture named
		/// after the URL, unlike Unity, which decodes the downloaded image into the texture.
		/// </summary>
		public Texture2D texture { get { return new Texture2D(2, 2) { name = url }; } }
		public static string EscapeURL(string s) { return Uri.EscapeDataString(s); }
		public static string UnEscapeURL(string s) { return Uri.UnescapeDataString(s); }
		public void Dispose() { if (!done) cts.Cancel(); }
	}

	public class WWWForm
	{
		readonly List<string> parts = new List<string>();
		public void AddField(string name, string value) { parts.Add(Uri.EscapeDataString(name) + "=" + Uri.EscapeDataString(value ?? "")); }
		public void AddField(string name, int value) { AddField(name, value.ToString()); }
		public byte[] data { get { return System.Text.Encoding.UTF8.GetBytes(string.Join("&", parts)); } }
		public Dictionary<string, string> headers { get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; } }
	}

	// A zip (or a folder laid out the same way) whose entries are assets laid out as under Resources (config/x.txt,
	// ui/y.prefab ...), plus an "index" text asset. A scene bundle holds scene/<name>.prefab: Application.LoadLevel* of <name>
	// instantiates it while the bundle is loaded.
	public class AssetBundle : Object
	{
		Dictionary<string, byte[]> entries = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
		static readonly List<AssetBundle> loaded = new List<AssetBundle>();
		public static AssetBundle CreateFromFile(string path)
		{
			if (Directory.Exists(path))
			{
				var d = new AssetBundle();
				foreach (string f in Directory.GetFiles(path, "*", SearchOption.AllDirectories))
					d.entries[Path.GetRelativePath(path, f).Replace('\\', '/')] = File.ReadAllBytes(f);
				loaded.Add(d);
				return d;
			}
			if (!File.Exists(path)) { Debug.LogError("AssetBundle.CreateFromFile: no file " + path); return null; }
			return CreateFromMemoryImmediate(File.ReadAllBytes(path));
		}
		internal static GameObject Scene(string name)
		{
			for (int i = loaded.Count - 1; i >= 0; i--)
				if (loaded[i].entries.ContainsKey("scene/" + name + ".prefab")) return loaded[i].Load("scene/" + name, typeof(GameObject)) as GameObject;
			return null;
		}
		public static AssetBundle CreateFromMemoryImmediate(byte[] data)
		{
			var b = new AssetBundle();
			try
			{
				using (var zip = new ZipArchive(new MemoryStream(data), ZipArchiveMode.Read))
					foreach (ZipArchiveEntry e in zip.Entries)
					{
						if (e.FullName.EndsWith("/")) continue;
						var ms = new MemoryStream();
						using (Stream s = e.Open()) s.CopyTo(ms);
						b.entries[e.FullName.Replace('\\', '/')] = ms.ToArray();
					}
			}
			catch (InvalidDataException) { Debug.LogError("AssetBundle: not a bundle"); return null; }
			loaded.Add(b);
			return b;
		}
		/// <summary>
		/// This stub always gives the "index" text asset, unlike Unity, where the main asset is the
		/// one chosen when the bundle was built.
		/// </summary>
		public Object mainAsset { get { return Load("index", typeof(TextAsset)); } }
		public bool Contains(string name) { return Load(name, typeof(Object)) != null; }
		public Object Load(string name) { return Load(name, typeof(Object)); }
		public Object Load(string name, Type type)
		{
			if (destroyed) return null;
			byte[] d;
			return Resources.LoadFrom(p => entries.TryGetValue(p, out d) ? d : null, name, type);
		}
		/// <summary>
		/// This stub ignores the argument, unlike Unity, which, given true, also destroys the
		/// objects already loaded from the bundle.
		/// </summary>
		public void Unload(bool unloadAllLoadedObjects) { entries.Clear(); destroyed = true; loaded.Remove(this); }
	}
}
