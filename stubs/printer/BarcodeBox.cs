// Stands in for the ZPL printer's ^HB answer: the bounding box of the QR Code or Data Matrix field
// of a format, computed from the field's data and module size.
using System;
using System.Text.RegularExpressions;

namespace Stubs.Printer
{
    public static class BarcodeBox
    {
        // QR Code data codewords per version at error correction level Q (the "QA," the service
        // object sends).
        static readonly int[] QrDataCodewordsQ = { 13, 22, 34, 48, 62, 76, 88, 110, 132, 154, 180, 206, 244, 261, 295, 325, 367, 397, 445, 485,
            512, 568, 614, 664, 718, 754, 808, 871, 911, 985, 1033, 1115, 1171, 1231, 1286, 1354, 1426, 1502, 1582, 1666 };

        // Data Matrix ECC 200 square symbols: side in modules and data codewords.
        static readonly int[] DmSides = { 10, 12, 14, 16, 18, 20, 22, 24, 26, 32, 36, 40, 44, 48, 52, 64, 72, 80, 88, 96, 104, 120, 132, 144 };
        static readonly int[] DmDataCodewords = { 3, 5, 8, 12, 18, 22, 30, 36, 44, 62, 86, 114, 144, 174, 204, 280, 368, 456, 576, 696, 816, 1050, 1304, 1558 };

        /// <summary>^HB: STX x1,y1,x2,y2 ETX CR LF for the format's ^FO field; "" without a 2D field.</summary>
        public static string Answer(string format)
        {
            Match origin = Regex.Match(format, @"\^FO(\d+),(\d+)");
            Match qr = Regex.Match(format, @"\^BQ[^,^]*,[^,^]*,(\d+)");
            Match dm = Regex.Match(format, @"\^BX[^,^]*,(\d+)");
            Match data = Regex.Match(format, @"\^FD(.*?)\^FS", RegexOptions.Singleline);
            if (!data.Success || !(qr.Success || dm.Success))
                return "";
            int side = qr.Success ? QrSide(data.Groups[1].Value.Substring(3)) * int.Parse(qr.Groups[1].Value)
                : DmSide(data.Groups[1].Value) * int.Parse(dm.Groups[1].Value);
            int x = origin.Success ? int.Parse(origin.Groups[1].Value) : 0;
            int y = origin.Success ? int.Parse(origin.Groups[2].Value) : 0;
            return "\u0002" + x + "," + y + "," + (x + side) + "," + (y + side) + "\u0003\r\n";
        }

        // Smallest version whose capacity holds mode indicator, character count and data, in
        // numeric, alphanumeric or byte mode, whichever fits the whole text.
        static int QrSide(string text)
        {
            int n = text.Length;
            int mode = 2;
            if (Regex.IsMatch(text, "^[0-9]*$"))
                mode = 0;
            else if (Regex.IsMatch(text, @"^[0-9A-Z $%*+\-./:]*$"))
                mode = 1;
            int[] dataBits = { 10 * (n / 3) + new[] { 0, 4, 7 }[n % 3], 11 * (n / 2) + 6 * (n % 2), 8 * n };
            for (int version = 1; version <= 40; version++)
            {
                int countBits = new[] { new[] { 10, 12, 14 }, new[] { 9, 11, 13 }, new[] { 8, 16, 16 } }[mode][version < 10 ? 0 : version < 27 ? 1 : 2];
                if (4 + countBits + dataBits[mode] <= QrDataCodewordsQ[version - 1] * 8)
                    return 17 + 4 * version;
            }
            throw new ArgumentException("QR data too long");
        }

        // ASCII encodation: two digits in one codeword, other characters one, above 127 two.
        static int DmSide(string text)
        {
            int codewords = 0;
            for (int i = 0; i < text.Length; i++)
            {
                if (i + 1 < text.Length && char.IsDigit(text[i]) && char.IsDigit(text[i + 1]))
                    i++;
                codewords += text[i] > 127 ? 2 : 1;
            }
            for (int i = 0; i < DmSides.Length; i++)
                if (codewords <= DmDataCodewords[i])
                    return DmSides[i];
            throw new ArgumentException("Data Matrix data too long");
        }
    }
}
