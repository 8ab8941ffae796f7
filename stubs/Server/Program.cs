// Stand-in server entry point: `dotnet run --project stubs -- <dataFolder> [port]` serves the folder until stopped and prints its Url.
using System;
using System.Threading;

namespace Stubs.Server
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1) { Console.Error.WriteLine("usage: Stubs <dataFolder> [port]"); return 2; }
            using var server = new StandInServer(args[0], args.Length > 1 ? int.Parse(args[1]) : 0);
            Console.WriteLine(server.Url);
            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            stop.Wait();
            return 0;
        }
    }
}
