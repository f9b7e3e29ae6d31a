using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Threading;
using Stubs.Printer;
using Xunit;

// PrivaVo's Open writes the framework's Logging registry key and the shared log files: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PosPrinterSO.Tests
{
    /// <summary>
    /// The printer stand-in (stubs/printer) run in-process on a free 127.0.0.1 port, writing to a
    /// temporary file, and a PrivaVo set up against it as a host does. Use per test (using).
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

        /// <summary>
        /// A PrivaVo configured as a 406 x 300 dot label printer (24 dot gap) on 127.0.0.1 at this
        /// stand-in's port, the entries given ("key=value") added or replaced ("key" alone: removed),
        /// and opened.
        /// </summary>
        public PrivaVo Open(params string[] entries)
        {
            Dictionary<string, string> configuration = new Dictionary<string, string>
            {
                { "InterfaceType", "ETHERNET" }, { "PortName", "127.0.0.1" }, { "PortNumber", Port.ToString() },
                { "operationmode", "TEAR OFF" }, { "trackingmode", "NON CONTINUOUS" }, { "mirrorimage", "OFF" },
                { "darkness", "15" }, { "labelWidth", "406" }, { "labelLength", "300" }, { "mediaGap", "24" },
            };
            foreach (string entry in entries)
                if (entry.Contains("="))
                    configuration[entry.Split('=')[0]] = entry.Substring(entry.IndexOf('=') + 1);
                else
                    configuration.Remove(entry);
            PrivaVo so = new PrivaVo();
            so.Configure(configuration);
            so.Open();
            return so;
        }

        /// <summary>As Open, then claimed and enabled.</summary>
        public PrivaVo Enable(params string[] entries)
        {
            PrivaVo so = Open(entries);
            so.Claim(1000);
            so.DeviceEnabled = true;
            return so;
        }

        /// <summary>What the printer received during the calls, less the status queries.</summary>
        public string After(Action calls)
        {
            int before = Received().Length;
            calls();
            return Received().Substring(before).Replace("~HQES", "").Replace("~HS", "");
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

        /// <summary>Whether the condition holds within the seconds given, checked every 100 ms.</summary>
        public static bool WaitFor(Func<bool> condition, int seconds = 8)
        {
            for (int i = 0; i < seconds * 10 && !condition(); i++)
                Thread.Sleep(100);
            return condition();
        }

        /// <summary>A blank 1-bit BMP file of that size, deleted with the stand-in.</summary>
        public string BitmapFile(int width, int height)
        {
            string file = Path.ChangeExtension(outputFile, ".bmp");
            using (Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format1bppIndexed))
                bitmap.Save(file, ImageFormat.Bmp);
            return file;
        }

        public void Dispose()
        {
            printer.Stop();
            File.Delete(outputFile);
            File.Delete(Path.ChangeExtension(outputFile, ".bmp"));
        }
    }
}
