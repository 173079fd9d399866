// Stand-in for the host (Unity's player): the console loop. Commands come from standard input, one a line.
using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;

namespace Player
{
    static class Program
    {
        static int Main()
        {
            var lines = new BlockingCollection<string>();
            new Thread(() => { string l; while ((l = Console.ReadLine()) != null) lines.Add(l); lines.CompleteAdding(); }) { IsBackground = true }.Start();
            var host = new Host();
            host.Boot();
            while (!host.quit)
            {
                string line;
                if (lines.TryTake(out line))
                {
                    Console.WriteLine("> " + line);
                    var output = host.Execute(line);
                    if (output.Length > 0) Console.WriteLine(output);
                }
                else if (lines.IsCompleted) break;
                else host.Wait(1f / 30);
            }
            // as Unity's player: quitting ends the process, whatever threads the scripts still run (chat socket, file writer)
            Console.Out.Flush();
            Environment.Exit(0);
            return 0;
        }
    }
}
