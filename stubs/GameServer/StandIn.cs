// The game server stand-in: hosts the HTTP API (any host, routed on the path), the CDN and the chat socket.
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer;

public sealed class StandIn : IDisposable
{
	WebApplication app;
	Chat chat;
	public string Url { get; private set; }
	public int ChatPort => chat.Port;
	public static string DataDir = Path.Combine(AppContext.BaseDirectory, "Data");

	// url: e.g. http://127.0.0.1:8077 (port 0 = a free port); chatPort: 0 = a free port.
	public static StandIn Start(string url = "http://127.0.0.1:8077", int chatPort = 8078)
	{
		var s = new StandIn();
		s.chat = new Chat(chatPort);
		var b = WebApplication.CreateSlimBuilder();
		b.Logging.ClearProviders();
		b.Services.AddSingleton<IHostLifetime, NoLifetime>();
		b.WebHost.UseUrls(url);
		var world = new World(s.chat);
		b.WebHost.ConfigureKestrel(k => k.ConfigureEndpointDefaults(l => l.Use(next => c => Tunnel.Handle(c, next, world))));
		s.app = b.Build();
		var cdn = new Cdn(Path.Combine(DataDir, "cdn"));
		s.app.Run(ctx => s.Handle(ctx, world, cdn));
		s.app.StartAsync().GetAwaiter().GetResult();
		s.Url = s.app.Urls.First();
		return s;
	}

	async Task Handle(HttpContext ctx, World world, Cdn cdn)
	{
		var path = ctx.Request.Path.Value ?? "/";
		int ci = path.IndexOf("/cdn/", StringComparison.Ordinal);
		if (ci >= 0 && ctx.Request.Method == "GET") {
			var f = cdn.Get(path.Substring(ci + 5));
			if (f == null) { ctx.Response.StatusCode = 404; return; }
			ctx.Response.ContentType = f.Value.type;
			await ctx.Response.Body.WriteAsync(f.Value.bytes);
			return;
		}
		var id = path.TrimEnd('/'); id = id.Substring(id.LastIndexOf('/') + 1);
		var q = new Dictionary<string, string>();
		foreach (var kv in ctx.Request.Query) q[kv.Key] = kv.Value.ToString();
		if (path.StartsWith("/gm/") && world.Gm(id, q) is string done) { await ctx.Response.WriteAsync(done + "\n"); return; }
		using (var r = new StreamReader(ctx.Request.Body, Encoding.UTF8)) Form(await r.ReadToEndAsync(), q);
		var reply = world.Serve(id, q, $"{ctx.Request.Scheme}://{ctx.Request.Host}", $"{ctx.Request.Scheme}://{ctx.Request.Host}{path.TrimEnd('/')}");
		ctx.Response.ContentType = "application/json";
		await ctx.Response.WriteAsync(reply.ToString(Formatting.None));
	}

	static void Form(string body, Dictionary<string, string> q)
	{
		foreach (var part in body.Split('&', StringSplitOptions.RemoveEmptyEntries)) {
			int i = part.IndexOf('=');
			string k = i < 0 ? part : part.Substring(0, i), v = i < 0 ? "" : part.Substring(i + 1);
			q[Uri.UnescapeDataString(k.Replace('+', ' '))] = Uri.UnescapeDataString(v.Replace('+', ' '));
		}
	}

	public void Dispose()
	{
		app?.StopAsync().GetAwaiter().GetResult();
		(app as IAsyncDisposable)?.DisposeAsync().AsTask().GetAwaiter().GetResult();
		chat?.Dispose();
		app = null; chat = null;
	}
}

// no console signal handling inside the host: a test process keeps its own, the command line stops the server itself
sealed class NoLifetime : IHostLifetime
{
	public Task WaitForStartAsync(CancellationToken c) => Task.CompletedTask;
	public Task StopAsync(CancellationToken c) => Task.CompletedTask;
}
