using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.PointOfService;
using Microsoft.Win32;
using Xunit;

namespace PosPrinterSO.Tests
{
    /// <summary>
    /// The jobs of shared/JOBS.md, run through the framework stand-in's public calls as a host makes
    /// them, against the printer stand-in over Ethernet.
    /// </summary>
    public class JobTests
    {
        const PrinterStation Receipt = PrinterStation.Receipt;
        static readonly string LogFolder = Path.Combine(Path.GetTempPath(), "PosPrinterSO.JobTests");

        // What the POS for .NET installation puts in the registry: the Logging key with the folder
        // of the logs.
        static JobTests()
        {
            Directory.CreateDirectory(LogFolder);
            string path = Environment.Is64BitOperatingSystem ? @"SOFTWARE\Wow6432Node\POSfor.Net\Logging" : @"SOFTWARE\POSfor.Net\Logging";
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(path))
                key.SetValue("Location", LogFolder);
        }

        // A label printer on 127.0.0.1 at the stand-in's port, with the entries given ("key=value").
        static PrivaVo Open(PrinterStandInFixture printer, params string[] entries)
        {
            Dictionary<string, string> configuration = new Dictionary<string, string>
            {
                { "InterfaceType", "ETHERNET" }, { "PortName", "127.0.0.1" }, { "PortNumber", printer.Port.ToString() },
                { "operationmode", "TEAR OFF" }, { "trackingmode", "NON CONTINUOUS" }, { "mirrorimage", "OFF" },
                { "darkness", "15" }, { "labelWidth", "406" }, { "labelLength", "300" }, { "mediaGap", "24" },
            };
            foreach (string entry in entries)
                configuration[entry.Split('=')[0]] = entry.Substring(entry.IndexOf('=') + 1);
            PrivaVo so = new PrivaVo();
            so.Configure(configuration);
            so.Open();
            return so;
        }

        static PrivaVo Enable(PrinterStandInFixture printer, params string[] entries)
        {
            PrivaVo so = Open(printer, entries);
            so.Claim(1000);
            so.DeviceEnabled = true;
            return so;
        }

        // What the printer received after the calls made so far, less what it had before.
        static string After(PrinterStandInFixture printer, Action calls)
        {
            int before = printer.Received().Length;
            calls();
            return printer.Received().Substring(before).Replace("~HS", "").Replace("~HQES", "");
        }

        static bool WaitFor(Func<bool> condition, int seconds = 8)
        {
            for (int i = 0; i < seconds * 10 && !condition(); i++)
                Thread.Sleep(100);
            return condition();
        }

        [Fact]
        public void OpenClaimEnableDisableReleaseClose()
        {
            using (PrinterStandInFixture printer = new PrinterStandInFixture())
            {
                PrivaVo so = Open(printer);
                Assert.Equal(PowerState.Unknown, so.PowerState);
                Assert.Contains("ZPL Service Object Bulid Version", File.ReadAllText(so.LogFile));
                so.Claim(1000);
                Assert.Contains("D", so.FontTypefaceList);
                so.DeviceEnabled = true;
                Assert.Equal(PowerState.Online, so.PowerState);
                Assert.StartsWith("^XA^HWE:*.*^XZ^XA~JSN^LT0^POI^MMT^PMN^PR2,2^MD15^MNY^PW406^LH0,0", printer.Received());
                Assert.True(WaitFor(() => printer.Received().Contains("~HS")));
                so.PrintNormal(Receipt, "open label");
                so.DeviceEnabled = false;
                Assert.Equal(PowerState.OffOffline, so.PowerState);
                string closing = After(printer, () => so.Close());
                Assert.Contains("^FDopen label^FS", closing);
                Assert.EndsWith("^XZ", closing);
                Assert.False(so.Claimed);
                int received = printer.Received().Length;
                Thread.Sleep(1500);
                Assert.Equal(received, printer.Received().Length);
            }
        }

