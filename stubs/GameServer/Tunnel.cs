// The game server stand-in as the game's http_proxy for an https address: a CONNECT <host>:443 is answered by the
// stand-in itself, over TLS with a certificate for that host issued by the stand-in CA (Data/tls/ca.crt: the player trusts
// it through SSL_CERT_FILE), and the request inside is served here: the partner (WB) SOAP service under /CLS/.
using System.Buffers;
using System.IO.Pipelines;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Microsoft.AspNetCore.Connections;

namespace GameServer;

public static class Tunnel
{
	public static string CaFile => Path.Combine(StandIn.DataDir, "tls", "ca.crt");
	static readonly Dictionary<string, X509Certificate2> certs = new Dictionary<string, X509Certificate2>();

	public static async Task Handle(ConnectionContext ctx, ConnectionDelegate next, World world)
	{
		var input = ctx.Transport.Input;
		var r = await input.ReadAsync();
		string head = Encoding.ASCII.GetString(r.Buffer.Slice(0, Math.Min(r.Buffer.Length, 4096)).ToArray());
		int end = head.IndexOf("\r\n\r\n", StringComparison.Ordinal);
		if (!head.StartsWith("CONNECT ", StringComparison.Ordinal) || end < 0) { input.AdvanceTo(r.Buffer.Start); await next(ctx); return; }
		input.AdvanceTo(r.Buffer.GetPosition(end + 4));
		string host = head.Substring(8, head.IndexOf(' ', 8) - 8).Split(':')[0];
		await ctx.Transport.Output.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n"));
		try {
			using var tls = new SslStream(new Duplex(input.AsStream(), ctx.Transport.Output.AsStream()));
			await tls.AuthenticateAsServerAsync(Cert(host));
			var (path, body) = await ReadRequest(tls);
			// Only paths under /CLS/ get an answer here, and any other request inside the tunnel
			// gets a 404 with an empty body, where a standard HTTP proxy would pass a CONNECT
			// tunnel's bytes through to the named host unchanged.
			string reply = path.StartsWith("/CLS/", StringComparison.OrdinalIgnoreCase) ? world.Soap(path, body) : null;
			string status = reply == null ? "404 Not Found" : reply.Contains("<soap:Fault>") ? "500 Internal Server Error" : "200 OK";
			byte[] b = Encoding.UTF8.GetBytes(reply ?? "");
			// One request is read and answered per tunnel, and Connection: close ends it, while a
			// standard CONNECT tunnel stays open for as many requests as the client sends.
			await tls.WriteAsync(Encoding.ASCII.GetBytes($"HTTP/1.1 {status}\r\nContent-Type: text/xml; charset=utf-8\r\nContent-Length: {b.Length}\r\nConnection: close\r\n\r\n"));
			await tls.WriteAsync(b);
			await tls.FlushAsync();
		} catch (Exception e) { Console.Error.WriteLine($"[GameServer] tunnel to {host}: {e.Message}"); }
	}

	static async Task<(string path, string body)> ReadRequest(Stream s)
	{
		var buf = new MemoryStream(); var chunk = new byte[4096]; int hEnd = -1, len = 0;
		while (true) {
			int n = await s.ReadAsync(chunk);
			if (n <= 0) break;
			buf.Write(chunk, 0, n);
			string text = Encoding.UTF8.GetString(buf.ToArray());
			if (hEnd < 0 && (hEnd = text.IndexOf("\r\n\r\n", StringComparison.Ordinal)) >= 0) {
				var m = System.Text.RegularExpressions.Regex.Match(text.Substring(0, hEnd), @"(?im)^content-length:\s*(\d+)");
				len = m.Success ? int.Parse(m.Groups[1].Value) : 0;
			}
			if (hEnd >= 0 && buf.Length >= hEnd + 4 + len) break;
		}
		string all = Encoding.UTF8.GetString(buf.ToArray());
		string line = all.Substring(0, Math.Max(0, all.IndexOf("\r\n", StringComparison.Ordinal)));
		string target = line.Split(' ').Length > 1 ? line.Split(' ')[1] : "/";
		return (target, hEnd < 0 ? "" : all.Substring(hEnd + 4));
	}

	static X509Certificate2 Cert(string host)
	{
		lock (certs) {
			if (certs.TryGetValue(host, out var c)) return c;
			using var ca = X509Certificate2.CreateFromPemFile(CaFile, Path.ChangeExtension(CaFile, ".key"));
			var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
			var req = new CertificateRequest("CN=" + host, key, HashAlgorithmName.SHA256);
			var san = new SubjectAlternativeNameBuilder(); san.AddDnsName(host);
			req.CertificateExtensions.Add(san.Build());
			req.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
			var serial = new byte[8]; RandomNumberGenerator.Fill(serial); serial[0] &= 0x7f;
			using var leaf = req.Create(ca, DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1), serial);
			return certs[host] = leaf.CopyWithPrivateKey(key);
		}
	}

	// one stream over the connection's two pipes, for SslStream
	sealed class Duplex : Stream
	{
		readonly Stream i, o;
		public Duplex(Stream i, Stream o) { this.i = i; this.o = o; }
		public override bool CanRead => true;
		public override bool CanWrite => true;
		public override bool CanSeek => false;
		public override int Read(byte[] b, int off, int n) => i.Read(b, off, n);
		public override Task<int> ReadAsync(byte[] b, int off, int n, CancellationToken t) => i.ReadAsync(b, off, n, t);
		public override ValueTask<int> ReadAsync(Memory<byte> m, CancellationToken t = default) => i.ReadAsync(m, t);
		public override void Write(byte[] b, int off, int n) => o.Write(b, off, n);
		public override Task WriteAsync(byte[] b, int off, int n, CancellationToken t) => o.WriteAsync(b, off, n, t);
		public override ValueTask WriteAsync(ReadOnlyMemory<byte> m, CancellationToken t = default) => o.WriteAsync(m, t);
		public override void Flush() => o.Flush();
		public override Task FlushAsync(CancellationToken t) => o.FlushAsync(t);
		public override long Length => throw new NotSupportedException();
		public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
		public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
		public override void SetLength(long value) => throw new NotSupportedException();
	}
}
