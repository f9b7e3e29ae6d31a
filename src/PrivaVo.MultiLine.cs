/*
 * Lays out and prints one formatted block of rows for a single alignment, placing text segments
 * and stored bitmaps and moving the vertical cursor between rows. ProcessMultiLine reads each row
 * string from the table. For rows that hold a row separator it makes three passes: one measures
 * the row width to pick the start X, one checks bitmap sizes and finds the tallest line height,
 * and one draws bitmaps through WrapBitmap and text through FormDataNew. Rows without a separator
 * are handled as bitmap-only rows in the same order. The method reads and writes shared fields
 * such as currentY, curpos, hugeLineHeight, hugeVertScale, yPOSIncreased and the left and centre
 * end positions, so a later call for another alignment sees where this one stopped. In PAGE mode
 * the row height goes to PrintOnPageMode before drawing, and in non-continuous LINE mode it goes
 * to NonContinuousPrint.
 */
using System;
using System.Collections;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Printing;
using System.Media;
using System.Runtime.InteropServices;

using Microsoft.PointOfService;

using System.Runtime.CompilerServices;


namespace PosPrinterSO
{
    // Class name is the name of Service Object
    public partial class PrivaVo : Microsoft.PointOfService.BaseServiceObjects.PosPrinterBase
    {
        /// <summary>
        /// Prints every entry of hsFormatted for one alignment value. Value 1 computes
        /// leftXPosStart, 2 computes centerXPosStart and 3 computes rightXPosStart; any other value
        /// leaves curpos as it was. The table must hold entries under the int keys 0 to Count-1,
        /// since rows are read by index. mode selects the horizontal bounds and the flush call;
        /// "PAGE" and "LINE" are the values tested, compared case-sensitively except in the
        /// unit-feed branch, which upper-cases it.
        /// </summary>
        private void ProcessMultiLine(Hashtable hsFormatted, int align, string mode)
        {
            // Outside PAGE and LINE the row spans from xPosDefault to the page width less
            // labelLeftMargin.
            int leftXPosition = xPosDefault;
            int rightXPosition = pageWidth - labelLeftMargin;

            if (mode == "PAGE")
            {
                // PAGE mode replaces both bounds with the page area given by pgXPos and pgWidth.
                rightXPosition = pgWidth;
                leftXPosition = pgXPos;
            }
            // LINE mode starts at zero but keeps the default right edge.
            if (mode == "LINE")
                leftXPosition = 0;

            //Convert Hashtable into array
            string[] arrFormatted = new string[hsFormatted.Count];

            // A Hashtable indexer returns null for an absent key, so a gap in the 0..Count-1 keys
            // makes ToString throw a NullReferenceException here, before anything is printed.
            for (int i = 0; i < hsFormatted.Count; i++)
            {
                arrFormatted[i] = hsFormatted[i].ToString();
            }
            // Rows are processed strictly in key order, because each row's Y position builds on
            // the currentY and line height left by the one before it.
            for (int k = 0; k < hsFormatted.Count; k++)
            {
                // Keeps the new-line flag as it was before the height pass clears yPOSIncreased,
                // so the inverted page-mode step after that pass still knows whether this row
                // began a new line.
                bool flgYPOSIncreased;

                // A row separator marks a row of text segments, each of which may be led by bitmap
                // markers; entries without one go to the bitmap-only branch below. This first pass
                // only measures the row and picks curpos, and nothing is drawn yet.
                if (arrFormatted[k].IndexOf(ctrlCharRowSeparator.ToString()) >= 0)//Bitmap with String
                {
                    int rowWidth = 0;
                    // Splitting yields one segment per element. The element after the last
                    // separator is never read as text; only bitmaps at its head are counted.
                    string[] arrProcessingString = arrFormatted[k].Split(ctrlCharRowSeparator);

                    for (int counter = 0; counter <= arrProcessingString.Length - 1; counter++)
                    {
                        if (arrProcessingString[counter].IndexOf(ctrlCharBmpIdentifier) == 0)
                        {
                            // A bitmap-led segment carries one or more markers, each made of an
                            // identifier, a numeric key and an end identifier. The prefix up to
                            // the last end identifier holds all the markers, and the text fields
                            // follow it.
                            String bitmapString = arrProcessingString[counter].Substring(0, arrProcessingString[counter].LastIndexOf(ctrlCharBmpEndIdentifier) + 1);
                            String bitmapProcessingString = bitmapString;
                            int width = 0;
                            // Walks the markers one at a time, cutting each from the front.
                            // Example: markers for bitmaps of Width 3 and 5, with
                            // bitmapWidthIncrement 2, add 3×8+2 = 26 and 5×8+2 = 42, so 68 in
                            // total to rowWidth.
                            while  (bitmapProcessingString.Length > 0)
                            {
                                int bmpStartIndex = bitmapProcessingString.IndexOf(ctrlCharBmpIdentifier);
                                int bmpEndIndex = bitmapProcessingString.IndexOf(ctrlCharBmpEndIdentifier);
                                // The key is the text between this marker's identifier and its end
                                // identifier. A non-numeric key makes Convert.ToInt32 throw a
                                // FormatException, and a key absent from hsBitmap gives null, so
                                // reading Width throws.
                                int bitmapKey = Convert.ToInt32(bitmapProcessingString.Substring(bmpStartIndex + 1, bmpEndIndex - bmpStartIndex - 1));
                                width = ((BitmapStore)hsBitmap[bitmapKey]).Width * (8) + bitmapWidthIncrement;
                                rowWidth = rowWidth + width;

                                bitmapProcessingString = bitmapProcessingString.Substring(bmpEndIndex + 1);
                            }
                            // Removing the markers leaves only the column fields, so the split by
                            // ctrlCharColSeparator below sees the text as field 0.
                            arrProcessingString[counter] = arrProcessingString[counter].Replace(bitmapString, string.Empty);
                        }
                        // Setting counter to Length ends the loop after this element, so the final
                        // element is never parsed for column fields.
                        if (counter == arrProcessingString.Length - 1)
                        {
                            counter = arrProcessingString.Length;
                        }
                        else
                        {
                            string[] arrProcessingIndProp;
                            String printText;
                            int horzScale;
                            int lineFeed;
                            int totalCharWidth;

                            // Fields are positional: 0 is the text, 1 the horizontal scale, 3 the
                            // line feed, 4 the unit feed and 9 the total character width. A
                            // segment with fewer than ten fields throws IndexOutOfRangeException.
                            arrProcessingIndProp = arrProcessingString[counter].Split(ctrlCharColSeparator);
                            printText = arrProcessingIndProp[0];
                            horzScale = Convert.ToInt32(arrProcessingIndProp[1]);
                            lineFeed = Convert.ToInt32(arrProcessingIndProp[3]);
                            totalCharWidth = Convert.ToInt32(arrProcessingIndProp[9]);

                            // The measuring stops at the first text segment that has a unit feed
                            // or a line feed, because text after a line break is placed on a new
                            // line and should not add to this row's width.
                            if (Convert.ToInt32(arrProcessingIndProp[4]) > 0 || lineFeed > 0)
                            {
                                // Jumping counter to Length stops the measuring loop, so segments
                                // after a feed don't widen this row. Bitmaps already counted at
                                // the head of this segment stay in rowWidth.
                                counter = arrProcessingString.Length;
                            }
                            else
                            {
                                // The text width is the character width × the horizontal scale ×
                                // the character count, as the print pass measures it.
                                rowWidth = rowWidth + totalCharWidth * horzScale * printText.Length;
                            }
                        }
                    }
                    // The start X is measured from leftXPosition. Example for centre, with
                    // rightXPosition 576, pgXPos 0, leftXPosition 0 and rowWidth 100: 576/2 − 50 =
                    // 238; the same numbers give 576 − 100 = 476 for right. Outside rotation "I",
                    // a start left of leftXPosition is clamped to it, so an over-wide row begins
                    // at the left edge.
                    switch (align)
                    {
                        case 1:
                            // pgHorPos is a one-row horizontal offset for left alignment. It is
                            // added here and cleared afterwards, except under rotation "I", where
                            // the start stays at leftXPosition and pgHorPos is kept.
                            leftXPosStart = leftXPosition + pgHorPos;
                            if (txtRotation != "I")
                                pgHorPos = 0;
                            else
                                leftXPosStart = leftXPosition;
                            break;
                        case 2:
                            centerXPosStart = (((rightXPosition + pgXPos) - leftXPosition) / 2) - (rowWidth / 2);
                            if (centerXPosStart < leftXPosition && txtRotation != "I")
                                centerXPosStart = leftXPosition;
                            break;
                        case 3:
                            rightXPosStart = (rightXPosition + pgXPos - leftXPosition) - rowWidth;
                            if (rightXPosStart < leftXPosition && txtRotation != "I")
                                rightXPosStart = leftXPosition;
                            break;
                    }


                    // Turns the start into curpos. Under rotation "I" the centre and right starts
                    // are mirrored across the row: with rightXPosition 576, leftXPosition 0 and
                    // centerXPosStart 238, curpos becomes 576 + 0 − 238 = 338. For left, curpos is
                    // leftXPosStart − pgXPos, and the pgXPos added back below restores it outside
                    // rotation "I".
                    switch (align)
                    {
                        case 1:
                            curpos = leftXPosStart - pgXPos;  // for scaling
                            break;
                        case 2:
                            curpos = centerXPosStart;
                            if (txtRotation == "I")
                                curpos = rightXPosition + leftXPosition - centerXPosStart;
                            break;
                        case 3:
                            curpos = rightXPosStart;
                            if (txtRotation == "I")
                                curpos = rightXPosition + leftXPosition - rightXPosStart;
                            break;
                    }

                    // Only outside rotation "I" is the page offset added, so under that rotation
                    // curpos keeps the values computed above.
                    if (txtRotation != "I")
                        curpos += pgXPos;

                    //If first line and multi-align then check whether new text requires a lower y pos
                    if (k == 0)
                    {
                        // Compares this alignment's start with where an earlier call for another
                        // alignment stopped. A centre row that would overlap left text, or a right
                        // row that would overlap centre text (or left text when there is no centre
                        // text), drops currentY by the current line height. It also sets
                        // yPOSIncreased, so the height pass starts afresh. Outside rotation "I",
                        // overlap means the earlier end lies right of curpos; under "I" it lies
                        // left of it.
                        switch (align)
                        {
                            case 1:
                                centerXPosStart = curpos;   //In case centre or right not specified
                                break;
                            case 2:
                                if (txtRotation == "I")
                                {
                                    if (leftXPosEnd < curpos && leftText.Length > 0 && centerText.Length > 0)
                                    {
                                        // With rotation "I" and a page width set, only the flag is
                                        // raised. The Y move is made after the height pass, where
                                        // page mode subtracts the new row's height.
                                        if (pgWidth > 0)
                                        {
                                            yPOSIncreased = true;
                                        }
                                        else
                                        {
                                            // Without a page width, the centre row is pushed below
                                            // the left text at once, by the height of the line
                                            // printed before.
                                            currentY = currentY + hugeLineHeight * hugeVertScale;
                                            yPOSIncreased = true;
                                        }
                                    }
                                }
                                else
                                {
                                    if (leftXPosEnd > curpos && leftText.Length > 0 && centerText.Length > 0)
                                    {
                                        currentY = currentY + hugeLineHeight * hugeVertScale;
                                        yPOSIncreased = true;
                                    }

                                }
                                break;
                            case 3:
                                if (txtRotation == "I")
                                {

                                    // The rules match the centre case: with a page width set only
                                    // the flag is raised, and otherwise currentY moves down at
                                    // once.
                                    if (pgWidth > 0)
                                    {
                                        if (centerXPosEnd < curpos && centerText.Length > 0 && rightText.Length > 0)
                                        {
                                            yPOSIncreased = true;
                                        }
                                        else if (leftXPosEnd < curpos && centerText.Length == 0 && rightText.Length > 0 && leftXPosEnd != 0)
                                        {
                                            yPOSIncreased = true;
                                        }
                                    }
                                    else
                                    {
                                        if (centerXPosEnd < curpos && centerText.Length > 0 && rightText.Length > 0)
                                        {
                                            currentY = currentY + hugeLineHeight * hugeVertScale;
                                            yPOSIncreased = true;
                                        }
                                        else if (leftXPosEnd < curpos && centerText.Length == 0 && rightText.Length > 0 && leftXPosEnd != 0)
                                        {
                                            currentY = currentY + hugeLineHeight * hugeVertScale;
                                            yPOSIncreased = true;
                                        }
                                    }
                                }
                                else //If rotation normal
                                {
                                    if (centerXPosEnd > curpos && centerText.Length > 0 && rightText.Length > 0)
                                    {
                                        currentY = currentY + hugeLineHeight * hugeVertScale;
                                        yPOSIncreased = true;
                                    }
                                    else if (leftXPosEnd > curpos && centerText.Length == 0 && rightText.Length > 0)
                                    {
                                        currentY = currentY + hugeLineHeight * hugeVertScale;
                                        yPOSIncreased = true;
                                    }
                                }
                                break;
                        }
                    }
                }
                flgYPOSIncreased = yPOSIncreased;
                // Second pass: checks that each bitmap fits and finds the row's line height.
                // hugeLineHeight and hugeVertScale hold a height and a vertical scale whose
                // product is the row height used for the flush call and for advancing currentY.
                if (arrFormatted[k].IndexOf(ctrlCharRowSeparator.ToString()) >= 0)//Bitmap with String
                {
                    string[] arrProcessingString = arrFormatted[k].Split(ctrlCharRowSeparator);

                    for (int counter = 0; counter <= arrProcessingString.Length - 1; counter++)
                    {
                        if (arrProcessingString[counter].IndexOf(ctrlCharBmpIdentifier) == 0)
                        {
                            String bitmapString = arrProcessingString[counter].Substring(0, arrProcessingString[counter].LastIndexOf(ctrlCharBmpEndIdentifier) + 1);
                            String bitmapProcessingString = bitmapString;

                            while  (bitmapProcessingString.Length > 0)
                            {
                                int bmpStartIndex = bitmapProcessingString.IndexOf(ctrlCharBmpIdentifier);
                                int bmpEndIndex = bitmapProcessingString.IndexOf(ctrlCharBmpEndIdentifier);
                                int bitmapKey = Convert.ToInt32(bitmapProcessingString.Substring(bmpStartIndex + 1, bmpEndIndex - bmpStartIndex - 1));
                                BitmapStore bmp = (BitmapStore)hsBitmap[bitmapKey];
                                if (!isContinuous)
                                {
                                    // Non-continuous media limits both width and height. The
                                    // bitmap must fit between leftMargin and the right edge, and
                                    // within the label length less topMargin and nonContMediaGap.
                                    // Continuous media checks width only. A failure logs and
                                    // throws PosControlException with ErrorCode.Illegal; rows
                                    // before this one have already been processed by then.
                                    if ((rightXPosition - leftMargin) < (bmp.Width * (8) + bitmapWidthIncrement) ||
                                        (labelLength - topMargin - nonContMediaGap) < (bmp.Length + bitmapHeightIncrement))
                                    {
                                        LogInfo("Exception:", "Bitmap Image too large" + ":" + ErrorCode.Illegal + " Exception");
                                        throw new PosControlException("Bitmap Image too large", ErrorCode.Illegal);
                                    }
                                }
                                else
                                {
                                    if ((rightXPosition - leftMargin) < (bmp.Width * (8) + bitmapWidthIncrement))
                                    {
                                        LogInfo("Exception:", "Bitmap Image too large" + ":" + ErrorCode.Illegal + " Exception");
                                        throw new PosControlException("Bitmap Image too large", ErrorCode.Illegal);
                                    }
                                }

                                // The size check above and the row height here both use Length
                                // plus bitmapHeightIncrement, so the two agree.
                                int bitmapHeight = bmp.Length + bitmapHeightIncrement;

                                // On a new line, the bitmap's height replaces the row height, with
                                // scale 1. Otherwise it grows the row only when it is taller.
                                // Example: hugeLineHeight 24 at scale 1 and a bitmap height of 40
                                // pass 24 to ChangeCurrentY and leave 40 at scale 1.
                                if (yPOSIncreased)
                                {
                                    yPOSIncreased = false;
                                    hugeLineHeight = bitmapHeight;
                                    hugeVertScale = 1;
                                }
                                else
                                {
                                    if (hugeLineHeight * hugeVertScale < bitmapHeight)
                                    {
                                        int holdCurY = hugeLineHeight * hugeVertScale;
                                        hugeLineHeight = bitmapHeight;
                                        hugeVertScale = 1;
                                        ChangeCurrentY(holdCurY);
                                    }
                                }


                                bitmapProcessingString = bitmapProcessingString.Substring(bmpEndIndex + 1);
                            }
                            arrProcessingString[counter] = arrProcessingString[counter].Replace(bitmapString, string.Empty);
                        }
                        if (counter == arrProcessingString.Length - 1)
                        {
                            counter = arrProcessingString.Length;
                        }
                        else
                        {
                            string[] arrProcessingIndProp;
                            int vertScale;
                            int holdCurY;
                            int lineHeight;
                            int thickness;

                            arrProcessingIndProp = arrProcessingString[counter].Split(ctrlCharColSeparator);
                            // Field 2 is the vertical scale, 10 the line height and 12 the
                            // underline thickness. Unlike the measuring pass, this pass reads
                            // every text segment, including those after a feed, so the row height
                            // covers them all.
                            vertScale = Convert.ToInt32(arrProcessingIndProp[2]);
                            lineHeight = Convert.ToInt32(arrProcessingIndProp[10]);
                            thickness = Convert.ToInt32(arrProcessingIndProp[12]);

                            // The underline thickness adds fontScale per dot to the line height.
                            // For example, height 20 with thickness 1 and fontScale 2 gives 22.
                            lineHeight += thickness * fontScale;
                            // The first segment of a new line sets height and scale outright.
                            // Later segments raise each of the two on its own, so the product can
                            // exceed any single segment's: height 30 at scale 1, then height 20 at
                            // scale 2, gives 30 × 2 = 60. ChangeCurrentY receives the old product
                            // on every later segment, even when nothing grew.
                            if (yPOSIncreased)
                            { //First text in line only
                                yPOSIncreased = false;
                                hugeLineHeight = lineHeight;
                                hugeVertScale = vertScale;
                            }
                            else
                            {
                                holdCurY = hugeLineHeight * hugeVertScale;
                                if (hugeLineHeight < lineHeight)
                                    hugeLineHeight = lineHeight;
                                if (hugeVertScale < vertScale)
                                    hugeVertScale = vertScale;
                                ChangeCurrentY(holdCurY);
                            }
                        }
                    }

                    // Under rotation "I" in page mode, a row that starts a new line moves currentY
                    // up by its own height before printing, because the between-row step at the
                    // end skips page mode under that rotation.
                    if (mode == "PAGE" && txtRotation == "I" && flgYPOSIncreased)
                        currentY = (currentY - hugeLineHeight * hugeVertScale);
                    // Hands the final row height to the page-mode or non-continuous output before
                    // anything is drawn; continuous LINE mode calls neither.
                    if (mode == "PAGE")
                        PrintOnPageMode(hugeLineHeight * hugeVertScale);
                    else if (!isContinuous && mode == "LINE")
                        NonContinuousPrint(hugeLineHeight * hugeVertScale);

                    // flagNonCont is cleared once the row height has been flushed, before the
                    // drawing pass.
                    flagNonCont = false;

                    // The height pass stripped the markers from its array, so the row is split
                    // again to get them back. Third pass: draws bitmaps and text in segment order.
                    arrProcessingString = arrFormatted[k].Split(ctrlCharRowSeparator);

                    for (int counter = 0; counter <= arrProcessingString.Length - 1; counter++)
                    {
                        if (arrProcessingString[counter].IndexOf(ctrlCharBmpIdentifier) == 0)
                        {
                            String bitmapString = arrProcessingString[counter].Substring(0, arrProcessingString[counter].LastIndexOf(ctrlCharBmpEndIdentifier) + 1);
                            String bitmapProcessingString = bitmapString;

                            while  (bitmapProcessingString.Length > 0)
                            {
                                int bmpStartIndex = bitmapProcessingString.IndexOf(ctrlCharBmpIdentifier);
                                int bmpEndIndex = bitmapProcessingString.IndexOf(ctrlCharBmpEndIdentifier);
                                int bitmapKey = Convert.ToInt32(bitmapProcessingString.Substring(bmpStartIndex + 1, bmpEndIndex - bmpStartIndex - 1));
                                BitmapStore bmp = (BitmapStore)hsBitmap[bitmapKey];

                                // Each bitmap is drawn at the current curpos and currentY. With
                                // several markers, WrapBitmap is called once per marker with
                                // whatever curpos holds at that point.
                                this.WrapBitmap(bitmapKey, curpos, currentY);

                                bitmapProcessingString = bitmapProcessingString.Substring(bmpEndIndex + 1);
                                // Records curpos after each bitmap as the end of left or centre
                                // output. Right output records nothing, because only the left and
                                // centre ends are compared by later alignments on their first row.
                                switch (align)
                                {
                                    case 1:
                                        leftXPosEnd = curpos;
                                        break;
                                    case 2:
                                        centerXPosEnd = curpos;
                                        break;
                                }
                            }
                            arrProcessingString[counter] = arrProcessingString[counter].Replace(bitmapString, string.Empty);
                        }
                        if (counter == arrProcessingString.Length - 1)
                        {
                            counter = arrProcessingString.Length;
                        }
                        else
                        {
                            string[] arrProcessingIndProp;
                            String printText;
                            int horzScale;
                            int vertScale;
                            int fontHeight;
                            int thickness;
                            string hasCut;
                            int totalCharWidth;
                            int unitFeed;
                            string percentCut;
                            string boldText;

                            // Reads all the column fields. Besides those used in the measuring
                            // pass, 5 is bold, 6 the font face, 7 the font width, 8 the font
                            // height, 11 underline, and 13 and 14 the cut values, which are passed
                            // on unchanged.
                            arrProcessingIndProp = arrProcessingString[counter].Split(ctrlCharColSeparator);
                            printText = arrProcessingIndProp[0];
                            horzScale = Convert.ToInt32(arrProcessingIndProp[1]);
                            vertScale = Convert.ToInt32(arrProcessingIndProp[2]);
                            fontHeight = Convert.ToInt32(arrProcessingIndProp[8]);
                            totalCharWidth = Convert.ToInt32(arrProcessingIndProp[9]);
                            thickness = Convert.ToInt32(arrProcessingIndProp[12]);
                            hasCut = arrProcessingIndProp[13];
                            percentCut = arrProcessingIndProp[14];
                            boldText = arrProcessingIndProp[5];
                            unitFeed = Convert.ToInt32(arrProcessingIndProp[4]);

                            // A unit feed inside the row moves Y down by one line when the segment
                            // has text, and moves it back up by one line for the first segment,
                            // before the feed amount is added. Under inverted rotation in page
                            // mode the feed is subtracted instead.
                            if (unitFeed > 0)
                            {
                                // With row height 24 and unitFeed 10, a segment with text at
                                // counter 1 moves currentY by 24 + 10 = 34. At counter 0 the two
                                // line steps cancel and it moves by 10. An empty first segment
                                // moves by 10 − 24 = −14.
                                if (printText.Length > 0)
                                    currentY += hugeLineHeight * hugeVertScale;

                                if (counter == 0)
                                    currentY -= hugeLineHeight * hugeVertScale;

                                // Under rotation "I" the feed runs upward in page mode only; in
                                // LINE and other modes it adds as usual.
                                if (txtRotation == "I")
                                {
                                    if(mode.ToUpper() == "PAGE")
                                       currentY = currentY - (unitFeed);
                                    else
                                       currentY = currentY + (unitFeed);
                                }
                                else
                                    currentY = currentY + (unitFeed);
                            }
                            // After a unit feed the following text starts a new line, so the
                            // alignment start is recomputed from this segment's width and
                            // yPOSIncreased is set.
                            if (unitFeed > 0)
                            {
                                // Width here is characters × character width × horizontal scale.
                                // For example, 10 × 2 × 1 = 20 dots.
                                int textWidth = printText.Length * totalCharWidth * horzScale;     //Alignment F(x) need width of text to check space in line
                                // Uses the same start rules as the measuring pass, but with only
                                // this segment's width. Here left alignment clears pgHorPos under
                                // every rotation, unlike the measuring pass.
                                switch (align)
                                {
                                    case 1:
                                        leftXPosStart = leftXPosition + pgHorPos;
                                        pgHorPos = 0;
                                        break;
                                    case 2:
                                        // Example: textWidth 20, with rightXPosition 576 and
                                        // pgXPos and leftXPosition 0, gives 288 − 10 = 278 for
                                        // centre and 556 for right.
                                        centerXPosStart = (((rightXPosition + pgXPos) - leftXPosition) / 2) - (textWidth / 2);
                                        if (centerXPosStart < leftXPosition && txtRotation != "I")
                                            centerXPosStart = leftXPosition;
                                        break;
                                    case 3:
                                        rightXPosStart = (rightXPosition + pgXPos - leftXPosition) - textWidth;
                                        if (rightXPosStart < leftXPosition && txtRotation != "I")
                                            rightXPosStart = leftXPosition;
                                        break;
                                }


                                switch (align)
                                {
                                    case 1:
                                        curpos = leftXPosStart - pgXPos;  // for scaling
                                        break;
                                    case 2:
                                        curpos = centerXPosStart;
                                        if (txtRotation == "I")
                                            curpos = rightXPosition + leftXPosition - centerXPosStart;
                                        break;
                                    case 3:
                                        curpos = rightXPosStart;
                                        if (txtRotation == "I")
                                            curpos = rightXPosition + leftXPosition - rightXPosStart;
                                        break;
                                }

                                if (txtRotation != "I")
                                    curpos += pgXPos;
                                // Marks a new line. The flag is also set after each row but the
                                // last, so the next row's height starts from its own content.
                                yPOSIncreased = true;
                            }

                            bool isBoldText;
                            bool isUnderlineText;
                            string fontFace;
                            int fontWidth;
                            // Bold and underline default to true. Only the text FALSE, in any
                            // letter case, turns them off, so an empty or other field still means
                            // on.
                            isBoldText = true;
                            if (boldText.ToUpper() == "FALSE")
                                isBoldText = false;
                            string underlineText = arrProcessingIndProp[11];
                            isUnderlineText = true;
                            if (underlineText.ToUpper() == "FALSE")
                                isUnderlineText = false;
                            fontFace = arrProcessingIndProp[6];
                            fontWidth = Convert.ToInt32(arrProcessingIndProp[7]);

                            // Passes the parsed segment to FormDataNew. The end recorded below is
                            // curpos as it stands after that call returns.
                            FormDataNew(printText, horzScale, vertScale, fontFace, fontHeight, fontWidth, totalCharWidth,
                                isBoldText, isUnderlineText, thickness, hasCut, percentCut);
                            switch (align)
                            {
                                case 1:
                                    leftXPosEnd = curpos;
                                    break;
                                case 2:
                                    centerXPosEnd = curpos;
                                    break;
                            }
                        }
                    }
                    // Between rows, currentY moves down by the row height and yPOSIncreased is
                    // set; after the last row neither happens. Under rotation "I" only LINE mode
                    // steps here, and page mode makes the step by subtraction before the next row
                    // prints.
                    if (k != hsFormatted.Count - 1)
                    {
                        if (txtRotation == "I")
                        {
                            if (mode == "LINE")
                                currentY += hugeLineHeight * hugeVertScale;
                        }
                        else
                            currentY += hugeLineHeight * hugeVertScale;
                        yPOSIncreased = true;
                    }
                }
                else
                {

                    // Entries without a row separator hold only bitmap markers. The total width
                    // sums Width × 8 + bitmapWidthIncrement over all markers; with no end
                    // identifier the prefix is empty and the loop does not run.
                    string bitmapString = arrFormatted[k];
                    int bmpWidth = 0;

                    String bitmapString2 = bitmapString.Substring(0, bitmapString.LastIndexOf(ctrlCharBmpEndIdentifier) + 1);
                    String bitmapProcessingString = bitmapString2;

                    while (bitmapProcessingString.Length > 0)
                    {
                        int bmpStartIndex = bitmapProcessingString.IndexOf(ctrlCharBmpIdentifier);
                        int bmpEndIndex = bitmapProcessingString.IndexOf(ctrlCharBmpEndIdentifier);
                        int bitmapKey = Convert.ToInt32(bitmapProcessingString.Substring(bmpStartIndex + 1, bmpEndIndex - bmpStartIndex - 1));
                        BitmapStore bmp = (BitmapStore)hsBitmap[bitmapKey];
                       
                        bmpWidth = bmpWidth + bmp.Width * (8) + bitmapWidthIncrement;

                        bitmapProcessingString = bitmapProcessingString.Substring(bmpEndIndex + 1);
                    }

                    // Only an entry that begins with a marker is aligned and drawn. Any other
                    // entry skips to the row step at the end.
                    if (arrFormatted[k].IndexOf(ctrlCharBmpIdentifier) == 0)
                    {
                        // Bitmap rows use simpler start rules: left ignores pgHorPos, and the
                        // centre and right clamps apply under every rotation. The centre clamp
                        // compares centerXPosStart + pgXPos with leftXPosition.
                        switch (align)
                        {
                            case 1:
                                leftXPosStart = leftXPosition;
                                break;
                            case 2:
                                // Example: bmpWidth 68, with rightXPosition 576 and leftXPosition
                                // and pgXPos 0, gives 288 − 34 = 254; right alignment gives 508.
                                centerXPosStart = (((rightXPosition + pgXPos) - leftXPosition) / 2) - (bmpWidth / 2);
                                if (centerXPosStart + pgXPos < leftXPosition)
                                    centerXPosStart = leftXPosition;
                                break;
                            case 3:
                                rightXPosStart = (rightXPosition + pgXPos - leftXPosition) - bmpWidth;
                                if (rightXPosStart < leftXPosition)
                                    rightXPosStart = leftXPosition;
                                break;
                        }

                        switch (align)
                        {
                            case 1:
                                curpos = leftXPosStart - pgXPos;  // for scaling
                                break;
                            case 2:
                                curpos = centerXPosStart;
                                if (txtRotation == "I")
                                    curpos = (rightXPosition + leftXPosition - centerXPosStart);
                                break;
                            case 3:
                                curpos = rightXPosStart;
                                if (txtRotation == "I")
                                    curpos = (rightXPosition + leftXPosition - rightXPosStart);
                                break;
                        }

                        if (txtRotation != "I")
                            curpos += pgXPos;

                        //If first line and multi-align then check whether new text requires a lower y pos
                        if (k == 0)
                        {
                            // Applies the same overlap checks as text rows, with two differences:
                            // left sets centerXPosStart to leftXPosition, and the inverted centre
                            // check also needs a nonzero leftXPosEnd.
                            switch (align)
                            {
                                case 1:
                                    centerXPosStart = leftXPosition;   //In case centre or right not specified
                                    break;
                                case 2:
                                    if (txtRotation == "I")
                                    {
                                        if (leftXPosEnd < curpos && leftText.Length > 0 && centerText.Length > 0 && leftXPosEnd != 0)
                                        {
                                            if (pgWidth > 0)
                                            {
                                                yPOSIncreased = true;
                                            }
                                            else
                                            {
                                                currentY = currentY + hugeLineHeight * hugeVertScale;
                                                yPOSIncreased = true;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (leftXPosEnd > curpos && leftText.Length > 0 && centerText.Length > 0)
                                        {
                                            currentY = currentY + hugeLineHeight * hugeVertScale;
                                            yPOSIncreased = true;
                                        }

                                    }
                                    break;
                                case 3:
                                    if (txtRotation == "I")
                                    {

                                        if (pgWidth > 0)
                                        {
                                            if (centerXPosEnd < curpos && centerText.Length > 0 && rightText.Length > 0)
                                            {
                                                yPOSIncreased = true;
                                            }
                                            else if (leftXPosEnd < curpos && centerText.Length == 0 && rightText.Length > 0 && leftXPosEnd != 0)
                                            {
                                                yPOSIncreased = true;
                                            }
                                        }
                                        else
                                        {
                                            if (centerXPosEnd < curpos && centerText.Length > 0 && rightText.Length > 0)
                                            {
                                                currentY = currentY + hugeLineHeight * hugeVertScale;
                                                yPOSIncreased = true;
                                            }
                                            else if (leftXPosEnd < curpos && centerText.Length == 0 && rightText.Length > 0 && leftXPosEnd != 0)
                                            {
                                                currentY = currentY + hugeLineHeight * hugeVertScale;
                                                yPOSIncreased = true;
                                            }
                                        }

                                    }
                                    else
                                    {
                                        if (centerXPosEnd > curpos && centerText.Length > 0 && rightText.Length > 0)
                                        {
                                            currentY = currentY + hugeLineHeight * hugeVertScale;
                                            yPOSIncreased = true;
                                        }
                                        else if (leftXPosEnd > curpos && centerText.Length == 0 && rightText.Length > 0)
                                        {
                                            currentY = currentY + hugeLineHeight * hugeVertScale;
                                            yPOSIncreased = true;
                                        }
                                    }
                                    break;
                            }
                        }

                        // Re-reads the marker prefix for the size and height pass.
                        // flgYPOSIncreased keeps the new-line flag as it was before that pass
                        // clears it.
                        bitmapString2 = bitmapString.Substring(0, bitmapString.LastIndexOf(ctrlCharBmpEndIdentifier) + 1);
                        bitmapProcessingString = bitmapString2;
                        flgYPOSIncreased = yPOSIncreased;
                        while (bitmapProcessingString.Length > 0)
                        {
                            int bmpStartIndex = bitmapProcessingString.IndexOf(ctrlCharBmpIdentifier);
                            int bmpEndIndex = bitmapProcessingString.IndexOf(ctrlCharBmpEndIdentifier);
                            int bitmapKey = Convert.ToInt32(bitmapProcessingString.Substring(bmpStartIndex + 1, bmpEndIndex - bmpStartIndex - 1));
                            BitmapStore bmp = (BitmapStore)hsBitmap[bitmapKey];

                            // Uses the same size limits as for bitmaps in text rows. A bitmap that
                            // does not fit throws before this row is flushed or drawn.
                            if (!isContinuous)
                            {
                                if ((rightXPosition - leftMargin) < (bmp.Width * (8) + bitmapWidthIncrement) ||
                                    (labelLength - topMargin - nonContMediaGap) < (bmp.Length + bitmapHeightIncrement))
                                {
                                    LogInfo("Exception:", "Bitmap Image too large" + ":" + ErrorCode.Illegal + " Exception");
                                    throw new PosControlException("Bitmap Image too large", ErrorCode.Illegal);
                                }
                            }
                            else
                            {
                                if ((rightXPosition - leftMargin) < (bmp.Width * (8) + bitmapWidthIncrement))
                                {
                                    LogInfo("Exception:", "Bitmap Image too large" + ":" + ErrorCode.Illegal + " Exception");
                                    throw new PosControlException("Bitmap Image too large", ErrorCode.Illegal);
                                }
                            }
                            int bitmapHeight = bmp.Length + bitmapHeightIncrement;

                            // Row height follows the tallest bitmap. The first one on a new line
                            // sets it, and later ones only raise it and report the old height to
                            // ChangeCurrentY.
                            if (yPOSIncreased)
                            {
                                yPOSIncreased = false;
                                hugeLineHeight = bitmapHeight;
                                hugeVertScale = 1;
                            }
                            else
                            {
                                if (hugeLineHeight * hugeVertScale < bitmapHeight)
                                {
                                    int holdCurY = hugeLineHeight * hugeVertScale;
                                    hugeLineHeight = bitmapHeight;
                                    hugeVertScale = 1;
                                    ChangeCurrentY(holdCurY);
                                }
                            }
                            bitmapProcessingString = bitmapProcessingString.Substring(bmpEndIndex + 1);
                        }
                        // As in text rows, under rotation "I" in page mode a new-line row moves up
                        // by its own height, then the height is flushed by mode.
                        if (mode == "PAGE" && txtRotation == "I" && flgYPOSIncreased)
                            currentY = (currentY - hugeLineHeight * hugeVertScale);
                        if (mode == "PAGE")
                            PrintOnPageMode(hugeLineHeight * hugeVertScale);
                        else if (!isContinuous && mode == "LINE")
                            NonContinuousPrint(hugeLineHeight * hugeVertScale);

                        bitmapProcessingString = bitmapString2;
                        flagNonCont = false;
                        // Draws each bitmap at curpos and currentY. The end position is recorded
                        // once, after the last bitmap.
                        while (bitmapProcessingString.Length > 0)
                        {
                            int bmpStartIndex = bitmapProcessingString.IndexOf(ctrlCharBmpIdentifier);
                            int bmpEndIndex = bitmapProcessingString.IndexOf(ctrlCharBmpEndIdentifier);
                            int bitmapKey = Convert.ToInt32(bitmapProcessingString.Substring(bmpStartIndex + 1, bmpEndIndex - bmpStartIndex - 1));
                            BitmapStore bmp = (BitmapStore)hsBitmap[bitmapKey];

                            WrapBitmap(bitmapKey, curpos, currentY);

                            bitmapProcessingString = bitmapProcessingString.Substring(bmpEndIndex + 1);
                        }
                        switch (align)
                        {
                            case 1:
                                leftXPosEnd = curpos;
                                break;
                            case 2:
                                centerXPosEnd = curpos;
                                break;
                        }
                    }

                    // Between bitmap rows, currentY moves by the row height. Under rotation "I"
                    // with a page width set, only the flag is raised, for the step made before the
                    // next flush.
                    if (k != hsFormatted.Count - 1)
                    {
                        if (txtRotation == "I" && pgWidth > 0)
                        {
                            yPOSIncreased = true;
                        }
                        else
                        {
                            currentY += hugeLineHeight * hugeVertScale;
                            yPOSIncreased = true;
                        }
                    }
                }
            }
        }
    }
}
