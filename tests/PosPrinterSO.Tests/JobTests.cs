/*
 * Runs print jobs through PrivaVo's public calls in the order a POS host makes them: Open, Claim,
 * DeviceEnabled, the print calls, then Close. PrinterStandInFixture's Open and Enable do the first
 * steps and take settings entries as "name=value" strings. Each test captures the ZPL the printer
 * gets during a call with After, or all of it with Received, and compares exact strings. The dot
 * positions asserted here therefore pin the service object's layout arithmetic on a 406-dot,
 * 203-dpi label. Buffered calls such as PrintNormal send nothing until CutPaper, MarkFeed, the end
 * of a transaction or Close closes the label. Continuous media and PrintImmediate send at once.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.PointOfService;
using Microsoft.Win32;
using Stubs.PrintManager;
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

        [Fact]
        public void OpenClaimEnableDisableReleaseClose()
        {
            using (PrinterStandInFixture printer = new PrinterStandInFixture())
            {
                PrivaVo so = printer.Open();
                // PowerState stays Unknown until the device is enabled. It becomes Online on
                // enable and OffOffline on disable.
                Assert.Equal(PowerState.Unknown, so.PowerState);
                Assert.Contains("ZPL Service Object Bulid Version", File.ReadAllText(so.LogFile));
                so.Claim(1000);
                // After Claim the font list includes D, the font of the ^AD fields that text lines
                // use.
                Assert.Contains("D", so.FontTypefaceList);
                so.DeviceEnabled = true;
                Assert.Equal(PowerState.Online, so.PowerState);
                // Enable first sends its setup, including ^PW406, the 406-dot print width that
                // every position in these tests is worked from.
                Assert.StartsWith("^XA^HWE:*.*^XZ^XA~JSN^LT0^POI^MMT^PMN^PR2,2^MD15^MNY^PW406^LH0,0", printer.Received());
                // ~HS arrives after the setup, not as part of it, so the test waits for it.
                Assert.True(PrinterStandInFixture.WaitFor(() => printer.Received().Contains("~HS")));
                so.PrintNormal(Receipt, "open label");
                so.DeviceEnabled = false;
                Assert.Equal(PowerState.OffOffline, so.PowerState);
                // The text printed while enabled was held in an open label until Close sent it and
                // ended it with ^XZ.
                string closing = printer.After(() => so.Close());
                Assert.Contains("^FDopen label^FS", closing);
                Assert.EndsWith("^XZ", closing);
                Assert.False(so.Claimed);
                int received = printer.Received().Length;
                // Nothing more may arrive after Close, so no status query follows it.
                Thread.Sleep(1500);
                Assert.Equal(received, printer.Received().Length);
            }
            using (PrinterStandInFixture printer = new PrinterStandInFixture())
            {
                // Without the mirror image and tracking mode entries the setup takes their defaults.
                PrivaVo so = printer.Enable("mirrorimage", "trackingmode");
                // Compared with the setup above, the only change is ^MNY becoming ^MNN.
                Assert.StartsWith("^XA^HWE:*.*^XZ^XA~JSN^LT0^POI^MMT^PMN^PR2,2^MD15^MNN^PW406^LH0,0", printer.Received());
                so.Close();
            }
        }

        [Fact]
        public void PrintNormalBuffersALabelAndSendsContinuousMediaAtOnce()
        {
            using (PrinterStandInFixture printer = new PrinterStandInFixture())
            {
                PrivaVo so = printer.Enable();
                // Centring and double width hold for the call: cells of 2 x 12 dots, (406 - 4 * 24) / 2.
                Assert.Equal("", printer.After(() => so.PrintNormal(Receipt, "ESC|cAESC|2CWide\nNext")));
                // The PrintNormal call above sent nothing; the cut sends the whole label. Each
                // four-character line is 96 dots wide, so (406 - 96) / 2 = 155, and the second
                // line sits one 24-dot line below the first. ^MMC and an empty ^XA^XZ follow.
                Assert.Equal("^XA^LL276^FO155,0^ADN,18,20^FDWide^FS^FO155,24^ADN,18,20^FDNext^FS^MMC^XZ^XA^XZ", printer.After(() => so.CutPaper(100)));
                so.Close();
            }
            using (PrinterStandInFixture printer = new PrinterStandInFixture())
            {
                PrivaVo so = printer.Enable("continuous=ON");
                // With continuous=ON the line goes out during the call as its own label, 24 dots
                // long.
                Assert.Equal("^XA^LL24^FO0,0^ADN,18,10^FDRoll^FS^XZ", printer.After(() => so.PrintNormal(Receipt, "Roll\n")));
                so.Close();
            }
        }

        [Fact]
        public void PrintImmediateSendsEachCallIntoTheOpenLabel()
        {
            using (PrinterStandInFixture printer = new PrinterStandInFixture())
            {
                PrivaVo so = printer.Enable();
                // The first immediate call opens the label with ^XA and sends its field at once.
                Assert.Equal("^XA^FO0,0^ADN,18,10^FDFirst^FS", printer.After(() => so.PrintImmediate(Receipt, "First")));
                // Later calls add only their field, one 24-dot line further down, with no ^XA.
                Assert.Equal("^FO0,24^ADN,18,10^FDSecond^FS", printer.After(() => so.PrintImmediate(Receipt, "Second")));
                // CutPaper closes the open immediate label after a blank ^AF field.
                Assert.Equal("^FO0,0^AFN,26,13^FD ^FS^MMC^XZ^XA^XZ", printer.After(() => so.CutPaper(100)));
                // After the cut, the next immediate call opens a new label.
                Assert.StartsWith("^XA^FO0,0", printer.After(() => so.PrintImmediate(Receipt, "Next label")));
                // Close ends that label by sending only ^XZ.
                Assert.Equal("^XZ", printer.After(() => so.Close()));
            }
        }

        [Fact]
        public void PrintBarCodeAlignsA1DCodeByItsWidthAndA2DCodeByThePrintersReply()
        {
            using (PrinterStandInFixture printer = new PrinterStandInFixture())
            {
                PrivaVo so = printer.Enable();
                // Code 128 "ABCDE" is 180 dots wide at module 2: centred on 406 dots. The QR code
                // is measured by the printer (21 modules of 3 dots) and right-aligned by that box
                // and its 10-dot margin: 406 - 73, below the first: 80 dots, 45 for its text, 10 apart.
                Assert.Equal("", printer.After(() =>
                    so.PrintBarCode(Receipt, "ABCDE", BarCodeSymbology.Code128, 80, 2, (int)BarCodeAlignment.Center, BarCodeTextPosition.Below)));
                // The Code 128 call above sent nothing. This QR call sends a label of its own at
                // once, because the QR size comes from the printer's reply.
                Assert.Equal("^XA^HB^FO0,0^BQN,2,3^FDQA,HELLO^FS^XZ", printer.After(() =>
                    so.PrintBarCode(Receipt, "HELLO", BarCodeSymbology.QRCode, 3, 2, (int)BarCodeAlignment.Right, BarCodeTextPosition.None)));
                // Both codes arrive in the label that MarkFeed closes. Code 128 sits at x = (406 -
                // 180) / 2 = 113. The QR code sits at x = 406 - (21 * 3 + 10) = 333 and y = 80 +
                // 45 + 10 = 135.
                Assert.Equal("^XA^LL276^FO113,0^BY2,3^BCN,80,Y,N,N,N^FDABCDE^FS^FO333,135^BQN,2,3^FDQA,HELLO^FS^XZ",
                    printer.After(() => so.MarkFeed(PrinterMarkFeeds.ToCutter)));
                // A subset switch inside one Code128Parsed code leaves the next Code 128 centred as before.
                so.PrintBarCode(Receipt, "{Bab{C1234", BarCodeSymbology.Code128Parsed, 80, 2, (int)BarCodeAlignment.Center, BarCodeTextPosition.Below);
                // MarkFeed started a new label, so the parsed code takes y 0. The Code 128 after
                // it lands at x 113, y 135, as in the first label.
                Assert.Contains("^FO113,135^BY2,3^BCN,80,Y,N,N,N^FDABCDE^FS", printer.After(() =>
                {
                    so.PrintBarCode(Receipt, "ABCDE", BarCodeSymbology.Code128, 80, 2, (int)BarCodeAlignment.Center, BarCodeTextPosition.Below);
                    so.MarkFeed(PrinterMarkFeeds.ToCutter);
                }));
                so.Close();
            }
        }

        [Fact]
        public void SetBitmapDownloadsTheImageAndPrintBitmapRecallsIt()
        {
            using (PrinterStandInFixture printer = new PrinterStandInFixture())
            {
                string file = printer.BitmapFile(64, 16);
                PrivaVo so = printer.Enable();
                // One download a slot for each orientation.
                Assert.Equal(4, Regex.Matches(printer.After(() => so.SetBitmap(1, Receipt, file, 64, -2)), "~DG").Count);
                string printed = printer.After(() =>
                {
                    so.PrintBitmap(Receipt, file, 64, (int)PrintBitmapAlignment.Right);
                    so.MarkFeed(PrinterMarkFeeds.ToCutter);
                });
                // The 64 x 16 bitmap is downloaded as 128 bytes, 8 per row (64 dots / 8 bits),
                // ahead of the label that recalls it. Right alignment puts it at x = 406 - 64 =
                // 342, and the label ends by deleting the image with ^IDR.
                Assert.Matches(new Regex(@"^~DGR:MMJJ1000,128,8,[0-9A-F,:\r\n]*\^XA\^LL276\^FO342,0\^XGR:MMJJ1000\^FS\^IDR:MMJJ1000,1,1\^FS\^XZ$"), printed);
                // A GRF file is sent as it is under the new name, even where its own name is in its data.
                string grf = Path.ChangeExtension(file, ".grf");
                File.WriteAllText(grf, "~DGR:12,2,1,12\r\n12\r\n");
                // The GRF goes out by itself, with no label around it, under the next name,
                // MMJJ1001, after MMJJ1000. Only the name in its header changes.
                Assert.Equal("~DGR:MMJJ1001,2,1,12\r\n12", printer.After(() => so.PrintBitmap(Receipt, grf, 8, -1)));
                File.Delete(grf);
                so.Close();
            }
        }

        [Fact]
        public void CutPaperCutsFullOrPartialWithTheKioskSettings()
        {
            using (PrinterStandInFixture printer = new PrinterStandInFixture())
            {
                PrivaVo so = printer.Enable("operationmode=KIOSK", "cutAmount=3", "cutMargin=2", "presentMethod=1", "retractTimeout=5", "presenterLoopLength=60", "presentLength=100");
                // At 100 per cent the ^KV field starts with 0. Its other fields take cutMargin,
                // presentMethod, retractTimeout and presenterLoopLength in that order.
                Assert.Equal("^XA^FO0,0^AFN,26,13^FD ^FS^KV0,2,1,5,60^CN0^PN100^XZ^XA^XZ", printer.After(() => so.CutPaper(100)));
                // A cut of 40 puts cutAmount=3 first in ^KV.
                Assert.StartsWith("^XA^FO0,0^AFN,26,13^FD ^FS^KV3,2,1,5,60", printer.After(() => so.CutPaper(40)));
                so.Close();
            }
        }

        [Fact]
        public void MarkFeedClosesTheOpenLabel()
        {
            using (PrinterStandInFixture printer = new PrinterStandInFixture())
            {
                PrivaVo so = printer.Enable();
                so.PrintNormal(Receipt, "Fed");
                // MarkFeed sends the buffered label with its 276-dot length and ^XZ, but with no
                // ^MMC cut.
                Assert.Equal("^XA^LL276^FO0,0^ADN,18,10^FDFed^FS^XZ", printer.After(() => so.MarkFeed(PrinterMarkFeeds.ToCutter)));
                so.Close();
            }
        }

        [Fact]
        public void TransactionPrintValidatesAllThenPrintsInOrder()
        {
            using (PrinterStandInFixture printer = new PrinterStandInFixture())
            {
                PrivaVo so = printer.Enable();
                // Inside a transaction both calls are held. They go out together, in call order,
                // when Normal ends the transaction.
                Assert.Equal("^XA^LL276^FO0,0^ADN,18,10^FDOne^FS^FO0,24^BY2,3^B3N,N,40,N,N^FD999^FS^XZ", printer.After(() =>
                {
                    so.TransactionPrint(Receipt, PrinterTransactionControl.Transaction);
                    so.PrintNormal(Receipt, "One");
                    so.PrintBarCode(Receipt, "999", BarCodeSymbology.Code39, 40, 2, -1, BarCodeTextPosition.None);
                    so.TransactionPrint(Receipt, PrinterTransactionControl.Normal);
                }));
                so.TransactionPrint(Receipt, PrinterTransactionControl.Transaction);
                so.PrintNormal(Receipt, "Fine");
                so.PrintNormal(Receipt, "ESC|zzzQ");
                // The invalid escape was accepted when printed, but it makes the ending call
                // throw, and nothing of the transaction, not even Fine, is sent.
                Assert.Equal("", printer.After(() => Assert.Throws<PosControlException>(() => so.TransactionPrint(Receipt, PrinterTransactionControl.Normal))));
                so.Close();
            }
        }

        [Fact]
        public void RotatePrintTurnsTheText()
        {
            using (PrinterStandInFixture printer = new PrinterStandInFixture())
            {
                PrivaVo so = printer.Enable();
                // Right90 reads down from the top at the right edge; Left90 reads up, so its right
                // alignment ends at the top.
                Assert.Equal("^XA^LL276^FO382,0^ADR,18,10^FDdown^FS^XZ^XA^LL276^FO0,0^ADB,18,10^FDup^FS^XZ", printer.After(() =>
                {
                    // The two lines arrive as two separate labels. Right90 text sits at x 382, 24
                    // dots in from the 406-dot edge, with ^ADR; Left90 text uses ^ADB.
                    so.RotatePrint(Receipt, PrintRotation.Right90);
                    so.PrintNormal(Receipt, "down");
                    so.RotatePrint(Receipt, PrintRotation.Normal);
                    so.RotatePrint(Receipt, PrintRotation.Left90);
                    so.PrintNormal(Receipt, "ESC|rAup");
                    so.RotatePrint(Receipt, PrintRotation.Normal);
                }));
                // A Right90 barcode (50 high) after a text line lies inside the 406-dot label, left of the line.
                string right90 = printer.After(() =>
                {
                    so.RotatePrint(Receipt, PrintRotation.Right90);
                    so.PrintNormal(Receipt, "text\n");
                    so.PrintBarCode(Receipt, "4711", BarCodeSymbology.Code39, 50, 2, -1, BarCodeTextPosition.Below);
                    so.RotatePrint(Receipt, PrintRotation.Normal);
                });
                // The positions are read back from the output, and only the relation between them
                // is checked.
                int textX = int.Parse(Regex.Match(right90, @"\^FO(\d+),\d+\^ADR").Groups[1].Value);
                int codeX = int.Parse(Regex.Match(right90, @"\^FO(\d+),\d+\^BY").Groups[1].Value);
                // Rotated, the code's 50-dot height runs along x. Its far edge, x plus 50, must
                // lie inside the label and at or left of the text line's x.
                Assert.InRange(codeX + 50, 50, Math.Min(textX, 406));
                so.Close();
            }
        }

        [Fact]
        public void PageModePrintPlacesTheTextInThePrintArea()
        {
            using (PrinterStandInFixture printer = new PrinterStandInFixture())
            {
                PrivaVo so = printer.Enable();
                so.PageModePrintArea = new Rectangle(50, 20, 200, 100);
                so.PageModeVerticalPosition = 30;
                // The text lands at the area's left edge, x 50, and at the area's top plus the
                // vertical position: 20 + 30 = 50.
                Assert.Contains("^FO50,50^ADN,18,10^FDPage^FS^XZ", printer.After(() =>
                {
                    so.PageModePrint(PageModePrintControl.PageMode);
                    so.PrintNormal(Receipt, "Page");
                    so.PageModePrint(PageModePrintControl.PrintSave);
                }));
                // An area starting at x 300 and 200 wide would end at 500, past the 406-dot width,
                // so it is refused.
                Assert.Throws<PosControlException>(() => so.PageModePrintArea = new Rectangle(300, 0, 200, 100));
                so.Close();
            }
        }

        [Fact]
        public void ValidateDataRefusesInvalidEscapeSequences()
        {
            using (PrinterStandInFixture printer = new PrinterStandInFixture())
            {
                PrivaVo so = printer.Open();
                // A device that is only opened can validate. Escapes are accepted both written out
                // as "ESC|" and as the real escape character.
                so.ValidateData(Receipt, "ESC|cAESC|bCHello\u001b|2uC\u001b|3lF");
                PosControlException refused = Assert.Throws<PosControlException>(() => so.ValidateData(Receipt, "ESC|zzzQ"));
                Assert.Equal("Invalid Escape Sequence", refused.Message);
                Assert.Equal(ErrorCode.Failure, refused.ErrorCode);
                so.Close();
            }
        }

        [Fact]
        public void CheckHealthJudgesTheStatusAndPrintsTheTestLabel()
        {
            using (PrinterStandInFixture printer = new PrinterStandInFixture())
            {
                PrivaVo so = printer.Enable();
                // Internal and External return "Success" and also leave it in CheckHealthText.
                Assert.Equal("Success", so.CheckHealth(HealthCheckLevel.Internal));
                Assert.Equal("Success", so.CheckHealthText);
                // External prints a test label, recognised here by its ^GB53,0,8 box.
                Assert.Contains("^GB53,0,8^FS", printer.After(() => Assert.Equal("Success", so.CheckHealth(HealthCheckLevel.External))));
                printer.SetState("headopen");
                // Head open fails the check with an Offline error instead of returning a result.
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
                PrivaVo so = printer.Enable();
                List<int> events = new List<int>();
                so.DirectIOEvent += (sender, e) => events.Add(e.Data);
                // DirectIO returns the given number as Data, sends the string, and raises one
                // DirectIOEvent carrying that number.
                Assert.Equal("^FDraw^FS^XZ", printer.After(() => Assert.Equal(7, so.DirectIO(0, 7, "^XA^FDraw^FS^XZ").Data)));
                Assert.Equal(new[] { 7 }, events);
                so.Close();
            }
        }

        [Fact]
        public void StatusPollReportsPaperHeadAndPowerAndReconnects()
        {
            using (PrinterStandInFixture printer = new PrinterStandInFixture())
            {
                PrivaVo so = printer.Enable("IsNCR=ON");
                List<int> events = new List<int>();
                // The handler adds under a lock because updates arrive from status polling while
                // the test thread reads the list.
                so.StatusUpdateEvent += (sender, e) => { lock (events) events.Add(e.Status); };
                printer.SetState("paperout", "headopen");
                // RecEmpty and CoverOpen change through polling, not through any call made here,
                // so the test waits for them.
                Assert.True(PrinterStandInFixture.WaitFor(() => so.RecEmpty && so.CoverOpen));
                printer.SetState();
                Assert.True(PrinterStandInFixture.WaitFor(() => !so.RecEmpty && !so.CoverOpen && events.Contains(0x3F)));
                // Exactly two status events arrive, 0x1A before 0x3F, with no repeat while the
                // state stayed the same.
                Assert.Equal(new[] { 0x1A, 0x3F }, events);

                printer.SetState("offline");
                // Going offline shows as event 2002 and PowerState OffOffline. Prints are refused
                // with Illegal until the printer answers again.
                Assert.True(PrinterStandInFixture.WaitFor(() => events.Contains(2002)));
                Assert.Equal(PowerState.OffOffline, so.PowerState);
                Assert.Equal(ErrorCode.Illegal, Assert.Throws<PosControlException>(() => so.PrintNormal(Receipt, "refused")).ErrorCode);
                printer.SetState();
                // When the printer answers again, the service object sends its setup again, with
                // ~JSN, and raises 2001.
                Assert.Contains("~JSN", printer.After(() => Assert.True(PrinterStandInFixture.WaitFor(() => events.Contains(2001)))));
                Assert.Equal(PowerState.Online, so.PowerState);
                so.Close();
            }
        }

        [Fact]
        public void KioskModeSetsUpThePresenterAndPollsTheErrorStatus()
        {
            using (PrinterStandInFixture printer = new PrinterStandInFixture())
            {
                PrivaVo so = printer.Enable("operationmode=KIOSK", "presentLengthAdd=5", "cutMargin=2", "additionalStatusCheck=ON", "StatusUpdate=ON");
                // Kiosk mode changes the setup. presentLengthAdd=5 becomes ~PL005, ~JSB replaces
                // ~JSN, ^MMK, ^MNN and ^LL284 appear, and ^KV carries cutMargin 2.
                Assert.Contains("~PL005^XA~JSB^LT0^POI^MMK^PMN^PR2,2^MD15^MNN^PW406^LL284^LH0,0^KV0,2,0,0,0^XZ", printer.Received());
                // A healthy printer's status check gives no result of its own; the cut still returns one.
                Assert.NotNull(so.CutPaper(100));
                printer.SetState("paperout");
                Assert.True(PrinterStandInFixture.WaitFor(() => so.RecEmpty));
                Assert.Contains("~HQES", printer.Received());
                // With additionalStatusCheck on, polling uses ~HQES only and sends no ~HS.
                Assert.DoesNotContain("~HS", printer.Received().Replace("~HQES", ""));
                so.Close();
            }
        }

        [Fact]
        public void PrintManagerTakesTheJobsAndIsPrinterReadyReadsTheStatus()
        {
            PrintManagerStandIn manager = new PrintManagerStandIn(0);
            manager.Start();
            using (PrinterStandInFixture printer = new PrinterStandInFixture())
            {
                PrivaVo so = printer.Enable();
                // IsPrinterReady reads the status when asked: 0 with no faults, 1 with paper out.
                Assert.Equal(0, so.IsPrinterReady);
                printer.SetState("paperout");
                Assert.Equal(1, so.IsPrinterReady);
                printer.SetState();
                so.RemoteServerName = "127.0.0.1";
                so.RemotePortNo = manager.Port.ToString();
                so.PMEnabled = true;
                Assert.Equal("", printer.After(() => so.PrintNormal(Receipt, "to the manager")));
                so.TransactionPrint(Receipt, PrinterTransactionControl.Transaction);
                so.PrintNormal(Receipt, "held");
                // The manager accepts the connection, yet the end of the transaction is refused
                // with this message.
                PosControlException refused = Assert.Throws<PosControlException>(() => so.TransactionPrint(Receipt, PrinterTransactionControl.Normal));
                Assert.Equal("No Printer Connected With the Print Manager", refused.Message);
                so.Close();
            }
            manager.Stop();
        }

        [Fact]
        public void PrinterPropertiesKeepTheirValuesAndRecomputeLineMetrics()
        {
            using (PrinterStandInFixture printer = new PrinterStandInFixture())
            {
                PrivaVo so = printer.Enable();
                // Right after enable, in dots, from the default font (12 dots a character, 18 high).
                Assert.Equal(406 / 12, so.RecLineChars);
                Assert.Equal(18, so.RecLineHeight);
                Assert.Equal(406, so.RecLineWidth);
                Assert.NotEmpty(so.RecLineCharsList);
                so.MapMode = MapMode.Metric;
                // Metric units are hundredths of a millimetre, so 18 dots at 203 dpi give 18 *
                // 2540 / 203 = 225.
                Assert.Equal(18 * 2540 / 203, so.RecLineHeight);
                Assert.Throws<PosControlException>(() => so.CharacterSet = 1252);
                so.Close();
            }
        }

        [Fact]
        public void LogsAreWrittenWhereTheRegistrySaysAndSwitchedByLogSwitch()
        {
            using (PrinterStandInFixture printer = new PrinterStandInFixture())
            {
                PrivaVo so = printer.Enable();
                // On a 64-bit OS the key is read under Wow6432Node, the 32-bit registry view.
                string key = (Environment.Is64BitOperatingSystem ? @"SOFTWARE\Wow6432Node" : "SOFTWARE") + @"\POSfor.Net\Logging";
                // The log is ZPLSOAudit.log in the folder named by the Location value.
                Assert.Equal(Registry.LocalMachine.OpenSubKey(key).GetValue("Location") + "\\ZPLSOAudit.log", so.LogFile);
                so.PrintNormal(Receipt, "logged line");
                Assert.Contains("logged line", File.ReadAllText(so.LogFile));
                // Setting LogSwitch to OFF keeps later calls out of the log file.
                so.LogSwitch = "OFF";
                so.PrintNormal(Receipt, "quiet line");
                Assert.DoesNotContain("quiet line", File.ReadAllText(so.LogFile));
                so.Close();
            }
        }

        [Fact]
        public void CallsOutOfStateOnAVirtualDeviceOrWithoutAPrinterAreRefused()
        {
            using (PrinterStandInFixture printer = new PrinterStandInFixture())
            {
                PrivaVo so = printer.Open();
                // Print calls need a claim first and then an enabled device; each missing step has
                // its own error code.
                Assert.Equal(ErrorCode.NotClaimed, Assert.Throws<PosControlException>(() => so.PrintNormal(Receipt, "x")).ErrorCode);
                so.Claim(1000);
                Assert.Equal(ErrorCode.Disabled, Assert.Throws<PosControlException>(() => so.PrintNormal(Receipt, "x")).ErrorCode);
                so.Close();
            }
            using (PrinterStandInFixture printer = new PrinterStandInFixture())
            {
                PrivaVo so = printer.Enable("devicetype=virtual");
                // A virtual device refuses line-mode printing with Illegal.
                Assert.Equal(ErrorCode.Illegal, Assert.Throws<PosControlException>(() => so.PrintNormal(Receipt, "line mode")).ErrorCode);
                so.Close();
            }
            // Once the fixture is disposed, nothing listens on its port, so no printer can be
            // reached.
            PrinterStandInFixture gone = new PrinterStandInFixture();
            gone.Dispose();
            PrivaVo orphan = gone.Open();
            // Open succeeds without a printer; Claim is the call that connects, so Claim throws.
            Assert.Equal("Failed to open printer", Assert.Throws<PosControlException>(() => orphan.Claim(1000)).Message);
            // After the failed Claim the object is unclaimed and can still be closed.
            Assert.False(orphan.Claimed);
            orphan.Close();
        }
    }
}
