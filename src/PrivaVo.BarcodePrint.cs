/*
 * Builds ZPL printer commands for a point-of-service printer: barcode fields, graphic downloads
 * made from image files, and setup formats for continuous and kiosk media. BarcodePrint sizes a
 * barcode from BarcodeDetails or from a ^HB query to the printer. It checks the size against the
 * print area, picks an x position from the alignment and text rotation, and appends an ^FO/^FD/^FS
 * field to the shared formattedPrinterData buffer. It then advances the shared cursor fields
 * currentY and curpos so the next object lands after the barcode. CreateGRF and CreateGRFInline
 * load an image and pass it to the matching converter, which rotates it and emits a ~DG download
 * with one inverted hex line per pixel row. ResetPageModeMargin and the two settings builders turn
 * fields and configuration properties into format strings ending in ^XZ; the settings builders
 * call ResetContinuousMode before returning.
 */
namespace PosPrinterSO
{
    using Microsoft.PointOfService;
    using Microsoft.PointOfService.BaseServiceObjects;
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Text;

    public partial class PrivaVo : PosPrinterBase
    {
        /// <summary>
        /// Begins a barcode printing in the printer.
        /// </summary>
        /// <param name="data">The data to print along with the barcode</param>
        /// <param name="symbology">The Barcode type for the data</param>
        /// <param name="height">The Barcode height used for printing</param>
        /// <param name="width">The Barcode width used for printing</param>
        /// <param name="alignment">The Barcode alignment used for printing</param>
        /// <param name="textPosition">The Barcode text position used for printing</param>
        /// <param name="mode">Page or roll mode used for printing</param>
        public void BarcodePrint(string data, BarCodeSymbology symbology, int height, int width, int alignment, BarCodeTextPosition textPosition, string mode)
        {
            // Only DataMatrix and QRCode set this. It keeps the requested height, so
            // ComposeBarcode still receives that height after height has been replaced by the box
            // the printer measures.
            int moduleSize = 0;
            // byWidth keeps the caller's width before width is overwritten by measured values. The
            // Code 128 and Code 39 position estimates below multiply by it.
            byWidth = width;

            //Barcode subset switching
            if (symbology == BarCodeSymbology.Code128Parsed)
            {
                // A leading {A, {B or {C selects the starting subset: the two-character marker is
                // removed and the printer's start sequence for that subset is put in front.
                // Example: "{B12AB" becomes ">:12AB" with code128ParsedSubset 'B'. This runs
                // before the mid-data replacement, so the first marker becomes a start code and is
                // not counted as a switch.
                if (data.StartsWith("{A", StringComparison.InvariantCulture))
                {
                    code128ParsedSubset = 'A';
                    data = data.Substring(2, data.Length - 2);
                    data = ">9" + data;
                }
                else if (data.StartsWith("{B", StringComparison.InvariantCulture))
                {
                    code128ParsedSubset = 'B';
                    data = data.Substring(2, data.Length - 2);
                    data = ">:" + data;
                }
                else if (data.StartsWith("{C", StringComparison.InvariantCulture))
                {
                    code128ParsedSubset = 'C';
                    data = data.Substring(2, data.Length - 2);
                    data = ">;" + data;
                }

                // Markers still present after the leading one are subset switches inside the data.
                // They are counted for the centering estimate and rewritten to the printer's
                // switch sequences, each two characters long like the marker it replaces.
                if (data.Contains("{A") || data.Contains("{B") || data.Contains("{C"))
                {
                    StringBuilder subsetSwitchData = new StringBuilder(data);
                    // Example: ">:AB{C1234{BX" holds one {C and one {B, so the count is 2.
                    code128SubsetSwitchCount = countOccurrences(data, "{A") + countOccurrences(data, "{B") + countOccurrences(data, "{C");
                    // Any switch to C, even one followed by a switch back, makes the width
                    // estimates use the halved subset-C formula.
                    if (data.Contains("{C"))
                    {
                        code128ParsedSubset = 'C';
                    }

                    // Each replacement keeps the data length unchanged, so data.Length still
                    // matches the character count used in the Code 128 estimates below.
                    subsetSwitchData.Replace("{A", ">7");
                    subsetSwitchData.Replace("{B", ">6");
                    subsetSwitchData.Replace("{C", ">5");
                    data = subsetSwitchData.ToString();
                }
            }

            try
            {
                // tempXPos collects the x position chosen by the alignment switch. It becomes
                // curpos just before the ^FO field is written.
                int tempXPos = 0;
                // Roll values come from the label setup fields. In PAGE mode they are replaced by
                // the current page area.
                int truePageWidth = pageWidth;
                int labelXPos = labelLeftMargin;
                int trueLabelLength = labelLength;
                int trueTopMargin = topMargin;
                if (mode == "PAGE")
                {
                    // Example: pgWidth 400, pgXPos 50 and pgHorPos 20 give truePageWidth 430 and
                    // labelXPos 70. The page height and page y origin take the place of the label
                    // length and top margin.
                    truePageWidth = pgWidth + pgXPos - pgHorPos;
                    labelXPos = pgXPos + pgHorPos;
                    trueTopMargin = pgYPos;
                    trueLabelLength = pgHeight;
                }

                // After BarcodeDetails, a positive barcodeActualWidth or barcodeActualHeight
                // replaces the requested size; otherwise the requested value is written back into
                // the field. Later steps can therefore read either the locals or the fields.
                // Example: a requested height of 100 with barcodeActualHeight 0 stores 100, while
                // a measured 120 replaces the 100.
                BarcodeDetails(data, symbology, height, width, textPosition);
                if (barcodeActualWidth > 0)
                {
                    width = barcodeActualWidth;
                }
                else
                {
                    barcodeActualWidth = width;
                }

                if (barcodeActualHeight > 0)
                {
                    height = barcodeActualHeight;
                }
                else
                {
                    barcodeActualHeight = height;
                }

                // Check for MaxiCode
                if (symbology == BarCodeSymbology.Maxicode)
                {
                    // MaxiCode ignores the measured size and uses a box tied to the printer dpi.
                    // At dpi 203 this gives width 213 and height 203.
                    width = dpi + 10;
                    height = dpi;
                    barcodeActualHeight = height;
                }

                // Ocra and Ocrb take their height from fontHHeight and fontEHeight, and their
                // width is one font width per character. For example, 10 characters at fontHWidth
                // 20 give a width of 200.
                if (symbology == BarCodeSymbology.Ocra)
                {
                    barcodeActualHeight = fontHHeight;
                }

                if (symbology == BarCodeSymbology.Ocrb)
                {
                    barcodeActualHeight = fontEHeight;
                }

                // To calculate the barcode actual width for Font H & Font E
                if (symbology == BarCodeSymbology.Ocra)
                {
                    barcodeActualWidth = data.Length * fontHWidth;
                    width = barcodeActualWidth;
                }

                if (symbology == BarCodeSymbology.Ocrb)
                {
                    barcodeActualWidth = data.Length * fontEWidth;
                    width = barcodeActualWidth;
                }

                //Check for DataMatrix if height or width exceeds label length, then adjust it with Truepagewidth value
                if (symbology == BarCodeSymbology.DataMatrix && barcodeActualHeight > truePageWidth)
                {
                    barcodeActualHeight = truePageWidth;
                }

                // For DataMatrix and QRCode the requested height is kept in moduleSize, as it is
                // the module size passed to ComposeBarcode. width and height are then
                // replaced by the bounding box the printer reports for ^HB.
                if (symbology == BarCodeSymbology.DataMatrix || symbology == BarCodeSymbology.QRCode)
                {
                    moduleSize = height;

                    /* 2D Barcode width and height calculation using ^HB command */
                    string returnedData = getActualWidthHeightViaHBCmd(data, height, symbology);

                    // An empty reply is treated as the printer being offline, and a reply starting
                    // with two NUL characters as a timeout. Both abort before any field is added
                    // to formattedPrinterData.
                    if (returnedData.Length == 0)
                    {
                        LogInfo("Exception:", "Printer not connected" + ":" + ErrorCode.Offline + " Exception");
                        throw new PosControlException("Printer not connected", ErrorCode.Offline);
                    }
                    else if (returnedData[0] == 0 && returnedData[1] == 0)
                    {
                        LogInfo("Exception:", "Not Responding" + ":" + ErrorCode.Timeout + " Exception");
                        throw new PosControlException("Not Responding", ErrorCode.Timeout);
                    }
                    else
                    {
                        // CRLF is replaced by a single char 1, so the reply can be split on one
                        // separator character. Only the first line is parsed.
                        returnedData = returnedData.Replace("\r\n", Convert.ToChar(1).ToString());
                        string[] replyLines = returnedData.Split(new char[] { Convert.ToChar(1) });
                        byte[] firstLineBytes = System.Text.Encoding.UTF8.GetBytes(replyLines[0]);

                        // The first line must be at least 8 bytes long and framed by STX (0x02)
                        // and ETX (0x03). Any other reply is reported as a failure for this
                        // symbology.
                        if (firstLineBytes.Length < 8 ||
                          (!(firstLineBytes[0].Equals(0x02) && firstLineBytes[firstLineBytes.Length - 1].Equals(0x03))))
                        {
                            throw new PosControlException("Failed to receive data from printer" + " for " + symbology, ErrorCode.Failure);
                        }

                        // Stripping STX and ETX leaves comma-separated coordinates. Fields 0 and 2
                        // give the horizontal extent, and fields 1 and 3 give the vertical one.
                        string[] boxFields = replyLines[0].Substring(1, replyLines[0].Length - 2).Split(new char[] { ',' });

                        // Example: fields 12,20,112,140 give actualHeight 120, width 112-12+10 =
                        // 110 and height 125. Both values are also stored as the actual size used
                        // for positioning and for the page advance.
                        int actualHeight = (Convert.ToInt32(boxFields[3]) - Convert.ToInt32(boxFields[1]));

                        width = (Convert.ToInt32(boxFields[2]) - Convert.ToInt32(boxFields[0]) + 10);
                        height = (actualHeight + 5);
                        barcodeActualHeight = height;
                        barcodeActualWidth = width;
                    }
                }

                // Center/Right justification not supported
                if (alignment == (int)BarCodeAlignment.Right || alignment == (int)BarCodeAlignment.Center)
                {
                    // Matching is on the upper-cased enum name. Every listed symbology rejects
                    // Right and Center alignment with ErrorCode.Illegal before any position is
                    // computed.
                    switch (symbology.ToString().ToUpper())
                    {
                        case "UPCE":
                        case "UPCAS":
                        case "UPCES":
                        case "EANJAN8":
                        case "EANJAN13":
                        case "EAN8S":
                        case "EAN13S":
                        case "EAN128":
                        case "TF":
                        case "ITF":
                        case "CODABAR":
                        case "PDF417":
                        case "GS1DATABAR":
                        case "GS1DATABAREXPANDED":
                            LogInfo("Exception:", "Center/Right justification not supported" + " for " + symbology + ":" + ErrorCode.Illegal + " Exception");
                            throw new PosControlException("Center/Right justification not supported" + " for " + symbology, ErrorCode.Illegal);
                    }
                }

                // Barcode Rotation not supported
                if (symbology == BarCodeSymbology.Maxicode)
                {
                    // MaxiCode can only be printed with rotation N; I, B and R are rejected.
                    if (txtRotation == "I" || txtRotation == "B" || txtRotation == "R")
                    {
                        LogInfo("Exception:", "Barcode rotation not supported" + " for " + symbology + ":" + ErrorCode.Illegal + " Exception");
                        throw new PosControlException("Barcode rotation not supported" + " for " + symbology, ErrorCode.Illegal);
                    }
                }

                // Barcode width and the height check
                if (txtRotation == "I" || txtRotation == "N")
                {
                    // For N and I, width is checked against the page width less pgXPos, in both
                    // modes, and height against the label length. For B and R, the next branch
                    // swaps the two limits.
                    if (width > (truePageWidth - pgXPos))
                    {
                        LogInfo("Exception:", "Barcode width exceeds the print area width." + ":" + ErrorCode.Illegal + " Exception");
                        throw new PosControlException("Barcode width exceeds the print area width.", ErrorCode.Illegal);
                    }

                    if (height > trueLabelLength)
                    {
                        LogInfo("Exception:", "Barcode height exceeds the print area height." + ":" + ErrorCode.Illegal + " Exception");
                        throw new PosControlException("Barcode height exceeds the print area height.", ErrorCode.Illegal);
                    }
                }
                else
                {
                    // Example: on a roll with trueLabelLength 600 and truePageWidth 800, a B code
                    // 700 wide fails here even though 700 fits within the page width.
                    if (width > trueLabelLength)
                    {
                        LogInfo("Exception:", "Barcode width exceeds the print area width." + ":" + ErrorCode.Illegal + " Exception");
                        throw new PosControlException("Barcode width exceeds the print area width.", ErrorCode.Illegal);
                    }

                    if (height > truePageWidth)
                    {
                        LogInfo("Exception:", "Barcode height exceeds the print area height." + ":" + ErrorCode.Illegal + " Exception");
                        throw new PosControlException("Barcode height exceeds the print area height.", ErrorCode.Illegal);
                    }
                }

                // Each case first sets a horizontal start for rotation N. It then overrides that
                // start with the Code 128 or Code 39 estimates, or for B, R and I, which are
                // placed from curpos or from the opposite edge.
                switch (alignment)
                {
                    case (int)BarCodeAlignment.Right:
                        if (mode == "PAGE")
                        {
                            // The x is the right edge minus the width; on a roll the label left
                            // margin is also taken off. Example: roll width 800, margin 20 and
                            // width 200 give 580.
                            tempXPos = truePageWidth - width;
                        }
                        else
                        {
                            tempXPos = truePageWidth - labelXPos - width;
                        }

                        // For Code 128 the width is estimated from the character count instead of
                        // the measured width, and the result replaces the position above without
                        // subtracting labelXPos. Example: ">:ABC" in subset B counts 3 characters,
                        // and (3*11+35)*byWidth 2 = 136, so on width 800 the x is 664. In subset C
                        // the 136 would be halved to 68.
                        if (symbology == BarCodeSymbology.Code128 || symbology == BarCodeSymbology.Code128Parsed)
                        {
                            int iDataLen = data.Length;
                            // The two-character start sequence added for a leading marker is not
                            // counted. 'N' is the value restored at the end of each call and stays
                            // set when no leading marker was found.
                            if (code128ParsedSubset != 'N')
                            {
                                iDataLen = iDataLen - 2;
                            }

                            int iDataToPrint = iDataLen * 11;
                            iDataToPrint = iDataToPrint + 35;
                            iDataToPrint = iDataToPrint * byWidth;

                            if (code128ParsedSubset == 'C')
                            {
                                iDataToPrint /= 2;
                            }

                            tempXPos = truePageWidth - iDataToPrint;
                        }

                        // Code 39 uses its own estimate. Example: "ABC" gives (3*16+32)*byWidth 2
                        // = 160, so on width 800 the x is 640.
                        if (symbology == BarCodeSymbology.Code39)
                        {
                            int iDataLen = data.Length * 16;
                            iDataLen = iDataLen + 32;
                            iDataLen = iDataLen * byWidth;
                            tempXPos = truePageWidth - iDataLen;
                        }

                        // An estimate wider than the page would give a negative x, so x is clamped
                        // to the left edge.
                        if (tempXPos < 0)
                        {
                            tempXPos = 0;
                        }

                        // For rotation B, the rotate-mode page handling runs with the code height
                        // plus text space. The x is then taken from curpos as PrintOnRotateMode
                        // leaves it, and the code starts at the top margin.
                        if (txtRotation == "B")
                        {
                            objectHeight = barcodeActualHeight + topTextSpace;
                            PrintOnRotateMode(objectHeight);

                            currentY = trueTopMargin;
                            tempXPos = curpos;
                            flagNonCont = false;
                        }

                        if (txtRotation == "R")
                        {
                            objectHeight = barcodeActualHeight + topTextSpace;
                            PrintOnRotateMode(objectHeight);
                            // For R, y is the label length plus top margin minus the code width,
                            // which puts the code's far end at the bottom of the label. The x is
                            // curpos less the code height, so the code sits just before the
                            // cursor.
                            currentY = trueLabelLength + trueTopMargin - width;
                            tempXPos = curpos - barcodeActualHeight;
                        }

                        // Inverted codes swap sides: right alignment puts them at the left origin,
                        // which is labelXPos in PAGE mode and 0 on a roll.
                        if (txtRotation == "I")
                        {
                            if (mode == "PAGE")
                            {
                                tempXPos = labelXPos;
                            }
                            else
                            {
                                tempXPos = 0;
                            }
                        }

                        break;
                    // The code is centered between the margin and the right edge; in PAGE mode
                    // labelXPos is added, and on a roll it is subtracted. Example: roll width 800,
                    // margin 20 and width 200 give (800-20-200)/2 = 290.
                    case (int)BarCodeAlignment.Center:
                        if (mode == "PAGE")
                        {
                            tempXPos = (truePageWidth + labelXPos - width) / 2;
                        }
                        else
                        {
                            tempXPos = (truePageWidth - labelXPos - width) / 2;
                        }

                        // Unlike right alignment, centering also removes two characters for each
                        // subset switch, since every switch sequence occupies two characters of
                        // data. Example: ">;1234" in subset C counts 4, and (4*11+35)*2 = 158,
                        // halved to 79, plus 100 gives 179. On width 800 the x is then 400 - 89 =
                        // 311.
                        if (symbology == BarCodeSymbology.Code128 || symbology == BarCodeSymbology.Code128Parsed)
                        {
                            int iDataLen = data.Length;
                            if (code128ParsedSubset != 'N')
                            {
                                iDataLen = iDataLen - 2;
                            }

                            if (code128SubsetSwitchCount > 0)
                            {
                                iDataLen = iDataLen - (code128SubsetSwitchCount * 2);
                            }

                            int iDataToPrint = iDataLen * 11;
                            iDataToPrint = iDataToPrint + 35;
                            iDataToPrint = iDataToPrint * byWidth;

                            if (code128ParsedSubset == 'C')
                            {
                                // For subset C the width is halved and 100 dots are added before
                                // centering, which moves the code left by 50 dots.
                                iDataToPrint /= 2;
                                iDataToPrint += 100;
                            }

                            tempXPos = (truePageWidth / 2) - (iDataToPrint / 2);
                        }

                        if (symbology == BarCodeSymbology.Code39)
                        {
                            int iDataLen = data.Length * 16;
                            iDataLen = iDataLen + 32;
                            iDataLen = iDataLen * byWidth;
                            tempXPos = (truePageWidth / 2) - (iDataLen / 2);
                        }

                        if (tempXPos < 0)
                        {
                            tempXPos = 0;
                        }

                        // For B and R, the centering runs along the label length instead. The y is
                        // half of label length plus pgYPos plus top margin minus the code width,
                        // so length 600, zero offsets and width 200 give y 200. The x comes from
                        // curpos after PrintOnRotateMode, less the code height for R.
                        if (txtRotation == "B")
                        {
                            objectHeight = barcodeActualHeight + topTextSpace;
                            PrintOnRotateMode(objectHeight);

                            currentY = ((trueLabelLength + pgYPos) + trueTopMargin - width) / 2;
                            tempXPos = curpos;
                            flagNonCont = false;
                        }

                        if (txtRotation == "R")
                        {
                            objectHeight = barcodeActualHeight + topTextSpace;
                            PrintOnRotateMode(objectHeight);

                            currentY = ((trueLabelLength + pgYPos) + trueTopMargin - width) / 2;
                            tempXPos = curpos - barcodeActualHeight;
                        }

                        if (txtRotation == "I")
                        {
                            // An inverted code is centered with the same formula as rotation N,
                            // and this recomputation overrides any Code 128 or Code 39 estimate
                            // made above.
                            if (mode == "PAGE")
                            {
                                tempXPos = truePageWidth;
                                tempXPos = (((truePageWidth + labelXPos) - width) / 2);
                            }
                            else
                            {
                                tempXPos = truePageWidth;
                                tempXPos = (((truePageWidth - labelXPos) - width) / 2);
                            }
                        }

                        break;
                    // Left or any unrecognized alignment starts at labelXPos in PAGE mode and at 0
                    // on a roll.
                    default:
                        if (mode == "PAGE")
                        {
                            tempXPos = labelXPos;
                        }
                        else
                        {
                            tempXPos = 0;
                        }

                        // For B, y is the label length plus pgYPos minus the code width and
                        // pgHorPos. Example: length 600, pgYPos 0, width 200 and pgHorPos 0 give y
                        // 400.
                        if (txtRotation == "B")
                        {
                            objectHeight = barcodeActualHeight + topTextSpace;
                            PrintOnRotateMode(objectHeight);
                            tempXPos = curpos;

                            currentY = trueLabelLength + pgYPos - barcodeActualWidth - pgHorPos;
                            flagNonCont = false;
                        }

                        // For R, y starts at the top margin plus pgHorPos. As in the other
                        // alignments, x is curpos less the code height.
                        if (txtRotation == "R")
                        {
                            objectHeight = barcodeActualHeight + topTextSpace;
                            PrintOnRotateMode(objectHeight);
                            tempXPos = curpos - barcodeActualHeight;

                            currentY = trueTopMargin + pgHorPos;
                        }

                        // Inverted codes swap sides here too: the default places them flush with
                        // the right edge, at truePageWidth less the width, and on a roll also less
                        // labelXPos.
                        if (txtRotation == "I")
                        {
                            if (mode == "PAGE")
                            {
                                tempXPos = truePageWidth;
                                tempXPos -= barcodeActualWidth;
                            }
                            else
                            {
                                tempXPos = truePageWidth - labelXPos;
                                tempXPos -= barcodeActualWidth;
                            }
                        }

                        break;
                }

                // On labels outside page mode, upright and inverted codes pass their height plus
                // text space to NonContinuousPrint before the field is placed. B and R codes have
                // already gone through PrintOnRotateMode above.
                if (!pageFlag && !isContinuous)
                {
                    if (txtRotation == "I" || txtRotation == "N")
                    {
                        objectHeight = barcodeActualHeight + topTextSpace;
                        NonContinuousPrint(objectHeight);
                    }
                }

                if (!pageFlag && txtRotation == "N" && textPosition == BarCodeTextPosition.Above)
                {
                    currentY += topTextSpace;
                }

                if (!pageFlag && txtRotation == "I" && textPosition == BarCodeTextPosition.Below)
                {
                    currentY += topTextSpace;
                }

                // Page Mode
                if (pageFlag)
                {
                    // In page mode, an N code goes through PrintOnPageMode with its height plus
                    // text space, and text above it moves y down. An inverted code first moves y
                    // up by its own height, records that height as the line height and passes only
                    // that height. Text above an inverted code moves y up further. B and R skip
                    // this block.
                    if (txtRotation == "I" || txtRotation == "N")
                    {
                        if (txtRotation != "I")
                        {
                            objectHeight = barcodeActualHeight + topTextSpace;
                            PrintOnPageMode(objectHeight);
                            if (textPosition == BarCodeTextPosition.Above)
                            {
                                currentY += topTextSpace;
                            }
                        }
                        else
                        {
                            currentY -= barcodeActualHeight;
                            hugeLineHeight = barcodeActualHeight;
                            objectHeight = barcodeActualHeight;
                            PrintOnPageMode(objectHeight);
                            if (textPosition == BarCodeTextPosition.Above)
                            {
                                currentY -= topTextSpace;
                            }
                        }
                    }
                }

                // The chosen x becomes the shared cursor. Text above a B code shifts it right by
                // the text space, and text above an R code shifts it left.
                curpos = tempXPos;
                if (txtRotation == "B" && textPosition == BarCodeTextPosition.Above)
                {
                    curpos += topTextSpace;
                }

                if (txtRotation == "R" && textPosition == BarCodeTextPosition.Above)
                {
                    curpos -= topTextSpace;
                }

                // ComposeBarcode receives the module size for QRCode and DataMatrix and the height
                // for every other symbology. Its output follows the ^FO x,y origin.
                StringBuilder strBarcode = new StringBuilder();
                string commandOutput = "";

                if (symbology == BarCodeSymbology.QRCode || symbology == BarCodeSymbology.DataMatrix)
                {
                    commandOutput = ComposeBarcode(symbology, moduleSize, textPosition);
                }
                else
                {
                    commandOutput = ComposeBarcode(symbology, height, textPosition);
                }

                strBarcode.Append("^FO");
                strBarcode.Append(curpos);
                strBarcode.Append(",");
                strBarcode.Append(currentY);
                strBarcode.Append(commandOutput);

                // GS1 DataBar data has any trailing pipeElement characters trimmed, and then a
                // single '|' is appended.
                if (symbology == BarCodeSymbology.Gs1DataBar)
                {
                    data = data.TrimEnd(pipeElement);
                    data = data + "|";
                }

                strBarcode.Append("^FD");

                // Only QR data gets the "QA," prefix. Every field is closed by ^FS and appended to
                // formattedPrinterData, which is only sent from this method in the continuous N
                // case below.
                if (symbology == BarCodeSymbology.QRCode)
                {
                    strBarcode.Append("QA,");
                }

                strBarcode.Append(data);
                strBarcode.Append("^FS");
                formattedPrinterData.Append(strBarcode);

                // For Increment Y position after barcode print
                if (mode == "PAGE")
                {
                    if (txtRotation == "I")
                    {
                        currentY -= barcodeHeightIncrment;
                        if (textPosition == BarCodeTextPosition.Below)
                        {
                            currentY -= topTextSpace;
                        }
                    }

                    if (txtRotation == "N")
                    {
                        if (textPosition == BarCodeTextPosition.Below)
                        {
                            currentY += topTextSpace;
                        }

                        currentY += barcodeHeightIncrment;
                        hugeLineHeight = barcodeActualHeight;
                        hugeVertScale = 1;

                        currentY += barcodeActualHeight;
                        flagNonCont = false;
                    }

                    if (txtRotation == "B")
                    {
                        hugeLineHeight = barcodeActualHeight;
                        hugeVertScale = 1;

                        if (textPosition == BarCodeTextPosition.Below)
                        {
                            curpos += topTextSpace;
                        }

                        curpos += barcodeHeightIncrment;
                        curpos += barcodeActualHeight;
                        flagNonCont = false;
                    }

                    if (txtRotation == "R")
                    {
                        hugeLineHeight = barcodeActualHeight;
                        hugeVertScale = 1;

                        if (textPosition == BarCodeTextPosition.Below)
                        {
                            curpos -= topTextSpace;
                        }

                        curpos -= barcodeHeightIncrment;
                    }
                }
                else if (isContinuous)
                {
                    if (txtRotation == "I")
                    {
                        currentY += barcodeHeightIncrment;
                        if (textPosition == BarCodeTextPosition.Above)
                        {
                            currentY += topTextSpace;
                        }

                        hugeLineHeight = barcodeActualHeight;
                        hugeVertScale = 1;
                    }

                    if (txtRotation == "N")
                    {
                        if (textPosition == BarCodeTextPosition.Below)
                        {
                            currentY += topTextSpace;
                        }

                        currentY += barcodeHeightIncrment;
                        hugeLineHeight = barcodeActualHeight;
                        hugeVertScale = 1;

                        currentY += barcodeActualHeight;
                        flagNonCont = false;

                        // When use print command and setting isContinuous then we sent complete data to printer
                        CommandEndFormation();

                        // For an N code, CommandEndFormation closes the buffered format and the
                        // whole buffer is sent at once, including everything queued before this
                        // barcode. ResetContinuousMode then clears the continuous state for the
                        // next format.
                        PrintData(formattedPrinterData.ToString());
                        ResetContinuousMode();
                    }

                    if (txtRotation == "B")
                    {
                        hugeLineHeight = barcodeActualHeight;
                        hugeVertScale = 1;

                        if (textPosition == BarCodeTextPosition.Below)
                        {
                            curpos += topTextSpace;
                        }

                        curpos += barcodeHeightIncrment;
                        curpos += barcodeActualHeight;
                        flagNonCont = false;
                    }

                    if (txtRotation == "R")
                    {
                        hugeLineHeight = barcodeActualHeight;
                        hugeVertScale = 1;

                        if (textPosition == BarCodeTextPosition.Below)
                        {
                            curpos -= topTextSpace;
                        }

                        curpos -= barcodeHeightIncrment;
                    }
                }
                else
                {
                    // Labels that are neither in PAGE mode nor continuous advance N, B and R as in
                    // page mode, and an inverted code leaves currentY where it is.
                    if (txtRotation == "N")
                    {
                        if (textPosition == BarCodeTextPosition.Below)
                        {
                            currentY += topTextSpace;
                        }

                        currentY += barcodeHeightIncrment;
                        hugeLineHeight = barcodeActualHeight;
                        hugeVertScale = 1;

                        currentY += barcodeActualHeight;
                        flagNonCont = false;
                    }

                    if (txtRotation == "B")
                    {
                        hugeLineHeight = barcodeActualHeight;
                        hugeVertScale = 1;

                        if (textPosition == BarCodeTextPosition.Below)
                        {
                            curpos += topTextSpace;
                        }

                        curpos += barcodeHeightIncrment;
                        curpos += barcodeActualHeight;
                        flagNonCont = false;
                    }

                    if (txtRotation == "R")
                    {
                        hugeLineHeight = barcodeActualHeight;
                        hugeVertScale = 1;

                        if (textPosition == BarCodeTextPosition.Below)
                        {
                            curpos -= topTextSpace;
                        }

                        curpos -= barcodeHeightIncrment;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            // The subset and the switch count are cleared after each successful call so that a
            // plain Code 128 request that follows does not use old ones in its width estimate.
            code128ParsedSubset = 'N';
            code128SubsetSwitchCount = 0;
        }

        /// <summary>
        /// Download a Graphic image (BMP) when GIF , JPG and PNG formats can be used
        /// directly into GRF files.
        /// </summary>
        /// <param name="filename">The image path and its name.</param>
        /// <param name="name">The graphic image name that we are generating.</param>
        /// <returns> The string to be printed that contains the printer commands and the converted image</returns>
        public string CreateGRF(string filename, string name)
        {
            // The rotation applied is the shared txtRotation, read inside ConvertBitmapToGRF. The
            // returned ~DG command is neither stored nor sent here. A load, format or size failure
            // propagates to the caller.
            try
            {
                // ConvertBitmapToGRF may rotate the Bitmap in place; it is disposed once converted,
                // which also lets go of the file.
                using (Bitmap baseImage = new Bitmap(filename))
                    return ConvertBitmapToGRF(name, baseImage);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Download a Inline Graphic image (BMP) when GIF , JPG and PNG formats can be used
        /// directly into GRF files.
        /// </summary>
        /// <param name="filename">The image path and its name.</param>
        /// <param name="name">The graphic image name that we are generating.</param>
        /// <param name="mode">The text rotation to print</param>
        /// <returns> The string to be printed that contains the printer commands and the converted image</returns>
        public string CreateGRFInline(string filename, string name, string mode)
        {
            try
            {
                // The suffix records the rotation, so each orientation gets its own graphic name.
                // Example: name "LOGO" with mode "R" becomes "LOGO_R90", and any unlisted mode
                // leaves the name unchanged. The mode argument, not txtRotation, also drives the
                // rotation in the converter.
                Bitmap baseImage = new Bitmap(filename);
                switch (mode)
                {
                    case "I":
                        name = name + "_R180";
                        break;
                    case "R":
                        name = name + "_R90";
                        break;
                    case "B":
                        name = name + "_R270";
                        break;
                    case "N":
                        name = name + "_Normal";
                        break;
                }

                // Disposed once converted, which also lets go of the file.
                using (baseImage)
                    return ConvertBitmapToGRFInline(name, baseImage, mode);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Converts the Bitmap into the corresponding Graphic image (GRF)
        /// </summary>
        /// <param name="name">Name of the resulting image graphic file</param>
        /// <param name="baseImage">Bitmap of the original image we wish to convert to GRF</param>
        /// <returns>The string to print generated from the Bitmap</returns>
        public unsafe string ConvertBitmapToGRF(string name, Bitmap baseImage)
        {
            string grfCommand;

            // The rotation follows txtRotation, and N or any other value leaves the image as
            // loaded. Because the image is rotated first, width and height below belong to the
            // rotated image: a 100x40 image under R is encoded as rows 40 pixels wide.
            switch (txtRotation)
            {
                case "I":
                    {
                        baseImage.RotateFlip(RotateFlipType.Rotate180FlipNone);
                        break;
                    }

                case "R":
                    {
                        baseImage.RotateFlip(RotateFlipType.Rotate90FlipNone);
                        break;
                    }

                case "B":
                    {
                        baseImage.RotateFlip(RotateFlipType.Rotate270FlipNone);
                        break;
                    }
            }

            // hexChars is indexed by nibble value and holds the hex digit of that nibble's
            // complement, so each byte is written inverted. Example: 0x3C gives 'C' then '3', that
            // is "C3".
            char[] hexChars = { 'F', 'E', 'D', 'C', 'B', 'A', '9', '8', '7', '6', '5', '4', '3', '2', '1', '0' };
            // The edge masks, indexed by Width % 8, set the bits past the last pixel in a row's
            // final partial byte. After the inverting lookup, those bits are written as 0.
            byte[] edgeMaskFirstHalf = { 0xf, 0x7, 0x3, 0x1, 0x0, 0x0, 0x0, 0x0 };
            byte[] edgeMaskSecondHalf = { 0xf, 0xf, 0xf, 0xf, 0xf, 0x7, 0x3, 0x1 };

            // The format check and any inversion run on the rotated image and before LockBits. The
            // loop below reads each row as one bit per pixel, packed eight pixels to a byte.
            VerifyBitmapFormat(baseImage);

            if (IsPaletteInverted(baseImage))
            {
                InvertZPLBitmap(baseImage);
            }

            // widthBytes rounds a row up to whole bytes and fullByteCount counts only the full
            // bytes. Example: width 10 gives widthBytes 2, fullByteCount 1 and one partial byte
            // per row. totalBytes is the size value ~DG requires.
            int widthBytes = ((baseImage.Width + 7) / 8);
            int fullByteCount = (baseImage.Width / 8);
            int totalBytes = widthBytes * baseImage.Height;

            // Example: a 10x3 image gives "~DGR:<name>.GRF,6,2," followed by three lines of four
            // hex digits each.
            grfCommand = "~DGR:" + name + ".GRF," + totalBytes.ToString() + "," + widthBytes.ToString() + ",";

            // In continuous mode only the width is limited, because the roll has no label length.
            // On labels the height must also fit the label length minus the top margin and the
            // gap. These checks run before LockBits, so a throw leaves no bits locked.
            if (isContinuous)
            {
                // Example: with pageWidth 800, leftMargin 20 and a width increment of 0, any image
                // wider than 780 pixels is rejected.
                if ((pageWidth - leftMargin) < (baseImage.Width + bitmapWidthIncrement))
                {
                    LogInfo("Exception:", "Bitmap Image too large" + ":" + ErrorCode.Illegal + " Exception");
                    throw new PosControlException("Bitmap Image too large", ErrorCode.Illegal);
                }
            }
            else
            {
                if (((pageWidth - leftMargin) < (baseImage.Width + bitmapWidthIncrement)) ||
                    ((labelLength - topMargin - nonContMediaGap) < (baseImage.Height + bitmapHeightIncrement)))
                {
                    LogInfo("Exception:", "Bitmap Image too large" + ":" + ErrorCode.Illegal + " Exception");
                    throw new PosControlException("Bitmap Image too large", ErrorCode.Illegal);
                }
            }

            // The lock uses the bitmap's own pixel format. Rows are addressed by Stride, the
            // padded row length, while only widthBytes bytes of each row are read.
            BitmapData bitmapData = baseImage.LockBits(
             new Rectangle(0, 0, baseImage.Width, baseImage.Height),
             ImageLockMode.ReadOnly,
             baseImage.PixelFormat);

            for (int i = 0; i < bitmapData.Height; ++i)
            {
                byte* rowPointer = (byte*)bitmapData.Scan0 + (i * bitmapData.Stride);

                int j;
                int firstHex, secondHex;

                // Each full byte is written as two inverted hex digits. j is declared outside the
                // loop, so the partial byte that follows is read at index fullByteCount.
                for (j = 0; j < fullByteCount; ++j)
                {
                    firstHex = ((rowPointer[j] & 0xF0) >> 4);
                    secondHex = (rowPointer[j] & 0x0F);

                    grfCommand += hexChars[firstHex].ToString();
                    grfCommand += hexChars[secondHex].ToString();
                }

                // Example: width 10 gives edgeMaskIndex 2. Only the two leftmost bits of the last
                // byte keep their pixels, and the other six are written as 0 bits.
                if (fullByteCount != widthBytes)
                {
                    int edgeMaskIndex = (baseImage.Width % 8);
                    firstHex = ((rowPointer[j] & 0xF0) >> 4) | edgeMaskFirstHalf[edgeMaskIndex];
                    secondHex = (rowPointer[j] & 0x0F) | edgeMaskSecondHalf[edgeMaskIndex];

                    grfCommand += hexChars[firstHex].ToString();
                    grfCommand += hexChars[secondHex].ToString();
                }

                // Each row ends with CRLF, so the download holds one text line per pixel row.
                grfCommand += "\r\n";
            }

            // The returned string starts with the ~DG header, and it is not sent from this method.
            baseImage.UnlockBits(bitmapData);

            return grfCommand;
        }

        /// <summary>
        /// Converts the Bitmap into the corresponding Graphic image (GRF)
        /// </summary>
        /// <param name="name">Name of the resulting image graphic file</param>
        /// <param name="mode">Rotation of the text imprint</param>
        /// <param name="baseImage">Bitmap of the original image we wish to convert to GRF</param>
        /// <returns>The string to print generated from the Bitmap</returns>
        public unsafe string ConvertBitmapToGRFInline(string name, Bitmap baseImage, string mode)
        {
            // Performs the same conversion as ConvertBitmapToGRF, but the rotation comes from the
            // mode argument instead of txtRotation. There is no size check against the page or
            // label, so an image of any size is encoded.
            switch (mode)
            {
                case "I":
                    {
                        baseImage.RotateFlip(RotateFlipType.Rotate180FlipNone);
                        break;
                    }

                case "R":
                    {
                        baseImage.RotateFlip(RotateFlipType.Rotate90FlipNone);
                        break;
                    }

                case "B":
                    {
                        baseImage.RotateFlip(RotateFlipType.Rotate270FlipNone);
                        break;
                    }
            }

            string grfCommand;
            // The same inverting lookup and edge masks are used: nibble n is written as the digit
            // for 15 - n, and bits past the image width come out as 0.
            char[] hexChars = { 'F', 'E', 'D', 'C', 'B', 'A', '9', '8', '7', '6', '5', '4', '3', '2', '1', '0' };
            byte[] edgeMaskFirstHalf = { 0xf, 0x7, 0x3, 0x1, 0x0, 0x0, 0x0, 0x0 };
            byte[] edgeMaskSecondHalf = { 0xf, 0xf, 0xf, 0xf, 0xf, 0x7, 0x3, 0x1 };

            VerifyBitmapFormat(baseImage);

            if (IsPaletteInverted(baseImage))
            {
                InvertZPLBitmap(baseImage);
            }

            // Example: a 17-pixel-wide image with 4 rows gives widthBytes 3, fullByteCount 2 and
            // totalBytes 12, and edgeMaskIndex 1 keeps one pixel of each row's last byte.
            int widthBytes = ((baseImage.Width + 7) / 8);
            int fullByteCount = (baseImage.Width / 8);
            int totalBytes = widthBytes * baseImage.Height;

            grfCommand = "~DGR:" + name + ".GRF," + totalBytes.ToString() + "," + widthBytes.ToString() + ",";

            BitmapData bitmapData = baseImage.LockBits(
             new Rectangle(0, 0, baseImage.Width, baseImage.Height),
             ImageLockMode.ReadOnly,
             baseImage.PixelFormat);

            // Stride can be larger than widthBytes, and the extra padding bytes of a row are never
            // read.
            for (int i = 0; i < bitmapData.Height; ++i)
            {
                byte* rowPointer = (byte*)bitmapData.Scan0 + (i * bitmapData.Stride);

                int j;
                int firstHex, secondHex;

                for (j = 0; j < fullByteCount; ++j)
                {
                    firstHex = ((rowPointer[j] & 0xF0) >> 4);
                    secondHex = (rowPointer[j] & 0x0F);

                    grfCommand += hexChars[firstHex].ToString();
                    grfCommand += hexChars[secondHex].ToString();
                }

                if (fullByteCount != widthBytes)
                {
                    int edgeMaskIndex = (baseImage.Width % 8);
                    firstHex = ((rowPointer[j] & 0xF0) >> 4) | edgeMaskFirstHalf[edgeMaskIndex];
                    secondHex = (rowPointer[j] & 0x0F) | edgeMaskSecondHalf[edgeMaskIndex];

                    grfCommand += hexChars[firstHex].ToString();
                    grfCommand += hexChars[secondHex].ToString();
                }

                grfCommand += "\r\n";
            }

            baseImage.UnlockBits(bitmapData);
            return grfCommand;
        }

        /// <summary>
        /// Command to reset a page mode label length, label left, and label top margin values and a null value is assigned to Continuous mode.
        /// </summary>
        /// <returns>The string that contains the reset command to be printed</returns>
        private string ResetPageModeMargin()
        {
            // Clears the margins, the home position and curpos, and returns an ^LH0,0 format. The
            // first call only sets initialize, so its result has no opening ^XA, while later calls
            // start with ^XA. In continuous mode one more ^XA is added, so a later call gives
            // "^XA^XA^LH0,0^XZ".
            try
            {
                topMargin = 0;
                labelLeftMargin = 0;

                xPosDefault = 0;
                curpos = xPosDefault;
                yPosDefault = 0;
                StringBuilder strPrinterData = new StringBuilder();
                if (initialize)
                {
                    strPrinterData.Append("^XA");
                }
                else
                {
                    initialize = true;
                }

                if (isContinuous)
                {
                    strPrinterData.Append("^XA");
                }

                strPrinterData.Append("^LH" + xPosDefault + "," + yPosDefault);
                strPrinterData.Append("^XZ");
                return strPrinterData.ToString();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Builds the kiosk setup: a ~PL present length, then a format with ^MMK, media type,
        /// speed, darkness, sensor mode, width, label home, mirror setting, a fixed ^LL10 and the
        /// ^KV kiosk values, closed by ^XZ. It then calls ResetContinuousMode and clears
        /// isContinuous, so later output is no longer treated as continuous.
        /// </summary>
        private string LoadKioskPrinterSettings_Continuous()
        {
            try
            {
                StringBuilder strPrinterData = new StringBuilder();
                // presentLengthAdd is left-padded to three digits and stored back in the field, so
                // "5" becomes "005" and "42" becomes "042". Empty values and values of three or
                // more characters are left as they are.
                switch (presentLengthAdd.Length)
                {
                    case 1:
                        {
                            presentLengthAdd = "00" + presentLengthAdd;
                            break;
                        }

                    case 2:
                        {
                            presentLengthAdd = "0" + presentLengthAdd;
                            break;
                        }
                }

                // ~PL is written ahead of the ^XA that opens the format.
                strPrinterData.Append("~PL").Append(presentLengthAdd);

                strPrinterData = strPrinterData.Append("^XA~JSB^LT0^POI");
                strPrinterData.Append("^MMK");

                // No ^MT is written when mediatype is not configured. "DIRECT", in any letter
                // case, gives ^MTD, and any other value gives ^MTT.
                if (GetConfigurationProperty("mediatype") != null)
                {
                    if ("DIRECT" == GetConfigurationProperty("mediatype").ToUpper())
                    {
                        strPrinterData.Append("^MTD");
                    }
                    else
                    {
                        strPrinterData.Append("^MTT");
                    }
                }

                string printSpeed = GetConfigurationProperty("printspeed");

                // Each listed speed maps to the ^PR string shown, and a missing or unlisted value
                // falls back to ^PR2,2.
                switch (printSpeed)
                {
                    case "2":
                        strPrinterData.Append("^PR2,2");
                        break;
                    case "3":
                        strPrinterData.Append("^PR3,3");
                        break;
                    case "4":
                        strPrinterData.Append("^PR4,4");
                        break;
                    case "5":
                        strPrinterData.Append("^PR5,8");
                        break;
                    case "6":
                        strPrinterData.Append("^PR6,6");
                        break;
                    case "8":
                        strPrinterData.Append("^PR8,8");
                        break;
                    default:
                        strPrinterData.Append("^PR2,2");
                        break;
                }

                // MD (Media Darkness)
                strPrinterData.Append("^MD").Append(GetConfigurationProperty("darkness"));

                // MN (Media Sensor Mode)
                if (trackingMode.ToUpper() == "VARIABLE CONTINUOUS")
                {
                    // Only a tracking mode of "VARIABLE CONTINUOUS", matched case-insensitively,
                    // selects ^MNV; every other value gives ^MNN.
                    strPrinterData.Append("^MNV");
                }
                else
                {
                    strPrinterData.Append("^MNN");
                }

                // PW (Print Width)
                strPrinterData.Append("^PW").Append(pageWidth.ToString());

                // LH (Label Home)
                strPrinterData.Append("^LH" + labelLeftMargin.ToString() + ",3");

                // PM (Print Mirror Image); ^PMN when not configured
                switch ((GetConfigurationProperty("mirrorimage") ?? "").ToUpper())
                {
                    case "OFF":
                        strPrinterData.Append("^PMN");
                        break;
                    case "ON":
                        strPrinterData.Append("^PMY");
                        break;
                    default:
                        strPrinterData.Append("^PMN");
                        break;
                }

                // LL (Label Length)
                strPrinterData.Append("^LL10");

                // KV (Kiosk Variable)
                strPrinterData.Append("^KV" + cutAmount + ",");
                // The ^KV values follow in a fixed, comma-separated order: cutAmount, cutMargin,
                // presentMethod, retractTimeout and presenterLoopLength.
                strPrinterData.Append(cutMargin + ",");
                strPrinterData.Append(presentMethod + ",");
                strPrinterData.Append(retractTimeout + ",");
                strPrinterData.Append(presenterLoopLength);

                strPrinterData = strPrinterData.Append("^XZ");

                // The reset and the clearing of isContinuous run only after the string has been
                // built, so an exception leaves both unchanged.
                ResetContinuousMode();
                isContinuous = false;
                return strPrinterData.ToString();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Command to fix the different printer required setting
        /// after connecting the hardware equipped with cutter hardware.
        /// </summary>
        /// <returns>The string that contains printer settings to be printed</returns>
        private string LoadPrinterSettings_Continuous()
        {
            // Builds the general setup format for the attached printer, using ~JSB when a cutter
            // is equipped and ~JSO when none is.
            try
            {
                StringBuilder strPrinterData = new StringBuilder();
                if (isCutterEquipped)
                {
                    strPrinterData.Append("^XA~JSB^LT0^POI");
                }
                else
                {
                    strPrinterData.Append("^XA~JSO^LT0^POI");
                }

                // MM (Cut Operation)

                switch (operationMode.ToUpper())
                {
                    // operationMode picks the ^MM command and sets rewindMode. CUTTER is sent as
                    // ^MMR and KIOSK as ^MMK, and both are remembered in rewindMode, while the
                    // other listed modes clear it. An unlisted mode writes no ^MM and leaves
                    // rewindMode as it was.
                    case "TEAR OFF":
                        strPrinterData.Append("^MMT");
                        rewindMode = string.Empty;
                        break;
                    case "APPLICATOR":
                        strPrinterData.Append("^MMA");
                        rewindMode = string.Empty;
                        break;
                    case "PEEL OFF":
                        strPrinterData.Append("^MMP");
                        rewindMode = string.Empty;
                        break;
                    case "REWIND":
                        strPrinterData.Append("^MMR");
                        rewindMode = string.Empty;
                        break;
                    case "CUTTER":
                        strPrinterData.Append("^MMR");
                        rewindMode = "^MMR";
                        break;
                    case "KIOSK":
                        strPrinterData.Append("^MMK");
                        rewindMode = "^MMK";
                        break;
                }

                // MT (Media Type)
                if (GetConfigurationProperty("mediatype") != null)
                {
                    if ("DIRECT" == GetConfigurationProperty("mediatype").ToUpper())
                    {
                        strPrinterData.Append("^MTD");
                    }
                    else
                    {
                        strPrinterData.Append("^MTT");
                    }
                }

                // PM (Print Mirrorimage)
                strPrinterData.Append("^PMN");
                string printSpeed = GetConfigurationProperty("printspeed");

                switch (printSpeed)
                {
                    case "2":
                        strPrinterData.Append("^PR2,2");
                        break;
                    case "3":
                        strPrinterData.Append("^PR3,3");
                        break;
                    case "4":
                        strPrinterData.Append("^PR4,4");
                        break;
                    case "5":
                        strPrinterData.Append("^PR5,8");
                        break;
                    case "6":
                        strPrinterData.Append("^PR6,6");
                        break;
                    case "8":
                        strPrinterData.Append("^PR8,8");
                        break;
                    default:
                        strPrinterData.Append("^PR2,2");
                        break;
                }

                // MD (Media Darkness)
                strPrinterData.Append("^MD").Append(GetConfigurationProperty("darkness"));

                // MN (Media Sensor Mode)
                strPrinterData.Append("^MNN");

                // PW (Print Width)
                strPrinterData.Append("^PW").Append(pageWidth.ToString());

                // LH (Label Home)
                strPrinterData.Append("^LH" + labelLeftMargin.ToString() + ",3");

                // PM (Print Mirror Image); ^PMN when not configured
                switch ((GetConfigurationProperty("mirrorimage") ?? "").ToUpper())
                {
                    // This mirror command follows the ^PMN written earlier in the same format, so
                    // ^PMY appears after it when mirrorimage is ON.
                    case "OFF":
                        strPrinterData.Append("^PMN");
                        break;
                    case "ON":
                        strPrinterData.Append("^PMY");
                        break;
                    default:
                        strPrinterData.Append("^PMN");
                        break;
                }

                strPrinterData = strPrinterData.Append("^XZ");

                // Unlike the kiosk settings, isContinuous is not cleared here; only
                // ResetContinuousMode runs.
                ResetContinuousMode();
                return strPrinterData.ToString();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
