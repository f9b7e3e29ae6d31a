using System;
using System.IO;
using System.Text;
using System.Threading;
using Stubs.Printer;

namespace PosPrinterSO.Tests
{
    /// <summary>
    /// The printer stand-in (stubs/printer) run in-process on a free 127.0.0.1 port, writing to a
    /// temporary file. Use per test (using) or as an xunit class fixture.
    /// </summary>
    public sealed class PrinterStandInFixture : IDisposable
    {
        readonly PrinterStandIn printer;
        readonly string outputFile = Path.GetTempFileName();

        public int Port => printer.Port;

        public PrinterStandInFixture()
        {
            printer = new PrinterStandIn(0, outputFile, null);
            printer.Start();
        }

        /// <summary>Everything received so far, once nothing new came for 100 ms (at most 3 s).</summary>
        public string Received()
        {
            long length = -1;
            for (int i = 0; i < 30 && new FileInfo(outputFile).Length != length; i++)
            {
                length = new FileInfo(outputFile).Length;
                Thread.Sleep(100);
            }
            using (FileStream input = new FileStream(outputFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (StreamReader reader = new StreamReader(input, Encoding.GetEncoding(28591)))
                return reader.ReadToEnd();
        }

        /// <summary>Sets the named flags, clears the rest (see PrinterStandIn.SetState); none = all clear.</summary>
        public void SetState(params string[] flags) => printer.SetState(string.Join(" ", flags));

        public void Dispose()
        {
            printer.Stop();
            File.Delete(outputFile);
        }
    }
}
