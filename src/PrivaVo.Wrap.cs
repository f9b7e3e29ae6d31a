/*
 * Lays out queued printer rows and bitmaps into lines that fit a given width, and frames the
 * generated label commands. DoAlignment picks a usable width and indent from the mode and the text
 * rotation. Bitmap-only data is packed into entries by DoAlignment itself; any data containing row
 * separators is handed to DoWrap, which parses each row's column fields and splits its text into
 * fitting chunks. Either way, the resulting Hashtable goes to ProcessMultiLine or
 * ProcessMultiLineRotate. CommandEndFormation then wraps formattedPrinterData with ^XA (format
 * start), ^LL (label length) and ^XZ (format end), and resets currentY. The methods share instance
 * state such as hsBitmap, isContinuous, labelLength, xPosDefault, yPosDefault and the
 * control-character fields.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using Microsoft.PointOfService;
using Microsoft.PointOfService.BaseServiceObjects;
using System.Drawing;
using System.Drawing.Imaging;
using System.Xml;
using System.Xml.Serialization;
using System.Data.SqlTypes;


namespace PosPrinterSO
{
    public partial class PrivaVo : PosPrinterBase
    {
        /// <summary>
        /// Splits formatted rows into pages that each fit wrapWidth and returns them in a Hashtable
        /// keyed 0, 1, 2 and so on. Each value holds text, its formatting tag and a row separator,
        /// repeated. Width is measured as characters × character width × horizontal scale, so a
        /// 10-character run 3 dots wide at scale 2 uses 60 dots.
        /// </summary>
        private Hashtable DoWrap(string[] dataArray, int wrapWidth)
        {
            try
            {
                // pageCounter is the key of the entry being filled. Every increment is followed by
                // an Add of an empty string under the new key, so the keys stay contiguous from 0.
                // Adding an existing key would throw.
                int pageCounter = 0;
                int horPosition = 0;
                // availableLength is the free width of the current entry in characters at the
                // relevant scale and character width. It is recomputed after each write or page
                // break, because it goes stale as soon as horPosition changes.
                int availableLength = 0;
                // spaceFound records that the text just handled ended, or the new row's text
                // began, at a word break. The next row reads it to decide whether pending text is
                // written, moved or joined.
                bool spaceFound = false;
                // horPosition is the width still free on the current page. Every new page resets
                // it to wrapWidth.
                horPosition = wrapWidth;
                Hashtable currentPageArr = new Hashtable();
                // lastTextLine is text that has been read but not yet written to an entry.
                // lastFormattedLineContent, lastHorzScale and lastCharWidth keep the tag and
                // metrics of the row that text came from, so it can later be flushed and measured
                // with its own formatting. tmptxt holds a chunk being split off.
                currentPageArr.Add(pageCounter, string.Empty); string lastTextLine = string.Empty, tmptxt = string.Empty, lastFormattedLineContent = string.Empty; int lastHorzScale = 0, lastCharWidth = 0;
                // paraIndent starts at pgHorPos and only affects the first entry; every page break
                // sets it to 0. Each width update subtracts it again: with indent 20 and 200 dots
                // free, writing 30 dots leaves 200 − 20 − 30 = 150.
                int paraIndent = pgHorPos;


                // row advances inside the body, by row++ or by jumping to the array length,
                // because a row first has its leading bitmaps handled and only then its text
                // parsed.
                for (int row = 0; row < dataArray.Length; )
                {

                    //Printing the bitmaps at the start of the row
                    if (dataArray[row].IndexOf(ctrlCharBmpIdentifier) == 0)
                    {
                        // currentLine is the row's prefix up to and including the last bitmap end
                        // marker, so several bitmaps placed back to back at the start of a row are
                        // handled together. What follows that prefix is the row's column data.
                        spaceFound = false; string currentLine = dataArray[row].Substring(0, dataArray[row].LastIndexOf(ctrlCharBmpEndIdentifier) + 1);
                        string tmpString = currentLine; int startIdx = 0, endIdx = 0, bitMapNo = 0;
                        // Pending text from the previous row is written before any bitmap, so the
                        // output keeps the input order. availableLength is then recomputed with
                        // that text's own scale and width.
                        if (lastTextLine.Length > 0)
                        {
                            currentPageArr[pageCounter] = currentPageArr[pageCounter]?.ToString() + lastTextLine + lastFormattedLineContent + ctrlCharRowSeparator.ToString();
                            horPosition = horPosition - paraIndent - (lastTextLine.Length * lastHorzScale * lastCharWidth);
                            // Available length is in characters: free width divided by (scale ×
                            // character width). For example, 120 free dots at scale 2 and width 3
                            // give 20 characters.
                            availableLength = ((horPosition - paraIndent) / (lastHorzScale * lastCharWidth));
                            spaceFound = false;
                            lastTextLine = string.Empty;
                        }
                        while (tmpString.Length > 0)
                        {
                            // The digits between the opening and the closing marker are the key
                            // into hsBitmap.
                            startIdx = tmpString.IndexOf(ctrlCharBmpIdentifier);
                            endIdx = tmpString.IndexOf(ctrlCharBmpEndIdentifier);
                            // Convert.ToInt32 throws a FormatException if the text between the
                            // markers is not an integer. The catch below rethrows it.
                            bitMapNo = System.Convert.ToInt32(tmpString.Substring(startIdx + 1, endIdx - startIdx - 1));
                            BitmapStore bitmapStore = (BitmapStore)hsBitmap[bitMapNo];

                            // Stored bitmap width is in bytes of 8 dots each, plus
                            // bitmapWidthIncrement. For example, 10 bytes with an increment of 4
                            // give 84 dots.
                            int bitmapWidth = (bitmapStore.Width * 8) + bitmapWidthIncrement;
                            // On non-continuous media the bitmap must also fit vertically: its
                            // length plus bitmapHeightIncrement may not exceed labelLength less
                            // yPosDefault and nonContMediaGap. Continuous media only checks the
                            // width. Both checks compare against the whole wrapWidth less
                            // xPosDefault, not against the space left on the current entry.
                            if (!isContinuous)
                            {
                                if (((wrapWidth - xPosDefault) < ((bitmapStore.Width * 8) + bitmapWidthIncrement)) || ((bitmapStore.Length + bitmapHeightIncrement) > (labelLength - yPosDefault - nonContMediaGap)))
                                {
                                    LogInfo("Exception:", "Bitmap Image too large" + ":" + ErrorCode.Illegal.ToString() + " Exception");
                                    throw new PosControlException("Bitmap Image too large", ErrorCode.Illegal);
                                }
                            }
                            else
                            {
                                if ((wrapWidth - xPosDefault) < ((bitmapStore.Width * 8) + bitmapWidthIncrement))
                                {
                                    LogInfo("Exception:", "Bitmap Image too large" + ":" + ErrorCode.Illegal.ToString() + " Exception");
                                    throw new PosControlException("Bitmap Image too large", ErrorCode.Illegal);
                                }
                            }
                            // tmpBitmap is only the first marker pair. tmpString then drops it, so
                            // each pass of the loop places exactly one bitmap.
                            string tmpBitmap = tmpString.Substring(0, tmpString.IndexOf(ctrlCharBmpEndIdentifier) + 1);
                            tmpString = tmpString.Substring(endIdx + 1);
                            // A bitmap wider than what remains of the current entry starts a new
                            // entry. Bitmaps are never split across entries.
                            if (bitmapWidth > (horPosition - paraIndent))
                            {
                                pageCounter++;
                                paraIndent = 0;
                                currentPageArr.Add(pageCounter, string.Empty);
                                horPosition = wrapWidth;
                            }
                            horPosition = horPosition - paraIndent - bitmapWidth;
                            currentPageArr[pageCounter] = currentPageArr[pageCounter]?.ToString() + tmpBitmap;
                        }
                        // Removing the bitmap prefix leaves only the text and column fields for
                        // the parsing below.
                        dataArray[row] = dataArray[row].Replace(currentLine, string.Empty);
                    }

                    // The final array element is only checked for leading bitmaps. Its column
                    // fields are never parsed, and setting row to the length ends the loop.
                    if (row == dataArray.Length - 1)
                    {
                        row = dataArray.Length;
                    }
                    else
                    {
                        //Formatting tags and Line ending
                        string formattingTag = dataArray[row].Substring(dataArray[row].IndexOf(ctrlCharColSeparator), dataArray[row].Length - dataArray[row].IndexOf(ctrlCharColSeparator));

                        // Get all the Col Section fields as Discrete fields
                        string[] discreteFields = dataArray[row].Split(ctrlCharColSeparator);

                        // Get the Character Width
                        int charWidth = System.Convert.ToInt32(discreteFields[9]);

                        // Get the Horizontal Scale
                        int horzScale = System.Convert.ToInt32(discreteFields[1]);

                        // Get the Line Feed
                        int lineFeed = System.Convert.ToInt32(discreteFields[3]);

                        // Get the Unit Feed
                        int unitFeed = System.Convert.ToInt32(discreteFields[4]);

                        // Get the Cut Paper
                        string cutPaper = discreteFields[13];

                        // Get the String the Needs to Printed
                        string printString = discreteFields[0];
                        // len is the pending text's width in dots: its characters × the last row's
                        // scale × its character width. It is passed to CheckSpace together with
                        // the dots still free after the indent.
                        int len;
                        // formattingTag, taken above, is the row from its first column separator
                        // onward, so it holds every field except the text. It is appended after
                        // each chunk of this row's text. A row with fewer than 14 fields throws
                        // IndexOutOfRangeException when the fields are read. When a line feed is
                        // requested, pending text is flushed first and then blank entries are
                        // emitted, each holding a single space plus the tag.
                        if (lineFeed > 0)
                        {
                            // The first row gets one extra feed. Because the loop below runs from
                            // 0 to lineFeed inclusive, lineFeed 2 yields four blank entries on row
                            // 0 and three on later rows.
                            if (row == 0)
                            {
                                lineFeed++;
                            }
                            if (lastTextLine.Length > 0)
                            {
                                currentPageArr[pageCounter] = currentPageArr[pageCounter]?.ToString() + lastTextLine + lastFormattedLineContent + ctrlCharRowSeparator.ToString();
                                horPosition = horPosition - paraIndent - (lastTextLine.Length * lastHorzScale * lastCharWidth);
                                availableLength = ((horPosition - paraIndent) / (lastHorzScale * lastCharWidth));
                                lastTextLine = string.Empty;
                            }
                            spaceFound = false;
                            for (int i = 0; i <= lineFeed; ++i)
                            {
                                // A new entry is opened only when the current one has content, so
                                // the first blank may reuse an empty entry. The assignment below
                                // replaces the entry's value, which at that point is always empty.
                                if (currentPageArr[pageCounter].ToString().Length != 0)
                                {
                                    pageCounter++;
                                    paraIndent = 0;
                                    currentPageArr.Add(pageCounter, string.Empty);
                                    horPosition = wrapWidth;
                                }
                                string formats = formattingTag;
                                // The tag is passed through CheckCutPaper for every blank entry
                                // except the last (i equal to lineFeed). cutPaper is cleared
                                // afterwards, so this row's text does not apply it again.
                                if (cutPaper == "Y" && (lineFeed != i))
                                {
                                    formats = CheckCutPaper(formattingTag);
                                }
                                currentPageArr[pageCounter] = " " + formats + ctrlCharRowSeparator.ToString();
                            }
                            cutPaper = "N";
                        }
                        // A row with no text, no cut and no unit feed only contributes its line
                        // feeds. It is skipped without updating the last* fields, so pending text
                        // keeps the metrics of an earlier row.
                        if ((printString.Length == 0) && (cutPaper == "N") && (unitFeed == 0))
                        {
                            row++;

                        }
                        else
                        {

                            // Pending text that ended at a word break is placed before this row's
                            // text is taken up.
                            if (spaceFound && lastTextLine.Length > 0)
                            {
                                // The new row starts with a space, so the pending text is a
                                // complete word group that can be placed on its own.
                                if ((printString.IndexOf(" ") == 0))
                                {
                                    // Pending text longer than the characters left goes to a fresh
                                    // entry. Its leading spaces are trimmed so the entry does not
                                    // start with blanks.
                                    if (lastTextLine.Length > availableLength)
                                    {
                                        pageCounter++;
                                        paraIndent = 0;
                                        horPosition = wrapWidth;

                                        // On a break, a still-pending unit feed or cut is applied
                                        // by rebuilding formattingTag from the pending text's tag.
                                        // The counter or flag is then cleared, so each is applied
                                        // at most once per row. The rebuilt tag is used for this
                                        // row's later chunks, while the moved text is written with
                                        // its own stored tag.
                                        if (unitFeed > 0)
                                        {
                                            formattingTag = CheckUnitFeed(lastFormattedLineContent);
                                            unitFeed = 0;
                                        }
                                        if (cutPaper == "Y")
                                        {
                                            formattingTag = CheckCutPaper(lastFormattedLineContent);
                                            cutPaper = "N";
                                        }
                                        currentPageArr.Add(pageCounter, string.Empty);
                                        horPosition = wrapWidth;
                                        lastTextLine = lastTextLine.TrimStart(' ');
                                        currentPageArr[pageCounter] = lastTextLine + lastFormattedLineContent + ctrlCharRowSeparator.ToString();
                                        horPosition = horPosition - paraIndent - (lastTextLine.Length * lastHorzScale * lastCharWidth);
                                    }
                                    else
                                    {
                                        len = lastTextLine.Length * lastHorzScale * lastCharWidth;
                                        // CheckSpace gets the array, the current row, the dots
                                        // left after the indent and the pending width. A true
                                        // result keeps the pending text on the current entry.
                                        if (CheckSpace(dataArray, row, (horPosition - paraIndent), len))
                                        {
                                            currentPageArr[pageCounter] = currentPageArr[pageCounter]?.ToString() + lastTextLine + lastFormattedLineContent + ctrlCharRowSeparator.ToString();
                                            horPosition = horPosition - paraIndent - (lastTextLine.Length * lastHorzScale * lastCharWidth);
                                        }
                                        else
                                        {
                                            // Otherwise the pending text moves to a fresh entry.
                                            // spaceFound is set to true, so the word break before
                                            // this row is still known when this row's first word
                                            // is tested.
                                            pageCounter++;
                                            paraIndent = 0;
                                            horPosition = wrapWidth;
                                            if (unitFeed > 0)
                                            {
                                                formattingTag = CheckUnitFeed(formattingTag);
                                                unitFeed = 0;
                                            }
                                            if (cutPaper == "Y")
                                            {
                                                formattingTag = CheckCutPaper(formattingTag);
                                                cutPaper = "N";
                                            }
                                            currentPageArr.Add(pageCounter, string.Empty);
                                            lastTextLine = lastTextLine.TrimStart(' ');
                                            currentPageArr[pageCounter] = lastTextLine + lastFormattedLineContent + ctrlCharRowSeparator.ToString();
                                            horPosition = horPosition - paraIndent - (lastTextLine.Length * lastHorzScale * lastCharWidth);

                                            spaceFound = true;
                                        }
                                    }
                                }
                                else
                                {
                                    // The new row does not start with a space, so its text
                                    // continues the pending word. The same fit test decides
                                    // whether the pending part stays on the current entry.
                                    len = lastTextLine.Length * lastHorzScale * lastCharWidth;
                                    if (CheckSpace(dataArray, row, (horPosition - paraIndent), len))
                                    {
                                        currentPageArr[pageCounter] = currentPageArr[pageCounter]?.ToString() + lastTextLine + lastFormattedLineContent + ctrlCharRowSeparator.ToString();
                                    }
                                    else
                                    {
                                        pageCounter++;
                                        paraIndent = 0;
                                        horPosition = wrapWidth;
                                        if (unitFeed > 0)
                                        {
                                            formattingTag = CheckUnitFeed(lastFormattedLineContent);
                                            unitFeed = 0;
                                        }
                                        if (cutPaper == "Y")
                                        {
                                            formattingTag = CheckCutPaper(lastFormattedLineContent);
                                            cutPaper = "N";
                                        }
                                        currentPageArr.Add(pageCounter, string.Empty);
                                        horPosition = wrapWidth;
                                        lastTextLine = lastTextLine.TrimStart(' ');
                                        currentPageArr[pageCounter] = lastTextLine + lastFormattedLineContent + ctrlCharRowSeparator.ToString();
                                    }
                                    // The pending width is subtracted once on either path: from
                                    // the current entry, or from the fresh one just reset to
                                    // wrapWidth. spaceFound is cleared because the join point was
                                    // in the middle of a word.
                                    horPosition = horPosition - paraIndent - (lastTextLine.Length * lastHorzScale * lastCharWidth);
                                    spaceFound = false;
                                }
                            }
                            else
                            {
                                // With no pending word break, a leading space in this row marks a
                                // break point for the checks that follow.
                                if (printString.IndexOf(" ") == 0)
                                {
                                    spaceFound = true;
                                }
                                len = lastTextLine.Length * lastHorzScale * lastCharWidth;
                                // doesItFit is computed once and used both when text is pending
                                // and when nothing is pending.
                                bool doesItFit = CheckSpace(dataArray, row, horPosition - paraIndent, len);
                                if ((lastTextLine.Length > 0))
                                {
                                    if (doesItFit)
                                    {
                                        currentPageArr[pageCounter] = currentPageArr[pageCounter]?.ToString() + lastTextLine + lastFormattedLineContent + ctrlCharRowSeparator.ToString();
                                        horPosition = horPosition - paraIndent - (lastTextLine.Length * lastHorzScale * lastCharWidth);
                                    }
                                    else
                                    {
                                        pageCounter++;
                                        paraIndent = 0;
                                        horPosition = wrapWidth;
                                        if (unitFeed > 0)
                                        {
                                            formattingTag = CheckUnitFeed(lastFormattedLineContent);
                                            unitFeed = 0;
                                        }
                                        if (cutPaper == "Y")
                                        {
                                            formattingTag = CheckCutPaper(lastFormattedLineContent);
                                            cutPaper = "N";
                                        }
                                        currentPageArr.Add(pageCounter, string.Empty);
                                        horPosition = wrapWidth;
                                        lastTextLine = lastTextLine.TrimStart(' ');
                                        // After trimming, pending text made only of spaces is
                                        // dropped instead of written.
                                        if (lastTextLine.Length > 0)
                                        {
                                            currentPageArr[pageCounter] = lastTextLine + lastFormattedLineContent + ctrlCharRowSeparator.ToString();
                                            horPosition = horPosition - paraIndent - (lastTextLine.Length * lastHorzScale * lastCharWidth);
                                        }
                                        spaceFound = false;
                                    }
                                }
                                else
                                {
                                    // With nothing pending, a row that does not fit and starts
                                    // with a space begins on a fresh entry.
                                    if (!doesItFit)
                                    {
                                        if (spaceFound)
                                        {
                                            pageCounter++;
                                            paraIndent = 0;
                                            horPosition = wrapWidth;
                                            if (unitFeed > 0)
                                            {
                                                formattingTag = CheckUnitFeed(formattingTag);
                                                unitFeed = 0;
                                            }
                                            if (cutPaper == "Y")
                                            {
                                                formattingTag = CheckCutPaper(formattingTag);
                                                cutPaper = "N";
                                            }
                                            currentPageArr.Add(pageCounter, string.Empty);
                                            horPosition = wrapWidth;
                                            spaceFound = false;
                                        }
                                    }
                                    if (doesItFit && !spaceFound)
                                    {
                                        spaceFound = false;
                                    }
                                }
                            }
                            // This row's text now becomes the pending text, and availableLength
                            // switches to this row's scale and width. For example, 100 free dots
                            // at scale 1 and width 5 give 20 characters.
                            lastTextLine = printString;
                            availableLength = (horPosition - paraIndent) / (horzScale * charWidth);
                            // firstWord is the first word of the text, with one leading space kept
                            // if the text started with one. For "  ab cd" the trimmed text is "ab
                            // cd", its first space is at index 2, and firstWord becomes " ab".
                            string firstWord = lastTextLine.TrimStart(' ');
                            if (firstWord.IndexOf(" ") > 0)
                            {
                                firstWord = firstWord.Substring(0, firstWord.IndexOf(" "));
                            }
                            if (lastTextLine.IndexOf(" ") == 0)
                            {
                                firstWord = " " + firstWord;
                            }
                            // If that first word cannot fit in the characters left and the current
                            // entry already has content, the text moves to a fresh entry with
                            // leading spaces trimmed. On every path through this block spaceFound
                            // ends up false.
                            if (spaceFound && firstWord.Length > availableLength)
                            {
                                spaceFound = false;
                                if (currentPageArr[pageCounter].ToString().Length > 0)
                                {
                                    pageCounter++;
                                    paraIndent = 0;
                                    horPosition = wrapWidth;
                                    if (unitFeed > 0)
                                    {
                                        formattingTag = CheckUnitFeed(formattingTag);
                                        unitFeed = 0;
                                    }
                                    if (cutPaper == "Y")
                                    {
                                        formattingTag = CheckCutPaper(formattingTag);
                                        cutPaper = "N";
                                    }
                                    currentPageArr.Add(pageCounter, string.Empty);
                                    horPosition = wrapWidth;
                                    availableLength = (horPosition - paraIndent) / (horzScale * charWidth);
                                    lastTextLine = lastTextLine.TrimStart(' ');
                                }
                            }
                            else
                            {
                                spaceFound = false;
                            }
                            // Text that reaches or exceeds the characters left must be split
                            // before it can be written.
                            if (lastTextLine.Length >= availableLength)
                            {
                                tmptxt = lastTextLine;
                                lastTextLine = string.Empty;
                                // For text with an interior space, the full text still fits in
                                // dots only when its length equals availableLength exactly, since
                                // the division rounds down. In that case the text is written up to
                                // and including its last space and the last word stays pending.
                                // With exactly 5 characters of room, "ab cd" writes "ab " and
                                // keeps "cd".
                                if (tmptxt.LastIndexOf(" ") > 0)
                                {
                                    string tmpString = string.Empty;
                                    if (horPosition - paraIndent - (tmptxt.Length * horzScale * charWidth) >= 0)
                                    {
                                        tmpString = tmptxt.Substring(0, tmptxt.LastIndexOf(" ") + 1);
                                        currentPageArr[pageCounter] = currentPageArr[pageCounter]?.ToString() + tmpString + formattingTag + ctrlCharRowSeparator.ToString();
                                        horPosition = horPosition - paraIndent - (tmpString.Length * horzScale * charWidth);
                                        availableLength = (horPosition - paraIndent) / (horzScale * charWidth);
                                        lastTextLine = tmptxt.Substring(tmptxt.LastIndexOf(" ") + 1, tmptxt.Length - tmpString.Length) + lastTextLine;
                                        spaceFound = true;
                                    }
                                    else
                                    {
                                        // Otherwise the text is cut hard at availableLength
                                        // characters, ignoring spaces, and the rest stays pending.
                                        // Twelve characters with room for 8 write the first 8 and
                                        // keep 4.
                                        availableLength = (horPosition - paraIndent) / (horzScale * charWidth);
                                        tmpString = tmptxt.Substring(0, availableLength);
                                        currentPageArr[pageCounter] = currentPageArr[pageCounter]?.ToString() + tmpString + formattingTag + ctrlCharRowSeparator.ToString();
                                        lastTextLine = tmptxt.Substring(availableLength, tmptxt.Length - tmpString.Length) + lastTextLine;
                                        horPosition = horPosition - paraIndent - (tmpString.Length * horzScale * charWidth);
                                        availableLength = (horPosition - paraIndent) / (horzScale * charWidth);
                                        spaceFound = true;
                                    }
                                }
                                else if (tmptxt.Length > 0)
                                {
                                    // Text without an interior space is written whole if it fits
                                    // in dots. Otherwise it is cut at availableLength and
                                    // spaceFound is set, so the loop below handles the remainder
                                    // as a continuation.
                                    if (horPosition - paraIndent - (tmptxt.Length * horzScale * charWidth) >= 0)
                                    {
                                        currentPageArr[pageCounter] = currentPageArr[pageCounter]?.ToString() + tmptxt + formattingTag + ctrlCharRowSeparator.ToString();
                                        horPosition = horPosition - paraIndent - (tmptxt.Length * horzScale * charWidth);
                                        availableLength = (horPosition - paraIndent) / (horzScale * charWidth);
                                    }
                                    else
                                    {
                                        string tmpString = string.Empty;
                                        availableLength = (horPosition - paraIndent) / (horzScale * charWidth);
                                        tmpString = tmptxt.Substring(0, availableLength);
                                        currentPageArr[pageCounter] = currentPageArr[pageCounter]?.ToString() + tmpString + formattingTag + ctrlCharRowSeparator.ToString();
                                        lastTextLine = tmptxt.Substring(availableLength, tmptxt.Length - tmpString.Length) + lastTextLine;
                                        horPosition = horPosition - paraIndent - (tmpString.Length * horzScale * charWidth);
                                        availableLength = (horPosition - paraIndent) / (horzScale * charWidth);
                                        spaceFound = true;
                                    }
                                }
                                // Chunks keep being placed while the pending text exceeds the
                                // room. Each write lowers horPosition and recomputes
                                // availableLength, and each page break restores the full
                                // wrapWidth.
                                while (lastTextLine.Length > availableLength)
                                {
                                    if (spaceFound)
                                    {
                                        if (lastTextLine.Length < availableLength)
                                        {
                                            tmptxt = lastTextLine;
                                            lastTextLine = String.Empty;
                                            pageCounter++;
                                            paraIndent = 0;
                                            horPosition = wrapWidth;
                                            if (unitFeed > 0)
                                            {
                                                formattingTag = CheckUnitFeed(formattingTag);
                                                unitFeed = 0;
                                            }
                                            if (cutPaper == "Y")
                                            {
                                                formattingTag = CheckCutPaper(formattingTag);
                                                cutPaper = "N";
                                            }
                                            currentPageArr.Add(pageCounter, string.Empty);
                                            spaceFound = false;
                                            availableLength = (horPosition - paraIndent) / (horzScale * charWidth);
                                        }
                                        else
                                        {
                                            string tmpString = lastTextLine;

                                            // The text is broken at its last space if that space
                                            // falls within the room: the part before it is
                                            // written, and the space plus the rest stay pending.
                                            // For "one two three" with room for 9, the last space
                                            // is at index 7 and 8 ≤ 9, so "one two" is written and
                                            // " three" is kept.
                                            if (lastTextLine.LastIndexOf(" ") > 0 && lastTextLine.LastIndexOf(" ") + 1 <= availableLength)
                                            {
                                                tmpString = lastTextLine.Substring(0, lastTextLine.LastIndexOf(" "));
                                                currentPageArr[pageCounter] = currentPageArr[pageCounter]?.ToString() + tmpString + formattingTag + ctrlCharRowSeparator.ToString();
                                                lastTextLine = lastTextLine.Substring(lastTextLine.LastIndexOf(" "));
                                                horPosition = horPosition - paraIndent - (tmpString.Length * horzScale * charWidth);
                                                availableLength = (horPosition - paraIndent) / (horzScale * charWidth);
                                                spaceFound = true;

                                                // An entry left with no character of room is closed
                                                // at once, so the next chunk is taken against a full
                                                // width.
                                                if (availableLength == 0)
                                                {
                                                    pageCounter++;
                                                    paraIndent = 0;
                                                    horPosition = wrapWidth;
                                                    if (unitFeed > 0)
                                                    {
                                                        formattingTag = CheckUnitFeed(formattingTag);
                                                        unitFeed = 0;
                                                    }
                                                    if (cutPaper == "Y")
                                                    {
                                                        formattingTag = CheckCutPaper(formattingTag);
                                                        cutPaper = "N";
                                                    }
                                                    currentPageArr.Add(pageCounter, string.Empty);
                                                    spaceFound = false;
                                                    availableLength = (horPosition - paraIndent) / (horzScale * charWidth);
                                                }
                                                // tmptxt takes the next chunk of up to
                                                // availableLength characters for the write step
                                                // after this branch.
                                                if (lastTextLine.Length > availableLength)
                                                {
                                                    tmptxt = lastTextLine.Substring(0, availableLength);
                                                    lastTextLine = lastTextLine.Substring(availableLength);
                                                }
                                                else
                                                {
                                                    tmptxt = lastTextLine;
                                                    lastTextLine = string.Empty;
                                                
                                                }
                                            }
                                            else if (lastTextLine.Length > availableLength)
                                            {

                                                // When the last space lies beyond the room, the text
                                                // moves to a fresh entry and a chunk of the new room
                                                // is taken from it.
                                                pageCounter++;
                                                paraIndent = 0;
                                                horPosition = wrapWidth;
                                                if (unitFeed > 0)
                                                {
                                                    formattingTag = CheckUnitFeed(formattingTag);
                                                    unitFeed = 0;
                                                }
                                                if (cutPaper == "Y")
                                                {
                                                    formattingTag = CheckCutPaper(formattingTag);
                                                    cutPaper = "N";
                                                }
                                                currentPageArr.Add(pageCounter, string.Empty);
                                                spaceFound = false;
                                                availableLength = (horPosition - paraIndent) / (horzScale * charWidth);
                                                if (lastTextLine.Length > availableLength)
                                                {
                                                    tmptxt = lastTextLine.Substring(0, availableLength);
                                                    lastTextLine = lastTextLine.Substring(availableLength);
                                                }
                                                else
                                                {
                                                    tmptxt = lastTextLine;
                                                    lastTextLine = string.Empty;
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Without a word break, a plain chunk of availableLength
                                        // characters is taken.
                                        tmptxt = lastTextLine.Substring(0, availableLength);
                                        lastTextLine = lastTextLine.Substring(availableLength);
                                    }
                                    // A chunk with an interior space is written through its last
                                    // space, and its tail is put back in front of the pending
                                    // text, so words are not cut. The chunk "ab cde" writes "ab "
                                    // and returns "cde".
                                    if (tmptxt.LastIndexOf(" ") > 0)
                                    {
                                        string tmpString = tmptxt.Substring(0, tmptxt.LastIndexOf(" ") + 1);
                                        currentPageArr[pageCounter] = currentPageArr[pageCounter]?.ToString() + tmpString + formattingTag + ctrlCharRowSeparator.ToString();
                                        if (unitFeed > 0)
                                        {
                                            formattingTag = CheckUnitFeed(formattingTag);
                                            unitFeed = 0;
                                        }

                                        if (cutPaper == "Y")
                                        {
                                            formattingTag = CheckCutPaper(formattingTag);
                                            cutPaper = "N";
                                        }
                                        horPosition = horPosition - paraIndent - (tmpString.Length * horzScale * charWidth);
                                        lastTextLine = tmptxt.Substring(tmptxt.LastIndexOf(" ") + 1) + lastTextLine;
                                        availableLength = (horPosition - paraIndent) / (horzScale * charWidth);
                                        spaceFound = true;
                                        // If all that remains is a single space, it is discarded
                                        // and a fresh entry is started, so no entry begins with a
                                        // lone space.
                                        if (lastTextLine == " ")
                                        {
                                            availableLength = (horPosition - paraIndent) / (horzScale * charWidth);
                                            pageCounter++;
                                            paraIndent = 0;
                                            horPosition = wrapWidth;
                                            if (unitFeed > 0)
                                            {
                                                formattingTag = CheckUnitFeed(formattingTag);
                                                unitFeed = 0;
                                            }
                                            if (cutPaper == "Y")
                                            {
                                                formattingTag = CheckCutPaper(formattingTag);
                                                cutPaper = "N";
                                            }
                                            currentPageArr.Add(pageCounter, string.Empty);
                                            spaceFound = false;
                                            lastTextLine = string.Empty;
                                        }
                                    }
                                    else
                                    {
                                        // A chunk with no interior space is written whole, and a
                                        // pending unit feed or cut is applied to the tag once.
                                        if (tmptxt.Length > 0)
                                        {
                                            currentPageArr[pageCounter] = currentPageArr[pageCounter]?.ToString() + tmptxt + formattingTag + ctrlCharRowSeparator.ToString();
                                            if (unitFeed > 0)
                                            {
                                                formattingTag = CheckUnitFeed(formattingTag);
                                                unitFeed = 0;
                                            }
                                            if (cutPaper == "Y")
                                            {
                                                formattingTag = CheckCutPaper(formattingTag);
                                                cutPaper = "N";
                                            }
                                        }
                                        // A chunk that filled the room exactly while more text is
                                        // pending forces a fresh entry; a leftover single space is
                                        // dropped. Otherwise the chunk's width is subtracted from
                                        // the current entry.
                                        if (tmptxt.Length == availableLength && lastTextLine.Length > 0)
                                        {
                                            pageCounter++;
                                            paraIndent = 0;
                                            horPosition = wrapWidth;
                                            availableLength = (horPosition - paraIndent) / (horzScale * charWidth);
                                            if (unitFeed > 0)
                                            {
                                                formattingTag = CheckUnitFeed(formattingTag);
                                                unitFeed = 0;
                                            }
                                            if (cutPaper == "Y")
                                            {
                                                formattingTag = CheckCutPaper(formattingTag);
                                                cutPaper = "N";
                                            }
                                            currentPageArr.Add(pageCounter, string.Empty);
                                            spaceFound = false;
                                            if (lastTextLine == " ")
                                            {
                                                lastTextLine = string.Empty;
                                            }
                                        }
                                        else
                                        {
                                            horPosition = horPosition - paraIndent - (tmptxt.Length * horzScale * charWidth);
                                            availableLength = (horPosition - paraIndent) / (horzScale * charWidth);
                                        }
                                    }
                                }
                            }
                            // Leftover pending text that fits is written now. If it ends with a
                            // space, spaceFound is set so the next row can continue on this entry.
                            // Text that does not fit stays pending for the next row or for the
                            // final flush.
                            if (!spaceFound && lastTextLine.Length > 0)
                            {
                                if (lastTextLine.Length <= availableLength)
                                {
                                    currentPageArr[pageCounter] = currentPageArr[pageCounter]?.ToString() + lastTextLine + formattingTag + ctrlCharRowSeparator.ToString();
                                    if (unitFeed > 0)
                                    {
                                        formattingTag = CheckUnitFeed(formattingTag);
                                        unitFeed = 0;
                                    }
                                    if (cutPaper == "Y")
                                    {
                                        formattingTag = CheckCutPaper(formattingTag);
                                        cutPaper = "N";
                                    }
                                    horPosition = horPosition - paraIndent - (lastTextLine.Length * horzScale * charWidth);
                                    availableLength = (horPosition - paraIndent) / (horzScale * charWidth);
                                    if (lastTextLine.LastIndexOf(" ") == (lastTextLine.Length - 1) && lastTextLine.Length > 0)
                                    {
                                        spaceFound = true;
                                    }
                                    lastTextLine = string.Empty;
                                }
                                else
                                {
                                    // Leftover text that is too long is written up to its last
                                    // space when that space lies within the room. The space and
                                    // the rest stay pending for the next row.
                                    if (lastTextLine.LastIndexOf(" ") > 0 && lastTextLine.LastIndexOf(" ") + 1 <= availableLength)
                                    {
                                        string tmpString = lastTextLine.Substring(0, lastTextLine.LastIndexOf(" "));
                                        currentPageArr[pageCounter] = currentPageArr[pageCounter]?.ToString() + tmpString + formattingTag + ctrlCharRowSeparator.ToString();
                                        if (unitFeed > 0)
                                        {
                                            formattingTag = CheckUnitFeed(formattingTag);
                                            unitFeed = 0;
                                        }
                                        if (cutPaper == "Y")
                                        {
                                            formattingTag = CheckCutPaper(formattingTag);
                                            cutPaper = "N";
                                        }
                                        lastTextLine = lastTextLine.Substring(lastTextLine.LastIndexOf(" "));
                                        horPosition = horPosition - paraIndent - (tmpString.Length * horzScale * charWidth);
                                        availableLength = (horPosition - paraIndent) / (horzScale * charWidth);
                                    }
                                }
                            }
                            // A unit feed or cut not yet consumed by a break is applied here, but
                            // only for rows that carry text.
                            if ((unitFeed > 0) && (printString.Length > 0))
                            {
                                formattingTag = CheckUnitFeed(formattingTag);
                                unitFeed = 0;
                            }
                            if ((cutPaper == "Y") && (printString.Length > 0))
                            {
                                formattingTag = CheckCutPaper(formattingTag);
                                cutPaper = "N";
                            }
                            // Each processed row ends with a tag-only element (empty text, the
                            // tag, a row separator), so its formatting reaches the output even
                            // when all its text is still pending.
                            currentPageArr[pageCounter] = currentPageArr[pageCounter]?.ToString() + string.Empty + formattingTag + ctrlCharRowSeparator.ToString();
                            // The tag and metrics are stored with the pending text so that later
                            // rows measure and flush it correctly.
                            lastFormattedLineContent = formattingTag; lastHorzScale = horzScale; lastCharWidth = charWidth;
                            row++;
                        }
                    }
                }
                // Text still pending after the last row is flushed with the tag of the row it came
                // from.
                if (lastTextLine.Length > 0)
                {
                    currentPageArr[pageCounter] = currentPageArr[pageCounter]?.ToString() + lastTextLine + lastFormattedLineContent + ctrlCharRowSeparator.ToString();
                }

                return currentPageArr;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Works out the line length and indent for the current mode and rotation, lays the data
        /// out into entries and passes them, together with align and mode, to the multi-line
        /// printers.
        /// </summary>
        private void DoAlignment(string data, int align, string mode)
        {
            try
            {
                int pageCounter = 0;
                Hashtable currentPageArr = new Hashtable();
                currentPageArr.Add(0, "");
                string[] dataArray = data.Split(this.ctrlCharRowSeparator);
                int currentPageLength = 0;
                int startIdx = 0;
                int endIdx = 0;
                int lineLength;
                int remainingLength;
                int paraIndent;
                // "PAGE" mode uses pgWidth with no indent. Any other mode uses pageWidth with
                // xPosDefault as the indent.
                if (mode == "PAGE")
                {
                    remainingLength = pgWidth;
                    lineLength = pgWidth;
                    paraIndent = 0;
                }
                else
                {
                    remainingLength = pageWidth;
                    lineLength = pageWidth;
                    paraIndent = this.xPosDefault;
                }
                // For rotations "B" and "R" lines run along the label's vertical axis. When
                // pgWidth is positive, pgHeight is used with no indent; otherwise labelLength is
                // used with topMargin as the indent.
                if ((txtRotation == "B") || (txtRotation == "R"))
                {
                    paraIndent = this.topMargin;
                    if (this.pgWidth > 0)
                    {
                        remainingLength = pgHeight;
                        lineLength = remainingLength;
                        paraIndent = 0;// For rotated printing, "paraIndent" indent represents vertical position
                    }
                    else
                    {
                        remainingLength = this.labelLength;
                        lineLength = remainingLength;
                    }
                }
                int startOffset = 0;
                // Data without any row separator is treated as a run of bitmap markers only and is
                // packed here without DoWrap.
                if (data.IndexOf(this.ctrlCharRowSeparator.ToString()) < 0)
                {
                    string tmpString = data;
                    while (tmpString.Length > 0)
                    {
                        startIdx = tmpString.IndexOf(this.ctrlCharBmpIdentifier);
                        endIdx = tmpString.IndexOf(this.ctrlCharBmpEndIdentifier);
                        int bitMapNo = System.Convert.ToInt32(tmpString.Substring(startIdx + 1, endIdx - startIdx - 1));
                        BitmapStore bitmapStoreBMP = (BitmapStore)this.hsBitmap[bitMapNo];
                        currentPageLength = currentPageLength + ((bitmapStoreBMP.Width * 8) + this.bitmapWidthIncrement);
                        tmpString = tmpString.Substring(endIdx + 1);
                    }
                    switch (align)
                    {
                        case 1: //pgLeft:
                            startOffset = paraIndent;
                            break;
                        case 2: //pgCenter:
                            startOffset = ((lineLength - paraIndent) / 2) - (currentPageLength / 2);
                            break;
                        case 3: //pgRight:
                            startOffset = lineLength - paraIndent - currentPageLength;
                            break;
                    }
                    if (startOffset < paraIndent)
                    {
                        startOffset = paraIndent;
                    }
                    tmpString = data;
                    // Each entry offers the line length minus the indent. A bitmap that does not
                    // fit in what is left starts a new entry and is never split. With 200 dots of
                    // room and bitmaps of 120 and 100 dots, the second bitmap goes to entry 1.
                    remainingLength = lineLength - paraIndent;
                    while (tmpString.Length > 0)
                    {
                        startIdx = tmpString.IndexOf(this.ctrlCharBmpIdentifier);
                        endIdx = tmpString.IndexOf(this.ctrlCharBmpEndIdentifier);
                        int bitMapNo = System.Convert.ToInt32(tmpString.Substring(startIdx + 1, endIdx - startIdx - 1));
                        string tmpBitmap = tmpString.Substring(0, tmpString.IndexOf(this.ctrlCharBmpEndIdentifier) + 1);
                        BitmapStore bitmapStoreBMP = (BitmapStore)this.hsBitmap[bitMapNo];
                        if ((remainingLength < ((bitmapStoreBMP.Width * 8) + this.bitmapWidthIncrement)))
                        {
                            pageCounter++;
                            currentPageArr.Add(pageCounter, "");
                            remainingLength = lineLength - paraIndent;
                        }

                        currentPageArr[pageCounter] = currentPageArr[pageCounter]?.ToString() + tmpBitmap;
                        remainingLength = remainingLength - ((bitmapStoreBMP.Width * 8) + this.bitmapWidthIncrement);

                        tmpString = tmpString.Substring(tmpString.IndexOf(this.ctrlCharBmpEndIdentifier) + 1);
                    }

                    // Rotated output goes through ProcessMultiLineRotate and everything else
                    // through ProcessMultiLine. Both receive the same Hashtable, align and mode.
                    if ((txtRotation == "B") || (txtRotation == "R"))
                    {
                        ProcessMultiLineRotate(currentPageArr, align, mode);
                    }
                    else
                    {
                        ProcessMultiLine(currentPageArr, align, mode);
                    }
                }
                else
                {
                    // Rows with text are wrapped to the usable width. DoWrap also applies its own
                    // pgHorPos indent on its first entry.
                    currentPageArr = DoWrap(dataArray, lineLength - paraIndent);

                    if ((txtRotation == "B") || (txtRotation == "R"))
                    {
                        ProcessMultiLineRotate(currentPageArr, align, mode);
                    }
                    else
                    {
                        ProcessMultiLine(currentPageArr, align, mode);
                    }
                }
            }
            catch (Exception excep) { throw excep; }
        }
        /// <summary>
        /// Frames formattedPrinterData as a complete label: ^XA starts a format, ^LL sets the label
        /// length and ^XZ ends it. Afterwards currentY is reset for the next label.
        /// </summary>
        private void CommandEndFormation()
        {
            try
            {
                // On continuous media the label length comes from the vertical position reached,
                // currentY, and the header also carries rewindMode.
                if (isContinuous)
                {
                    // With no end marker yet, the header is prepended to the whole buffer using
                    // currentY as the length.
                    if (formattedPrinterData.ToString().LastIndexOf("^XZ") == -1)
                    {
                        formattedPrinterData.Insert(0, "^XA" + rewindMode + "^LL" + currentY.ToString());
                    }
                    else
                    {
                        // When content follows the last ^XZ, a new header is inserted right after
                        // it. Its length leaves room for one more huge line: currentY 300,
                        // hugeLineHeight 24 and hugeVertScale 2 give ^LL353. If the buffer already
                        // ends with ^XZ, nothing is inserted.
                        if ((formattedPrinterData.ToString().LastIndexOf("^XZ") + 3) != formattedPrinterData.Length)
                        {
                            formattedPrinterData.Insert(formattedPrinterData.ToString().LastIndexOf("^XZ") + 3, "^XA" + rewindMode + "^LL" + (currentY + hugeLineHeight * hugeVertScale + 5).ToString());
                        }
                    }
                    // Makes sure the buffer ends with ^XZ, so the last format opened above is
                    // closed.
                    if ((formattedPrinterData.ToString().LastIndexOf("^XZ") + 3) != formattedPrinterData.Length)
                    {
                        formattedPrinterData.Append("^XZ");
                    }
                }
                else
                {
                    // Non-continuous media use a fixed length of labelLength minus
                    // nonContMediaGap; 800 and 24 give ^LL776. No end marker is appended on this
                    // path.
                    if (formattedPrinterData.ToString().LastIndexOf("^XZ") == -1)
                    {
                        formattedPrinterData.Insert(0, "^XA^LL" + (labelLength - nonContMediaGap).ToString());
                    }
                    else
                    {
                        // The header is placed right after the last ^XZ, even when that marker
                        // ends the buffer.
                        formattedPrinterData.Insert(formattedPrinterData.ToString().LastIndexOf("^XZ") + 3, "^XA^LL" + (labelLength - nonContMediaGap).ToString());
                    }
                }
                // Resetting to yPosDefault makes the next label's vertical positions start from
                // the default top.
                currentY = yPosDefault;
            }
            catch (Exception excep) { throw excep; }
        }

    }
}
