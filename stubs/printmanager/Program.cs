// Stands in for the remote print manager server: the console program around PrintManagerStandIn.
using System;
using System.Threading;

namespace Stubs.PrintManager
{
    public static class Program
    {
        // PrintManagerStandIn.exe <port>
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: PrintManagerStandIn.exe <port>");
                return 2;
            }
            PrintManagerStandIn printManager = new PrintManagerStandIn(int.Parse(args[0]));
            printManager.Start();
            Console.WriteLine("print manager stand-in listening on 127.0.0.1:" + printManager.Port);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
