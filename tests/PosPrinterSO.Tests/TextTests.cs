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

        [Fact]
        public void EscapeSequencesBecomeFieldsSentWithEachCallOnContinuousMedia()
        {
            using (PrinterStandInFixture printer = new PrinterStandInFixture())
            {
                // With continuous media each PrintNormal is framed as a whole ^XA...^XZ format, so
                // the first assertion can compare the complete output of a single call.
                PrivaVo so = printer.Enable("continuous=ON", "trackingmode=CONTINUOUS");
                // Bold prints the field again one dot to the right; the attributes hold for the call.
                Assert.Equal("^XA^LL48^FO173,0^ADN,18,10^FDTitle^FS^FO174,0^ADN,18,10^FDTitle^FS"
                    + "^FO0,24^ADN,18,20^FDBig ^FS^FO370,24^ADN,18,10^FDend^FS^XZ",
                    printer.After(() => so.PrintNormal(Receipt, "ESC|cAESC|bCTitle\nESC|lAESC|!bCESC|2CBig ESC|1CESC|rAend\n")));
                // Each pair is input text and a fragment of the expected output; Contains is used
                // because only part of the format is under test.
                foreach (string[] text in new[] {
                    new[] { "ESC|cAHi", "^FO191,0^ADN,18,10^FDHi^FS" },
                    new[] { "ESC|rAHi", "^FO382,0^ADN,18,10^FDHi^FS" },
                    new[] { "ESC|2uCHi", "^FO0,0^ADN,18,10^FDHi^FS^FO0,18^GB24,2,2^FS" },
                    new[] { "ESC|3CHi", "^FO0,0^ADN,36,10^FDHi^FS" },
                    new[] { "ESC|4CHi", "^FO0,0^ADN,36,20^FDHi^FS" },
                    new[] { "ESC|3hCESC|2vCHi", "^FO0,0^ADN,36,30^FDHi^FS" },
                    new[] { "ESC|4CESC|bCESC|NHi", "^XA^LL24^FO0,0^ADN,18,10^FDHi^FS^XZ" },
                    new[] { "ESC|2lFHi", ",48^ADN,18,10^FDHi^FS" },
                    new[] { "A^B~C", "^FO0,0^ADN,18,10^FH_^FDA_5EB_7EC^FS" },
                    new[] { "ESC|20Rs110h50w2a-1t-13d12eHi", "^BY2,3^BCN,50,Y,N,N,N^FD12^FS" },
                    // The typeface, unlike the attributes, holds until it is changed.
                    new[] { "ESC|3fTHi", "^FO0,0^A@N,23,17,E:Mono1.ttf^FDHi^FS" },
                    new[] { "ESC|1fTHi", "^FO0,0^AFN,26,13^FDHi^FS" },
                    new[] { "Hi", "^FO0,0^AFN,26,13^FDHi^FS" } })
                    Assert.Contains(text[1], printer.After(() => so.PrintNormal(Receipt, text[0])));
                so.Close();
            }
        }

        [Fact]
        public void ARefusedCallLeavesNothingForTheNext()
        {
            using (PrinterStandInFixture printer = new PrinterStandInFixture())
            {
                PrivaVo so = printer.Enable();
                // ESC|iC makes the whole call fail, so its earlier "refused " text must not be
                // kept.
                Assert.Throws<PosControlException>(() => so.PrintNormal(Receipt, "ESC|bCrefused ESC|iCitalic\n"));
                so.PrintNormal(Receipt, "next\n");
                // Only "next" is in the label; ^LL276 matches the fixture's 300-dot label less its
                // 24-dot gap.
                Assert.Equal("^XA^LL276^FO0,0^ADN,18,10^FDnext^FS^XZ", printer.After(() => so.MarkFeed(PrinterMarkFeeds.ToCutter)));
                so.Close();
            }
        }

        [Fact]
        public void LabelMediaKeepsTheLabelOpenUntilItIsFedCutOrFull()
        {
            using (PrinterStandInFixture printer = new PrinterStandInFixture())
            {
                PrivaVo so = printer.Enable();
                // A cut sequence sends the label with a cut, the first into the format the setup
                // left open; the text after it begins the next label.
                Assert.Equal("^FO0,0^ADN,18,10^FDzero^FS^MMC^XZ^XA^XZ^XA^LL48^FO0,0^ADN,18,10^FDone^FS^MMC^XZ^XA^XZ",
                    printer.After(() => so.PrintNormal(Receipt, "zero\nESC|100Pone\nESC|Ptwo\n")));
                // While the label is open nothing goes to the printer; the centred line waits for
                // the feed below.
                Assert.Equal("", printer.After(() => so.PrintNormal(Receipt, "ESC|cAthree\n")));
                Assert.Equal("^XA^LL276^FO0,0^ADN,18,10^FDtwo^FS^FO173,24^ADN,18,10^FDthree^FS^XZ",
                    printer.After(() => so.MarkFeed(PrinterMarkFeeds.ToCutter)));

                // The twelfth line does not fit above the gap (276 - 24 = 252): the label goes.
                string full = printer.After(() => so.PrintNormal(Receipt, "1\n2\n3\n4\n5\n6\n7\n8\n9\n10\n11\n12\n"));
                Assert.StartsWith("^XA^LL276^FO0,0^ADN,18,10^FD1^FS^FO0,24^ADN,18,10^FD2^FS", full);
                Assert.EndsWith("^FO0,240^ADN,18,10^FD11^FS^XZ", full);
                // Close sends the label that the overflowing line started.
                Assert.Equal("^XA^LL276^FO0,0^ADN,18,10^FD12^FS^XZ", printer.After(() => so.Close()));
            }
        }

        [Fact]
        public void StoredBitmapIsRecalledFromTheSlotsSetBitmapGaveIt()
        {
            using (PrinterStandInFixture printer = new PrinterStandInFixture())
            {
                // A 64 x 32 one-bit image takes 64 / 8 = 8 bytes a row and 8 * 32 = 256 bytes in
                // all, which are the two counts expected after the ~DG name.
                string file = printer.BitmapFile(64, 32);
                PrivaVo so = printer.Enable();
                // Bitmap 2 owns slots 5 to 8, one an orientation.
                Assert.StartsWith("~DGR:5_Normal.GRF,256,8,", printer.After(() => so.SetBitmap(2, Receipt, file, 64, (int)PrintBitmapAlignment.Center)));
                // The bitmap goes where it was stored to, centred; the text stays left.
                so.PrintNormal(Receipt, "ESC|2BLogo\n");
                Assert.Equal("^XA^LL276^FO0,0^ADN,18,10^FDLogo^FS^FO169,0^XGR:5_Normal.GRF,1,1^FS^XZ",
                    printer.After(() => so.MarkFeed(PrinterMarkFeeds.ToCutter)));
                // A line that holds only the bitmap moves the next line below it.
                so.PrintNormal(Receipt, "ESC|2B\nAfter\n");
                // With no text on the bitmap's line, After moves down to y = 36 instead of y = 24.
                Assert.Equal("^XA^LL276^FO169,0^XGR:5_Normal.GRF,1,1^FS^FO0,36^ADN,18,10^FDAfter^FS^XZ",
                    printer.After(() => so.MarkFeed(PrinterMarkFeeds.ToCutter)));
                so.Close();
            }
        }

        [Fact]
        public void ValidateDataRefusesSequencesThatCannotBePrinted()
        {
            using (PrinterStandInFixture printer = new PrinterStandInFixture())
            {
                PrivaVo so = printer.Enable();
                // Each pair is a sequence and the message expected for it; "ok " comes first so
                // the sequence is checked in the middle of text, not only at its start.
                foreach (string[] data in new[] {
                    new[] { "ESC|5CA", "Invalid Escape Sequence" },
                    new[] { "ESC|0hCA", "Invalid Escape Sequence" },
                    new[] { "ESC|101PA", "Invalid Escape Sequence" },
                    new[] { "ESC|9fTA", "Invalid Escape Sequence" },
                    new[] { "ESC|2BA", "Invalid Escape Sequence" },
                    new[] { "ESC|12", "Invalid Escape Sequence" },
                    new[] { "ESC|20Rs110h50w2a-1t-13d12", "Invalid inline barcode escape sequence" },
                    new[] { "ESC|20Rs110h50w2a-1t-99d12e", "Invalid barcode text Position" },
                    new[] { "ESC|5Eabc", "Invalid embedded escape sequence" } })
                {
                    PosControlException refused = Assert.Throws<PosControlException>(() => so.ValidateData(Receipt, "ok " + data[0]));
                    Assert.Equal(data[1], refused.Message);
                    Assert.Equal(ErrorCode.Failure, refused.ErrorCode);
                    // PrintNormal refuses it too, and leaves nothing for the label.
                    Assert.Throws<PosControlException>(() => so.PrintNormal(Receipt, data[0]));
                }
                // Every sequence in this string is accepted, so ValidateData must not throw here.
                so.ValidateData(Receipt, "ESC|cAESC|bCESC|2uCESC|4CESC|!bCESC|1fTESC|2lFESC|30uFESC|50PESC|NESC|3Eabc ok");
                // ValidateData sends nothing to the printer, and the failed PrintNormal calls in
                // the loop leave no label for Close to flush.
                Assert.Equal("", printer.After(() => so.Close()));
            }
        }
    }
}
