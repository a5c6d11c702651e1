// Stand-in for the IRC server program: IRCServer.exe <session folder> serves the folder until it
// is stopped.
using System;
using System.Threading;

namespace IRCServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: IRCServer.exe <session folder>");
                return 2;
            }
            new Server(args[0]);
            Console.WriteLine("[irc] serving " + args[0] + " on tcp://localhost:18083 and tcp://localhost:18082");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
