// Stand-in for the invoicing gateway, written to run the add-in on this machine.
// Starts the in-memory gateway on 127.0.0.1:PORT (args[0], default 8765) and runs until killed.
using System;
using System.IO;
using System.Threading;

namespace Gateway
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = 8765;
            if (args.Length > 0 && !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: Gateway.exe [port]");
                Environment.Exit(2);
            }
            var stdout = new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true };
            Console.SetOut(stdout);

            var server = new GatewayServer(port, Console.Out);
            server.Start();
            Console.WriteLine("Gateway stand-in listening on " + server.BaseUrl);
            // Stdin may be /dev/null when started in the background, so just block until killed.
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
