using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Microsoft.PointOfService;
using PosPrinterSO.BarCodeDetails;
using Xunit;

namespace PosPrinterSO.Tests
{
    public class BarcodeTests
    {
        static IBarCodeItem Measure(BarCodeSymbology symbology, string data, int module)
        {
            return BarCodeFactory.createBarCode(symbology, module, 100, data, 0, 1, 1, "", 1);
        }

        [Fact]
        public void MeasuresPrintedSizeFromTheSymbologyStructure()
        {
            // Code 128 in subset B: start, 5 data symbols and check of 11 modules, stop of 13.
            Assert.Equal((11 * 7 + 13) * 2, Measure(BarCodeSymbology.Code128, "ABCDE", 2).getActualBarCodeWidth());
            // A subset C start packs the six digits into three symbols.
            Assert.Equal(11 * 5 + 13, Measure(BarCodeSymbology.Code128Parsed, ">;123456", 1).getActualBarCodeWidth());
            // Code 39 at 3:1: 16 modules per character with start and stop, less the last gap.
            Assert.Equal(16 * 5 - 1, Measure(BarCodeSymbology.Code39, "ABC", 1).getActualBarCodeWidth());
            // ITF pads an odd digit count to whole pairs: 4 digits of 9, start and stop 9.
            Assert.Equal(9 * 4 + 9, Measure(BarCodeSymbology.Itf, "123", 1).getActualBarCodeWidth());
            // Codabar: digits 11 modules, '+' 13, start and stop 13, a gap between characters.
            Assert.Equal(11 + 13 + 26 + 3, Measure(BarCodeSymbology.Codabar, "1+", 1).getActualBarCodeWidth());
            // EAN-13 is 95 modules and the leading digit's zone whatever the data.
            IBarCodeItem ean = Measure(BarCodeSymbology.EanJan13, "400638133393", 3);
            Assert.Equal(104 * 3, ean.getActualBarCodeWidth());
            Assert.Equal(3, ean.getNarrowWidth());
            Assert.Equal(100, ean.getActualBarCodeHeight());

            // GS1 DataBar has a fixed 96 x 33 module shape; 2D codes are left to the printer.
            IBarCodeItem databar = Measure(BarCodeSymbology.Gs1DataBar, "0123456789012", 2);
            Assert.Equal(192, databar.getActualBarCodeWidth());
            Assert.Equal(66, databar.getActualBarCodeHeight());
            IBarCodeItem qr = Measure(BarCodeSymbology.QRCode, "HELLO", 3);
            Assert.Equal(0, qr.getActualBarCodeWidth());
            Assert.Equal(0, qr.getActualBarCodeHeight());
        }

        [Fact]
        public void PrintBarCodeRefusesWhatDoesNotFitOrCannotBePlaced()
        {
            using (PrinterStandInFixture printer = new PrinterStandInFixture())
            {
                PrivaVo so = printer.Enable();
                PosControlException Refused(string data, BarCodeSymbology symbology, int height, int width, int alignment) =>
                    Assert.Throws<PosControlException>(() => so.PrintBarCode(PrinterStation.Receipt, data, symbology, height, width, alignment, BarCodeTextPosition.None));
                PosControlException refused = Refused("400638133393", BarCodeSymbology.EanJan13, 50, 2, (int)BarCodeAlignment.Center);
                Assert.Equal("Center/Right justification not supported for EanJan13", refused.Message);
                Assert.Equal(ErrorCode.Illegal, refused.ErrorCode);
                // 26 symbols of 11 modules and the stop at module 2: 598 dots on a 406-dot line.
                Assert.Equal("Barcode width exceeds the print area width.", Refused(new string('A', 24), BarCodeSymbology.Code128, 50, 2, -1).Message);
                // The label is 300 dots long.
                Assert.Equal("Barcode height exceeds the print area height.", Refused("ABC", BarCodeSymbology.Code128, 301, 2, -1).Message);
                // A 2D code needs the printer's size reply.
                printer.SetState("offline");
                refused = Refused("HELLO", BarCodeSymbology.QRCode, 3, 2, -1);
                Assert.Equal("Printer not connected", refused.Message);
                Assert.Equal(ErrorCode.Offline, refused.ErrorCode);
                printer.SetState();
                Assert.Equal("", printer.After(() => so.Close()));
            }
        }

        [Fact]
        public void PrintBitmapOnContinuousMediaIsSentOnce()
        {
            using (PrinterStandInFixture printer = new PrinterStandInFixture())
            {
                PrivaVo so = printer.Enable("continuous=ON", "trackingmode=CONTINUOUS");
                Assert.Contains("^XGR:MMJJ1000^FS", printer.After(() => so.PrintBitmap(PrinterStation.Receipt, printer.BitmapFile(64, 16), 64, -1)));
                // The bitmap's format went at once: what follows is sent without it.
                Assert.Equal("^XA^LL60^FO0,0^BY2,3^BCN,50,N,N,N,N^FDABC^FS^XZ", printer.After(() =>
                {
                    so.PrintBarCode(PrinterStation.Receipt, "ABC", BarCodeSymbology.Code128, 50, 2, -1, BarCodeTextPosition.None);
                    so.Close();
                }));
            }
        }

        [Fact]
        public void InteractiveCheckHealthShowsTheFlagsAgainOnRetry()
        {
            using (PrinterStandInFixture printer = new PrinterStandInFixture())
            {
                PrivaVo so = printer.Enable();
                printer.SetState("paperout", "headopen");
                List<string> shown = new List<string>();
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 200 };
                timer.Tick += delegate
                {
                    foreach (ChkHealth dialog in Application.OpenForms.OfType<ChkHealth>().ToArray())
                    {
                        shown.Add(string.Join(", ", dialog.Controls.OfType<Label>().Select(label => label.Text)));
                        printer.SetState("paused");
                        dialog.DialogResult = shown.Count == 1 ? DialogResult.Retry : DialogResult.OK;
                    }
                };
                timer.Start();
                Assert.Equal("Success", so.CheckHealth(HealthCheckLevel.Interactive));
                timer.Stop();
                so.Close();

                Assert.Equal(new[] {
                    "Pause: No, Paper out: Yes, Ribbon out: No, Label waiting: No, Head open: Yes, Under temperature: No, Over temperature: No",
                    "Pause: Yes, Paper out: No, Ribbon out: No, Label waiting: No, Head open: No, Under temperature: No, Over temperature: No" }, shown);
            }
        }
    }
}
