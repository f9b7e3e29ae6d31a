using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Microsoft.PointOfService;
using Xunit;

namespace PosPrinterSO.Tests
{
    /// <summary>
    /// The text of PrintNormal: UPOS escape sequences to the ZPL fields the printer stand-in
    /// receives, and the sequences ValidateData refuses.
    /// </summary>
    public class TextTests
    {
        const PrinterStation Receipt = PrinterStation.Receipt;

        // An enabled 406 x 300 dot label printer (24 dot gap) at the stand-in, with the entries
        // given ("key=value").
        static PrivaVo Enable(PrinterStandInFixture printer, params string[] entries)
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
            so.Claim(1000);
            so.DeviceEnabled = true;
            return so;
        }

        // What the printer received during the calls, less the status queries.
        static string After(PrinterStandInFixture printer, Action calls)
        {
            int before = printer.Received().Length;
            calls();
            return printer.Received().Substring(before).Replace("~HS", "");
        }

        // What one PrintNormal call sends on continuous media.
        static string Continuous(string text)
        {
            using (PrinterStandInFixture printer = new PrinterStandInFixture())
            {
                PrivaVo so = Enable(printer, "continuous=ON", "trackingmode=CONTINUOUS");
                string sent = After(printer, () => so.PrintNormal(Receipt, text));
                so.Close();
                return sent;
            }
        }

        [Fact]
        public void PrintNormalSendsEachCallOnContinuousMedia()
        {
            // Bold prints the field again one dot to the right; the attributes hold for the call.
            Assert.Equal("^XA^LL48^FO173,0^ADN,18,10^FDTitle^FS^FO174,0^ADN,18,10^FDTitle^FS"
                + "^FO0,24^ADN,18,20^FDBig ^FS^FO370,24^ADN,18,10^FDend^FS^XZ",
                Continuous("ESC|cAESC|bCTitle\nESC|lAESC|!bCESC|2CBig ESC|1CESC|rAend\n"));
        }

        [Theory]
        [InlineData("ESC|cAHi", "^FO191,0^ADN,18,10^FDHi^FS")]
        [InlineData("ESC|rAHi", "^FO382,0^ADN,18,10^FDHi^FS")]
        [InlineData("ESC|2uCHi", "^FO0,0^ADN,18,10^FDHi^FS^FO0,18^GB24,2,2^FS")]
        [InlineData("ESC|3CHi", "^FO0,0^ADN,36,10^FDHi^FS")]
        [InlineData("ESC|4CHi", "^FO0,0^ADN,36,20^FDHi^FS")]
        [InlineData("ESC|3hCESC|2vCHi", "^FO0,0^ADN,36,30^FDHi^FS")]
        [InlineData("ESC|4CESC|bCESC|NHi", "^XA^LL24^FO0,0^ADN,18,10^FDHi^FS^XZ")]
        [InlineData("ESC|1fTHi", "^FO0,0^AFN,26,13^FDHi^FS")]
        [InlineData("ESC|3fTHi", "^FO0,0^A@N,23,17,E:Mono1.ttf^FDHi^FS")]
        [InlineData("ESC|2lFHi", ",48^ADN,18,10^FDHi^FS")]
        [InlineData("A^B~C", "^FO0,0^ADN,18,10^FH_^FDA_5EB_7EC^FS")]
        [InlineData("ESC|20Rs110h50w2a-1t-13d12eHi", "^BY2,3^BCN,50,Y,N,N,N^FD12^FS")]
        public void EscapeSequencesBecomeFields(string text, string fields)
        {
            Assert.Contains(fields, Continuous(text));
        }

        [Fact]
        public void LabelMediaKeepsTheLabelOpenUntilItIsFedCutOrFull()
        {
            using (PrinterStandInFixture printer = new PrinterStandInFixture())
            {
                PrivaVo so = Enable(printer);
                // A cut sequence sends the label with a cut, the first into the format the setup
                // left open; the text after it begins the next label.
                Assert.Equal("^FO0,0^ADN,18,10^FDzero^FS^MMC^XZ^XA^XZ^XA^LL48^FO0,0^ADN,18,10^FDone^FS^MMC^XZ^XA^XZ",
                    After(printer, () => so.PrintNormal(Receipt, "zero\nESC|100Pone\nESC|Ptwo\n")));
                Assert.Equal("", After(printer, () => so.PrintNormal(Receipt, "ESC|cAthree\n")));
                Assert.Equal("^XA^LL276^FO0,0^ADN,18,10^FDtwo^FS^FO173,24^ADN,18,10^FDthree^FS^XZ",
                    After(printer, () => so.MarkFeed(PrinterMarkFeeds.ToCutter)));

                // The twelfth line does not fit above the gap (276 - 24 = 252): the label goes.
                string full = After(printer, () => so.PrintNormal(Receipt, "1\n2\n3\n4\n5\n6\n7\n8\n9\n10\n11\n12\n"));
                Assert.StartsWith("^XA^LL276^FO0,0^ADN,18,10^FD1^FS^FO0,24^ADN,18,10^FD2^FS", full);
                Assert.EndsWith("^FO0,240^ADN,18,10^FD11^FS^XZ", full);
                Assert.Equal("^XA^LL276^FO0,0^ADN,18,10^FD12^FS^XZ", After(printer, () => so.Close()));
            }
        }

