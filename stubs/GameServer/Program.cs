// Stand-in of the game's servers, run as a program: `dotnet run --project stubs/GameServer -- --port 3000`.
// The port comes from --port, else the GAMESERVER_PORT setting, else 3000 (the client's ServerConfig
// default, so a client started without JALRIREN_SERVER finds it). It listens on 127.0.0.1 only.
using System;
using System.Threading;

namespace GameServer
{
    public static class Program
    {
        public const string PORT_ENV = "GAMESERVER_PORT";
        public const int DEFAULT_PORT = 3000;

        public static int Main(string[] args)
        {
            int port = DEFAULT_PORT;
            string dataDir = null;
            var env = Environment.GetEnvironmentVariable(PORT_ENV);
            if (!string.IsNullOrEmpty(env) && !int.TryParse(env, out port))
            {
                Console.Error.WriteLine(PORT_ENV + " is not a port number: " + env);
                return 2;
            }
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--port" && i + 1 < args.Length && int.TryParse(args[i + 1], out port)) i++;
                else if (args[i] == "--data" && i + 1 < args.Length) dataDir = args[++i];
                else
                {
                    Console.Error.WriteLine("usage: GameServer [--port N] [--data DIR]");
                    return 2;
                }
            }

            using (var server = StandInServer.Start(port, dataDir))
            {
                server.Log = Console.WriteLine;
                Console.WriteLine("GameServer: listening on " + server.BaseUrl + " (Ctrl+C stops it)");
                var stop = new ManualResetEventSlim();
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                AppDomain.CurrentDomain.ProcessExit += (s, e) => stop.Set();
                stop.Wait();
            }
            return 0;
        }
    }
}