        [Fact]
        public void PrintNormalBuffersALabelAndSendsContinuousMediaAtOnce()
        {
            using (PrinterStandInFixture printer = new PrinterStandInFixture())
            {
                PrivaVo so = Enable(printer);
                Assert.Equal("", After(printer, () => so.PrintNormal(Receipt, "ESC|cAESC|2CWide\nLeft")));
                Assert.Matches(@"^\^XA\^LL276\^FO\d+,0\^ADN,18,20\^FDWide\^FS.*\^FDLeft\^FS\^MMC\^XZ", After(printer, () => so.CutPaper(100)));
                so.Close();
            }
            using (PrinterStandInFixture printer = new PrinterStandInFixture())
            {
                PrivaVo so = Enable(printer, "continuous=ON");
                Assert.Contains("^FDRoll^FS^XZ", After(printer, () => so.PrintNormal(Receipt, "Roll\n")));
                so.Close();
            }
        }

        [Fact]
        public void PrintImmediateSendsEachCallIntoTheOpenLabel()
        {
            using (PrinterStandInFixture printer = new PrinterStandInFixture())
            {
                PrivaVo so = Enable(printer);
                Assert.Equal("^XA^FO0,0^ADN,18,10^FDFirst^FS", After(printer, () => so.PrintImmediate(Receipt, "First")));
                Assert.Equal("^FO0,24^ADN,18,10^FDSecond^FS", After(printer, () => so.PrintImmediate(Receipt, "Second")));
                Assert.Equal("^FO0,0^AFN,26,13^FD ^FS^MMC^XZ^XA^XZ", After(printer, () => so.CutPaper(100)));
                Assert.StartsWith("^XA^FO0,0", After(printer, () => so.PrintImmediate(Receipt, "Next label")));
                Assert.Equal("^XZ", After(printer, () => so.Close()));
            }
        }

        [Fact]
        public void PrintBarCodePlacesTheCodeOnTheLabel()
        {
            using (PrinterStandInFixture printer = new PrinterStandInFixture())
            {
                PrivaVo so = Enable(printer);
                so.PrintBarCode(Receipt, "12345", BarCodeSymbology.Code128, 50, 2, (int)BarCodeAlignment.Center, BarCodeTextPosition.Below);
                Assert.Matches(@"^\^XA\^LL276\^FO\d+,0\^BY2,3\^BCN,50,Y,N,N,N\^FD12345\^FS\^XZ$", After(printer, () => so.MarkFeed(PrinterMarkFeeds.ToCutter)));
                so.Close();
            }
        }

        [Fact]
        public void SetBitmapDownloadsTheImageAndPrintBitmapRecallsIt()
        {
            string file = Path.Combine(Path.GetTempPath(), "job-tests.bmp");
            using (Bitmap bitmap = new Bitmap(64, 16, PixelFormat.Format1bppIndexed))
                bitmap.Save(file, ImageFormat.Bmp);
            using (PrinterStandInFixture printer = new PrinterStandInFixture())
            {
                PrivaVo so = Enable(printer);
                Assert.Equal(4, Regex.Matches(After(printer, () => so.SetBitmap(1, Receipt, file, 64, -2)), "~DG").Count);
                string printed = After(printer, () =>
                {
                    so.PrintBitmap(Receipt, file, 64, (int)PrintBitmapAlignment.Right);
                    so.PrintNormal(Receipt, "ESC|1B\n");
                    so.CutPaper(100);
                });
                Assert.Matches(new Regex(@"^~DGR:MMJJ1000,128,8,.*\^XA\^LL276\^FO342,0\^XGR:MMJJ1000\^FS.*\^XGR:1_Normal\.GRF,1,1\^FS", RegexOptions.Singleline), printed);
                so.Close();
            }
            File.Delete(file);
        }

        [Fact]
        public void CutPaperCutsFullOrPartialWithTheKioskSettings()
        {
            using (PrinterStandInFixture printer = new PrinterStandInFixture())
            {
                PrivaVo so = Enable(printer, "operationmode=KIOSK", "cutAmount=3", "cutMargin=2", "presentMethod=1", "retractTimeout=5", "presenterLoopLength=60", "presentLength=100");
                Assert.Equal("^XA^FO0,0^AFN,26,13^FD ^FS^KV0,2,1,5,60^CN0^PN100^XZ^XA^XZ", After(printer, () => so.CutPaper(100)));
                Assert.StartsWith("^XA^FO0,0^AFN,26,13^FD ^FS^KV3,2,1,5,60", After(printer, () => so.CutPaper(40)));
                so.Close();
            }
        }

