// Starts the stand-in server (see Server.cs): StandInServer.exe <data folder> [port]
using System;
using System.Threading;

namespace StandInServer
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("StandInServer <data folder> [port]");
                return 1;
            }
            var server = new Server(args[0]);
            server.Start(args.Length > 1 ? int.Parse(args[1]) : 0);
            // Tests that start the server as a process read the address from this line.
            Console.WriteLine("Listening on " + server.EndPoint);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
