// Stands in for the ZPL label and kiosk printer on the network: the console program around PrinterStandIn.
using System;
using System.Threading;

namespace Stubs.Printer
{
    public static class Program
    {
        // PrinterStandIn.exe <port> <output-file> [--state <state-file>] [flag ...]
        // Flags: paperout headopen paused offline ribbonout labelwaiting bufferfull corruptram
        // undertemp overtemp cutterfault nearend. A state file, once it exists, holds the flags set
        // in their place and is re-read while running.
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: PrinterStandIn.exe <port> <output-file> [--state <state-file>] [flag ...]");
                return 2;
            }
            string stateFile = null;
            string flags = "";
            for (int i = 2; i < args.Length; i++)
            {
                if (args[i] == "--state" && i + 1 < args.Length)
                    stateFile = args[++i];
                else
                    flags += " " + args[i];
            }
            PrinterStandIn printer = new PrinterStandIn(int.Parse(args[0]), args[1], stateFile);
            printer.SetState(flags);
            printer.Start();
            Console.WriteLine("printer stand-in listening on 127.0.0.1:" + printer.Port + ", writing to " + args[1]);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
