// Stand-in for the studio's PHP game server: the console program that runs it on 127.0.0.1.
using System;
using System.Globalization;
using System.Threading;

namespace StudioServer
{
    public static class Program
    {
        private const int DefaultPort = 8765;

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0], CultureInfo.InvariantCulture) : DefaultPort;

            GameServer server = new GameServer(port);
            server.Start();
            Console.WriteLine("Game server stand-in listening on http://127.0.0.1:" + server.Port.ToString(CultureInfo.InvariantCulture));

            // Runs until the process is stopped (Ctrl+C).
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
