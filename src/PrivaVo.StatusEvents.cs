/*
 * Polls a point-of-service printer for its status and turns each reply into power-state changes,
 * returned results, log entries or thrown PosControlExceptions, and also checks escape sequences
 * found in print data. Every status query holds objMutex for its whole run and numbers itself with
 * statusQueryCount, so the start and end log lines of one query pair up and two queries never
 * interleave. The Properties flags PowerState, RecEmpty and CoverOpen keep the last seen state, so
 * a poll can tell a change from a repeat. Polling speed is changed by disposing objStatusTimer and
 * building a new one: dueTimeInterval while the printer is offline or faulted, periodInterval in
 * normal use. Escape checking runs UPOSParserValidate first, which passes what it parsed to
 * CheckEscapeCommand.
 */
using System;
using System.IO;
using Microsoft.PointOfService.BaseServiceObjects;
using Microsoft.PointOfService;
using System.Xml.Serialization;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows;
using System.Drawing.Imaging;
using System.Threading;
using System.Reflection.Emit;

namespace PosPrinterSO
{
    public partial class PrivaVo : PosPrinterBase
    {
        /// <summary>
        ///The Kiosk Side checking
        /// </summary>
        /// <returns></returns>
        private string KioskCheckHealthStatusCheck()
        {
            // Only kiosk mode runs this check, and ToUpper makes the mode comparison
            // case-insensitive. In any other mode the empty string is returned, which callers also
            // get when no health problem is found.
            if (operationMode.ToUpper() != "KIOSK")
            {
                return string.Empty;
            }

            // The wait is released in the finally block, so the mutex is freed even when a query
            // throws. The counter is raised while the mutex is held, so the start and end log
            // lines carry the same number.
            objMutex.WaitOne();
            statusQueryCount++;
            LogStatus("Printer Check Health Query:" + statusQueryCount.ToString() + " started at " + DateTime.Now.Minute.ToString() + ":" + DateTime.Now.Second.ToString() + ":" + DateTime.Now.Millisecond.ToString());
            try
            {
                string printerStatus = string.Empty;
                // An empty reply is taken to mean the printer cannot be reached.
                printerStatus = QueryPrinterStatus();
                if (printerStatus.Length == 0)
                {
                    // Only a drop from Online is acted on, so repeated empty replies while already
                    // offline raise the offline event once. Unlike KioskStatusCheck, an Unknown
                    // state is not treated as online here.
                    if (Properties.PowerState == GetOnline())
                    {
                        objStatusTimer.Dispose();
                        // Disposing the old timer before making a new one keeps only one timer
                        // running. Passing dueTimeInterval as both first delay and period makes
                        // the printer poll at that rate while it is offline.
                        objStatusTimer = new Timer(objStatusTimerCallback, null, dueTimeInterval, dueTimeInterval);
                        Properties.PowerState = GetOffOffline();
                        ThrowPrinterPowerStatus(false);
                    }
                }
                else
                {
                    if (Properties.PowerState == GetOffline() || Properties.PowerState == GetOffOffline())
                    {
                        objStatusTimer.Dispose();
                        // On the way back online, the first tick still comes after
                        // dueTimeInterval, and later ticks come every periodInterval.
                        objStatusTimer = new Timer(objStatusTimerCallback, null, dueTimeInterval, periodInterval);
                        // initialize stays true only while the stored settings are resent, so
                        // PrintData can tell a settings reapply from normal print data. It is
                        // cleared before the online event is raised. PowerState is set to Online
                        // only after the settings have been resent, so a failure in PrintData
                        // leaves the state offline and the next poll tries again.
                        initialize = true;
                        if (isContinuous)
                        {
                            PrintData(LoadKioskPrinterSettings_Continuous(), true);
                        }
                        else
                        {
                            PrintData(LoadKioskPrinterSettings_NonContinuous(), true);
                        }
                        initialize = false;
                        Properties.PowerState = GetOnline();
                        ThrowPrinterPowerStatus(true);
                    }
                }

                if (printerStatus.Length > 0)
                {
                    // A reply without CRLF is not a multi-line status report, so no health problem
                    // is reported.
                    if (printerStatus.IndexOf("\r\n") < 0)
                    {
                        return string.Empty;
                    }

                    // Split takes a single char here, so the two-character CRLF is first replaced
                    // by one \x01 separator; for example "A\r\nB\r\nC" becomes ["A","B","C"].
                    printerStatus = printerStatus.Replace("\r\n", "\x01");
                    string[] resultArray = printerStatus.Split('\x01');

                    // A reply with fewer than four lines is treated as incomplete and reports no
                    // problem.
                    if (resultArray.Length < 4)
                    {
                        return string.Empty;
                    }

                    //retrieve error and warning section
                    string errorString = "";
                    string warningString = "";
                    int maxCounter = resultArray.Length;
                    // Every line is scanned, and a later match overwrites an earlier one, so the
                    // last line holding ERROR is the one used.
                    for (int index = 0; index < maxCounter; index++)
                    {
                        if (resultArray[index].Contains("ERROR"))
                        {
                            errorString = resultArray[index];

                        }

                        if (resultArray[index].Contains("WARNING"))
                        {
                            warningString = resultArray[index];
                        }
                    }

                    //handling errors
                    string[] returnErrorVal = GetErrorStatus(errorString).Split(';');
                    // Only a GetErrorStatus result that holds at least one ';' counts as an error;
                    // its first field is logged and returned. For example "X;Y" returns "X", while
                    // "X" alone returns the empty string.
                    if (returnErrorVal.Length > 1)
                    {
                        LogInfo("Check Health Exception:", returnErrorVal[0]);
                        return returnErrorVal[0];
                    }
                }

                return string.Empty;
            }
            catch (Exception err)
            {
                throw err;
            }
            finally
            {
                // The end line is written in finally, so every started query logs an end even when
                // it throws.
                LogStatus("Check Health Query:" + statusQueryCount.ToString() + " ended at " + DateTime.Now.Minute.ToString() + ":" + DateTime.Now.Second.ToString() + ":" + DateTime.Now.Millisecond.ToString());
                objMutex.ReleaseMutex();
            }

        }
        /// <summary>
        /// The Kiosk side triggers this method indirectly to check printer status(NonContinuous Mode).
        /// </summary>
        /// <returns>PrinterStatus or null</returns>
        private PrintResults KioskStatusCheck()
        {
            // Stays null when a full reply is parsed and has no error, so callers get null for a
            // healthy printer, but an empty PrintResults outside kiosk mode.
            PrintResults printResults = null;
            if (operationMode.ToUpper() != "KIOSK")
            {
                return new PrintResults();
            }

            objMutex.WaitOne();
            statusQueryCount++;
            LogStatus("Printer Error/Warning Status Query:" + statusQueryCount.ToString() + " started at " + DateTime.Now.Minute.ToString() + ":" + DateTime.Now.Second.ToString() + ":" + DateTime.Now.Millisecond.ToString());
            try
            {
                string printerStatus = string.Empty;
                printerStatus = QueryPrinterStatus();

                if (printerStatus.Length == 0)
                {
                    // Unlike the health check, an Unknown state is also treated as online here, so
                    // a printer whose state is still Unknown gets an offline event on its first
                    // empty reply.
                    if (Properties.PowerState == GetOnline() || Properties.PowerState == PowerState.Unknown)
                    {
                        objStatusTimer.Dispose();
                        objStatusTimer = new Timer(objStatusTimerCallback, null, dueTimeInterval, dueTimeInterval);
                        Properties.PowerState = GetOffOffline();
                        ThrowPrinterPowerStatus(false);
                    }
                }
                else
                {
                    if (Properties.PowerState == GetOffline() || Properties.PowerState == GetOffOffline())
                    {
                        objStatusTimer.Dispose();
                        objStatusTimer = new Timer(objStatusTimerCallback, null, dueTimeInterval, periodInterval);
                        initialize = true;
                        if (isContinuous)
                        {
                            PrintData(LoadKioskPrinterSettings_Continuous(), true);
                        }
                        else
                        {
                            PrintData(LoadKioskPrinterSettings_NonContinuous(), true);
                        }
                        initialize = false;
                        Properties.PowerState = GetOnline();
                        ThrowPrinterPowerStatus(true);
                    }
                }

                // The Offline result is returned only after the power transition above, so any
                // offline event has already been raised.
                if (printerStatus.Length <= 0)
                {
                    printResults = new PrintResults();
                    printResults.ErrorCode = ErrorCode.Offline;
                    printResults.ErrorString = "Printer Offline";
                    return printResults;
                }

                // Malformed replies give a Failure result that is returned, not thrown.
                if (printerStatus.IndexOf("\r\n") < 0)
                {
                    printResults = new PrintResults();
                    printResults.ErrorCode = ErrorCode.Failure;
                    printResults.ErrorString = "Failed to receive data from printer";
                    return printResults;
                }

                printerStatus = printerStatus.Replace("\r\n", "\x01");
                string[] resultArray = printerStatus.Split('\x01');

                if (resultArray.Length < 4)
                {
                    printResults = new PrintResults();
                    printResults.ErrorCode = ErrorCode.Failure;
                    printResults.ErrorString = "Failed to receive data from printer";
                    return printResults;
                }

                //getting the main error and warning section
                string errorString = "";
                string warningString = "";
                int maxCounter = resultArray.Length;
                for (int index = 0; index < maxCounter; index++)
                {
                    if (resultArray[index].Contains("ERROR"))
                    {
                        errorString = resultArray[index];
                    }

                    if (resultArray[index].Contains("WARNING"))
                    {
                        warningString = resultArray[index];
                    }

                    if (index == 5)
                    {
                        break;
                    }
                }
                //retrieving the main error section to verify the error
                string[] errVal = GetErrorStatus(errorString).Split(';');
                // Errors are reported only by throwing: "Media Out" becomes Extended 203, "Print
                // Head Open" Extended 201, and any other error text a Failure with that text as
                // its message. The caller sees the exception and no PrintResults.
                if (errVal.Length > 1)
                {
                    LogInfo("Exception:", errVal[0]);
                    if (errVal[0].Equals("Media Out"))
                    {
                        printResults = new PrintResults();
                        printResults.ErrorCode = ErrorCode.Extended;
                        printResults.ErrorCodeExtended = 203;
                        printResults.ErrorString = "Media Out";
                        throw new PosControlException(errVal[0], ErrorCode.Extended, 203);                       
                    }
                    else if (errVal[0].Equals("Print Head Open"))
                    {
                        printResults = new PrintResults();
                        printResults.ErrorCode = ErrorCode.Extended;
                        printResults.ErrorCodeExtended = 201;
                        printResults.ErrorString = "Print Head Open";
                        throw new PosControlException(errVal[0], ErrorCode.Extended, 201);                        
                    }
                    else {
                        printResults = new PrintResults();
                        printResults.ErrorCode = ErrorCode.Failure;
                        printResults.ErrorString = "Failed to receive data from printer";
                        printResults.ErrorString = "The Printer is Paused";
                        throw new PosControlException(errVal[0], ErrorCode.Failure);
                    }                    
                }
                //retireving the main warning section to verify the warning
                string[] warnVal = GetWarningStatus(warningString).Split(';');
                // Warnings are only logged and do not change the result.
                if (warnVal.Length > 1)
                {
                    LogInfo("Warning:", warnVal[0]);
                }
                return printResults;
            }
            catch (Exception err)
            {
                throw err;
            }
            finally
            {
                LogStatus("Printer Error Status Query:" + statusQueryCount.ToString() + " ended at " + DateTime.Now.Minute.ToString() + ":" + DateTime.Now.Second.ToString() + ":" + DateTime.Now.Millisecond.ToString());
                objMutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// This method raises the StatusUpdate Event along with polling thread timer. This is decicated to handle online/offline event on port level actually when target printer is either disconnected/connected and the operator is only interested in a general report.
        /// </summary>
        private void TriggerStatusUpdateEvent()
        {
            // Runs in any operation mode, and holds the same mutex as the kiosk queries.
            objMutex.WaitOne();
            statusQueryCount++;
            LogStatus("Printer Status Query:" + statusQueryCount.ToString() + " started at " + DateTime.Now.Minute.ToString() + ":" + DateTime.Now.Second.ToString() + ":" + DateTime.Now.Millisecond.ToString());
            try
            {
                string printerStatus = string.Empty;
                printerStatus = QueryPrinterStatus();

                if (printerStatus.Length == 0)
                {
                    if (Properties.PowerState == GetOnline())
                    {
                        objStatusTimer.Dispose();
                        objStatusTimer = new Timer(objStatusTimerCallback, null, dueTimeInterval, dueTimeInterval);
                        Properties.PowerState = GetOffOffline();
                        LogStatus("Offline:" + statusQueryCount.ToString() + " Error Code Microsoft.PointOfService.PowerState.Offline");
                        ThrowPrinterPowerStatus(false);
                    }
                    else if (IsNCR == true)
                    {
                        // An empty reply while the printer is already not Online makes NCR-flagged
                        // printers retry the connection on every poll.
                        EstablishConnection();
                        LogStatus("Connection Re-established:" + statusQueryCount.ToString() + " at " + DateTime.Now.Minute.ToString() + ":" + DateTime.Now.Second.ToString() + ":" + DateTime.Now.Millisecond.ToString());
                    }
                }
                else
                {
                    if (Properties.PowerState == GetOffline() || Properties.PowerState == GetOffOffline())
                    {
                        objStatusTimer.Dispose();
                        objStatusTimer = new Timer(objStatusTimerCallback, null, dueTimeInterval, periodInterval);
                        initialize = true;
                        if (isContinuous)
                        {
                            // Resends the non-kiosk settings. The kiosk methods load their own
                            // kiosk settings instead.
                            PrintData(LoadPrinterSettings_Continuous(), true);
                        }
                        else
                        {
                            PrintData(LoadPrinterSettings_NonContinuous(), true);
                        }
                        initialize = false;
                        // Here, as in the kiosk methods, PowerState is set to Online only after the
                        // settings have been resent. A failure in PrintData therefore leaves the
                        // state offline, and the next poll tries again.
                        Properties.PowerState = GetOnline();
                        LogStatus("Online:" + statusQueryCount.ToString() + " Error Code Microsoft.PointOfService.PowerState.Online");
                        ThrowPrinterPowerStatus(true);
                    }
                }

                // A reply too short to hold the head flag (position 43) is incomplete and is not
                // read.
                if (printerStatus.Length > 43)
                {
                    //checking media                   
                    if (printerStatus.Substring(5, 1) == "1")
                    {
                        // The character at index 5 is the media flag. Only the first "1" after
                        // media was present switches to fast polling and sets RecEmpty, so later
                        // polls with the flag still set do nothing. The code 0x0018 is only
                        // logged.
                        if (!Properties.RecEmpty)
                        {
                            objStatusTimer.Dispose();
                            objStatusTimer = new Timer(objStatusTimerCallback, null, dueTimeInterval, dueTimeInterval);
                            Properties.RecEmpty = true;
                            LogStatus("Media Empty:" + statusQueryCount.ToString() + " Error Code " + 0x0018.ToString());
                        }
                    }
                    else if (printerStatus.Substring(5, 1) == "0")
                    {
                        // Media coming back is reported by throwing a PosControlException, after
                        // normal polling is restored and RecEmpty is cleared. The throw passes
                        // through the catch, and finally releases the mutex. The cover and pause
                        // checks are skipped for that poll. Characters other than "0" or "1"
                        // change nothing.
                        if (Properties.RecEmpty)
                        {
                            objStatusTimer.Dispose();
                            objStatusTimer = new Timer(objStatusTimerCallback, null, periodInterval, periodInterval);
                            Properties.RecEmpty = false;
                            LogStatus("Media Ready:" + statusQueryCount.ToString() + " Error Code " + 0x001A.ToString());
                            throw new PosControlException("Media Ready", ErrorCode.Extended, 0x001A);
                        }
                    }

                    //checking cover (head) close/open
                    if (printerStatus.Substring(43, 1) == "1")
                    {
                        // The character at index 43 is the cover flag, and it follows the same
                        // once-per-change rule as the media flag.
                        if (!Properties.CoverOpen)
                        {
                            objStatusTimer.Dispose();
                            objStatusTimer = new Timer(objStatusTimerCallback, null, dueTimeInterval, dueTimeInterval);
                            Properties.CoverOpen = true;
                            LogStatus("Cover Open:" + statusQueryCount.ToString() + " Error Code " + 0x003E.ToString());
                        }
                    }
                    else if (printerStatus.Substring(43, 1) == "0")
                    {
                        if (Properties.CoverOpen)
                        {
                            // The closing is reported by throwing, as media recovery is, once the
                            // timer is back to periodInterval and CoverOpen is cleared.
                            objStatusTimer.Dispose();
                            objStatusTimer = new Timer(objStatusTimerCallback, null, periodInterval, periodInterval);
                            Properties.CoverOpen = false;
                            LogStatus("Cover Closed:" + statusQueryCount.ToString() + " Error Code " + 0x003F.ToString());
                            throw new PosControlException("Print Head Closed", ErrorCode.Extended, 0x003F);
                        }
                    }
                    //Paused
                    if (printerStatus.Substring(7, 1) == "1")
                    {
                        // A pause flag at index 7 is only logged; state and timer stay as they
                        // are.
                        LogInfo("Exception:", "Printer Paused:" + ErrorCode.Failure.ToString() + " Paused");

                    }
                }
            }
            catch (Exception err)
            {
                throw err;
            }
            finally
            {               
                LogStatus("Printer Status Query:" + statusQueryCount.ToString() + " ended at " + DateTime.Now.Minute.ToString() + ":" + DateTime.Now.Second.ToString() + ":" + DateTime.Now.Millisecond.ToString());
                objMutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// These helpers return fixed PowerState values that the status methods compare with
        /// Properties.PowerState and assign to it.
        /// </summary>
        private static PowerState GetOffline()
        {
            return PowerState.Offline;
        }

        private static PowerState GetOffOffline()
        {
            return PowerState.OffOffline;
        }

        private static PowerState GetOnline()
        {
            return PowerState.Online;
        }

        private static PowerState GetPowerUnknown()
        {
            return PowerState.Unknown;
        }

        /// <summary>
        /// Maps a condition to an extended code: for Receipt, media-out gives 0x0018, media-ready
        /// 0x001A, cover-open 0x003E and cover-closed 0x003F; any other station gives 0x0015,
        /// 0x0017, 0x003C and 0x003D. For example, station Receipt with media true and error false
        /// returns 0x001A.
        /// </summary>
        private int GetExtendedErrorCode(PrinterStation station, bool media, bool error)
        {
            int extendedErrorCode = 0;

            if (error == false)
            {
                if (media == true)
                {
                    // The Receipt codes are the same ones the parameterless
                    // TriggerStatusUpdateEvent logs for the same conditions.
                    if (station == PrinterStation.Receipt)
                    {
                        extendedErrorCode = 0x001A;
                    }
                    else
                    {
                        extendedErrorCode = 0x0017;
                    }

                }
                else
                {
                    if (station == PrinterStation.Receipt)
                    {
                        extendedErrorCode = 0x003F;
                    }
                    else
                    {
                        extendedErrorCode = 0x003D;
                    }
                }
            }
            else
            {
                if (media == true)
                {
                    if (station == PrinterStation.Receipt)
                    {
                        extendedErrorCode = 0x0018;
                    }
                    else
                    {
                        extendedErrorCode = 0x0015;
                    }
                }
                else
                {
                    if (station == PrinterStation.Receipt)
                    {
                        extendedErrorCode = 0x003E;
                    }
                    else
                    {
                        extendedErrorCode = 0x003C;
                    }
                }
            }
            return extendedErrorCode;
        }

        /// <summary>
        /// This method raises the StatusUpdate Event along with polling thread timer. This is decicated to handle online/offline event on port level actually when target printer is either disconnected/connected and the operator is only interested in a general report.
        /// </summary>
        private PrintResults TriggerStatusUpdateEvent(PrinterStation station, bool statusUpdate)
        {
            // These Success defaults are what the caller gets when nothing below changes them: a
            // reply of 43 characters or fewer, or an empty reply while the state was already not
            // Online.
            PrintResults printResult = new PrintResults();
            printResult.ErrorCode = ErrorCode.Success;
            printResult.ErrorCodeExtended = 0;
            printResult.ErrorString = "Printer OK";

            objMutex.WaitOne();
            statusQueryCount++;
            LogStatus("Printer Status Query:" + statusQueryCount.ToString() + " started at " + DateTime.Now.Minute.ToString() + ":" + DateTime.Now.Second.ToString() + ":" + DateTime.Now.Millisecond.ToString());
            try
            {
                string printerStatus = string.Empty;
                printerStatus = QueryPrinterStatus();

                if (printerStatus.Length == 0)
                {
                    if (Properties.PowerState == GetOnline())
                    {
                        objStatusTimer.Dispose();
                        objStatusTimer = new Timer(objStatusTimerCallback, null, dueTimeInterval, dueTimeInterval);
                        Properties.PowerState = GetOffOffline();

                        // The offline result is set only on the poll where the state drops from
                        // Online.
                        printResult.ErrorCode = ErrorCode.Extended;
                        printResult.ErrorCodeExtended = 0x07D2;
                        printResult.ErrorString = "Printer Offline";
                        LogStatus("Offline:" + statusQueryCount.ToString() + " Error Code " + printResult.ErrorCodeExtended.ToString());
                        ThrowPrinterPowerStatus(false);
                    }
                    else if (IsNCR == true)
                    {
                        EstablishConnection();
                        LogStatus("Connection Re-established:" + statusQueryCount.ToString() + " at " + DateTime.Now.Minute.ToString() + ":" + DateTime.Now.Second.ToString() + ":" + DateTime.Now.Millisecond.ToString());
                    }
                }
                else
                {
                    if (Properties.PowerState == GetOffline() || Properties.PowerState == GetOffOffline())
                    {
                        objStatusTimer.Dispose();
                        objStatusTimer = new Timer(objStatusTimerCallback, null, dueTimeInterval, periodInterval);
                        initialize = true;
                        if (isContinuous)
                        {
                            PrintData(LoadPrinterSettings_Continuous(), true);
                        }
                        else
                        {
                            PrintData(LoadPrinterSettings_NonContinuous(), true);
                        }
                        initialize = false;

                        // After a reconnect the result is Success with ErrorCodeExtended still 0
                        // from the start, unless the flags below replace it.
                        printResult.ErrorCode = ErrorCode.Success;
                        printResult.ErrorString = "Printer OK";

                        Properties.PowerState = GetOnline();
                        LogStatus("Online:" + statusQueryCount.ToString() + " Error Code " + printResult.ErrorCodeExtended.ToString() + " " + printResult.ErrorString);
                        ThrowPrinterPowerStatus(true);
                    }
                }


                // A reply too short to hold the head flag (position 43) is incomplete and is not
                // read.
                if (printerStatus.Length > 43)
                {
                    //checking media                   
                    if (printerStatus.Substring(5, 1) == "1")
                    {
                        // Unlike the parameterless overload, media-out is reported on every poll
                        // while the flag is "1", not just on the change, and the timer is left
                        // alone.
                        Properties.RecEmpty = true;
                        printResult.ErrorCode = ErrorCode.Extended;
                        printResult.ErrorCodeExtended = GetExtendedErrorCode(station, media: true, error: true);
                        printResult.ErrorString = "Media Out";
                        LogStatus("Media Empty:" + statusQueryCount.ToString() + " Error Code " + printResult.ErrorCodeExtended.ToString() + " " + printResult.ErrorString);
                    }
                    else if (printerStatus.Substring(5, 1) == "0")
                    {
                        // Media Ready is reported only on the poll where the flag clears while
                        // RecEmpty is still set.
                        if (Properties.RecEmpty)
                        {
                            Properties.RecEmpty = false;
                            printResult.ErrorCode = ErrorCode.Extended;
                            printResult.ErrorCodeExtended = GetExtendedErrorCode(station, media: true, error: false);
                            printResult.ErrorString = "Media Ready";
                            LogStatus("Media Ready:" + statusQueryCount.ToString() + " Error Code " + printResult.ErrorCodeExtended.ToString() + " " + printResult.ErrorString);
                        }
                    }

                    //checking cover (head) close/open
                    if (printerStatus.Substring(43, 1) == "1")
                    {
                        Properties.CoverOpen = true;
                        printResult.ErrorCode = ErrorCode.Extended;
                        // Passing (false, true) selects the cover-open code, 0x003E for Receipt.
                        // CoverOpen is set as RecEmpty is above, so the closing is reported below.
                        printResult.ErrorCodeExtended = GetExtendedErrorCode(station, media: false, error: true);
                        // Messages are joined with ';' when media-out was already recorded, so
                        // media out plus head open gives "Media Out;Print Head Open".
                        // ErrorCodeExtended then holds only the cover code.
                        if (printResult.ErrorString == "Printer OK")
                        {
                            printResult.ErrorString = "Print Head Open";
                        }
                        else
                        {
                            printResult.ErrorString = printResult.ErrorString + ";" + "Print Head Open";
                        }
                        LogStatus("Cover Open:" + statusQueryCount.ToString() + " Error Code " + printResult.ErrorCodeExtended.ToString() + " " + printResult.ErrorString);
                    }
                    else if (printerStatus.Substring(43, 1) == "0")
                    {
                        if (Properties.CoverOpen)
                        {
                            // The closing replaces the message rather than joining it, so
                            // media-out with a closing cover returns "Print Head Closed" and the
                            // cover-closed code.
                            Properties.CoverOpen = false;
                            printResult.ErrorCode = ErrorCode.Extended;
                            printResult.ErrorCodeExtended = GetExtendedErrorCode(station, media: false, error: false);
                            printResult.ErrorString = "Print Head Closed";
                            LogStatus("Cover Closed:" + statusQueryCount.ToString() + " Error Code " + printResult.ErrorCodeExtended.ToString() + " " + printResult.ErrorString);
                        }
                    }
                    //Paused
                    if (printerStatus.Substring(7, 1) == "1")
                    {
                        LogInfo("Exception:", "Printer Paused:" + ErrorCode.Failure.ToString() + " Paused");
                        // A pause overrides every earlier result with Failure, extended code 0 and
                        // "Printer Paused".
                        printResult.ErrorCode = ErrorCode.Failure;
                        printResult.ErrorCodeExtended = 0;
                        printResult.ErrorString = "Printer Paused";
                    }

                }
            }
            catch (Exception err)
            {
                throw err;
            }
            finally
            {               
                LogStatus("Printer Status Query:" + statusQueryCount.ToString() + " ended at " + DateTime.Now.Minute.ToString() + ":" + DateTime.Now.Second.ToString() + ":" + DateTime.Now.Millisecond.ToString());
                objMutex.ReleaseMutex();
            }
            // The result is returned after finally has released the mutex. Exceptions from the
            // query, the reconnect or PrintData reach the caller instead of a result.
            return printResult;
        }
            
        /// <summary>
        /// Puts printer status polling thread to only a general poolling interval.
        /// </summary>
        private void ChangeThreadIntervalToPolling()
        {
            try
            {
                // Both the first delay and the period are periodInterval, so the first tick comes
                // one full period after the switch.
                objStatusTimer.Dispose();
                objStatusTimer = new Timer(objStatusTimerCallback, null, periodInterval, periodInterval);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Puts printer status polling thread to only the monitoring interval.
        /// </summary>
        private void ChangeThreadIntervalToDue()
        {
            try
            {
                // Both the first delay and the period are dueTimeInterval, the rate used while the
                // printer is offline or faulted.
                objStatusTimer.Dispose();
                objStatusTimer = new Timer(objStatusTimerCallback, null, dueTimeInterval, dueTimeInterval);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Logs printer status related operations like polling status and asynchrnous printing
        /// </summary>
        /// <param name="logData">Log String</param>
        private void LogStatus(string logData)
        {
            // Check if no log flag is enabled
            if (LogSwitch == "OFF")
                return;
            StreamWriter strWr = null;
            try
            {
                // Opened in append mode, so entries pile up in statusLogFileName. Each entry is
                // three lines: timestamp, text and divider.
                strWr = new StreamWriter(statusLogFileName, true);

                //Write timstamp
                string timeStamp = string.Empty;
                DateTime dt = DateTime.Now;
                // The time parts are not zero-padded, so 9:07:02.045 is written as 9:7:2:45.
                timeStamp = "[ZPLSO - " + dt.Day + "/" + dt.Month + "/" + dt.Year + " - " + dt.Hour + ":" + dt.Minute + ":" + dt.Second + ":" + dt.Millisecond + "]";
                strWr.WriteLine(timeStamp);

                //Write log
                strWr.WriteLine(logData);

                //Write divider
                strWr.WriteLine("---------------------------------------------");

                strWr.Close();
            }
            catch (Exception e)
            {
                // Failures are swallowed, so a logging problem never breaks a status query.
                e.ToString();
            }
            finally
            {
                if (strWr != null)
                {
                    // Closing again in finally covers a WriteLine that threw before the Close
                    // above. Closing an already closed writer does nothing.
                    strWr.Close();
                    strWr = null;
                }
            }
        }

        /// <summary>
        /// Throws exception accordingly.
        /// </summary>
        /// <param name="status">status integer</param>
        /// <returns>PosControlException</returns>
        private void RaiseErrorMsg(int status)
        {
            try
            {
                // Maps status codes -1 to -5 to thrown PosControlExceptions, each logged first;
                // for example -3 throws Illegal "Invalid pararmeter". Any other value returns
                // without throwing.
                switch (status.ToString())
                {
                    case "-1":
                        PosControlException pce = new PosControlException("Failed to open printer", ErrorCode.Offline);
                        LogInfo("Exception:", "Failed to open printer:" + ErrorCode.Offline.ToString() + " Exception");
                        throw pce;
                    case "-2":
                        PosControlException pce1 = new PosControlException("Printer already opened", ErrorCode.Illegal);
                        LogInfo("Exception:", "Printer already opened:" + ErrorCode.Illegal.ToString() + " Exception");
                        throw pce1;
                    case "-3":
                        PosControlException pce3 = new PosControlException("Invalid pararmeter", ErrorCode.Illegal);
                        LogInfo("Exception:", "Invalid pararmeter:" + ErrorCode.Illegal.ToString() + " Exception");
                        throw pce3;
                    case "-4":
                        PosControlException pce4 = new PosControlException("Failed to send data to printer", ErrorCode.Offline);
                        LogInfo("Exception:", "Failed to send data to printer:" + ErrorCode.Illegal.ToString() + " Exception");
                        throw pce4;
                    case "-5":
                        PosControlException pce5 = new PosControlException("Failed to receive data from printer", ErrorCode.Offline);
                        LogInfo("Exception:", "Failed to receive data from printer:" + ErrorCode.Illegal.ToString() + " Exception");
                        throw pce5;
                }
            }
            catch (Exception err)
            {
                throw err;
            }
        }

        /// <summary>
        /// Parses the body of an escape sequence: letters and symbols up to and including the first
        /// uppercase letter make escSeq, and digits met on the way make the number N. For example
        /// "2uFxyz" stops at 'F' (index 2) with escSeq "uF" and N 2.
        /// </summary>
        private void UPOSParserValidate(string data)
        {
            try
            {
                string escSeq = string.Empty;
                string character = string.Empty;
                string digits = string.Empty;
                int index = 0;
                bool isInvalid = true;
                int lowCaseCount = 0;

                // If the first character is already uppercase, the loop is skipped and escSeq is
                // that one letter. Empty data makes Char.IsUpper throw
                // ArgumentOutOfRangeException.
                while (!Char.IsUpper(data, index))
                {
                    character = data.Substring(index, 1);
                    if (Char.IsLower(character, 0))
                    {
                        isInvalid = false;
                        lowCaseCount++;
                        // A third lowercase letter before the terminating uppercase rejects the
                        // sequence.
                        if (lowCaseCount > 2)
                        {
                            isInvalid = true;
                            CheckEscapeCommand(data, index, escSeq, valueN, isInvalid);
                            return;
                        }
                        else
                        {
                            escSeq = escSeq + character;
                        }
                    }
                    else if (Char.IsNumber(character, 0))
                    {
                        // Digits are kept apart from escSeq and joined wherever they appear, so
                        // "1a2B" gives digits "12" and escSeq "aB".
                        digits = digits + character;
                    }
                    else
                    {
                        escSeq = escSeq + character;
                    }
                    index++;
                    // Reaching the end without an uppercase letter rejects the sequence.
                    if (index == data.Length)
                    {
                        isInvalid = true;
                        CheckEscapeCommand(data, index, escSeq, valueN, isInvalid);
                        return;
                    }
                }
                isInvalid = false;
                character = data.Substring(index, 1);
                escSeq = escSeq + character;
                // The valueN and flagChk fields are reset on each successful parse, so values from
                // an earlier sequence do not carry over. flagChk records whether a number was
                // given. Convert.ToInt32 throws OverflowException for digits beyond the int range.
                valueN = 0;
                flagChk = false;
                if (digits.Length > 0)
                {
                    flagChk = true;
                    valueN = Convert.ToInt32(digits);
                }

                // index points at the terminating letter, so CheckEscapeCommand reads any inline
                // data starting just after it.
                CheckEscapeCommand(data, index, escSeq, valueN, isInvalid);

            }
            catch (Exception err)
            {
                throw err;
            }
        }

        /// <summary>
        /// The valueN parameter hides the field of the same name, so this method uses the value
        /// passed in.
        /// </summary>
        private void CheckEscapeCommand(string data, int index, string escSeq, int valueN, bool isInvalid)
        {
            try
            {
                string inlineData = string.Empty;

                // false means the parse reached a terminating uppercase letter; true means it was
                // rejected.
                if (isInvalid == false)
                {
                    // Every accepted sequence goes through CheckValidateDataException before the R
                    // and E checks below.
                    CheckValidateDataException(escSeq, valueN);


                    if (escSeq == "R" || escSeq == "*R")
                    {
                        // At least N characters must follow the terminating letter. For "5RABCDE",
                        // index is 1, so 7 - 2 = 5 is not less than 5, and "ABCDE" goes to
                        // InlineBarcodePrintValidate. The "*R" form counts the same way.
                        if (data.Length - (index + 1) < valueN)
                        {
                            PosControlException pce = new PosControlException("Invalid inline barcode escape sequence", ErrorCode.Failure);
                            LogInfo("Exception:", "Invalid inline barcode escape sequence:" + pce.ErrorCode.ToString() + " Exception");
                            throw pce;
                        }
                        inlineData = data.Substring(index + 1, valueN);
                        InlineBarcodePrintValidate(inlineData, valueN);
                    }

                    if (escSeq == "E")
                    {
                        // For E, only the length of the rest of the data is checked, not its
                        // content. With no number given, N is 0, so any length passes.
                        inlineData = data.Substring(index + 1);
                        if (inlineData.Length < valueN)
                        {
                            PosControlException pce = new PosControlException("Invalid embedded escape sequence", ErrorCode.Failure);
                            LogInfo("Exception:", "Invalid embedded escape sequence:" + pce.ErrorCode.ToString() + " Exception");
                            throw pce;
                        }
                    }
                }
                else
                {
                    // Every rejected parse ends here with a Failure exception, whatever escSeq and
                    // N were when the parse stopped.
                    PosControlException pce = new PosControlException("Invalid Escape Sequence", ErrorCode.Failure);
                    LogInfo("Exception:", "Invalid Escape Sequence:" + pce.ErrorCode.ToString() + " Exception");
                    throw pce;
                }
            }
            catch (Exception err)
            {
                throw err;
            }
        }

    }
}
