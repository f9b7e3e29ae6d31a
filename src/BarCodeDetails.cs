namespace PosPrinterSO.BarCodeDetails
{
    using System;
    using Microsoft.PointOfService;

    /// <summary>
    /// The printed size of one barcode, in dots.
    /// </summary>
    public interface IBarCodeItem
    {
        int getNarrowWidth();
        int getActualBarCodeWidth();
        int getActualBarCodeHeight();
    }

    /// <summary>
    /// Measures a barcode as the printer draws it: height is the bar height and width the narrow
    /// bar (module) width, both in dots. Wide elements are three modules, the ratio the ^BY
    /// command of ComposeBarcode sets. The bars start at the field origin and no quiet zone is
    /// drawn, except the 9-module zones where UPC-A, UPC-E and EAN-13 print digits beside the
    /// guard bars. A size of 0 means not measured here: the printer sizes QR Code and Data
    /// Matrix (^HB), MaxiCode and the OCR fonts have fixed sizes, and PDF417 and GS1 DataBar
    /// Expanded take their columns from the printer. horzAlign, ratio, module, orientation and
    /// type do not change the printed size.
    /// </summary>
    public static class BarCodeFactory
    {
        public static IBarCodeItem createBarCode(BarCodeSymbology symbology, int width, int height, string data, int horzAlign, int ratio, int module, string orientation, int type)
        {
            int modules = 0;
            int actualHeight = height;
            switch (symbology)
            {
                case BarCodeSymbology.Codabar:
                    // Start and stop (A) are 13 modules; 0-9, '-' and '$' have two wide elements
                    // (11 modules), the rest three (13); a narrow gap follows every character but
                    // the stop.
                    modules = 26 + data.Length + 1;
                    foreach (char c in data)
                    {
                        modules += "0123456789-$".IndexOf(c) >= 0 ? 11 : 13;
                    }
                    break;
                case BarCodeSymbology.Code128:
                case BarCodeSymbology.Code128Parsed:
                    // Start, check (11 each) and stop (13) around the data symbols.
                    modules = 11 * (Code128Symbols(data, false) + 2) + 13;
                    break;
                case BarCodeSymbology.Ean128:
                    modules = 11 * (Code128Symbols(data, true) + 2) + 13;
                    break;
                case BarCodeSymbology.Code93:
                    // Start, two check characters and stop of 9 modules, and the termination bar;
                    // characters outside the 43-character set take a shift pair.
                    modules = 9 * 4 + 1;
                    foreach (char c in data)
                    {
                        modules += "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ-. $/+%".IndexOf(c) >= 0 ? 9 : 18;
                    }
                    break;
                case BarCodeSymbology.EanJan13:
                case BarCodeSymbology.Ean13S:
                    modules = 95 + 9;
                    break;
                case BarCodeSymbology.EanJan8:
                case BarCodeSymbology.Ean8S:
                    modules = 67;
                    break;
                case BarCodeSymbology.Upca:
                case BarCodeSymbology.Upcas:
                case BarCodeSymbology.Upcd1:
                case BarCodeSymbology.Upcd2:
                case BarCodeSymbology.Upcd3:
                case BarCodeSymbology.Upcd4:
                case BarCodeSymbology.Upcd5:
                    modules = 95 + 9 + 9;
                    break;
                case BarCodeSymbology.Upce:
                case BarCodeSymbology.Upces:
                    modules = 51 + 9 + 9;
                    break;
                case BarCodeSymbology.Itf:
                    // Digit pairs (an odd count gets a leading zero) of 9 modules per digit, start
                    // 4 and stop 5.
                    modules = 9 * (data.Length + data.Length % 2) + 9;
                    break;
                case BarCodeSymbology.TF:
                    // Bars only carry the digits: 14 modules per digit with its spaces, start 10,
                    // stop 9.
                    modules = 14 * data.Length + 19;
                    break;
                case BarCodeSymbology.Gs1DataBar:
                    modules = 96;
                    actualHeight = 33 * width;
                    break;
                case BarCodeSymbology.Gs1DataBarExpanded:
                    actualHeight = 34 * width;
                    break;
                case BarCodeSymbology.Pdf417:
                    break;
                case BarCodeSymbology.QRCode:
                case BarCodeSymbology.DataMatrix:
                case BarCodeSymbology.MaxiCode:
                case BarCodeSymbology.Ocra:
                case BarCodeSymbology.Ocrb:
                    actualHeight = 0;
                    break;
                default:
                    // Code 39: 16 modules per character with its gap, for the data and the start
                    // and stop '*', without the gap after the stop.
                    modules = 16 * (data.Length + 2) - 1;
                    break;
            }

            return new BarCodeItem(width, modules * width, actualHeight);
        }

        /// <summary>
        /// Counts the Code 128 symbols of the data between start and check character. Normal
        /// mode starts in subset B unless the data opens with a start invocation (">9", ">:",
        /// ">;"); every other '>' pair is one symbol (">5" to ">7" switch to C, B, A). The GS1
        /// mode starts in subset C with FNC1, drops parentheses and spaces, and switches
        /// between C and B as the digits run.
        /// </summary>
        private static int Code128Symbols(string data, bool gs1)
        {
            int symbols = 0;
            char subset = 'B';
            int i = 0;
            if (gs1)
            {
                data = data.Replace("(", "").Replace(")", "").Replace(" ", "");
                subset = 'C';
                symbols = 1;
            }
            else if (data.Length > 1 && data[0] == '>' && data[1] >= '9' && data[1] <= ';')
            {
                subset = (char)('A' + data[1] - '9');
                i = 2;
            }

            while (i < data.Length)
            {
                int digits = 0;
                while (i + digits < data.Length && char.IsDigit(data[i + digits]))
                {
                    digits++;
                }

                if (!gs1 && data[i] == '>' && i + 1 < data.Length)
                {
                    if (data[i + 1] >= '5' && data[i + 1] <= '7')
                    {
                        subset = (char)('C' - (data[i + 1] - '5'));
                    }
                    i += 2;
                }
                else if (subset == 'C' && digits >= 2)
                {
                    i += 2;
                }
                else if (gs1 && subset == 'C')
                {
                    subset = 'B';
                }
                else if (gs1 && digits >= 4)
                {
                    subset = 'C';
                }
                else
                {
                    i++;
                }
                symbols++;
            }
            return symbols;
        }
    }

    internal class BarCodeItem : IBarCodeItem
    {
        private readonly int narrowWidth;
        private readonly int actualWidth;
        private readonly int actualHeight;

        public BarCodeItem(int narrowWidth, int actualWidth, int actualHeight)
        {
            this.narrowWidth = narrowWidth;
            this.actualWidth = actualWidth;
            this.actualHeight = actualHeight;
        }

        public int getNarrowWidth()
        {
            return narrowWidth;
        }

        public int getActualBarCodeWidth()
        {
            return actualWidth;
        }

        public int getActualBarCodeHeight()
        {
            return actualHeight;
        }
    }
}