        [Fact]
        public void StoredBitmapAndRotatedText()
        {
            string file = Path.Combine(Path.GetTempPath(), "TextTests.bmp");
            using (Bitmap bitmap = new Bitmap(64, 32, PixelFormat.Format1bppIndexed))
                bitmap.Save(file, ImageFormat.Bmp);
            using (PrinterStandInFixture printer = new PrinterStandInFixture())
            {
                PrivaVo so = Enable(printer);
                so.SetBitmap(1, Receipt, file, 64, (int)PrintBitmapAlignment.Center);
                // The bitmap goes where it was stored to, centred; the text stays left.
                so.PrintNormal(Receipt, "ESC|1BLogo\n");
                Assert.Equal("^XA^LL276^FO0,0^ADN,18,10^FDLogo^FS^FO169,0^XGR:1_Normal.GRF,1,1^FS^XZ",
                    After(printer, () => so.MarkFeed(PrinterMarkFeeds.ToCutter)));

                // Right90 reads down from the top at the right edge; Left90 reads up, so its right
                // alignment ends at the top.
                Assert.Equal("^XA^LL276^FO382,0^ADR,18,10^FDdown^FS^XZ", After(printer, () =>
                {
                    so.RotatePrint(Receipt, PrintRotation.Right90);
                    so.PrintNormal(Receipt, "down");
                    so.RotatePrint(Receipt, PrintRotation.Normal);
                }));
                Assert.Equal("^XA^LL276^FO0,0^ADB,18,10^FDup^FS^XZ", After(printer, () =>
                {
                    so.RotatePrint(Receipt, PrintRotation.Left90);
                    so.PrintNormal(Receipt, "ESC|rAup");
                    so.RotatePrint(Receipt, PrintRotation.Normal);
                }));
                so.Close();
            }
        }

        [Theory]
        [InlineData("ESC|5CA", "Invalid Escape Sequence")]
        [InlineData("ESC|0hCA", "Invalid Escape Sequence")]
        [InlineData("ESC|101PA", "Invalid Escape Sequence")]
        [InlineData("ESC|9fTA", "Invalid Escape Sequence")]
        [InlineData("ESC|2BA", "Invalid Escape Sequence")]
        [InlineData("ESC|iCA", "Invalid Escape Sequence")]
        [InlineData("ESC|abcA", "Invalid Escape Sequence")]
        [InlineData("ESC|12", "Invalid Escape Sequence")]
        [InlineData("ESC|20Rs110h50w2a-1t-13d12", "Invalid inline barcode escape sequence")]
        [InlineData("ESC|20Rs110h50w2a-1t-99d12e", "Invalid barcode text Position")]
        [InlineData("ESC|5Eabc", "Invalid embedded escape sequence")]
        public void ValidateDataRefusesSequencesThatCannotBePrinted(string data, string message)
        {
            using (PrinterStandInFixture printer = new PrinterStandInFixture())
            {
                PrivaVo so = Enable(printer);
                PosControlException refused = Assert.Throws<PosControlException>(() => so.ValidateData(Receipt, "ok " + data));
                Assert.Equal(message, refused.Message);
                Assert.Equal(ErrorCode.Failure, refused.ErrorCode);
                // PrintNormal refuses it too, and leaves nothing for the label.
                Assert.Throws<PosControlException>(() => so.PrintNormal(Receipt, data));
                so.ValidateData(Receipt, "ESC|cAESC|bCESC|2uCESC|4CESC|!bCESC|1fTESC|2lFESC|30uFESC|50PESC|NESC|3Eabc ok");
                Assert.Equal("", After(printer, () => so.Close()));
            }
        }
    }
}
