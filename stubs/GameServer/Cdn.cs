// The game server stand-in: the CDN (fileIndex.json plus gzip .cz files; each <x>.unity3d folder of Data/cdn becomes an AssetBundle zip).
using System.IO.Compression;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;

namespace GameServer;

public sealed class Cdn
{
	readonly Dictionary<string, byte[]> raw = new Dictionary<string, byte[]>();
	readonly Dictionary<string, string> ver = new Dictionary<string, string>();
	readonly byte[] index;

	public Cdn(string dir)
	{
		var list = new JArray();
		if (Directory.Exists(dir)) Walk(list, dir, dir);
		index = System.Text.Encoding.UTF8.GetBytes(list.ToString());
	}

	// a folder named <x>.unity3d becomes the bundle <x>; any other file is served as it is (ids are paths, as CoreOTA.MountScene asks for them)
	void Walk(JArray list, string root, string dir)
	{
		foreach (var f in Directory.GetFiles(dir).OrderBy(x => x)) {
			var rel = Path.GetRelativePath(root, f).Replace('\\', '/');
			Add(list, rel.Substring(0, rel.Length - Path.GetExtension(rel).Length), rel, File.ReadAllBytes(f));
		}
		foreach (var d in Directory.GetDirectories(dir).OrderBy(x => x)) {
			var rel = Path.GetRelativePath(root, d).Replace('\\', '/');
			if (rel.EndsWith(".unity3d")) Add(list, rel.Substring(0, rel.Length - 8), rel, Bundle(d)); else Walk(list, root, d);
		}
	}

	void Add(JArray list, string id, string name, byte[] bytes)
	{
		var v = Convert.ToHexString(SHA1.HashData(bytes)).Substring(0, 8).ToLowerInvariant();
		raw[name] = bytes; ver[name] = v;
		list.Add(new JObject { ["id"] = id, ["name"] = name, ["compressed"] = true, ["remote_version"] = v, ["subPath"] = "",
			["unzipSize"] = bytes.Length, ["zipSize"] = Gzip(bytes).Length });
	}

	// a zip whose entries are the folder's files laid out as under Resources, plus an "index.txt" text asset listing the asset paths
	static byte[] Bundle(string dir)
	{
		var ms = new MemoryStream();
		using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true)) {
			var paths = new JArray();
			foreach (var f in Directory.GetFiles(dir, "*", SearchOption.AllDirectories).OrderBy(x => x)) {
				var rel = Path.GetRelativePath(dir, f).Replace('\\', '/');
				var e = zip.CreateEntry(rel); e.LastWriteTime = Stamp;
				using (var o = e.Open()) o.Write(File.ReadAllBytes(f));
				paths.Add(rel.Substring(0, rel.Length - Path.GetExtension(rel).Length));
			}
			var ie = zip.CreateEntry("index.txt"); ie.LastWriteTime = Stamp;
			using var w = new StreamWriter(ie.Open());
			w.Write(paths.ToString());
		}
		return ms.ToArray();
	}

	static readonly DateTimeOffset Stamp = new DateTimeOffset(2000, 1, 1, 0, 0, 0, TimeSpan.Zero);

	static byte[] Gzip(byte[] b)
	{
		var ms = new MemoryStream();
		using (var g = new GZipStream(ms, CompressionLevel.Optimal, true)) g.Write(b);
		return ms.ToArray();
	}

	// path after /cdn/: fileIndex.json, [<version>/]<name>[.cz]
	public (byte[] bytes, string type)? Get(string path)
	{
		if (path == "fileIndex.json") return (index, "application/json");
		bool cz = path.EndsWith(".cz");
		var name = cz ? path.Substring(0, path.Length - 3) : path;
		int i = name.IndexOf('/');
		if (!raw.ContainsKey(name) && i > 0 && ver.TryGetValue(name.Substring(i + 1), out var v) && v == name.Substring(0, i)) name = name.Substring(i + 1);
		if (!raw.TryGetValue(name, out var b)) return null;
		return (cz ? Gzip(b) : b, "application/octet-stream");
	}
}
