/*
 * Turns text from the print path into ZPL label commands, and queues formatted text runs for later
 * line layout. FormData stores each run, with its font, scale, feed and cut settings, as one
 * separator-delimited record in a left, center or right buffer. CheckSpace, CheckUnitFeed and
 * CheckCutPaper read or rewrite those records by field position. QueryFormation appends ^FO/^FD
 * fields to the shared formattedPrinterData buffer at curpos and currentY. On a cut request it
 * closes the open format, sends it through PrintData and sets up the next label; kiosk mode adds
 * presenter settings in place of ^MMC.
 */
using System;
using System.Text;
using Microsoft.PointOfService; //PosExplorer
using Microsoft.Win32; 
using System.Drawing.Printing; 
using System.Windows.Forms; 

namespace PosPrinterSO 
{ 
    public partial class PrivaVo: Microsoft.PointOfService.BaseServiceObjects.PosPrinterBase
    { 
        /// <summary>
        /// Adds one text field to formattedPrinterData, first handling a cut when hasCut is "Y".
        /// The cut path depends on isContinuous, pgWidth and operationMode. Non-kiosk output closes
        /// with ^MMC. Kiosk output rewrites each ^XZ into presenter settings. containsSymbol adds
        /// ^FH with symbolCharFieldSeparator as the hex indicator for the field data.
        /// </summary>
        private void QueryFormation(bool containsSymbol, int xPos, String sendData, String hasCut, String percentCut)
        {
            try
            {

                // kioskCutCommand is used only in the kiosk branches, as the replacement for every
                // ^XZ, and it ends with its own ^XZ. The first ^KV value is cutPercentage when
                // percentCut is "100" or "0", and cutAmount otherwise, so "50" picks cutAmount.
                StringBuilder kioskCutCommand = new StringBuilder();

                    if (percentCut.Equals("100") || percentCut.Equals("0"))
                    {
                        kioskCutCommand.Append("^KV").Append(cutPercentage).Append(",");
                    }
                    else
                    {
                        kioskCutCommand.Append("^KV").Append(cutAmount).Append(",");
                    }
                    kioskCutCommand.Append(cutMargin).Append(",");
                    kioskCutCommand.Append(presentMethod).Append(",");
                    kioskCutCommand.Append(retractTimeout).Append(",");
                    kioskCutCommand.Append(presenterLoopLength);
                    if (presentClear == "1")
                    {
                        kioskCutCommand.Append("^CN0").Append("^PN").Append(presentLength).Append("^CP0").Append("^XZ");
                    }
                    else
                    {

                        kioskCutCommand.Append("^CN0").Append("^PN").Append(presentLength).Append("^XZ");
                    }

                // This branch takes every cut on a non-continuous label. The else-if below is
                // reached for a cut only when isContinuous is true and pgWidth is 0. Every other
                // call goes straight to the field append at the end.
                if ((hasCut == "Y") & (!isContinuous))
                {

                    if (formattedPrinterData.Length > 0)
                    {
                        // The ^LL label length is currentY plus one huge line; for example,
                        // currentY 200 with hugeLineHeight 30 and hugeVertScale 2 gives ^LL260.
                        if ((formattedPrinterData.ToString().IndexOf("^XA") != 0) & (initialize))//initialize is for tagFont command
                        {
                            formattedPrinterData.Insert(0, "^XA" + "^LL" + (currentY + (hugeLineHeight * hugeVertScale)).ToString());
                        }
                        //if zpl command string is containing only header tag(^XA) for the cut command and before header contains barcode(^XA ^MMT)
                        if (formattedPrinterData.ToString() == "^XA")
                        {
                            formattedPrinterData.Append("^FO0,0^AFN,26,13^FD ^FS");
                        }

                        // ToUpper makes the match case-insensitive, so "kiosk" also takes the
                        // kiosk path; any other mode takes the ^MMC path.
                        if (!(operationMode.ToUpper()).Equals("KIOSK"))
                        {
                            formattedPrinterData.Append("^MMC").Append("^XZ");
                            //To print previous label 
                            PrintData(formattedPrinterData.ToString(), false);

                            // The buffer is replaced rather than reused, so the label just sent is
                            // not resent with the rewind format.
                            formattedPrinterData = new StringBuilder();
                            formattedPrinterData.Append("^XA" + rewindMode + "^XZ");
                            PrintData(formattedPrinterData.ToString()); // prints ^xa ^mmT  to cut the label if current command is having cut
                        }
                        else
                        {
                            // This runs after kioskCutCommand was built, so it changes only the
                            // trailing ^KV appended below: an empty or "100" percentCut becomes
                            // "0".
                            if ((percentCut.Length == 0) || (percentCut.Equals("100")))
                            {
                                percentCut = "0";
                            }
                            // StringBuilder.Replace changes every ^XZ in the buffer, not just the
                            // last one. Each label already built gets the presenter settings from
                            // kioskCutCommand, which end with their own ^XZ.
                            formattedPrinterData.Replace("^XZ", kioskCutCommand.ToString());                           
                            // To insert header(^XA) and label length(^LL) tag after final zpl command insertion 
                            if (formattedPrinterData.ToString().LastIndexOf("^XZ") > 0)
                            {
                                formattedPrinterData.Insert(formattedPrinterData.ToString().LastIndexOf("^XZ") + 3, "^XA" + "^LL" + (currentY + (hugeLineHeight * hugeVertScale)).ToString());
                            }
                            //To print a invisible character using TagFont to cut the label for the first command
                            formattedPrinterData.Append("^FO0,0^AFN,26,13^FD ^FS");
                            // The trailing ^KV is "0" when percentCut is "0", which includes the
                            // normalised empty and "100" values, and cutAmount otherwise. The
                            // other values follow in the same order as in kioskCutCommand.
                            if (percentCut.Equals("0"))
                            {
                                formattedPrinterData.Append("^KV").Append(percentCut).Append(",");
                            }
                            else
                            {
                                formattedPrinterData.Append("^KV").Append(cutAmount).Append(",");
                            }
                            formattedPrinterData.Append(cutMargin).Append(",");
                            formattedPrinterData.Append(presentMethod).Append(",");
                            formattedPrinterData.Append(retractTimeout).Append(",");
                            formattedPrinterData.Append(presenterLoopLength);
                            if (presentClear == "1")
                            {
                                formattedPrinterData.Append("^CN0")
                                 .Append("^PN").Append(presentLength).Append("^CP0")
                                 .Append("^XZ");
                            }
                            else
                            {
                                formattedPrinterData.Append("^CN0")
                            .Append("^PN").Append(presentLength).Append("^XZ");
                            }
                            // flagNonCont is set only here, on the kiosk path with a non-empty
                            // buffer.
                            PrintData(formattedPrinterData.ToString(), false);
                            flagNonCont = true; //Option  to enable for the Zpl print command
                        }
                    }
                    else
                    {
                        // On an empty buffer IndexOf returns -1, so when initialize is true a
                        // header is always prepended. When it is false nothing is prepended, and
                        // non-kiosk output starts directly with the blank field.
                        if ((formattedPrinterData.ToString().IndexOf("^XA") != 0) & (initialize))
                        {
                            formattedPrinterData.Insert(0, "^XA" + "^LL" + (currentY + (hugeLineHeight * hugeVertScale)).ToString());
                        }
                        // No separate rewind format is sent on this path; the blank field gives
                        // the format content and ^MMC^XZ closes it.
                        if (!(operationMode.ToUpper()).Equals("KIOSK"))
                        {
                            formattedPrinterData.Append("^FO0,0^AFN,26,13^FD ^FS").Append("^MMC").Append("^XZ");
                        }
                        else
                        {
                            if ((percentCut.Length == 0) || (percentCut.Equals("100")))
                            {
                                percentCut = "0";
                            }
                            // The buffer here holds at most the header, which has no ^XZ. So the
                            // Replace and the insert change nothing, and only the blank field and
                            // trailing settings are added.
                            formattedPrinterData.Replace("^XZ", kioskCutCommand.ToString());
                            if (formattedPrinterData.ToString().LastIndexOf("^XZ") > 0)
                            {
                                formattedPrinterData.Insert(formattedPrinterData.ToString().LastIndexOf("^XZ") + 3, "^XA" + "^LL" + (currentY + (hugeLineHeight * hugeVertScale)).ToString());
                            }
                            formattedPrinterData.Append("^FO0,0^AFN,26,13^FD ^FS");
                            if (percentCut.Equals("0"))
                            {
                                formattedPrinterData.Append("^KV").Append(percentCut).Append(",");
                            }
                            else
                            {
                                formattedPrinterData.Append("^KV").Append(cutAmount).Append(",");
                            }
                            formattedPrinterData.Append(cutMargin).Append(",");
                            formattedPrinterData.Append(presentMethod).Append(",");
                            formattedPrinterData.Append(retractTimeout).Append(",");
                            formattedPrinterData.Append(presenterLoopLength);
                            if (presentClear == "1")
                            {
                                formattedPrinterData.Append("^CN0")
                                 .Append("^PN").Append(presentLength).Append("^CP0")
                                 .Append("^XZ");
                            }
                            else
                            {
                                formattedPrinterData.Append("^CN0")
                            .Append("^PN").Append(presentLength).Append("^XZ");
                            }
                        }
                        // The print flag follows initialize: false passes false, and true uses
                        // PrintData's default second argument.
                        if (!initialize)
                            PrintData(formattedPrinterData.ToString(), false); //prints ^xa ^mmT  to cut the label if current command is having cut
                        else
                            PrintData(formattedPrinterData.ToString());
                    }
                    // After a cut the next label starts clean. The buffer, Y positions and X
                    // cursor are reset, and the label length check is set back to labelLength;
                    // the setup format is closed, so the next label opens its own.
                    formattedPrinterData = new StringBuilder();
                    labelLengthChk = labelLength;
                    currentY = 0;
                    yPosPM = 0;
                    curpos = 0;
                    initialize = true;
                }
                else if ((hasCut == "Y") && (pgWidth == 0))
                {
                    if (!(operationMode.ToUpper()).Equals("KIOSK"))
                    {
                        if (formattedPrinterData.ToString().IndexOf("^MMC") > 0) //If the continuous mode exixsts in zpl command
                        {
                            formattedPrinterData.Replace("^MMC^XZ", "^MMC^XZ");
                        }
                        // The open content gets a header, after the last ^XZ when earlier formats
                        // are closed and otherwise at the front, and is then closed. Example:
                        // "^XA..^XZ^FO.." becomes "^XA..^XZ^XA<rewindMode>^LL<n>^FO..^XZ".
                        if (formattedPrinterData.Length > 0)
                        {
                            if (formattedPrinterData.ToString().LastIndexOf("^XZ") > 0)
                            {
                                formattedPrinterData.Insert(formattedPrinterData.ToString().LastIndexOf("^XZ") + 3, "^XA" + rewindMode + "^LL" + (currentY + (hugeLineHeight * hugeVertScale)).ToString());
                            }
                            else
                            {
                                formattedPrinterData.Insert(0, "^XA" + rewindMode + "^LL" + (currentY + (hugeLineHeight * hugeVertScale)).ToString());
                            }
                            formattedPrinterData.Append("^XZ");
                        }
                    }
                    // The fixed 20-dot format with the blank field and ^MMC is appended even when
                    // the buffer was empty, so a cut with nothing pending still yields one short
                    // format.
                    if (!(operationMode.ToUpper()).Equals("KIOSK"))
                    {
                        //To print a invisible character using TagFont to cut the label as the first tag of Zpl command
                        formattedPrinterData.Append("^XA").Append("^LL").Append(20).Append("^FO0,0^AFN,26,13^FD ^FS")
                            .Append("^MMC").Append("^XZ");
                    }
                    else
                    {
                        if ((percentCut.Length == 0) || (percentCut.Equals("100")))
                        {
                            percentCut = "0";
                        }
                        //To print a invisible character using TagFont to cut the label as the first tag of Zpl command
                        formattedPrinterData.Replace("^XZ", kioskCutCommand.ToString());
                        if (formattedPrinterData.ToString().LastIndexOf("^XZ") > 0)
                        {
                            formattedPrinterData.Insert(formattedPrinterData.ToString().LastIndexOf("^XZ") + 3, "^XA" + "^LL" + (currentY + (hugeLineHeight * hugeVertScale)).ToString());
                        }
                        formattedPrinterData.Append("^FO0,0^AFN,26,13^FD ^FS");
                        if (percentCut.Equals("0"))
                        {
                            formattedPrinterData.Append("^KV").Append(percentCut).Append(",");
                        }
                        else
                        {
                            formattedPrinterData.Append("^KV").Append(cutAmount).Append(",");
                        }
                        formattedPrinterData.Append(cutMargin).Append(",");
                        formattedPrinterData.Append(presentMethod).Append(",");
                        formattedPrinterData.Append(retractTimeout).Append(",");
                        formattedPrinterData.Append(presenterLoopLength);
                        // Unlike the kiosk blocks in the first branch, this trailing block gets no
                        // ^XZ here; the header insert and the ^XZ below close it.
                        if (presentClear == "1")
                        {
                            formattedPrinterData.Append("^CN0")
                             .Append("^PN").Append(presentLength).Append("^CP0");
                        }
                        else
                        {
                            formattedPrinterData.Append("^CN0")
                        .Append("^PN").Append(presentLength);
                        }

                        // cutMarginLength adds five dots per cutMargin unit, but only to the
                        // header inserted at the front. For example, cutMargin "4" gives 20, so
                        // currentY 200 plus a 60-dot huge line gives ^LL280. cutMargin must
                        // convert to an integer, or the exception is rethrown.
                        int cutMarginLength = Convert.ToInt32(cutMargin) * 5;
                        // This test always passes, because the blank field was just appended.
                        if (formattedPrinterData.Length > 0)
                        {
                            if (formattedPrinterData.ToString().LastIndexOf("^XZ") > 0)
                            {
                                formattedPrinterData.Insert(formattedPrinterData.ToString().LastIndexOf("^XZ") + 3, "^XA" + rewindMode + "^LL" + (currentY + (hugeLineHeight * hugeVertScale)).ToString());
                            }
                            else
                            {
                                formattedPrinterData.Insert(0, "^XA" + "^LL" + (currentY + (hugeLineHeight * hugeVertScale + cutMarginLength)).ToString());
                            }
                            formattedPrinterData.Append("^XZ");
                        }
                    }

                    // A single space counts as no text, so the return below adds no field for it;
                    // the non-continuous cut branch does not do this conversion.
                    if (sendData.Equals(" "))
                        sendData = "";
                    currentY = 0;
                    // Only "N" and "I" move the cursor: "N" goes to 0 and "I" to labelLength. Any
                    // other rotation leaves curpos where it was.
                    switch (txtRotation.ToUpper())
                    {
                        case "N":
                            curpos = 0;
                            break;
                        case "I":
                            curpos = labelLength;
                            if (pgWidth > 0)
                            { curpos = pgWidth + pgXPos; }
                            break;
                    }
                }

                String endString = "^FS";
                // A cut with no text ends here; the cut branch above has already sent the label or
                // extended the buffer.
                if (hasCut == "Y" && sendData.Length == 0)
                {
                    return;
                }
                // Example: curpos 0, currentY 40 and sendData "Total" give "^FO0,40", then
                // defaultFontText, then "^FDTotal^FS"; with containsSymbol, ^FH and the indicator
                // come before ^FD. curpos and currentY are not advanced here.
                if (containsSymbol)
                {
                    formattedPrinterData.Append("^FO").Append(curpos.ToString()).Append(",").Append(currentY.ToString()).Append(string.Empty)
                      .Append(defaultFontText).Append("^FH").Append(symbolCharFieldSeparator)
                      .Append("^FD").Append(sendData).Append(endString);
                }
                else
                {
                    formattedPrinterData.Append("^FO").Append(curpos.ToString()).Append(",").Append(currentY.ToString()).Append(string.Empty).Append(defaultFontText)
                      .Append("^FD").Append(sendData).Append(endString);
                }

            }
            catch (Exception e)
            {
                throw e;
            }

        }


