using System;
using System.Collections;
using System.Text;
using Microsoft.PointOfService;
using Microsoft.PointOfService.BaseServiceObjects;

namespace PosPrinterSO
{
    public partial class PrivaVo : PosPrinterBase
    {
        #region Text Methods
        /// <summary>
        /// Applies one escape sequence (the text after "ESC|") and passes the text after it to
        /// FormData. Digits give the value, the other characters up to the first capital letter
        /// name the sequence, e.g. "2hCAB" doubles the width of "AB".
        /// </summary>
        private void UPOSParser(string data)
        {
            try
            {
                // Sets valueN and flagChk, and refuses sequences that cannot be applied.
                UPOSParserValidate(data);

                string escSeq = string.Empty;
                int index = 0;
                while (!Char.IsUpper(data, index))
                {
                    if (!Char.IsNumber(data, index))
                        escSeq = escSeq + data.Substring(index, 1);
                    index++;
                }
                escSeq = escSeq + data.Substring(index, 1);
                string text = data.Substring(index + 1);

                switch (escSeq)
                {
                    case "lA":
                        currentJustify = 1;
                        break;
                    case "cA":
                        currentJustify = 2;
                        break;
                    case "rA":
                        currentJustify = 3;
                        break;
                    case "bC":
                        isBold = true;
                        break;
                    case "!bC":
                        isBold = false;
                        break;
                    case "uC":
                        // The value is the line thickness in dots, 1 when none is given.
                        isUnderline = true;
                        userThickness = flagChk ? valueN : 1;
                        break;
                    case "!uC":
                        isUnderline = false;
                        userThickness = 0;
                        break;
                    case "rvC":
                        reverseVideo = true;
                        break;
                    case "!rvC":
                        reverseVideo = false;
                        break;
                    case "C":
                        // 1 normal, 2 double wide, 3 double high, 4 double wide and high.
                        currentHorzScale = (valueN == 2 || valueN == 4) ? 2 : 1;
                        currentVertScale = (valueN >= 3) ? 2 : 1;
                        break;
                    case "hC":
                        currentHorzScale = valueN;
                        break;
                    case "vC":
                        currentVertScale = valueN;
                        break;
                    case "N":
                        ResetTextAttributes();
                        break;
                    case "lF":
                        lineFeedValue = flagChk ? valueN : 1;
                        break;
                    case "uF":
                        UnitFeedValue = valueN;
                        break;
                    case "P":
                    case "fP":
                        // Kept as its complement like CutPaperImpl does, so a full cut (100 or no
                        // value) sends ^KV0 and any partial cut sends cutAmount.
                        paperCutValue = "Y";
                        cutPercentage = 100 - (flagChk ? valueN : 100);
                        break;
                    case "fT":
                        FontInitialize(valueN);
                        break;
                    case "B":
                        // Stored bitmap n sits at slot n+(n-1)*3, as SetBitmapImpl stores it.
                        int bitmapNumber = valueN + ((valueN - 1) * 3);
                        FormBitmapWrap(bitmapNumber, (BitmapStore)hsBitmap[bitmapNumber]);
                        // The bitmap fills its row as text does, so the next call starts below it.
                        shouldGoToNextLine = true;
                        break;
                    case "R":
                    case "*R":
                        // The next valueN characters are the barcode; the text goes on after them.
                        ParseInlineBarcodeEscape(text.Substring(0, valueN));
                        text = text.Substring(valueN);
                        break;
                }

                FormData(text);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Lays out the left, centre and right buffers of one line in that order, then clears
        /// them. The column ends are cleared too, so the next line does not see this line's text
        /// as an overlap.
        /// </summary>
        private void DoJustify(string mode)
        {
            try
            {
                DoAlignment(leftText.ToString(), 1, mode);
                DoAlignment(centerText.ToString(), 2, mode);
                DoAlignment(rightText.ToString(), 3, mode);

                leftText = new StringBuilder();
                centerText = new StringBuilder();
                rightText = new StringBuilder();
                leftXPosEnd = 0;
                centerXPosEnd = 0;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Adds one text field at curpos, currentY with the font of its record, then moves past
        /// it: "N" text moves curpos right and "R" text moves currentY down after the field; "I"
        /// and "B" text move left and up before it, as WrapBitmap does for bitmaps.
        /// </summary>
        private void FormDataNew(string printText, int horzScale, int vertScale, string fontFace, int fontHeight, int fontWidth,
            int totalCharWidth, bool isBoldText, bool isUnderlineText, int thickness, string hasCut, string percentCut)
        {
            try
            {
                // One-letter faces are the printer's own fonts, scaled in whole steps; any other
                // face is a font file on the printer's E: drive.
                if (fontFace.Length == 1)
                    defaultFontText = "^A" + fontFace + txtRotation + "," + (fontHeight * vertScale) + "," + (fontWidth * horzScale);
                else
                    defaultFontText = "^A@" + txtRotation + "," + (fontHeight * vertScale) + "," + (fontWidth * horzScale) + ",E:" + fontFace;

                // ^ and ~ would start a command inside the field, so they and the ^FH indicator
                // itself go as hexadecimal codes.
                bool containsSymbol = false;
                StringBuilder sendData = new StringBuilder();
                foreach (char c in printText)
                {
                    if (c == '^' || c == '~' || c == symbolCharFieldSeparator)
                    {
                        containsSymbol = true;
                        sendData.Append(symbolCharFieldSeparator).Append(((int)c).ToString("X2"));
                    }
                    else
                        sendData.Append(c);
                }

                int textWidth = printText.Length * totalCharWidth * horzScale;
                int textHeight = fontHeight * vertScale;
                if (txtRotation == "I")
                {
                    // Left aligned inverted text starts at 0 and wraps to the far edge.
                    curpos -= textWidth;
                    if (curpos < 0)
                        curpos = (pgWidth > 0 ? pgWidth + pgXPos : pageWidth - xPosDefault) - textWidth;
                }
                if (txtRotation == "B")
                    currentY -= textWidth;

                // Every row ends with an empty record; it adds a field only to carry a cut.
                if (printText.Length > 0 || hasCut == "Y")
                    QueryFormation(containsSymbol, curpos, sendData.ToString(), hasCut, percentCut);

                if (printText.Length > 0)
                {
                    // Bold prints the field a second time one dot further on.
                    if (isBoldText)
                    {
                        curpos++;
                        QueryFormation(containsSymbol, curpos, sendData.ToString(), "N", percentCut);
                        curpos--;
                    }
                    // The underline is a box under the text as it reads: below "N", above "I",
                    // right of "B" and left of "R".
                    if (isUnderlineText)
                    {
                        if (txtRotation == "N" || txtRotation == "I")
                            formattedPrinterData.Append("^FO").Append(curpos).Append(",").Append(txtRotation == "N" ? currentY + textHeight : currentY - thickness)
                                .Append("^GB").Append(textWidth).Append(",").Append(thickness).Append(",").Append(thickness).Append("^FS");
                        else
                            formattedPrinterData.Append("^FO").Append(txtRotation == "B" ? curpos + textHeight : curpos - thickness).Append(",").Append(currentY)
                                .Append("^GB").Append(thickness).Append(",").Append(textWidth).Append(",").Append(thickness).Append("^FS");
                    }
                }

                if (txtRotation == "N")
                    curpos += textWidth;
                if (txtRotation == "R")
                    currentY += textWidth;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// ProcessMultiLine for Left90 ("B") and Right90 ("R") text. The text runs along Y, so the
        /// alignment span is the page area height, or the label less the top margin, and lines
        /// step along X: a "B" line starts at curpos and the next is to its right; an "R" line
        /// ends at curpos and starts one line height to its left. Each row is measured, its
        /// line height settled, then printed, as in ProcessMultiLine.
        /// </summary>
        private void ProcessMultiLineRotate(Hashtable hsFormatted, int align, string mode)
        {
            int topYPosition = 0;
            int bottomYPosition = labelLength - topMargin;
            if (pgWidth > 0)
            {
                topYPosition = pgYPos;
                bottomYPosition = pgYPos + pgHeight;
            }

            for (int k = 0; k < hsFormatted.Count; k++)
            {
                if (hsFormatted[k].ToString().Length == 0)
                    continue;
                string[] arrProcessingString = hsFormatted[k].ToString().Split(ctrlCharRowSeparator);

                // Pass 1: the width of the row, up to the first segment with a feed, and the
                // height and vertical scale of each item.
                int rowWidth = 0;
                bool feedFound = false;
                ArrayList heights = new ArrayList();
                for (int counter = 0; counter < arrProcessingString.Length; counter++)
                {
                    string segment = arrProcessingString[counter];
                    if (segment.IndexOf(ctrlCharBmpIdentifier) == 0)
                    {
                        string bitmapString = segment.Substring(0, segment.LastIndexOf(ctrlCharBmpEndIdentifier) + 1);
                        foreach (string bitmapKey in bitmapString.Split(new char[] { ctrlCharBmpIdentifier, ctrlCharBmpEndIdentifier }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            BitmapStore bmp = (BitmapStore)hsBitmap[Convert.ToInt32(bitmapKey)];
                            if (!feedFound)
                                rowWidth += bmp.Width * 8 + bitmapWidthIncrement;
                            heights.Add(new int[] { bmp.Length + bitmapHeightIncrement, 1 });
                        }
                        segment = segment.Substring(bitmapString.Length);
                    }
                    if (counter < arrProcessingString.Length - 1)
                    {
                        string[] arrProcessingIndProp = segment.Split(ctrlCharColSeparator);
                        if (Convert.ToInt32(arrProcessingIndProp[3]) > 0 || Convert.ToInt32(arrProcessingIndProp[4]) > 0)
                            feedFound = true;
                        if (!feedFound)
                            rowWidth += arrProcessingIndProp[0].Length * Convert.ToInt32(arrProcessingIndProp[9]) * Convert.ToInt32(arrProcessingIndProp[1]);
                        heights.Add(new int[] { Convert.ToInt32(arrProcessingIndProp[10]) + Convert.ToInt32(arrProcessingIndProp[12]) * fontScale,
                            Convert.ToInt32(arrProcessingIndProp[2]) });
                    }
                }

                // The start as "R" reads (from the top); "B" reads from the bottom, so its start
                // is mirrored across the span.
                int startYPos;
                switch (align)
                {
                    case 2:
                        startYPos = topYPosition + (bottomYPosition - topYPosition - rowWidth) / 2;
                        break;
                    case 3:
                        startYPos = bottomYPosition - rowWidth;
                        break;
                    default:
                        startYPos = topYPosition + pgHorPos;
                        pgHorPos = 0;
                        break;
                }
                if (txtRotation == "B")
                    startYPos = topYPosition + bottomYPosition - startYPos;

                // A centre or right group that would run into what an earlier group printed on
                // this line goes to a new line; 0 means nothing was printed.
                if (k == 0 && align > 1)
                {
                    int endYPos = leftXPosEnd;
                    if (align == 3 && centerXPosEnd != 0)
                        endYPos = centerXPosEnd;
                    if (endYPos != 0 && (txtRotation == "B" ? startYPos > endYPos : startYPos < endYPos))
                    {
                        if (txtRotation == "B")
                            curpos += hugeLineHeight * hugeVertScale;
                        yPOSIncreased = true;
                    }
                }

                // Pass 2: the line height; the first item of a new line sets it, later items can
                // only raise it.
                bool flgYPOSIncreased = yPOSIncreased;
                int lineXPos = curpos;
                foreach (int[] height in heights)
                {
                    if (yPOSIncreased)
                    {
                        yPOSIncreased = false;
                        hugeLineHeight = height[0];
                        hugeVertScale = height[1];
                    }
                    else
                    {
                        int holdCurY = hugeLineHeight * hugeVertScale;
                        if (hugeLineHeight < height[0])
                            hugeLineHeight = height[0];
                        if (hugeVertScale < height[1])
                            hugeVertScale = height[1];
                        ChangeCurrentY(holdCurY);
                    }
                }

                // A new "R" line takes its whole height to the left of where the last one
                // started, after the room for it is checked.
                if (txtRotation == "R" && flgYPOSIncreased)
                    curpos = lineXPos;
                PrintOnRotateMode(hugeLineHeight * hugeVertScale);
                if (txtRotation == "R" && (flgYPOSIncreased || flagNonCont))
                    curpos -= hugeLineHeight * hugeVertScale;
                flagNonCont = false;
                currentY = startYPos;

                // Pass 3: print.
                for (int counter = 0; counter < arrProcessingString.Length; counter++)
                {
                    string segment = arrProcessingString[counter];
                    if (segment.IndexOf(ctrlCharBmpIdentifier) == 0)
                    {
                        string bitmapString = segment.Substring(0, segment.LastIndexOf(ctrlCharBmpEndIdentifier) + 1);
                        foreach (string bitmapKey in bitmapString.Split(new char[] { ctrlCharBmpIdentifier, ctrlCharBmpEndIdentifier }, StringSplitOptions.RemoveEmptyEntries))
                            WrapBitmap(Convert.ToInt32(bitmapKey), curpos, currentY);
                        segment = segment.Substring(bitmapString.Length);
                    }
                    if (counter < arrProcessingString.Length - 1)
                    {
                        string[] arrProcessingIndProp = segment.Split(ctrlCharColSeparator);
                        // A unit feed moves on by its dots in the direction the lines go.
                        int unitFeed = Convert.ToInt32(arrProcessingIndProp[4]);
                        if (unitFeed > 0)
                            curpos += (txtRotation == "B") ? unitFeed : -unitFeed;

                        FormDataNew(arrProcessingIndProp[0], Convert.ToInt32(arrProcessingIndProp[1]), Convert.ToInt32(arrProcessingIndProp[2]),
                            arrProcessingIndProp[6], Convert.ToInt32(arrProcessingIndProp[8]), Convert.ToInt32(arrProcessingIndProp[7]),
                            Convert.ToInt32(arrProcessingIndProp[9]), arrProcessingIndProp[5].ToUpper() != "FALSE",
                            arrProcessingIndProp[11].ToUpper() != "FALSE", Convert.ToInt32(arrProcessingIndProp[12]),
                            arrProcessingIndProp[13], arrProcessingIndProp[14]);
                    }
                    switch (align)
                    {
                        case 1:
                            leftXPosEnd = currentY;
                            break;
                        case 2:
                            centerXPosEnd = currentY;
                            break;
                    }
                }

                if (k != hsFormatted.Count - 1)
                {
                    if (txtRotation == "B")
                        curpos += hugeLineHeight * hugeVertScale;
                    yPOSIncreased = true;
                }
            }
        }

        /// <summary>
        /// Closes the open label, sends it and starts an empty one.
        /// </summary>
        private void EndLineModePrint()
        {
            try
            {
                // CommandEndFormation closes only continuous formats with ^XZ. An immediate label's
                // ^XA is on the printer already, so it is only closed, and its position reset.
                if (!printImmediate)
                    CommandEndFormation();
                if (!isContinuous)
                    formattedPrinterData.Append("^XZ");
                PrintData(formattedPrinterData.ToString());
                yPosPM = 0;
                // The format the label setup left open is closed now, so a label that a cut
                // sends (QueryFormation) opens its own.
                initialize = true;
                ResetNonContinuousMode();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Closes the open page-mode label, sends it and starts an empty one.
        /// </summary>
        private void EndPageModePrint()
        {
            try
            {
                CommandEndFormation();
                if (!isContinuous)
                    formattedPrinterData.Append("^XZ");
                PrintData(formattedPrinterData.ToString());
                ResetPageMode();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Closes a label of variable continuous media as long as what it holds, sends it and
        /// starts an empty one.
        /// </summary>
        private void EndKioskContinuousPrint()
        {
            try
            {
                formattedPrinterData.Insert(0, "^XA^LL" + currentY.ToString());
                formattedPrinterData.Append("^XZ");
                PrintData(formattedPrinterData.ToString());
                ResetKioskContinuousMode();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// After text on label media the label stays open for the next call; only the
        /// alignment goes back to left.
        /// </summary>
        private void ResetToDefaultNonContinuous()
        {
            try
            {
                currentJustify = 1;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Refuses a well-formed sequence that UPOSParser does not apply, or whose value it
        /// cannot use: sizes 1 to 4 for "C", scales above 0, a cut of at most 100 percent, a
        /// loaded font and a stored bitmap.
        /// </summary>
        private void CheckValidateDataException(string escSeq, int valueN)
        {
            try
            {
                bool isValid;
                switch (escSeq)
                {
                    case "lA":
                    case "cA":
                    case "rA":
                    case "bC":
                    case "!bC":
                    case "uC":
                    case "!uC":
                    case "rvC":
                    case "!rvC":
                    case "N":
                    case "lF":
                    case "uF":
                    case "R":
                    case "*R":
                    case "E":
                        isValid = true;
                        break;
                    case "C":
                        isValid = valueN >= 1 && valueN <= 4;
                        break;
                    case "hC":
                    case "vC":
                        isValid = valueN > 0;
                        break;
                    case "P":
                    case "fP":
                        isValid = valueN <= 100;
                        break;
                    case "fT":
                        isValid = hsFont.ContainsKey(valueN);
                        break;
                    case "B":
                        isValid = hsBitmap.ContainsKey(valueN + ((valueN - 1) * 3));
                        break;
                    default:
                        isValid = false;
                        break;
                }
                if (!isValid)
                {
                    PosControlException pce = new PosControlException("Invalid Escape Sequence", ErrorCode.Failure);
                    LogInfo("Exception:", "Invalid Escape Sequence:" + pce.ErrorCode.ToString() + " Exception");
                    throw pce;
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// The print manager form of a page-mode job: the same table as a transaction, since the
        /// collection holds the same operations.
        /// </summary>
        private string ConvertPageModeCollectionintoXML(PageModePrintCollection collection)
        {
            try
            {
                return ConvertTransactionModeCollectionintoXML(collection);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion
    }
}