        [Fact]
        public void MarkFeedClosesTheOpenLabel()
        {
            using (PrinterStandInFixture printer = new PrinterStandInFixture())
            {
                PrivaVo so = Enable(printer);
                so.PrintNormal(Receipt, "Fed");
                Assert.Equal("^XA^LL276^FO0,0^ADN,18,10^FDFed^FS^XZ", After(printer, () => so.MarkFeed(PrinterMarkFeeds.ToCutter)));
                so.Close();
            }
        }

        [Fact]
        public void TransactionPrintValidatesAllThenPrintsInOrder()
        {
            using (PrinterStandInFixture printer = new PrinterStandInFixture())
            {
                PrivaVo so = Enable(printer);
                Assert.Equal("^XA^LL276^FO0,0^ADN,18,10^FDOne^FS^FO0,24^BY2,3^B3N,N,40,N,N^FD999^FS^XZ", After(printer, () =>
                {
                    so.TransactionPrint(Receipt, PrinterTransactionControl.Transaction);
                    so.PrintNormal(Receipt, "One");
                    so.PrintBarCode(Receipt, "999", BarCodeSymbology.Code39, 40, 2, -1, BarCodeTextPosition.None);
                    so.TransactionPrint(Receipt, PrinterTransactionControl.Normal);
                }));
                so.TransactionPrint(Receipt, PrinterTransactionControl.Transaction);
                so.PrintNormal(Receipt, "Fine");
                so.PrintNormal(Receipt, "ESC|zzzQ");
                Assert.Equal("", After(printer, () => Assert.Throws<PosControlException>(() => so.TransactionPrint(Receipt, PrinterTransactionControl.Normal))));
                so.Close();
            }
        }

        [Fact]
        public void RotatePrintTurnsTheText()
        {
            using (PrinterStandInFixture printer = new PrinterStandInFixture())
            {
                PrivaVo so = Enable(printer);
                Assert.Matches(@"^\^XA\^LL276\^FO\d+,\d+\^ADB,18,10\^FDLeft\^FS\^XZ\^XA\^LL276\^FO\d+,\d+\^ADR,18,10\^FDRight\^FS\^XZ$", After(printer, () =>
                {
                    so.RotatePrint(Receipt, PrintRotation.Left90);
                    so.PrintNormal(Receipt, "Left");
                    so.RotatePrint(Receipt, PrintRotation.Normal);
                    so.RotatePrint(Receipt, PrintRotation.Right90);
                    so.PrintNormal(Receipt, "Right");
                    so.RotatePrint(Receipt, PrintRotation.Normal);
                }));
                so.Close();
            }
        }

        [Fact]
        public void PageModePrintPlacesTheTextInThePrintArea()
        {
            using (PrinterStandInFixture printer = new PrinterStandInFixture())
            {
                PrivaVo so = Enable(printer);
                so.PageModePrintArea = new Rectangle(50, 20, 200, 100);
                so.PageModeVerticalPosition = 30;
                Assert.Contains("^FO50,50^ADN,18,10^FDPage^FS^XZ", After(printer, () =>
                {
                    so.PageModePrint(PageModePrintControl.PageMode);
                    so.PrintNormal(Receipt, "Page");
                    so.PageModePrint(PageModePrintControl.PrintSave);
                }));
                Assert.Throws<PosControlException>(() => so.PageModePrintArea = new Rectangle(300, 0, 200, 100));
                so.Close();
            }
        }