        /// <summary>
        /// Stores one text run as a record in leftText, centerText or rightText, chosen by
        /// currentJustify: 1 is left, 2 is center and any other value is right. Each record has
        /// fifteen fields joined by ctrlCharColSeparator and ended by ctrlCharRowSeparator.
        /// CheckSpace reads fields 0, 1, 3, 4 and 9. Text that contains either separator shifts
        /// every later field.
        /// </summary>
        private void FormData(String data)
        {
            // shouldGoToNextLine is only ever set to true here. An empty string leaves it
            // unchanged but still stores a record that carries the current feeds.
            if (!data.Equals(""))
            {
                this.shouldGoToNextLine = true;
            }
            try
            {
                // Reversal happens before storage, so the buffers hold right-to-left text already
                // reversed; ToUpper makes "yes" match too.
                if (rightToLeft.ToUpper() == "YES")
                {
                    data = Reverse(data);
                }
                if (currentJustify == 1)
                {
                    leftText.Append(data).Append(ctrlCharColSeparator);
                    leftText.Append(currentHorzScale).Append(ctrlCharColSeparator);
                    leftText.Append(currentVertScale).Append(ctrlCharColSeparator);
                    leftText.Append(this.lineFeedValue).Append(ctrlCharColSeparator);
                    leftText.Append(this.UnitFeedValue).Append(ctrlCharColSeparator);
                    leftText.Append(this.isBold.ToString()).Append(ctrlCharColSeparator);
                    leftText.Append(this.currentFontFace).Append(ctrlCharColSeparator);
                    leftText.Append(this.currentFontWidth).Append(ctrlCharColSeparator);
                    leftText.Append(this.currentFontHeight).Append(ctrlCharColSeparator);
                    leftText.Append(this.currentTotalCharWidth).Append(ctrlCharColSeparator);
                    leftText.Append(this.currentLineHeight).Append(ctrlCharColSeparator);
                    leftText.Append(this.isUnderline.ToString()).Append(ctrlCharColSeparator);
                    leftText.Append(this.userThickness).Append(ctrlCharColSeparator);
                    leftText.Append(this.paperCutValue).Append(ctrlCharColSeparator);
                    leftText.Append(this.cutPercentage).Append(ctrlCharRowSeparator);
                }
                else if (currentJustify == 2)
                {
                    centerText.Append(data).Append(ctrlCharColSeparator);
                    centerText.Append(currentHorzScale).Append(ctrlCharColSeparator);
                    centerText.Append(currentVertScale).Append(ctrlCharColSeparator);
                    centerText.Append(this.lineFeedValue).Append(ctrlCharColSeparator);
                    centerText.Append(this.UnitFeedValue).Append(ctrlCharColSeparator);
                    centerText.Append(this.isBold.ToString()).Append(ctrlCharColSeparator);
                    centerText.Append(this.currentFontFace).Append(ctrlCharColSeparator);
                    centerText.Append(this.currentFontWidth).Append(ctrlCharColSeparator);
                    centerText.Append(this.currentFontHeight).Append(ctrlCharColSeparator);
                    centerText.Append(this.currentTotalCharWidth).Append(ctrlCharColSeparator);
                    centerText.Append(this.currentLineHeight).Append(ctrlCharColSeparator);
                    centerText.Append(this.isUnderline.ToString()).Append(ctrlCharColSeparator);
                    centerText.Append(this.userThickness).Append(ctrlCharColSeparator);
                    centerText.Append(this.paperCutValue).Append(ctrlCharColSeparator);
                    centerText.Append(this.cutPercentage).Append(ctrlCharRowSeparator);
                }
                else
                {
                    rightText.Append(data).Append(ctrlCharColSeparator);
                    rightText.Append(currentHorzScale).Append(ctrlCharColSeparator);
                    rightText.Append(currentVertScale).Append(ctrlCharColSeparator);
                    rightText.Append(this.lineFeedValue).Append(ctrlCharColSeparator);
                    rightText.Append(this.UnitFeedValue).Append(ctrlCharColSeparator);
                    rightText.Append(this.isBold.ToString()).Append(ctrlCharColSeparator);
                    rightText.Append(this.currentFontFace).Append(ctrlCharColSeparator);
                    rightText.Append(this.currentFontWidth).Append(ctrlCharColSeparator);
                    rightText.Append(this.currentFontHeight).Append(ctrlCharColSeparator);
                    rightText.Append(this.currentTotalCharWidth).Append(ctrlCharColSeparator);
                    rightText.Append(this.currentLineHeight).Append(ctrlCharColSeparator);
                    rightText.Append(this.isUnderline.ToString()).Append(ctrlCharColSeparator);
                    rightText.Append(this.userThickness).Append(ctrlCharColSeparator);
                    rightText.Append(this.paperCutValue).Append(ctrlCharColSeparator);
                    rightText.Append(this.cutPercentage).Append(ctrlCharRowSeparator);
                }
                // Feeds and the cut flag go with this record only and are reset so the next run
                // does not repeat them; font, scale and cutPercentage persist.
                this.lineFeedValue = 0;
                this.UnitFeedValue = 0;
                paperCutValue = "N";
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        #region Reverse the Data
        /// <summary>
        /// Returns the characters of text in reverse order, so "abc" gives "cba". An empty string
        /// returns String.Empty, and a null text throws at ToCharArray, which the catch rethrows.
        /// </summary>
        public string Reverse(string text)
        {
            try
            {
                char[] cArray = text.ToCharArray();
                string reverse = String.Empty;
                for (int i = cArray.Length - 1; i > -1; i--)
                {
                    reverse += cArray[i];
                }
                return reverse;
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        #endregion

        #region Portrait Line Checks
        // To check the print area left over for the current font size to restrict the print data in current line, it move to next line 
        private bool CheckSpace(string[] dataArray, int currentIndex, int width, int dataLength)
        {
            try
            {
                // textLength starts with the width already used and adds characters × horzScale ×
                // totalCharWidth per record. Example: 100 used, then "AB CD" at scale 2 and char
                // width 10 counts "AB ", so 3×2×10 = 60 gives 160, and a width of 150 returns
                // false.
                int textLength = dataLength; // Data length from left and center so far printed
                // The last element of dataArray is never examined. Setting xIndex to Length stops
                // the loop after the current record. This happens on a line or unit feed, where
                // that record still counts, or at the first space, so only the next word is
                // measured. Records without spaces keep adding up.
                for (int xIndex = currentIndex; xIndex < dataArray.Length - 1; xIndex++) // to get the number of data for the right side alignment
                {
                    string formData = dataArray[xIndex];
                    String[] formDataArray = formData.Split(ctrlCharColSeparator);//Seperate the string after split the char ':'
                    int totalCharWidth = Convert.ToInt32(formDataArray[9]); //Holds the font size and multiply it with number of char to check total width
                    int horzScale = Convert.ToInt32(formDataArray[1]); // To multiply it with the total length font size and number of char in a string
                    int lineFeedValue = Convert.ToInt32(formDataArray[3]); // To break the loop and check only the current line
                    int unitFeedValue = Convert.ToInt32(formDataArray[4]);  // To break the loop and check only the current line
                    string str = formDataArray[0]; // String value
                    if ((lineFeedValue > 0) || (unitFeedValue > 0)) { xIndex = dataArray.Length; }
                    if (str.IndexOf(" ") >= 0)
                    {
                        textLength += ((str.Substring(0, str.IndexOf(" ") + 1)).Length) * horzScale * totalCharWidth;
                        xIndex = dataArray.Length;
                    }
                    else
                    {
                        textLength += (str.Length) * horzScale * totalCharWidth;
                    }
                }
                // Text that fills the width exactly (textLength equal to width) still counts as
                // fitting.
                if (textLength > width)
                    return false;
                else
                    return true;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        //check the unitfeedvalue to set '0' to avoid zpl command issue in portrait mode
        private string CheckUnitFeed(string fontInfo)
        {
            try
            {
                // Rebuilds the record with field 4, the unit feed, set to "0". The loop copies
                // four fields with their separators, and the old value up to the next separator is
                // dropped. With | standing for the separator, "abc|1|1|2|5|..." becomes
                // "abc|1|1|2|0|...".
                StringBuilder sbRecord = new StringBuilder();
                for (int i = 0; i < 4; i++)
                {
                    int loc = fontInfo.IndexOf(ctrlCharColSeparator);
                    sbRecord.Append(fontInfo.Substring(0, loc + 1));
                    fontInfo = fontInfo.Remove(0, loc + 1);
                }
                int loc1 = fontInfo.IndexOf(ctrlCharColSeparator);
                sbRecord.Append("0").Append(fontInfo.Substring(loc1));
                return sbRecord.ToString();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        //check the paper cut to set 'N' to avoid zpl command issue in portrait mode
        private string CheckCutPaper(string fontInfo)
        {
            try
            {
                StringBuilder sbFontInfo = new StringBuilder();
                sbFontInfo.Append(fontInfo.ToString());
                // The removal starts one character before the last separator, which replaces a
                // one-character paperCutValue and the cutPercentage with "N" and "0". With | as
                // the separator, "...|Y|50" becomes "...|N|0".
                sbFontInfo.Remove(sbFontInfo.ToString().LastIndexOf(ctrlCharColSeparator) - 1, sbFontInfo.Length - (sbFontInfo.ToString().LastIndexOf(ctrlCharColSeparator) - 1));
                sbFontInfo.Append("N" + ctrlCharColSeparator + "0");
                return sbFontInfo.ToString();
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        #endregion
    } 
}
