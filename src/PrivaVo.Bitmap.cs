/*
 * Measures barcodes and prints monochrome graphics by building ZPL-style command text.
 * BarcodeDetails passes the caller's settings to BarCodeFactory and leaves the measured sizes and
 * a symbology-specific topTextSpace in fields for the caller to read. PrintBitmap gets "~DG"
 * graphic text, either converted from a .BMP by CreateGRF or read from a text file. It checks that
 * the image fits the page or label, downloads it under a fresh name, then queues or prints a
 * placement command while moving the shared cursors currentY and curpos. SendImageToPrinter parses
 * the same header into storedBitmap and hsBitmap before downloading, and the remaining helpers
 * invert pixel bytes, check formats, reset text attributes, log inputs and count substrings.
 */
using System;
using Microsoft.PointOfService;
using System.Text;
using System.Windows.Forms;
using Microsoft.PointOfService.BaseServiceObjects;
using System.IO;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Net.Sockets;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Net.NetworkInformation;

namespace PosPrinterSO
{
    public partial class PrivaVo : PosPrinterBase
    {
        /// <summary>
        /// Measures a barcode with the given settings and stores its narrow width and real width
        /// and height in fields for the caller, and sets topTextSpace per symbology.
        /// </summary>
        private void BarcodeDetails(string barcodeData,BarCodeSymbology objBarCodeSymbology, int height, int width, BarCodeTextPosition textPosition)
        {
            try
            {
                // These fixed values go to the factory on every call: alignment 0, an empty
                // orientation, and module, ratio and type of 1. Only the symbology, size and data
                // come from the caller.
                int horzAlign = 0;
                string orientation = string.Empty;
                int module = 1;
                int ratio = 1;
                int type = 1;

                BarCodeSymbology symbology=objBarCodeSymbology;

                // Each case maps the enum's own uppercase name back to the same value, so the
                // switch's real effect is setting topTextSpace. For example, Upca gives 25 and
                // Code128 gives 45. MaxiCode, Gs1DataBar, Pdf417, Gs1DataBarExpanded, QRCode and
                // DataMatrix leave topTextSpace as an earlier call set it.
                switch (symbology.ToString().ToUpper())
                {
                    case "CODABAR":
                        symbology = BarCodeSymbology.Codabar;
                        topTextSpace = 25;
                        break;
                    case "CODE128":
                        symbology = BarCodeSymbology.Code128;
                        topTextSpace = 45;
                        break;
                    case "CODE128PARSED":
                        symbology = BarCodeSymbology.Code128Parsed;
                        topTextSpace = 45;
                        break;
                    case "CODE39":
                        symbology = BarCodeSymbology.Code39;
                        topTextSpace = 25;
                        break;
                    case "CODE93":
                        symbology = BarCodeSymbology.Code93;
                        topTextSpace = 45;
                        break;
                    case "EAN128":
                        symbology = BarCodeSymbology.Ean128;
                        topTextSpace = 30;
                        break;
                    case "EAN13S":
                        symbology = BarCodeSymbology.Ean13S;
                        topTextSpace = 45;
                        break;
                    case "EAN8S":
                        symbology = BarCodeSymbology.Ean8S;
                        topTextSpace = 45;
                        break;
                    case "EANJAN8":
                        symbology = BarCodeSymbology.EanJan8;
                        topTextSpace = 45;
                        break;
                    case "EANJAN13":
                        symbology = BarCodeSymbology.EanJan13;
                        topTextSpace = 45;
                        break;
                    case "ITF":
                        symbology = BarCodeSymbology.Itf;
                        topTextSpace = 45;
                        break;
                    case "MAXICODE":
                        symbology = BarCodeSymbology.MaxiCode;
                        break;
                    case "GS1DATABAR":
                        symbology = BarCodeSymbology.Gs1DataBar;
                        break;
                    case "PDF417":
                        symbology = BarCodeSymbology.Pdf417;
                        break;
                    case "GS1DATABAREXPANDED":
                        symbology = BarCodeSymbology.Gs1DataBarExpanded;
                        break;
                    case "TF":
                        symbology = BarCodeSymbology.TF;
                        topTextSpace = 45;
                        break;
                    case "UPCA":
                        symbology = BarCodeSymbology.Upca;
                        topTextSpace = 25;
                        break;
                    case "UPCAS":
                        symbology = BarCodeSymbology.Upcas;
                        topTextSpace = 30;
                        break;
                    case "UPCD1":
                        symbology = BarCodeSymbology.Upcd1;
                        topTextSpace = 30;
                        break;
                    case "UPCD2":
                        symbology = BarCodeSymbology.Upcd2;
                        topTextSpace = 30;
                        break;
                    case "UPCD3":
                        symbology = BarCodeSymbology.Upcd3;
                        topTextSpace = 25;
                        break;
                    case "UPCD4":
                        symbology = BarCodeSymbology.Upcd4;
                        topTextSpace = 30;
                        break;
                    case "UPCD5":
                        symbology = BarCodeSymbology.Upcd5;
                        topTextSpace = 30;
                        break;
                    case "OCRA":
                        symbology = BarCodeSymbology.Ocra;
                        topTextSpace = 0;
                        break;
                    case "OCRB":
                        symbology = BarCodeSymbology.Ocrb;
                        topTextSpace = 0;
                        break;
                    case "UPCE":
                        symbology = BarCodeSymbology.Upce;
                        topTextSpace = 45;
                        break;
                    case "UPCES":
                        symbology = BarCodeSymbology.Upces;
                        topTextSpace = 30;
                        break;
                    case "QRCODE":
                        symbology = BarCodeSymbology.QRCode;
                        break;
                    case "DATAMATRIX":
                        symbology = BarCodeSymbology.DataMatrix;
                        break;
                    // Any other symbology value is measured as Code39 with 45 units of top text
                    // space.
                    default:
                        symbology = BarCodeSymbology.Code39;
                        topTextSpace = 45;
                        break;
                }

                BarCodeDetails.IBarCodeItem objBarCode = BarCodeDetails.BarCodeFactory.createBarCode(symbology, width, height, barcodeData, horzAlign, ratio, module, orientation, type);

                // Nothing is returned; the caller reads these three fields after this call.
                barcodeNarrowWidth = objBarCode.getNarrowWidth();
                barcodeActualWidth = objBarCode.getActualBarCodeWidth();
                barcodeActualHeight = objBarCode.getActualBarCodeHeight();

            }
            catch (Exception ex)
            {
                throw ex;
            }

        }       
        /// <summary>
        /// Flips every byte of the pixel data in place by XOR with 0xFF. For a 1bpp image this
        /// swaps each pixel's palette index between 0 and 1.
        /// </summary>
        public void InvertZPLBitmap(Bitmap baseImage)
        {
            int x, y;
            // Lock the bitmap's bits.  
            BitmapData bmpData = baseImage.LockBits(new Rectangle(0, 0,
                baseImage.Width, baseImage.Height), ImageLockMode.ReadWrite,
                baseImage.PixelFormat);

            // Get the stride and height of the locked data.
            int stride = bmpData.Stride;
            int bmpHeight = bmpData.Height; 

            // Declare an array to hold the bytes of the bitmap.
            byte[] buffer = new byte[bmpData.Height * bmpData.Stride];

            // Copy the values into the array.
            System.Runtime.InteropServices.Marshal.Copy(bmpData.Scan0, buffer, 0, buffer.Length);

            // The inner loop runs over the whole stride, so row padding bytes are flipped as well.
            // For example, a 10-pixel-wide 1bpp row has a stride of 4 bytes, of which only 2 hold
            // pixels.
            for (y = 0; y < bmpHeight; y++)
            {
                for (x = 0; x < stride; x++)
                {
                    // Invert the pixel by XOR operation.   
                    byte inverted = (byte)(buffer[x + (y * bmpData.Stride)] ^ 0xFF);
                    buffer[x + (y * bmpData.Stride)] = inverted;
                }
            }
            // Copy the values back into the bitmap 
            System.Runtime.InteropServices.Marshal.Copy(buffer, 0, bmpData.Scan0, buffer.Length);

            // Unlock the bits. 
            baseImage.UnlockBits(bmpData);
        }
        /// <summary>
        /// Returns true only when all three channels of palette entry 0 are nonzero and none of
        /// entry 1's channels is 255. A white-then-black palette gives true and black-then-white
        /// gives false. A mixed entry 0 such as (255,0,255) gives false, and the palette must have
        /// at least two entries.
        /// </summary>
        private static bool IsPaletteInverted(Bitmap baseImage)
        {
            if ((baseImage.Palette.Entries[0].R != 0) && (baseImage.Palette.Entries[0].B != 0) && (baseImage.Palette.Entries[0].G != 0)
                   && (baseImage.Palette.Entries[1].R != 255) && (baseImage.Palette.Entries[1].B != 255) && (baseImage.Palette.Entries[1].G != 255))
            {
                return true;
            }
            return false;
        }
        private void VerifyBitmapFormat(Bitmap baseImage)
        {
            // Only Format1bppIndexed passes. Any other format is logged and rejected as
            // ErrorCode.Illegal.
            if (baseImage.PixelFormat != PixelFormat.Format1bppIndexed)
            {
                LogInfo("Exception:", "Image must be monochrome:" + ErrorCode.Illegal.ToString() + " Exception");
                throw new PosControlException("Image must be monochrome", ErrorCode.Illegal);
            }

        }
        /// <summary>
        /// Loads graphic text, checks that it fits, downloads it under the name "MMJJ" plus
        /// tempBitMapNo, and builds a field that places and then deletes it. The station is only
        /// copied into the result. In page mode, and on non-continuous media, the field is appended
        /// to formattedPrinterData for later printing. Continuous media without R or B rotation
        /// prints it at once.
        /// </summary>
        private PrintResults PrintBitmap(PrinterStation station, string fileName, int alignment, string mode)
        {
            try
            {
                PrintResults result = null;
                string printerData = string.Empty;

                // The extension check ignores case. A .BMP is converted with its bare file name as
                // the graphic name; any other extension is read as ready-made "~DG" text.
                if (Path.GetExtension(fileName).ToUpper() == ".BMP")
                {
                    printerData = CreateGRF(fileName, Path.GetFileNameWithoutExtension(fileName));

                }
                else
                {
                    // A name that does not exist throws FileNotFoundException; no file is created.
                    FileStream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                    StreamReader tsrFile = new StreamReader(fileStream);

                    printerData = tsrFile.ReadToEnd();
                    tsrFile.Close();
                    fileStream.Close();

                    // When prnMgrObj is set, the text file is deleted right after it is read. A
                    // .BMP source is never deleted here.
                    if (prnMgrObj == true)
                    {
                        File.Delete(fileName);
                    }
                }

                string[] parsedString;
                string descriptor;
                int rowBytes;
                int bitmapHeight;
                int bitmapWidth;
                string orgDesc;
                // Leading and trailing CR, LF and commas are stripped first, then whitespace, so
                // the header check starts at the '~'.
                printerData = printerData.Trim('\r', ',', '\n');
                printerData = printerData.Trim();

                // The header must be "~DG", any one character, then ':', as in "~DGR:LOGO,...".
                // Text shorter than five characters after trimming makes Substring throw instead.
                if (printerData.Substring(0, 3) != "~DG" || printerData.Substring(4, 1) != ":")
                {
                    LogInfo("Exception:", "Invalid GRF File Format:" + ErrorCode.Illegal.ToString() + " Exception");
                    throw new PosControlException("Invalid GRF File Format", ErrorCode.Illegal);
                }

                // Splitting "~DGR:LOGO,8000,20,FFFF..." on commas and colons gives "~DGR", "LOGO",
                // "8000", "20" and the hex data. Total bytes 8000 divided by 20 bytes per row
                // gives 400 rows, and the width is 20*8 = 160 dots. A row count of 0 throws
                // DivideByZeroException.
                parsedString = printerData.Split(',', ':');
                rowBytes = Convert.ToInt32(parsedString[3]);
                bitmapHeight = Convert.ToInt32(parsedString[2]) / rowBytes;
                orgDesc = parsedString[1];
                // Each download gets a new name from tempBitMapNo. The counter advances only in
                // the branches that append the field to formattedPrinterData.
                descriptor = "MMJJ" + tempBitMapNo.ToString();
                int freePageWidth = pageWidth;
                int freelabelLeftMargin = labelLeftMargin;
                int freelabelLength = labelLength;
                int freetopMargin = topMargin;
                // Page mode measures the area from the page fields and uses up pgHorPos by
                // resetting it, so the offset applies to this image only. For example, pgWidth
                // 400, pgXPos 50 and pgHorPos 10 give a free width of 460 and a left margin of 60,
                // leaving 400 dots.
                if (mode == "PAGE")
                {
                    freePageWidth = pgWidth + pgXPos + pgHorPos;
                    freelabelLeftMargin = pgXPos + pgHorPos;
                    pgHorPos = 0;
                    freetopMargin = pgYPos;
                    freelabelLength = pgHeight;
                }
                // The width check needs rowBytes*8 plus bitmapWidthIncrement dots. Non-continuous
                // media also needs the height plus bitmapHeightIncrement to fit below the top
                // margin and above nonContMediaGap. Continuous media has no fixed length, so only
                // the width is checked.
                if (isContinuous == false)
                {
                    if (((freePageWidth - freelabelLeftMargin) < ((rowBytes * 8) + bitmapWidthIncrement)) || ((freelabelLength - freetopMargin - nonContMediaGap) < (bitmapHeight + bitmapHeightIncrement)))
                    {
                        LogInfo("Exception:", "Bitmap Image too large:" + ErrorCode.Illegal.ToString() + " Exception");
                        throw new PosControlException("Bitmap Image too large", ErrorCode.Illegal);
                    }
                }
                else
                {
                    if (((freePageWidth - freelabelLeftMargin) < ((rowBytes * 8) + bitmapWidthIncrement)))
                    {
                        LogInfo("Exception:", "Bitmap Image too large:" + ErrorCode.Illegal.ToString() + " Exception");
                        throw new PosControlException("Bitmap Image too large", ErrorCode.Illegal);
                    }
                }

                // Only the header's name, which starts after "~DGd:", is replaced, so a name that
                // also appears in the sizes or the hex text leaves them as they are.
                printerData = printerData.Remove(5, orgDesc.Length).Insert(5, descriptor);
                SendBitmapToPrinter(printerData);

                // These calls get the height the image will take, before its position is worked
                // out below.
                if (mode == "PAGE")
                {
                    if (txtRotation == "B" || txtRotation == "R")
                    {
                        PrintOnRotateMode(bitmapHeight + bitmapHeightIncrement);
                    }
                    else
                    {
                        PrintOnPageMode(bitmapHeight + bitmapHeightIncrement);
                    }
                }
                else if (isContinuous == false)
                {
                    NonContinuousPrint(bitmapHeight + bitmapHeightIncrement);
                }

                // Continuous media with B or R rotation also calls PrintOnRotateMode, whatever the
                // mode.
                if ((txtRotation == "B" || txtRotation == "R"))
                {
                    if (isContinuous == true)
                    {
                        PrintOnRotateMode(bitmapHeight + bitmapHeightIncrement);
                    }
                }

                int leftX = 0;
                if ((labelLengthChk != labelLength) && (currentY > 0))
                {
                    currentY += (hugeLineHeight * hugeVertScale);
                }
                if ((txtRotation == "I"))
                {
                    if (pgWidth > 0)
                    {
                        currentY -= bitmapHeight + bitmapHeightIncrement;
                    }
                }
                // R rotation stacks images sideways: curpos moves back by the image width plus
                // bitmapHeightIncrement and becomes the x origin.
                if ((txtRotation == "R"))
                {
                    curpos -= (rowBytes * 8) + bitmapHeightIncrement;
                    leftX = curpos;
                }
                // B rotation puts the image's bottom edge at the free label length and takes its x
                // from curpos.
                if ((txtRotation == "B"))
                {
                    currentY = freelabelLength - (bitmapHeight + bitmapHeightIncrement);
                    leftX = curpos;

                }

                if (alignment == ((int)PrintBitmapAlignment.Right))
                {
                    leftX = freePageWidth - freelabelLeftMargin - (rowBytes * 8);
                    if (txtRotation == "I")
                    {
                        leftX = freePageWidth - freelabelLeftMargin - leftX - (rowBytes * 8);
                    }
                }
                else if (alignment == ((int)PrintBitmapAlignment.Center))
                {
                    leftX = (freePageWidth - freelabelLeftMargin - (rowBytes * 8)) / 2;
                    if (txtRotation == "I")
                    {
                        leftX = freePageWidth - freelabelLeftMargin - leftX - (rowBytes * 8);
                    }
                }
                else
                {
                    if (txtRotation == "I")
                    {
                        leftX = freePageWidth - freelabelLeftMargin - (rowBytes * 8);
                    }

                    if (txtRotation == "R")
                    {
                        currentY = 0;
                    }
                }



                StringBuilder imageComm = new StringBuilder();
                // ^FO sets the field origin at leftX,currentY, ^XG recalls the graphic just
                // downloaded under descriptor, and ^ID deletes that stored graphic.
                imageComm.Append("^FO" + leftX + "," + currentY + "^XGR:" + descriptor + "^FS^IDR:" + descriptor + ",1,1^FS");
                // The image becomes the current line's height at scale 1, so a later line advance
                // like the one above moves past it.
                hugeLineHeight = bitmapHeight + bitmapHeightIncrement;
                hugeVertScale = 1;
                // Page mode only queues the field. N rotation moves currentY down by the image
                // height, and B rotation moves curpos across by its width plus
                // bitmapHeightIncrement.
                if (mode == "PAGE")
                {
                    formattedPrinterData.Append(imageComm);
                    tempBitMapNo++;
                    if (txtRotation == "N")
                    {
                        currentY = currentY + bitmapHeight + bitmapHeightIncrement;
                    }
                    if (txtRotation == "B")
                    {
                        curpos = curpos + (rowBytes * 8) + bitmapHeightIncrement;
                    }
                }
                else if (isContinuous == true)
                {
                    if (txtRotation == "R" || txtRotation == "B")
                    {
                        formattedPrinterData.Append(imageComm);
                        tempBitMapNo++;
                        if (txtRotation == "N")
                        {
                            currentY = currentY + bitmapHeight + bitmapHeightIncrement;
                        }
                        if (txtRotation == "B")
                        {
                            curpos = curpos + (rowBytes * 8) + bitmapHeightIncrement;
                        }
                    }
                    else
                    {
                        // Continuous media without side rotation replaces the pending buffer with
                        // only this image, prints it at once and empties it.
                        formattedPrinterData = imageComm;
                        currentY = currentY + bitmapHeight + bitmapHeightIncrement;
                        CommandEndFormation();
                        PrintData(formattedPrinterData.ToString());
                        // A new buffer is needed because formattedPrinterData and imageComm are
                        // now the same object.
                        formattedPrinterData = new StringBuilder();
                    }
                }
                else
                {
                    if (txtRotation == "R" || txtRotation == "B")
                    {
                        formattedPrinterData.Append(imageComm);
                        tempBitMapNo++;
                        if (txtRotation == "N")
                        {
                            currentY = currentY + bitmapHeight + bitmapHeightIncrement;
                        }
                        if (txtRotation == "B")
                        {
                            curpos = curpos + (rowBytes * 8) + bitmapHeightIncrement;
                        }
                    }
                    else
                    {
                        // Non-continuous media without side rotation queues the field and moves
                        // down the label. The queued text is printed elsewhere.
                        formattedPrinterData.Append(imageComm);
                        tempBitMapNo++;
                        currentY = currentY + bitmapHeight + bitmapHeightIncrement;
                    }
                }
                // result is still null at this point, so every successful call reports Success
                // with "Printer OK" and the given station.
                if (result == null)
                {
                    result = new PrintResults();
                    result.ErrorCode = ErrorCode.Success;
                    result.ErrorCodeExtended = 0;
                    result.ErrorString = "Printer OK";
                }
                result.PrinterStation = station;
                return result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Validates and splits the same "~DG" header as PrintBitmap. It records the image in the
        /// bitmapNumber slot of storedBitmap and hsBitmap, then downloads it under its original
        /// name without renaming. Width is kept in bytes per row and Length in rows. GraphicData
        /// holds the text only up to the next comma or colon after the row count. bitmapNumber must
        /// be a valid slot.
        /// </summary>
        private void SendImageToPrinter(string grfData, int bitmapNumber, int alignment)
        {
            try
            {
                grfData = grfData.Trim('\r', ',', '\n');
                grfData = grfData.Trim();
                if (grfData.Substring(0, 3) != "~DG" || grfData.Substring(4, 1) != ":")
                {
                    LogInfo("Exception:", "Invalid GRF File Format:" + ErrorCode.Illegal.ToString() + " Exception");
                    throw new PosControlException("Invalid GRF File Format", ErrorCode.Illegal);
                }


                string[] parsedString = grfData.Split(',', ':');
                int rowBytes = Convert.ToInt32(parsedString[3]);
                int bitmapHeight = Convert.ToInt32(parsedString[2]) / rowBytes;
                string orgDesc = parsedString[1];
                string HexData = parsedString[4];
                storedBitmap[bitmapNumber].IsBitmap = true;
                storedBitmap[bitmapNumber].Alignment = alignment;
                storedBitmap[bitmapNumber].Width = rowBytes;
                storedBitmap[bitmapNumber].Length = bitmapHeight;
                storedBitmap[bitmapNumber].FileName = orgDesc;
                storedBitmap[bitmapNumber].GraphicData = HexData;
                hsBitmap[bitmapNumber] = storedBitmap[bitmapNumber];
                SendBitmapToPrinter(grfData);
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }
        /// <summary>
        /// Restores the plain text state: justification 1, bold, underline and reverse video off,
        /// line thickness 0, and every scale 1. Resetting hugeVertScale also changes the line
        /// advance in PrintBitmap.
        /// </summary>
        private void ResetTextAttributes()
        {
            try
            {
                currentJustify =1;
                isBold = false;
                isUnderline = false;
                userThickness = 0;
                reverseVideo = false;
                currentHorzScale = 1;
                currentVertScale = 1;
                hugeVertScale = 1;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }
        /// <summary>
        /// Builds one CRLF-separated block of the barcode request and writes it with a single Log
        /// call.
        /// </summary>
        private void LogBarcodePrintInfo(PrintBarCodeOperation objBarcodeOperation)
        {
            try
            {
                StringBuilder strInput = new StringBuilder();
                strInput.Append("Print Barcode Input:\r\n");
                strInput.Append("====================\r\n");
                strInput.Append("Barcode Data:").Append(objBarcodeOperation.Data).Append("\r\n");                
                strInput.Append("Barcode Symbology:").Append(objBarcodeOperation.Symbology).Append("\r\n");
                strInput.Append("Barcode Width:").Append(objBarcodeOperation.Width).Append("\r\n");
                strInput.Append("Barcode Height:").Append(objBarcodeOperation.Height).Append("\r\n");
                strInput.Append("Barcode Alignment:").Append(objBarcodeOperation.Alignment).Append("\r\n");
                strInput.Append("Barcode TextPosition:").Append(objBarcodeOperation.TextPosition);
                Log(strInput.ToString());
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Writes the bitmap request's file name, alignment and width as one Log entry in the same
        /// format.
        /// </summary>
        private void LogBitmapPrintInfo(PrintBitmapOperation objBitmapOperation)
        {
            try
            {
                StringBuilder strInput = new StringBuilder();
                strInput.Append("Print Bitmap  Input:\r\n");
                strInput.Append("====================\r\n");
                strInput.Append("Bitmap FileName:").Append(objBitmapOperation.FileName).Append("\r\n");
                strInput.Append("Bitmap Alignment:").Append(objBitmapOperation.Alignment).Append("\r\n");
                strInput.Append("Bitmap Width:").Append(objBitmapOperation.Width);
                Log(strInput.ToString());
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Counts non-overlapping matches, because each search resumes just past the previous
        /// match. For example, "aaaa" with "aa" gives 2, not 3.
        /// </summary>
        public static int countOccurrences(string text, string pattern)
        {
            int pos = 0;
            int count = 0;
            while ((pos = text.IndexOf(pattern, pos)) != -1)
            {
                pos += pattern.Length;
                count++;
            }

            return count;
        }        
    }
}
