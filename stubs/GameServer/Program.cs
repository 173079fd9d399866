// The game server stand-in: command-line entry (dotnet run --project stubs/GameServer -- --urls http://127.0.0.1:8077 [--chat-port 8078]).
var url = "http://127.0.0.1:8077"; int chat = 8078;
for (int i = 0; i + 1 < args.Length; i++) {
	if (args[i] == "--urls") url = args[i + 1].Split(';')[0];
	if (args[i] == "--chat-port") chat = int.Parse(args[i + 1]);
}
using var server = GameServer.StandIn.Start(url, chat);
Console.WriteLine($"[GameServer] http {server.Url}  chat 127.0.0.1:{server.ChatPort}");
var done = new ManualResetEventSlim();
Console.CancelKeyPress += (s, e) => { e.Cancel = true; done.Set(); };
AppDomain.CurrentDomain.ProcessExit += (s, e) => server.Dispose();
done.Wait();