        [Fact]
        public void ValidateDataRefusesInvalidEscapeSequences()
        {
            using (PrinterStandInFixture printer = new PrinterStandInFixture())
            {
                PrivaVo so = Open(printer);
                so.ValidateData(Receipt, "ESC|cAESC|bCHello\u001b|2uC\u001b|3lF");
                foreach (string data in new[] { "ESC|zzzQ", "ESC|5C", "ESC|9B", "\u001b|10R123" })
                    Assert.Equal(ErrorCode.Failure, Assert.Throws<PosControlException>(() => so.ValidateData(Receipt, data)).ErrorCode);
                so.Close();
            }
        }

        [Fact]
        public void CheckHealthJudgesTheStatusAndPrintsTheTestLabel()
        {
            using (PrinterStandInFixture printer = new PrinterStandInFixture())
            {
                PrivaVo so = Enable(printer);
                Assert.Equal("Success", so.CheckHealth(HealthCheckLevel.Internal));
                Assert.Equal("Success", so.CheckHealthText);
                Assert.Contains("^GB53,0,8^FS", After(printer, () => Assert.Equal("Success", so.CheckHealth(HealthCheckLevel.External))));
                printer.SetState("headopen");
                Assert.Equal(ErrorCode.Offline, Assert.Throws<PosControlException>(() => so.CheckHealth(HealthCheckLevel.Internal)).ErrorCode);
                // Paper out is not one of RaiseCheckHealthError's faults: the answer is empty.
                printer.SetState("paperout");
                Assert.Equal("", so.CheckHealth(HealthCheckLevel.Internal));
                Assert.Equal("", so.CheckHealthText);
                so.Close();
            }
        }

        [Fact]
        public void DirectIOSendsTheDataAndRaisesTheEvent()
        {
            using (PrinterStandInFixture printer = new PrinterStandInFixture())
            {
                PrivaVo so = Enable(printer);
                List<int> events = new List<int>();
                so.DirectIOEvent += (sender, e) => events.Add(e.Data);
                Assert.Equal("^FDraw^FS^XZ", After(printer, () => Assert.Equal(7, so.DirectIO(0, 7, "^XA^FDraw^FS^XZ").Data)));
                Assert.Equal(new[] { 7 }, events);
                so.Close();
            }
        }

        [Fact]
        public void StatusPollReportsPaperHeadAndPowerAndReconnects()
        {
            using (PrinterStandInFixture printer = new PrinterStandInFixture())
            {
                PrivaVo so = Enable(printer, "IsNCR=ON");
                List<int> events = new List<int>();
                so.StatusUpdateEvent += (sender, e) => { lock (events) events.Add(e.Status); };
                printer.SetState("paperout", "headopen");
                Assert.True(WaitFor(() => so.RecEmpty && so.CoverOpen));
                printer.SetState();
                Assert.True(WaitFor(() => !so.RecEmpty && !so.CoverOpen && events.Contains(0x3F)));
                Assert.Equal(new[] { 0x1A, 0x3F }, events);

                printer.SetState("offline");
                Assert.True(WaitFor(() => events.Contains(2002)));
                Assert.Equal(PowerState.OffOffline, so.PowerState);
                Assert.Equal(ErrorCode.Illegal, Assert.Throws<PosControlException>(() => so.PrintNormal(Receipt, "refused")).ErrorCode);
                printer.SetState();
                Assert.Contains("~JSN", After(printer, () => Assert.True(WaitFor(() => events.Contains(2001)))));
                Assert.Equal(PowerState.Online, so.PowerState);
                so.Close();
            }
        }

        [Fact]
        public void KioskModeSetsUpThePresenterAndPollsTheErrorStatus()
        {
            using (PrinterStandInFixture printer = new PrinterStandInFixture())
            {
                PrivaVo so = Enable(printer, "operationmode=KIOSK", "presentLengthAdd=5", "cutMargin=2");
                Assert.Contains("~PL005^XA~JSB^LT0^POI^MMK^PMN^PR2,2^MD15^MNN^PW406^LL284^LH0,0^KV0,2,0,0,0^XZ", printer.Received());
                printer.SetState("paperout");
                Assert.True(WaitFor(() => so.RecEmpty));
                Assert.Contains("~HQES", printer.Received());
                Assert.DoesNotContain("~HS", printer.Received().Replace("~HQES", ""));
                so.Close();
            }
        }

