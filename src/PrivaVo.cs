/*
 * Turns the POS printer calls for cutting paper, mark feed, transaction printing, rotated
 * printing, bitmap loading and direct I/O into printer command strings framed by ^XA and ^XZ, and
 * sends them through PrintData or EndLineModePrint. The members share state: formattedPrinterData
 * buffers line-mode output until it is flushed, and printImmediate, printImmediateXA, yPosPM,
 * currentJustify and labelLengthChk track the label being built. These fields are reset each time
 * a label is closed. TransactionPrintImpl first validates the text operations, then sends each
 * operation to the matching handler, including CutPaperImpl, MarkFeedImpl and RotatePrintImpl.
 * While that loop runs, transModeEnabled stops those handlers from repeating the virtual-printer
 * check. The operationMode value "KIOSK" and the isContinuous flag decide which form the cut
 * command takes.
 */
using System;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Resources;
using System.Security;
using System.Security.Principal;
using System.Text;
using System.Net.Sockets;

using System.Windows.Forms;

using Microsoft.PointOfService;
using Microsoft.PointOfService.BaseServiceObjects;

namespace PosPrinterSO
{
    public partial class PrivaVo : PosPrinterBase
    {
        #region Printing Method
        // THIS CODE HANDLES ALL THE PRINTING STUFF--------------------------------------------------------------------
        protected override PrintResults CutPaperImpl(int percentage)
        {
            try
            {
                // CheckForVirtual is skipped while transModeEnabled is set, which is the case
                // while TransactionPrintImpl's loop is calling this method.
                if (!transModeEnabled)
                {
                    CheckForVirtual();
                }
                PrintResults result = new PrintResults();
                Log("Cut Paper Call...");
                // strPercentage reaches the printer only when percentage is 100, and then it is
                // "0". For any other percentage, the configured cutAmount is written instead.
                // Example: CutPaper(100) gives "^KV0," and CutPaper(90) gives "^KV" followed by
                // cutAmount and a comma.
                string strPercentage = "0";

                if (percentage != 100)
                {
                    strPercentage = Convert.ToString(100 - percentage);
                }
                // On continuous media a complete label is built and sent by itself, and the method
                // returns inside this block. The rewind label and the yPosPM, printImmediate and
                // justify resets further down therefore do not run on this path.
                if (isContinuous)
                {
                    StringBuilder sbCutCommand = new StringBuilder();
                    // The kiosk ^KV fields come in this order: cut amount, cutMargin,
                    // presentMethod, retractTimeout and presenterLoopLength. Then come ^CN0 and
                    // ^PN with presentLength, and presentClear "1" adds ^CP0 before the closing
                    // ^XZ. Every kiosk branch below uses this same order.
                    if (operationMode.ToUpper() == "KIOSK")
                    {
                        sbCutCommand.Append("^XA");
                        if (percentage == 100)
                        {
                            sbCutCommand.Append("^KV").Append(strPercentage).Append(",");
                        }
                        else
                        {
                            sbCutCommand.Append("^KV").Append(cutAmount).Append(",");
                        }
                        sbCutCommand.Append(cutMargin).Append(",");
                        sbCutCommand.Append(presentMethod).Append(",");
                        sbCutCommand.Append(retractTimeout).Append(",");
                        sbCutCommand.Append(presenterLoopLength);
                        if (presentClear == "1")
                        {
                            sbCutCommand.Append("^CN0^PN").Append(presentLength).Append("^CP0").Append("^XZ");
                        }
                        else
                        {
                            sbCutCommand.Append("^CN0^PN").Append(presentLength).Append("^XZ");
                        }
                    }
                    else
                    {
                        // Outside kiosk mode the label is a single blank field with ^LL20 and
                        // ^MMC, closed by its own ^XZ.
                        sbCutCommand.Append("^XA^LL20").Append("^MMC").Append("^FO0,0^AFN,26,13^FD ^FS").Append("^XZ");
                    }
                    PrintData(sbCutCommand.ToString(), false);
                    // Unless the extra status check is configured, result stays an empty
                    // PrintResults.
                    if (additionalStatusCheck)
                    {
                        result = PrinterStatusCheck(PrinterStation.Receipt);
                    }
                    return result;
                }
                else
                {
                    // On non-continuous media with buffered line-mode data, the cut settings are
                    // attached to the buffered label, so the flush below carries them.
                    if (formattedPrinterData.Length > 0)
                    {
                        if (operationMode.ToUpper() == "KIOSK")
                        {
                            // sbCutCommand collects the same ^KV/^PN sequence plus a closing ^XZ. It
                            // becomes the replacement text for every ^XZ already in the buffer,
                            // while the same sequence is also appended to the end of the buffer.
                            StringBuilder sbCutCommand = new StringBuilder();

                            if (percentage == 100)
                            {
                                sbCutCommand.Append("^KV").Append(strPercentage).Append(",");
                            }
                            else
                            {
                                sbCutCommand.Append("^KV").Append(cutAmount).Append(",");
                            }
                            sbCutCommand.Append(cutMargin).Append(",");
                            sbCutCommand.Append(presentMethod).Append(",");
                            sbCutCommand.Append(retractTimeout).Append(",");
                            sbCutCommand.Append(presenterLoopLength);

                            // The copy appended here holds no ^XZ, so the Replace call further
                            // down leaves it alone and changes only the ^XZ markers that were
                            // already in the buffer.
                            if (percentage == 100)
                            {
                                formattedPrinterData.Append("^KV").Append(strPercentage).Append(",");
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
                                sbCutCommand.Append("^CN0^PN").Append(presentLength).Append("^CP0");
                                formattedPrinterData.Append("^CN0^PN").Append(presentLength).Append("^CP0");
                            }
                            else
                            {
                                sbCutCommand.Append("^CN0^PN").Append(presentLength);
                                formattedPrinterData.Append("^CN0^PN").Append(presentLength);
                            }
                            sbCutCommand.Append("^XZ");

                            // Example: a buffer holding "^XA...^XZ" becomes "^XA...S^XZS", where S
                            // is the text from ^KV through presentLength (plus ^CP0 when
                            // presentClear is "1").
                            formattedPrinterData.Replace("^XZ", sbCutCommand.ToString());
                        }
                        else
                        {
                            // Outside kiosk mode, only ^MMC is added to the buffered data before
                            // it is flushed.
                            formattedPrinterData.Append("^MMC");
                        }
                        // To close the label: in immediate mode with yPosPM still 0, only ^XZ is
                        // sent. In every other case EndLineModePrint flushes the buffer.
                        if (printImmediate)
                        {
                            if (yPosPM > 0)
                            {
                                EndLineModePrint();
                            }
                            else
                            {
                                PrintData("^XZ");
                            }
                        }
                        else
                        {
                            EndLineModePrint();
                        }
                    }
                    else
                    {
                        // The buffer is empty, so there is no label data to attach the cut to, and
                        // the cut goes out as its own command string.
                        StringBuilder sbCutCommand = new StringBuilder();

                        if (printImmediate)
                        {
                            if (operationMode.ToUpper() == "KIOSK")
                            {
                                // In immediate mode a label is already open. "^XZ^XA" closes it
                                // and opens a new one that carries only the cut settings.
                                if (percentage == 100)
                                {
                                    sbCutCommand.Append("^XZ^XA")
                                        .Append("^KV").Append(strPercentage).Append(",");
                                }
                                else
                                {
                                    sbCutCommand.Append("^XZ^XA")
                                        .Append("^KV").Append(cutAmount).Append(",");
                                }
                                sbCutCommand.Append(cutMargin).Append(",");
                                sbCutCommand.Append(presentMethod).Append(",");
                                sbCutCommand.Append(retractTimeout).Append(",");
                                sbCutCommand.Append(presenterLoopLength);

                                if (presentClear == "1")
                                {
                                    sbCutCommand.Append("^CN0^PN").Append(presentLength).Append("^CP0").Append("^XZ");
                                }
                                else
                                {
                                    sbCutCommand.Append("^CN0^PN").Append(presentLength).Append("^XZ");
                                }
                            }
                            else
                            {
                                // In immediate mode outside kiosk mode, a blank field, ^MMC and
                                // ^XZ are written into the label that is already open, without a
                                // ^XA of their own.
                                sbCutCommand.Append("^FO0,0^AFN,26,13^FD ^FS").Append("^MMC^XZ");
                            }
                            PrintData(sbCutCommand.ToString());
                            // ResetNonContinuousMode is called only on this immediate,
                            // empty-buffer path.
                            ResetNonContinuousMode();
                        }
                        else
                        {
                            if (operationMode.ToUpper() == "KIOSK")
                            {
                                if (percentage == 100)
                                {
                                    // Not in immediate mode, so no label is open. A new one is
                                    // started with ^XA and a blank field before the cut settings
                                    // are written.
                                    sbCutCommand.Append("^XA^FO0,0^AFN,26,13^FD ^FS")
                                        .Append("^KV").Append(strPercentage).Append(",");
                                }
                                else
                                {
                                    sbCutCommand.Append("^XA^FO0,0^AFN,26,13^FD ^FS")
                                        .Append("^KV").Append(cutAmount).Append(",");
                                }
                                sbCutCommand.Append(cutMargin).Append(",");
                                sbCutCommand.Append(presentMethod).Append(",");
                                sbCutCommand.Append(retractTimeout).Append(",");
                                sbCutCommand.Append(presenterLoopLength);

                                if (presentClear == "1")
                                {
                                    sbCutCommand.Append("^CN0^PN").Append(presentLength).Append("^CP0").Append("^XZ");
                                }
                                else
                                {
                                    sbCutCommand.Append("^CN0^PN").Append(presentLength).Append("^XZ");
                                }
                            }
                            else
                            {
                                sbCutCommand.Append("^XA").Append("^LL20").Append("^FO0,0^AFN,26,13^FD ^FS")
                                    .Append("^MMC^XZ");
                            }
                            PrintData(sbCutCommand.ToString());
                        }
                    }
                }
                // Every non-continuous cut is followed by a short label holding rewindMode, sent
                // with the second PrintData argument set to false.
                if (!isContinuous)
                {
                    PrintData("^XA" + rewindMode + "^XZ", false);
                }
                // These resets make the next print start a fresh label: yPosPM back to 0, ^XA
                // still to be sent, currentJustify back to 1, and labelLengthChk refilled from
                // labelLength.
                yPosPM = 0;
                printImmediateXA = true;
                printImmediate = false;
                currentJustify = 1;
                labelLengthChk = labelLength;
                if (additionalStatusCheck)
                {
                    // If PrinterStatusCheck returns null, the ?? operator keeps the existing
                    // PrintResults, so this return does not hand back null.
                    result = PrinterStatusCheck(PrinterStation.Receipt) ?? result;
                }
                return result;
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        protected override PrintResults MarkFeedImpl(PrinterMarkFeeds type)
        {
            PrintResults result = new PrintResults();
            try
            {
                // With variable continuous tracking in kiosk mode, a mark feed does nothing. An
                // empty result is returned before any check, logging or output.
                if ((trackingMode.ToUpper() == "VARIABLE CONTINUOUS")
                    && (operationMode.ToUpper() == "KIOSK"))
                {
                    return result;
                }
                // The virtual check is skipped while a page-mode or transaction-mode call is
                // driving this method.
                if (!pageModeEnabled && !transModeEnabled)
                {
                    CheckForVirtual();
                }
                // With the print manager enabled, only a remote connection is attempted. Nothing
                // is printed locally, and the return value of ConnectRemoteServer is ignored.
                if (printManagerEnabled)
                {
                    ConnectRemoteServer();
                    return result;
                }
                Log("Mark Feed Call...");
                // When a cutter is fitted, the method returns from inside this block, so the code
                // after it runs only for printers without a cutter.
                if (isCutterEquipped)
                {
                    // For any tracking mode other than continuous, the open label is closed the
                    // same way CutPaperImpl closes buffered data, and the per-label fields are
                    // reset. Under continuous tracking nothing is sent.
                    if (trackingMode.ToUpper() != "CONTINUOUS")
                    {
                        if (printImmediate)
                        {
                            if (yPosPM > 0)
                            {
                                EndLineModePrint();
                            }
                            else
                            {
                                PrintData("^XZ");
                            }
                        }
                        else
                        {
                            EndLineModePrint();
                        }
                        printImmediateXA = true;
                        printImmediate = false;
                        currentJustify = 1;
                        labelLengthChk = labelLength;
                    }
                    return result;
                }
                // For a printer without a cutter, this is the same close-and-reset sequence as the
                // cutter branch above.
                if (trackingMode != "CONTINUOUS")
                {
                    if (printImmediate)
                    {
                        if (yPosPM > 0)
                        {
                            EndLineModePrint();
                        }
                        else
                        {
                            PrintData("^XZ");
                        }
                    }
                    else
                    {
                        EndLineModePrint();
                    }
                    printImmediateXA = true;
                    printImmediate = false;
                    currentJustify = 1;
                    labelLengthChk = labelLength;
                }
                return result;
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        protected override PrintResults TransactionPrintImpl(PrintOperationCollection collection)
        {
            PrinterStation printerStation = collection.Station;
            PrintResults result = null;
            // On the PM path, replyID is always set to -2, so when the remote server connects and
            // the XML is non-empty, the call always throws "No Printer Connected". When the
            // connection fails or the XML is empty, printing falls through to the local path.
            if ((PMEnabled == true))
            {
                int replyID = 0;
                String xmlContent = ConvertTransactionModeCollectionintoXML(collection);
                if ((ConnectRemoteServer() && (xmlContent.Length > 0)))
                {
                    result = new PrintResults();
                    if (sndToDefaultPrinter)
                    {
                        replyID = -2;
                    }
                    else
                    {
                        replyID = -2;
                    }
                    if ((replyID == -1))
                    {
                        this.LogInfo("Exception:", "No printer available to print with this logical name"+ ":" + ErrorCode.Illegal + " Exception");
                        throw new PosControlException("No printer available to print with this logical name", ErrorCode.Illegal);
                    }
                    if ((replyID == -2))
                    {
                        this.LogInfo("Exception:", "No Printer Connected With the Print Manager" + ":" + ErrorCode.Illegal + " Exception");
                        throw new PosControlException("No Printer Connected With the Print Manager", ErrorCode.Illegal);

                    }
                    return result;
                }
            }
            if (additionalStatusCheck)
            {
                result = PrinterStatusCheck(printerStation);
            }
            // The flags are reset and formattedPrinterData is replaced with an empty builder, so
            // anything buffered before this call is dropped rather than merged into the
            // transaction's output.
            MoveNextLabel();
            printImmediate = false;
            printImmediateXA = true;
            formattedPrinterData = new StringBuilder();
            // transModeEnabled stops CutPaperImpl and MarkFeedImpl, when called from the loop
            // below, from repeating the virtual-printer check. It is set just before the try, whose
            // finally block always clears it, even when an operation throws.
            transModeEnabled = true;
            try
            {
                // The first pass validates every PrintNormalOperation, with noMessageBox set,
                // before any operation in the collection is sent. Invalid text therefore throws
                // before the transaction prints anything.
                for (int i = 0; i < collection.Count; i++)
                {
                    PrintOperation printOperation = collection[i];
                    // The operation kind is the text after the last '.' in ToString(). For
                    // example, "A.B.PrintNormalOperation" gives "PrintNormalOperation".
                    if (printOperation.ToString().Substring((printOperation.ToString().LastIndexOf(".") + 1)) == "PrintNormalOperation")
                    {

                        PrintNormalOperation printNormalOperation = ((PrintNormalOperation)(printOperation));
                        noMessageBox = true;
                        // Validation always uses the receipt station, whatever collection.Station
                        // says.
                        ValidateDataImpl(PrinterStation.Receipt, printNormalOperation.Data);
                        noMessageBox = false;
                    }
                }


                Log("Transaction Mode Print Start...");
                // result is recreated here, and each case below overwrites it, so the value
                // returned reflects the last operation handled.
                result = new PrintResults();

                for (int i = 0; i < collection.Count; i++)
                {
                    PrintOperation printOperation = collection[i];
                    string operationType = printOperation.ToString().Substring((printOperation.ToString().LastIndexOf(".") + 1));
                    // Operation kinds that match none of the cases below are skipped without
                    // error.
                    switch (operationType)
                    {
                        case "PrintBarCodeOperation":
                            PrintBarCodeOperation printBarCodeOperation = (PrintBarCodeOperation)printOperation;
                            LogBarcodePrintInfo(printBarCodeOperation);

                            // Only the Rotate180 bit of RecRotationMode is tested: "I" when it is
                            // set, otherwise "N". txtRotation keeps that value for later
                            // operations until another case sets it again.
                            if (((int)printBarCodeOperation.State.RecRotationMode & (int)PrintRotation.Rotate180) == (int)PrintRotation.Rotate180)
                            {
                                txtRotation = "I";
                            }
                            else
                            {
                                txtRotation = "N";
                            }
                            BarcodePrint(printBarCodeOperation.Data, printBarCodeOperation.Symbology, printBarCodeOperation.Height, printBarCodeOperation.Width, printBarCodeOperation.Alignment, printBarCodeOperation.TextPosition, "TRANSACTION");
                            result.ErrorCode = ErrorCode.Success;
                            result.ErrorCodeExtended = 0;
                            result.ErrorString = "Printer OK";
                            break;
                        case "PrintNormalOperation":
                            PrintNormalOperation printNormalOperation = ((PrintNormalOperation)(printOperation));
                            Log("Print Normal Data:\r\n" + printNormalOperation.Data);
                            // On non-continuous media, each text operation is printed by itself
                            // through PrintOnNonContinuous. On continuous media it goes through
                            // line mode, after which the buffer is replaced and the bitmap counter
                            // and flags are reset.
                            if (isContinuous == false)
                            {
                                if (((int)printNormalOperation.State.RecRotationMode & (int)PrintRotation.Rotate180) == (int)PrintRotation.Rotate180)
                                {
                                    txtRotation = "I";
                                }
                                else
                                {
                                    txtRotation = "N";
                                }
                                PrintOnNonContinuous(printNormalOperation.Data);
                                ResetToDefaultNonContinuous();
                            }
                            else
                            {
                                if (((int)printNormalOperation.State.RecRotationMode & (int)PrintRotation.Rotate180) == (int)PrintRotation.Rotate180)
                                {
                                    txtRotation = "I";
                                }
                                else
                                {
                                    txtRotation = "N";
                                }
                                LineModePrintNormal(printNormalOperation.Data);
                                formattedPrinterData = new StringBuilder();
                                // tempBitMapNo returns to 1000 whenever the buffer is reset. The
                                // same four resets follow every flush in this file.
                                tempBitMapNo = 1000;
                                flagNonCont = true;
                                currentJustify = 1;
                            }
                            ResetTextAttributes();
                            result.ErrorCode = ErrorCode.Success;
                            result.ErrorCodeExtended = 0;
                            result.ErrorString = "Printer OK";
                            break;
                        case "PrintBitmapOperation":
                            PrintBitmapOperation printBitmapOperation = ((PrintBitmapOperation)(printOperation));
                            LogBitmapPrintInfo(printBitmapOperation);
                            if (((int)printBitmapOperation.State.RecRotationMode & (int)PrintRotation.Rotate180) == (int)PrintRotation.Rotate180)
                            {
                                txtRotation = "I";
                            }
                            else
                            {
                                txtRotation = "N";
                            }
                            // For bitmaps, the result comes from PrintBitmap itself, not from the
                            // fixed success values used for text and barcodes.
                            result = PrintBitmap(printerStation, printBitmapOperation.FileName, printBitmapOperation.Alignment, "TRANSACTION");
                            break;
                        case "PageModePrintOperation":
                            PageModePrintOperation pageModePrintOperation = ((PageModePrintOperation)(printOperation));
                            // Buffered line-mode data is flushed before the page-mode block, so it
                            // prints first and the page-mode call starts with an empty buffer.
                            if (formattedPrinterData.Length > 0)
                            {
                                EndLineModePrint();
                                formattedPrinterData = new StringBuilder();
                                tempBitMapNo = 1000;
                                flagNonCont = true;
                                currentJustify = 1;
                            }
                            result = PageModePrintImpl(pageModePrintOperation.Collection);
                            break;
                        case "RotatePrintOperation":
                            RotatePrintOperation rotatePrintOperation = ((RotatePrintOperation)(printOperation));
                            // Same flush before a rotated block, so line-mode text queued earlier
                            // is not printed with the rotated settings.
                            if (formattedPrinterData.Length > 0)
                            {
                                EndLineModePrint();
                                formattedPrinterData = new StringBuilder();
                                tempBitMapNo = 1000;
                                flagNonCont = true;
                                currentJustify = 1;
                            }
                            result = RotatePrintImpl(rotatePrintOperation.Collection);
                            break;
                        // Cut and mark feed reuse the standalone implementations, which skip their
                        // virtual check because transModeEnabled is set.
                        case "CutPaperOperation":
                            CutPaperOperation cutPaperOperation = ((CutPaperOperation)(printOperation));
                            result = CutPaperImpl(cutPaperOperation.Percentage);
                            break;
                        case "MarkFeedOperation":
                            MarkFeedOperation markFeedOperation = ((MarkFeedOperation)(printOperation));
                            result = MarkFeedImpl(markFeedOperation.Type);
                            break;
                    }
                }
                // Anything still buffered after the last operation is flushed here. Rotation and
                // text attributes then return to their defaults, so the next call does not inherit
                // them.
                if (formattedPrinterData.Length > 0)
                {
                    EndLineModePrint();
                    formattedPrinterData = new StringBuilder();
                    tempBitMapNo = 1000;
                    flagNonCont = true;
                    currentJustify = 1;
                }
                txtRotation = "N";
                ResetTextAttributes();

                Log("Transaction Mode Print End...");
                if (StatusUpdate)
                {
                    // When StatusUpdate is set, the status-event result is returned instead of the
                    // last operation's result, and PrinterStation is not set on it here.
                    return TriggerStatusUpdateEvent(printerStation, StatusUpdate);
                }
                else
                {
                    result.PrinterStation = printerStation;
                    return result;
                }
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
            finally
            {
                transModeEnabled = false;
            }
        }

        protected override PrintResults RotatePrintImpl(RotatePrintCollection collection)
        {
            PrinterStation printerStation = collection.Station;
            // The station is put on the result first, so the print-manager early return still
            // reports it.
            PrintResults result = new PrintResults();
            result.PrinterStation = printerStation;

            // With the print manager enabled, the rotated block is not printed at all.
            if (printManagerEnabled)
            {
                return result;
            }

            if (additionalStatusCheck)
            {
                result = PrinterStatusCheck(printerStation);
            }

            MoveNextLabel();
            printImmediate = false;
            printImmediateXA = true;

            // The rotation is matched by its enum name. Left90 uses "B" with x at 0 and y at
            // labelLength - topMargin; for example, labelLength 800 and topMargin 20 give currentY
            // 780. Right90 uses "R" with curpos = pageWidth - xPosDefault. Any other rotation
            // leaves txtRotation and the positions as they were.
            if (collection.Rotation.ToString() == "Left90")
            {
                txtRotation = "B";
                curpos = 0;
                currentY = labelLength - topMargin;
                Log("Rotate Print Mode Left90 start...");
            }
            else if (collection.Rotation.ToString() == "Right90")
            {
                txtRotation = "R";
                curpos = pageWidth - xPosDefault;
                Log("Rotate Print Mode Right90 start...");
            }

            formattedPrinterData = new StringBuilder();

            try
            {
                for (int i = 0; i < collection.Count; i++)
                {
                    PrintOperation printOperation = collection[i];
                    // This validation pass works like the one in TransactionPrintImpl, but checks
                    // each operation against its own station.
                    if (printOperation.ToString().Substring((printOperation.ToString().LastIndexOf(".") + 1)) == "PrintNormalOperation")
                    {
                        PrintNormalOperation printNormalOperation = ((PrintNormalOperation)(printOperation));
                        noMessageBox = true;
                        ValidateDataImpl(printNormalOperation.Station, printNormalOperation.Data);
                        noMessageBox = false;
                    }
                }

                for (int i = 0; i < collection.Count; i++)
                {
                    PrintOperation printOperation = collection[i];
                    string operationType = printOperation.ToString().Substring((printOperation.ToString().LastIndexOf(".") + 1));
                    switch (operationType)
                    {
                        case "PrintBarCodeOperation":
                            PrintBarCodeOperation printBarCodeOperation = (PrintBarCodeOperation)printOperation;
                            LogBarcodePrintInfo(printBarCodeOperation);
                            // Here barcodes and bitmaps go out in "LINE" mode rather than
                            // "TRANSACTION" mode, and text goes through PageModePrintNormal using
                            // the rotated coordinates set above.
                            BarcodePrint(printBarCodeOperation.Data, printBarCodeOperation.Symbology, printBarCodeOperation.Height, printBarCodeOperation.Width, printBarCodeOperation.Alignment, printBarCodeOperation.TextPosition, "LINE");
                            break;
                        case "PrintNormalOperation":
                            PrintNormalOperation printNormalOperation = ((PrintNormalOperation)(printOperation));
                            PageModePrintNormal(printNormalOperation.Data);
                            ResetTextAttributes();
                            break;
                        case "PrintBitmapOperation":
                            PrintBitmapOperation printBitmapOperation = ((PrintBitmapOperation)(printOperation));
                            LogBitmapPrintInfo(printBitmapOperation);
                            result = PrintBitmap(printerStation, printBitmapOperation.FileName, printBitmapOperation.Alignment, "LINE");
                            break;
                    }
                }

                if (formattedPrinterData.Length > 0)
                {
                    EndLineModePrint();
                    formattedPrinterData = new StringBuilder();
                    tempBitMapNo = 1000;
                    flagNonCont = true;
                    currentJustify = 1;
                }
                ResetTextAttributes();
                txtRotation = "N";
                Log("Rotate Print Mode End...");
                // result is replaced after the loop when the status check is configured, so a
                // bitmap result survives only without that check. A null result falls back to a
                // success result below.
                if (additionalStatusCheck)
                {
                    result = PrinterStatusCheck(printerStation);
                }
                if (result == null)
                {
                    result = new PrintResults();
                    result.ErrorCode = ErrorCode.Success;
                    result.ErrorCodeExtended = 0;
                    result.ErrorString = "Printer OK";
                }
                result.PrinterStation = printerStation;
                return result;
            }
            catch (System.Exception ex)
            {
                // On failure, pending output is cleared and the rotation and positions are reset
                // before rethrowing, so the next call does not start in the rotated state.
                ClearOutput();
                txtRotation = "N";
                currentY = 0;
                curpos = 0;
                throw ex;
            }
        }

        protected override void SetBitmapImpl(int bitmapNumber, PrinterStation station, string fileName, int width, int alignment)
        {
            try
            {
                string strbmp = string.Empty;
                if (bitmapNumber > 1)
                {
                    bitmapNumber = bitmapNumber + ((bitmapNumber - 1) * 3);
                }
                Log("Set Bitmap:r\n==========\r\nFile Name:" + fileName + "\r\nAlignment:" + alignment + "\r\nWidth:" + width + "\r\nBitmap Number:" + bitmapNumber);
                // Only .BMP files, in any letter case, are converted. All four CreateGRFInline
                // calls get the same mapped number, while SendImageToPrinter gets the offset slot
                // for each rotation.
                if (Path.GetExtension(fileName).ToUpper() == ".BMP")
                {
                    strbmp = CreateGRFInline(fileName, bitmapNumber.ToString(), "N");
                    SendImageToPrinter(strbmp, bitmapNumber, alignment);
                    strbmp = CreateGRFInline(fileName, bitmapNumber.ToString(), "B");
                    SendImageToPrinter(strbmp, bitmapNumber + 1, alignment);
                    strbmp = CreateGRFInline(fileName, bitmapNumber.ToString(), "R");
                    SendImageToPrinter(strbmp, bitmapNumber + 2, alignment);
                    strbmp = CreateGRFInline(fileName, bitmapNumber.ToString(), "I");
                    SendImageToPrinter(strbmp, bitmapNumber + 3, alignment);
                }
                else
                {
                    // Any other file is read as text, and it is deleted after reading when
                    // prnMgrObj is set.
                    FileStream fs = new FileStream(fileName, FileMode.OpenOrCreate, FileAccess.Read);
                    StreamReader streamReader = new StreamReader(fs);
                    strbmp = streamReader.ReadToEnd();
                    streamReader.Close();
                    fs.Close();
                    if (prnMgrObj)
                    {
                        File.Delete(fileName);
                    }
                }
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            try
            {
                // The communication object is closed first, then the mutex and the status timer.
                // base.Dispose runs in the finally block, so base cleanup happens even if one of
                // these steps throws.
                CloseCommObject();
                if (objMutex != null)
                    objMutex.Close();

                // The timer is disposed only while its callback field is still set, and the
                // callback is cleared first, so a second Dispose call skips the timer.
                if (objStatusTimerCallback != null)
                {
                    objStatusTimerCallback = null;
                    objStatusTimer.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        ~PrivaVo()
        {
            Dispose(false);
        }

        public override string CheckHealthText
        {
            get
            {
                // VerifyState is called with false for both arguments before the stored
                // MyHealthText is returned.
                VerifyState(false, false);
                return MyHealthText;
            }
        }

        public override DirectIOData DirectIO(int command, int data, object obj)
        {
            try
            {
                // Claim is checked before enable, so a device that is both unclaimed and disabled
                // reports NotClaimed.
                if (!Claimed)
                {
                    throw new PosControlException("Printer not claimed", ErrorCode.NotClaimed);
                }
                if (!DeviceEnabled)
                {
                    throw new PosControlException("Printer not enabled", ErrorCode.Disabled);
                }
                // printDirectIO is true while PrintData sends the caller's data.
                printDirectIO = true;
                DirectIOData retVal = new DirectIOData(data, obj);
                string printData = obj.ToString();

                // A leading ^XA, in any letter case, is stripped: on the first call only for
                // non-continuous media, on every later call always. Example:
                // "^xa^FO10,10^FDHi^FS^XZ" becomes "^FO10,10^FDHi^FS^XZ". initialize is never
                // reset in this method.
                if (!initialize)
                {
                    if (printData.ToUpper().IndexOf("^XA") == 0 && isContinuous == false)
                    {
                        printData = printData.Substring(3, printData.Length - 3);
                    }
                    initialize = true;
                }
                else
                {
                    if (printData.ToUpper().IndexOf("^XA") == 0)
                    {
                        printData = printData.Substring(3, printData.Length - 3);
                    }
                }

                PrintData(printData);
                // Listeners receive event number 1 with the caller's data value and an empty
                // string.
                if (DirectIOEvent != null)
                    DirectIOEvent(this, new DirectIOEventArgs(1, data, string.Empty));
                printDirectIO = false;

                return retVal;
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }
    }
}
