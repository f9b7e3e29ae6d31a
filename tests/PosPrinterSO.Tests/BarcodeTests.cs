using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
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

        static PrivaVo Enable(PrinterStandInFixture printer)
        {
            PrivaVo so = new PrivaVo();
            so.Configure(new Dictionary<string, string> {
                { "InterfaceType", "ETHERNET" }, { "PortName", "127.0.0.1" }, { "PortNumber", printer.Port.ToString() },
                { "trackingmode", "CONTINUOUS" }, { "continuous", "ON" }, { "labelWidth", "812" }, { "labelLength", "1218" },
                { "lHomeTop", "0" }, { "lHomeLeft", "0" }, { "mediatype", "DIRECT" }, { "mirrorimage", "OFF" }, { "printspeed", "4" },
                { "darkness", "15" }, { "orientation", "OFF" }, { "devicetype", "physical" } });
            so.Open();
            so.Claim(1000);
            so.DeviceEnabled = true;
            return so;
        }

        [Fact]
        public void PrintsA1DAndA2DCodeAsZpl()
        {
            using (PrinterStandInFixture printer = new PrinterStandInFixture())
            {
                PrivaVo so = Enable(printer);
                so.PrintBarCode(PrinterStation.Receipt, "ABCDE", BarCodeSymbology.Code128, 80, 2, (int)BarCodeAlignment.Center, BarCodeTextPosition.Below);
                so.PrintBarCode(PrinterStation.Receipt, "HELLO", BarCodeSymbology.QRCode, 3, 2, (int)BarCodeAlignment.Right, BarCodeTextPosition.None);
                so.Close();

                string zpl = printer.Received();
                // Code 128 centred on the 812-dot line by its 180-dot width.
                Assert.Contains("^FO316,0^BY2,3^BCN,80,Y,N,N,N^FDABCDE^FS", zpl);
                // The QR code is measured by the printer first (21 modules of 3 dots) and then
                // right-aligned by that box and its 10-dot margin: 812 - 73.
                Assert.Contains("^XA^HB^FO0,0^BQN,2,3^FDQA,HELLO^FS^XZ", zpl);
                Assert.Contains("^FO739,0^BQN,2,3^FDQA,HELLO^FS", zpl);
            }
        }

        [Fact]
        public void PrintsABitmapSetWithSetBitmap()
        {
            string file = Path.Combine(Path.GetTempPath(), "barcode-tests-logo.bmp");
            using (Bitmap bitmap = new Bitmap(16, 8, PixelFormat.Format1bppIndexed))
                bitmap.Save(file, ImageFormat.Bmp);
            using (PrinterStandInFixture printer = new PrinterStandInFixture())
            {
                PrivaVo so = Enable(printer);
                so.SetBitmap(2, PrinterStation.Receipt, file, 16, -2);
                so.PrintNormal(PrinterStation.Receipt, "\u001b|2B\n");
                so.Close();

                // Bitmap 2 is stored in slot 5, downloaded once per orientation, and recalled.
                string zpl = printer.Received();
                Assert.Contains("~DGR:5_Normal.GRF,16,2,", zpl);
                Assert.Contains("^XGR:5_Normal.GRF,1,1^FS", zpl);
            }
            File.Delete(file);
        }

        [Fact]
        public void InteractiveCheckHealthShowsTheFlagsAgainOnRetry()
        {
            using (PrinterStandInFixture printer = new PrinterStandInFixture())
            {
                PrivaVo so = Enable(printer);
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