        [Fact]
        public void PrintManagerTakesTheJobsAndIsPrinterReadyReadsTheStatus()
        {
            TcpListener manager = new TcpListener(IPAddress.Loopback, 0);
            manager.Start();
            using (PrinterStandInFixture printer = new PrinterStandInFixture())
            {
                PrivaVo so = Enable(printer);
                Assert.Equal(0, so.IsPrinterReady);
                printer.SetState("paperout");
                Assert.Equal(1, so.IsPrinterReady);
                printer.SetState();
                so.RemoteServerName = "127.0.0.1";
                so.RemotePortNo = ((IPEndPoint)manager.LocalEndpoint).Port.ToString();
                so.PMEnabled = true;
                Assert.Equal("", After(printer, () => so.PrintNormal(Receipt, "to the manager")));
                so.TransactionPrint(Receipt, PrinterTransactionControl.Transaction);
                so.PrintNormal(Receipt, "held");
                PosControlException refused = Assert.Throws<PosControlException>(() => so.TransactionPrint(Receipt, PrinterTransactionControl.Normal));
                Assert.Equal("No Printer Connected With the Print Manager", refused.Message);
                so.Close();
            }
            manager.Stop();
            using (PrinterStandInFixture printer = new PrinterStandInFixture())
            {
                PrivaVo so = Enable(printer, "devicetype=virtual");
                Assert.Equal(ErrorCode.Illegal, Assert.Throws<PosControlException>(() => so.PrintNormal(Receipt, "line mode")).ErrorCode);
                so.Close();
            }
        }

        [Fact]
        public void PrinterPropertiesKeepTheirValuesAndRecomputeLineMetrics()
        {
            using (PrinterStandInFixture printer = new PrinterStandInFixture())
            {
                PrivaVo so = Enable(printer);
                so.MapMode = MapMode.Metric;
                Assert.Equal(MapMode.Metric, so.MapMode);
                Assert.Equal(406 / 12, so.RecLineChars);
                Assert.Equal(18 * 2540 / 203, so.RecLineHeight);
                so.CharacterSet = 437;
                Assert.Equal(437, so.CharacterSet);
                Assert.Throws<PosControlException>(() => so.CharacterSet = 1252);
                so.RecLineSpacing = 30;
                Assert.Equal(30, so.RecLineSpacing);
                so.Close();
            }
        }

        [Fact]
        public void LogsAreWrittenWhereTheRegistrySaysAndSwitchedByLogSwitch()
        {
            using (PrinterStandInFixture printer = new PrinterStandInFixture())
            {
                PrivaVo so = Enable(printer);
                Assert.Equal(LogFolder + "\\ZPLSOAudit.log", so.LogFile);
                so.PrintNormal(Receipt, "logged line");
                Assert.Contains("logged line", File.ReadAllText(so.LogFile));
                so.LogSwitch = "OFF";
                so.PrintNormal(Receipt, "quiet line");
                Assert.DoesNotContain("quiet line", File.ReadAllText(so.LogFile));
                so.Close();
            }
        }

        [Fact]
        public void CallsOutOfStateAndAPrinterThatIsNotThereAreRefused()
        {
            using (PrinterStandInFixture printer = new PrinterStandInFixture())
            {
                PrivaVo so = Open(printer);
                Assert.Equal(ErrorCode.NotClaimed, Assert.Throws<PosControlException>(() => so.PrintNormal(Receipt, "x")).ErrorCode);
                so.Claim(1000);
                Assert.Equal(ErrorCode.Disabled, Assert.Throws<PosControlException>(() => so.PrintNormal(Receipt, "x")).ErrorCode);
                so.Close();
            }
            PrinterStandInFixture gone = new PrinterStandInFixture();
            gone.Dispose();
            PrivaVo orphan = Open(gone);
            Assert.Equal("Failed to open printer", Assert.Throws<PosControlException>(() => orphan.Claim(1000)).Message);
            Assert.False(orphan.Claimed);
            orphan.Close();
        }
    }
}
