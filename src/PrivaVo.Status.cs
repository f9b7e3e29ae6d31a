/*
 * Reads printer status replies and turns them into exceptions, labels, readiness codes and POS
 * property changes. CheckPrinterStatus, CheckHealthStatus and ChkPrinterIsReady judge a reply by
 * fixed character offsets, where "1" marks a condition. GetErrorStatus and GetWarningStatus decode
 * the hex field of ERRORS and WARNINGS blocks into fault names, each ending in ';'.
 * TriggerKR403StatusUpdateEvent and CheckPrinterTimeout share objMutex, the status timer and
 * base.Properties. Both report a power change by setting PowerState and then throwing through
 * ThrowPrinterPowerStatus. ReOpenPrinter rebuilds the interface named by interfaceType, and
 * SendCommand writes through that same interface.
 */
using System;
using System.Drawing.Printing;
using System.IO;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Resources;
using System.Threading;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Linq;

using Microsoft.PointOfService;
using Microsoft.PointOfService.BaseServiceObjects;
using Microsoft.Win32;

namespace PosPrinterSO
{
    public partial class PrivaVo : PosPrinterBase
    {
        #region Status updating functions - Kiosk specific

        /// <summary>
        /// Checks for printer status including power status.
        /// </summary>
        private void CheckPrinterStatus()
        {
            string strStatus = string.Empty;

            try
            {
                //if operation mode is KIOSK then call Kiosk specific status check
                if (operationMode.ToUpper() == "KIOSK")
                {
                    // In kiosk mode none of the positional checks below run. The outcome depends
                    // entirely on KioskStatusCheck, and nothing in this method looks at a reply.
                    KioskStatusCheck();
                }
                else
                {
                    // QueryPrinterStatus returns the raw reply as a string. Each check below reads
                    // one character at a fixed offset and treats the text "1" as the condition
                    // being set; any other character means clear.
                    strStatus = QueryPrinterStatus();

                    // The query has already been sent when this flag is tested. A line-mode
                    // session being disposed therefore still costs one status request, but it
                    // returns quietly without raising any status exception.
                    if (lineModeatDispose)
                    {
                        return;
                    }
                    //Exception handling for report generated on command execution
                    if (strStatus.Length == 0)
                    {
                        // An empty reply is read as no printer on the line and is mapped to
                        // ErrorCode.Offline. It is distinct from an unreadable reply, which is
                        // handled next.
                        PosControlException objException = new PosControlException("Printer not connected", ErrorCode.Offline);
                        LogInfo("Exception:", "Printer not connected:" + ErrorCode.Offline.ToString() + " Exception");
                        throw objException;
                    }

                    // Each char is compared with the integer 0, that is, the NUL character, so a
                    // reply that begins with two NULs counts as unreadable and raises Illegal. A
                    // one-character reply makes the index 1 throw IndexOutOfRangeException, which
                    // leaves through the catch below.
                    if (strStatus[0] == 0 && strStatus[1] == 0)
                    {
                        PosControlException objException = new PosControlException("Unable To Get Printer Status.Try Again", ErrorCode.Illegal);
                        LogInfo("Exception:", "Unable To Get Printer Status.Try Again:" + ErrorCode.Illegal.ToString() + " Exception");
                        throw objException;
                    }
                    // The checks run in this order, and the first flag found throws. A reply with
                    // both offset 5 and offset 7 set reports only Out of Paper. A reply too short
                    // for an offset that is reached makes Substring throw
                    // ArgumentOutOfRangeException instead of a status exception.
                    if (strStatus.Substring(5, 1) == "1")
                    {
                        // Paper out and cover open use ErrorCode.Extended with extended codes 203
                        // and 201, so they can be told apart by that number. Every later condition
                        // shares ErrorCode.Illegal and differs only in its message text.
                        PosControlException objException = new PosControlException("Out of Paper", ErrorCode.Extended, 203);
                        LogInfo("Exception:", "Out of Paper:" + 203.ToString() + " Exception");
                        throw objException;
                    }
                    if (strStatus.Substring(7, 1) == "1")
                    {
                        PosControlException objException = new PosControlException("Printer Cover open", ErrorCode.Extended, 201);
                        LogInfo("Exception:", "Printer Cover open:" + 201.ToString() + " Exception");
                        throw objException;
                    }
                    // Offsets 18, 28, 30, 32, 43 and 45 are each tested only when all earlier
                    // offsets read something other than "1". A reply with every one of them clear
                    // falls out of the method without any exception.
                    if (strStatus.Substring(18, 1) == "1")
                    {
                        PosControlException objException = new PosControlException("Printer Buffer Full", ErrorCode.Illegal);
                        LogInfo("Exception:", "Printer Buffer Full:" + ErrorCode.Illegal.ToString() + " Exception");
                        throw objException;
                    }
                    if (strStatus.Substring(28, 1) == "1")
                    {
                        PosControlException objException = new PosControlException("Corrupt RAM", ErrorCode.Illegal);
                        LogInfo("Exception:", "Corrupt RAM:" + ErrorCode.Illegal.ToString() + " Exception");
                        throw objException;
                    }
                    if (strStatus.Substring(30, 1) == "1")
                    {
                        PosControlException objException = new PosControlException("Head Under Temperature", ErrorCode.Illegal);
                        LogInfo("Exception:", "Head Under Temperature:" + ErrorCode.Illegal.ToString() + " Exception");
                        throw objException;
                    }
                    if (strStatus.Substring(32, 1) == "1")
                    {
                        PosControlException objException = new PosControlException("Head Over Temperature", ErrorCode.Illegal);
                        LogInfo("Exception:", "Head Over Temperature:" + ErrorCode.Illegal.ToString() + " Exception");
                        throw objException;
                    }
                    if (strStatus.Substring(43, 1) == "1")
                    {
                        PosControlException objException = new PosControlException("Head In Up Posistion", ErrorCode.Illegal);
                        LogInfo("Exception:", "Head In Up Posistion:" + ErrorCode.Illegal.ToString() + " Exception");
                        throw objException;
                    }

                    if (strStatus.Substring(45, 1) == "1")
                    {
                        PosControlException objException = new PosControlException("Ribbon Out", ErrorCode.Illegal);
                        LogInfo("Exception:", "Ribbon Out:" + ErrorCode.Illegal.ToString() + " Exception");
                        throw objException;
                    }
                }
            }
            catch (Exception objParseEx)
            {
                throw objParseEx;
            }
        }

        /// <summary>
        /// Any configured orientation value other than OFF, compared ignoring case, throws Illegal.
        /// When the setting is absent, GetConfigurationProperty returns null and the check passes.
        /// </summary>
        private void CheckForRotate180()
        {
            try
            {
                // The property is read twice, once for the null test and once for the comparison,
                // so both reads must agree for the result to make sense.
                if (GetConfigurationProperty("orientation") != null)
                {
                    if (string.Compare(GetConfigurationProperty("orientation"), "OFF", true) != 0)
                    {
                        PosControlException objException = new PosControlException("Rotate 180 supported only in Page mode print", ErrorCode.Illegal);
                        LogInfo("Exception:", "Rotate 180 supported only in Page mode print" + ":" + ErrorCode.Illegal + " Exception");
                        throw objException;
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Throws Illegal only when devicetype is exactly "virtual". The match is case-sensitive,
        /// so "Virtual" passes, and an absent key passes too.
        /// </summary>
        private void CheckForVirtual()
        {
            try
            {
                if (GetConfigurationProperty("devicetype") != null)
                {
                    if (GetConfigurationProperty("devicetype") == "virtual")
                    {
                        PosControlException objException = new PosControlException("Line mode operation not supported in case of Print Manager", ErrorCode.Illegal);
                        LogInfo("Exception:", "Line mode operation not supported in case of Print Manager" + ":" + ErrorCode.Illegal + " Exception");
                        throw objException;
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Check health of printer and returns the status as Power State
        /// </summary>
        /// <returns>PowerState string</returns>
        private string CheckHealthStatus()
        {
            try
            {
                string strStatus = string.Empty;

                // Reads the same kind of reply as CheckPrinterStatus but returns a label instead
                // of throwing. The first matching condition wins, and a reply with no flag set
                // returns an empty string rather than a ready label.
                strStatus = QueryPrinterStatus();

                string HealthState = string.Empty;

                // An empty reply maps to "Offline", the only label here in mixed case; the others
                // are upper case with underscores.
                if (strStatus.Length == 0)
                {
                    HealthState = "Offline";
                    return HealthState;
                }
                // Two leading NUL characters map to TIMED_OUT here, whereas CheckPrinterStatus
                // raises Illegal for the same reply.
                if (strStatus[0] == 0 && strStatus[1] == 0)
                {
                    HealthState = "TIMED_OUT";
                    return HealthState;
                }
                // Offsets 18 and 28 are not examined in this method. A reply whose only set flags
                // are at those offsets therefore returns an empty string here, while
                // ChkPrinterIsReady returns 1 for it.
                if (strStatus.Substring(5, 1) == "1")
                {
                    HealthState = "PAPER_OUT";
                    return HealthState;
                }
                if (strStatus.Substring(7, 1) == "1")
                {
                    // Offset 7 is labelled PAUSE_ACTIVE here, while CheckPrinterStatus raises the
                    // same offset as a cover-open exception.
                    HealthState = "PAUSE_ACTIVE";
                    return HealthState;
                }
                if (strStatus.Substring(30, 1) == "1")
                {
                    HealthState = "UNDER_TEMPRATURE";
                    return HealthState;
                }
                if (strStatus.Substring(32, 1) == "1")
                {
                    HealthState = "OVER_TEMPRATURE";
                    return HealthState;
                }
                if (strStatus.Substring(43, 1) == "1")
                {
                    HealthState = "HEAD_UP";
                    return HealthState;
                }
                if (strStatus.Substring(45, 1) == "1")
                {
                    HealthState = "RIBBON_OUT";
                    return HealthState;
                }

                // Offset 53 is read only by this method, and only after every earlier offset is
                // clear. At that point the reply must be at least 54 characters long, or Substring
                // throws.
                if (strStatus.Substring(53, 1) == "1")
                {
                    HealthState = "LABEL_WAITING";
                    return HealthState;
                }

                // HealthState is still the empty string here, which is the all-clear result.
                return HealthState;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Checks for printer status for HealthCheck property
        /// </summary>
        /// <returns>0 if the printer is ready, 1 on a printer error, 2 if the printer is offline</returns> 
        private int ChkPrinterIsReady()
        {
            try
            {
                string strStatus = string.Empty;

                // Checks offsets 5, 7, 18, 28, 30, 32, 43 and 45, the same set as
                // CheckPrinterStatus, but returns a code instead of throwing. The two methods
                // agree only while both offset lists match.
                strStatus = QueryPrinterStatus();

                // No reply at all is offline (2), not an error (1).
                if (strStatus.Length == 0)
                {
                    return 2;
                }
                // Two leading NUL characters count as a printer error (1), not as offline.
                if (strStatus[0] == 0 && strStatus[1] == 0)
                {
                    return 1;
                }
                if (strStatus.Substring(5, 1) == "1")
                {
                    return 1;
                }
                if (strStatus.Substring(7, 1) == "1")
                {
                    return 1;
                }
                if (strStatus.Substring(18, 1) == "1")
                {
                    return 1;
                }
                if (strStatus.Substring(28, 1) == "1")
                {
                    return 1;
                }
                if (strStatus.Substring(30, 1) == "1")
                {
                    return 1;
                }
                if (strStatus.Substring(32, 1) == "1")
                {
                    return 1;
                }
                if (strStatus.Substring(43, 1) == "1")
                {
                    return 1;
                }
                if (strStatus.Substring(45, 1) == "1")
                {
                    return 1;
                }

                // Reached only when every checked offset holds something other than "1". A reply
                // shorter than 46 characters throws before this point whenever no earlier flag
                // returned first.
                return 0;
            }
            catch (Exception objParseEx)
            {
                throw objParseEx;
            }
        }

        /// <summary>
        /// Reopens printer.
        /// </summary>
        /// <returns>The result of opening the printer on the configured interface.</returns>
        private int ReOpenPrinter()
        {
            // Stays 0 when interfaceType matches none of the five names. CheckPrinterTimeout
            // treats only a negative result as failure, so that case counts as a successful
            // reopen.
            int status = 0;
            // The log stamp records only minute, second and millisecond. That is enough to time
            // the reopen against its end line, but not to place it within an hour.
            LogStatus("Printer re-opened at " + DateTime.Now.Minute + ":" + DateTime.Now.Second + ":" + DateTime.Now.Millisecond);

            try
            {
                // These are separate ifs, not else-ifs. interfaceType is compared exactly with
                // upper-case names, so at most one branch runs, and a lower-case value matches
                // none.
                if (interfaceType == "USB")
                {
                    // Each reopen replaces the interface field with a new instance. USB opens
                    // DevicePath, while the other interfaces open the configured PortName.
                    objUSBInterface = new USBPortComm();
                    status = objUSBInterface.OpenPrinter(DevicePath, false);
                }
                if (interfaceType == "ETHERNET")
                {
                    // The port number defaults to 0 when PortNumber is absent. A non-numeric value
                    // makes Convert.ToInt32 throw FormatException, which propagates to the caller.
                    int portNumber = 0;
                    if (GetConfigurationProperty("PortNumber") != null)
                    {
                        portNumber = Convert.ToInt32(GetConfigurationProperty("PortNumber"));
                    }
                    objEthernetInterface = new EthernetComm(portNumber);
                    status = objEthernetInterface.OpenPrinter(GetConfigurationProperty("PortName"), false);
                }
                if (interfaceType == "SERIAL")
                {
                    objSerialInterface = new SerialPortComm();
                    status = objSerialInterface.OpenPrinter(GetConfigurationProperty("PortName"), false);
                }
                if (interfaceType == "BLUETOOTH")
                {
                    objBTInterface = new BlueToothComm();
                    status = objBTInterface.OpenPrinter(GetConfigurationProperty("PortName"), false);
                }
                if (interfaceType == "PARALLEL")
                {
                    // Convert.ToInt32 returns 0 for a null string, so a missing OutBufferSize
                    // yields a buffer size of 0 rather than an exception.
                    int outBufferSize = Convert.ToInt32(GetConfigurationProperty("OutBufferSize"));
                    objParallelInterface = new ParallelPortComm();
                    // Parallel is the only interface opened with true instead of false.
                    // InitSettings runs after OpenPrinter, so the buffer size is applied to the
                    // port that was just opened.
                    status = objParallelInterface.OpenPrinter(GetConfigurationProperty("PortName"), true);
                    objParallelInterface.InitSettings(outBufferSize);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                // The end line is written even when opening throws, so each start line in the log
                // has a matching end line.
                LogStatus("Printer re-opened ended at " + DateTime.Now.Minute + ":" + DateTime.Now.Second + ":" + DateTime.Now.Millisecond);
            }

            // Passes on the integer from the interface's OpenPrinter unchanged; its meaning beyond
            // the sign test in CheckPrinterTimeout is left to the interface class.
            return status;

        }

        /// <summary>
        /// Rebuilds the connection only when the status query returns nothing. If the rebuild gives
        /// a negative result, PowerState drops to OffOffline and the offline signal is thrown. A
        /// non-empty reply, or a reopen that returns zero or more, leaves PowerState untouched.
        /// </summary>
        private void CheckPrinterTimeout()
        {

            // TriggerKR403StatusUpdateEvent takes the same objMutex, so a timeout check and a
            // status poll never query the printer at the same time. The finally block releases the
            // mutex on every exit, including the deliberate throw below.
            objMutex.WaitOne();
            LogStatus("Printer Timeout Query started at " + DateTime.Now.Minute + ":" + DateTime.Now.Second + ":" + DateTime.Now.Millisecond);
            string strStatus = string.Empty;

            try
            {
                strStatus = QueryPrinterStatus();
                if (strStatus.Length == 0)
                {
                    //Re-Open Printer COmmunication
                    if (ReOpenPrinter() < 0)
                    {
                        LogInfo("Exception:", "Printer not connected:" + ErrorCode.Illegal.ToString() + " Offline");

                        // PowerState must be set before the call below, because
                        // ThrowPrinterPowerStatus always throws and never returns.
                        base.Properties.PowerState = GetOffOffline();
                        ThrowPrinterPowerStatus(false);
                    }
                }
            }

            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                LogStatus("Printer Timeout Query Ended at " + DateTime.Now.Minute + ":" + DateTime.Now.Second + ":" + DateTime.Now.Millisecond);
                objMutex.ReleaseMutex();
            }

        }
        #endregion

        #region Status updating functions - DeviceEnabled specific

        /// <summary>
        /// Decodes one ERRORS: line into fault names, each ending in ';'. After the prefix is
        /// removed, the line is split on single spaces. The first token must be "1", and the third
        /// token is a hex field read at indices 7, 6, 5, 4 and 3, in that order. The method returns
        /// as soon as one digit adds text, so only the first non-zero group is reported. A line
        /// without the prefix, or whose first token is not "1", yields an empty string.
        /// </summary>
        private string GetErrorStatus(string errorStatus)
        {
            try
            {
                string status = string.Empty;
                // Trimming first keeps leading spaces from defeating the StartsWith check.
                errorStatus = errorStatus.Trim();
                if (errorStatus.StartsWith("ERRORS:"))
                {
                    // Replace removes every occurrence of the prefix, not only the leading one.
                    errorStatus = errorStatus.Replace("ERRORS:", string.Empty);
                    errorStatus = errorStatus.Trim();
                    // Splitting on a single space means two adjacent spaces produce an empty token
                    // and move the hex field out of tokens[2]. When the first token is "1", fewer
                    // than three tokens makes the next line throw IndexOutOfRangeException.
                    string[] tokens = errorStatus.Split(new Char[] { ' ' });
                    if (tokens[0] == "1") //If the first digit is 0, error code is not valid.
                    {
                        // The hex field must have at least eight characters, or indexing at 7
                        // throws. Cases below match only upper-case A to F, so a lower-case digit
                        // falls to default in the first switch and adds nothing in the later ones.
                        char[] hexDigits = tokens[2].ToCharArray();

                        //If ELS is 1 or 9 or 0xB then " Error 5 Paper Out/ Presenter paper jam."
                        //If ELS is 2 or A or 0xE then " Error 6 Ribbon Out/ Retract Not Ready"
                        //If ELS is 3,7,or D then " Error 7 Paper Out and head open."
                        //If ELS is 4 or 0xC then " Error 4 print head open."
                        //If ELS is 5 then " Error 4 Print Head open/ Error 5 Paper Out/ Presenter paper jam."
                        //If ELS is 6 or E then " Error 4 Print Head open / Error 6 Ribbon Out / retract not ready"
                        //If ELS is 8 then " Error 8 Cutter Fault."
                        //If ELS is 9 or B then " Error 5 Paper Out/ Presenter paper jam. / Error 8 Cutter Fault."
                        //If ELS is A or E then " Error 6 Ribbon Out / retract not ready / Error 8 Cutter Fault."
                        //If ELS is B or F then " Error 5 Paper Out/ Presenter paper jam. / Error 6 Ribbon Out / retract not ready / Error 8 Cutter Fault."
                        string strELS = hexDigits[7].ToString(); //ELS first hex digit
                        // Example: a field of "00000005" has '5' at index 7, so the method returns
                        // "Print Head Open;Media Out;" and never reads the later digits. In some
                        // cases whose digit lacks a bit, a CoverOpen or RecEmpty flag latched by
                        // an earlier poll switches the timer to polling. Inside this switch, only
                        // default clears those flags.
                        switch (strELS)
                        {
                            // Here the head-open bit is clear, so a CoverOpen still latched from
                            // an earlier poll switches the status timer to polling. CoverOpen
                            // itself stays true in this case.
                            case "1":
                                {
                                    status += "Media Out;";
                                    if (base.Properties.CoverOpen)
                                    {
                                        ChangeThreadIntervalToPolling();
                                    }

                                    break;
                                }
                            // Neither the media bit nor the head bit is set, so either latched
                            // flag asks for polling. Both may call ChangeThreadIntervalToPolling
                            // in the same pass.
                            case "2":
                                {
                                    status += "Ribbon Out;";
                                    if (base.Properties.CoverOpen)
                                    {
                                        ChangeThreadIntervalToPolling();
                                    }
                                    if (base.Properties.RecEmpty)
                                    {
                                        ChangeThreadIntervalToPolling();
                                    }
                                    break;
                                }
                            case "3":
                                {
                                    status += "Media Out;";
                                    if (base.Properties.CoverOpen)
                                    {
                                        ChangeThreadIntervalToPolling();
                                    }
                                    status += "Ribbon Out;";
                                    break;
                                }
                            case "4":
                                {
                                    status += "Print Head Open;";
                                    if (base.Properties.RecEmpty)
                                    {
                                        ChangeThreadIntervalToPolling();
                                    }
                                    break;
                                }
                            case "5":
                                {
                                    status += "Print Head Open;";
                                    status += "Media Out;";
                                    break;
                                }
                            case "6":
                                {
                                    status += "Print Head Open;";
                                    status += "Ribbon Out;";
                                    break;
                                }
                            case "7":
                                {
                                    status += "Print Head Open;";
                                    status += "Media Out;";
                                    status += "Ribbon Out;";
                                    break;
                                }
                            case "8":
                                {
                                    status += "Cutter Fault;";
                                    if (base.Properties.CoverOpen)
                                    {
                                        ChangeThreadIntervalToPolling();
                                    }
                                    if (base.Properties.RecEmpty)
                                    {
                                        ChangeThreadIntervalToPolling();
                                    }
                                    break;
                                }
                            case "9":
                                {
                                    status += "Media Out;";
                                    if (base.Properties.CoverOpen)
                                    {
                                        ChangeThreadIntervalToPolling();
                                    }
                                    status += "Cutter Fault;";
                                    break;
                                }
                            case "A":
                                {
                                    status += "Ribbon Out;";
                                    if (base.Properties.CoverOpen)
                                    {
                                        ChangeThreadIntervalToPolling();
                                    }
                                    if (base.Properties.RecEmpty)
                                    {
                                        ChangeThreadIntervalToPolling();
                                    }
                                    status += "Cutter Fault;";
                                    break;
                                }
                            // Each digit names the faults of its bits: 1 Media Out, 2 Ribbon Out,
                            // 4 Print Head Open, 8 Cutter Fault. Callers act only on the names this
                            // switch returns.
                            case "B":
                                {
                                    status += "Media Out;";
                                    if (base.Properties.CoverOpen)
                                    {
                                        ChangeThreadIntervalToPolling();
                                    }
                                    status += "Ribbon Out;";
                                    status += "Cutter Fault;";
                                    break;
                                }
                            case "C":
                                {
                                    status += "Print Head Open;";
                                    if (base.Properties.RecEmpty)
                                    {
                                        ChangeThreadIntervalToPolling();
                                    }
                                    status += "Cutter Fault;";
                                    break;
                                }
                            case "D":
                                {
                                    status += "Print Head Open;";
                                    status += "Media Out;";
                                    status += "Cutter Fault;";
                                    break;
                                }
                            case "E":
                                {
                                    status += "Print Head Open;";
                                    if (base.Properties.RecEmpty)
                                    {
                                        ChangeThreadIntervalToPolling();
                                    }
                                    status += "Ribbon Out;";
                                    status += "Cutter Fault;";
                                    break;
                                }
                            case "F":
                                {
                                    status += "Print Head Open;";
                                    status += "Media Out;";
                                    status += "Ribbon Out;";
                                    status += "Cutter Fault;";
                                    break;
                                }
                            // Reached for '0' and for any character that is not an upper-case hex
                            // digit. Both latched flags are cleared and polling resumes. Nothing
                            // is appended, so decoding moves on to the next group.
                            default:
                                {
                                    if (base.Properties.CoverOpen)
                                    {
                                        base.Properties.CoverOpen = false;
                                        ChangeThreadIntervalToPolling();
                                    }
                                    if (base.Properties.RecEmpty)
                                    {
                                        base.Properties.RecEmpty = false;
                                        ChangeThreadIntervalToPolling();
                                    }
                                    break;
                                }
                        }


                        // Any ELS fault hides every head, memory, operation and label fault in the
                        // same reply.
                        if (status.Length > 0)
                        {
                            return status;
                        }

                        //If HEAD2 == 1 or 9 or 0xB then " Error 3 Print Head Over Temperature."
                        //If HEAD2 == 2 or A or 0xE then " Error 2 Motor Head Over Temperature."
                        //If HEAD2 is 3 or 0xB or 0xF then " Error 3 Print Head Over Temperature. / Error 2 Motor Head Over Temperature."
                        //If HEAD2 is 4 or 0xC then " Error 1 Bad Print Head Element."
                        //If HEAD2 is 5 then " Error 3 Print Head Over Temperature./ Error 1 Bad Print Head Element."
                        //If HEAD2 is 6 or 0xE then " Error 2 Motor Head Over Temperature. / Error 1 Bad Print Head Element. "
                        //If HEAD2 is 7 or 0xF then " Error 3 Print Head Over Temperature. / Error 2 Motor Head Over Temperature. / Error 1 Bad Print Head Element."
                        //If HEAD2 is 8 then " Error 0 Print Head Selection Error."
                        //If HEAD2 is 9 or B then " Error 3 Print Head Over Temperature. / Error 0 Print Head Selection Error. "
                        //If HEAD2 is A or E then " Error 2 Motor Head Over Temperature. / Error 0 Print Head Selection Error."
                        //If HEAD2 is B or F then " Error 3 Print Head Over Temperature. / Error 2 Motor Head Over Temperature. / Error 0 Print Head Selection Error."
                        //If HEAD2 is C then " Error 1 Bad Print Head Element. / 0 Print Head Selection Error."
                        //If HEAD2 is D then " Error 3 Print Head Over Temperature. / Error 1 Bad Print Head Element./ Error 0 Print Head Selection Error."
                        //If HEAD2 is E then "Error 2 Motor Head Over Temperature. / Error 1 Bad Print Head Element./ Error 0 Print Head Selection Error."
                        //If HEAD2 is F then "Error 3 Print Head Over Temperature. / Error 2 Motor Head Over Temperature. / Error 1 Bad Print Head Element. / Error 0 Print Head Selection Error."


                        string strHEAD2 = hexDigits[6].ToString(); //HEAD2 last hex of the second HEAD byte
                        // Index 6 is decoded as four independent bits: 1 Print Head Over
                        // Temperature, 2 Motor Head Over Temperature, 4 Bad Print Head Element and
                        // 8 Print Head Selection Error. '0' and unmatched characters add nothing.
                        // Example: 'B' is 8+2+1 and appends three names.
                        switch (strHEAD2)
                        {
                            case "1":
                                {
                                    status += "Print Head Over Temperature;";
                                    break;
                                }

                            case "2":
                                {
                                    status += "Motor Head Over Temperature;";
                                    break;
                                }

                            case "3":
                                {
                                    status += "Print Head Over Temperature;";
                                    status += "Motor Head Over Temperature;";
                                    break;
                                }

                            case "4":
                                {
                                    status += "Bad Print Head Element;";
                                    break;
                                }

                            case "5":
                                {
                                    status += "Print Head Over Temperature;";
                                    status += "Bad Print Head Element;";
                                    break;
                                }

                            case "6":
                                {
                                    status += "Motor Head Over Temperature;";
                                    status += "Bad Print Head Element;";
                                    break;
                                }

                            case "7":
                                {
                                    status += "Print Head Over Temperature;";
                                    status += "Motor Head Over Temperature;";
                                    status += "Bad Print Head Element;";
                                    break;
                                }

                            case "8":
                                {
                                    status += "Print Head Selection Error;";
                                    break;
                                }

                            case "9":
                                {
                                    status += "Print Head Over Temperature;";
                                    status += "Print Head Selection Error;";
                                    break;
                                }

                            case "A":
                                {
                                    status += "Motor Head Over Temperature;";
                                    status += "Print Head Selection Error;";
                                    break;
                                }

                            case "B":
                                {
                                    status += "Print Head Over Temperature;";
                                    status += "Motor Head Over Temperature;";
                                    status += "Print Head Selection Error;";
                                    break;
                                }

                            case "C":
                                {
                                    status += "Bad Print Head Element;";
                                    status += "Print Head Selection Error;";
                                    break;
                                }

                            case "D":
                                {
                                    status += "Print Head Over Temperature;";
                                    status += "Bad Print Head Element;";
                                    status += "Print Head Selection Error;";
                                    break;
                                }

                            case "E":
                                {
                                    status += "Motor Head Over Temperature;";
                                    status += "Bad Print Head Element;";
                                    status += "Print Head Selection Error;";
                                    break;
                                }

                            case "F":
                                {
                                    status += "Print Head Over Temperature;";
                                    status += "Motor Head Over Temperature;";
                                    status += "Bad Print Head Element;";
                                    status += "Print Head Selection Error;";
                                    break;
                                }
                        }

                        // The same early return applies: a head fault hides the memory, operation
                        // and label groups.
                        if (status.Length > 0)
                        {
                            return status;
                        }

                        //If MEM is 1 or 5 or 9 or D then " Error 9 Invalid Firmware Config."
                        //If MEM is 2 or 6 or A or E then " Error 10 Printhead Thermistor Open."
                        //If MEM is 3 or 7 or B or F then "Error 9 Invalid Firmware Config. / Error 10 Printhead Thermistor Open."

                        string strMEM = hexDigits[5].ToString(); //MEM last hex digit
                        // Only bit 1 (Invalid Firmware Config) and bit 2 (Printhead Thermistor
                        // Open) of index 5 are decoded. The 4 and 8 bits are ignored, so 0, 4, 8
                        // and C have no case. Example: 'D' is 8+4+1 and yields only Invalid
                        // Firmware Config.
                        switch (strMEM)
                        {
                            case "1":
                                {
                                    status += "Invalid Firmware Config;";
                                    break;
                                }

                            case "2":
                                {
                                    status += "Printhead Thermistor Open;";
                                    break;
                                }

                            case "3":
                                {
                                    status += "Invalid Firmware Config;";
                                    status += "Printhead Thermistor Open;";
                                    break;
                                }

                            case "5":
                                {
                                    status += "Invalid Firmware Config;";
                                    break;
                                }

                            case "6":
                                {
                                    status += "Printhead Thermistor Open;";
                                    break;
                                }

                            case "7":
                                {
                                    status += "Invalid Firmware Config;";
                                    status += "Printhead Thermistor Open;";
                                    break;
                                }

                            case "9":
                                {
                                    status += "Invalid Firmware Config;";
                                    break;
                                }

                            case "A":
                                {
                                    status += "Printhead Thermistor Open;";
                                    break;
                                }

                            case "B":
                                {
                                    status += "Invalid Firmware Config;";
                                    status += "Printhead Thermistor Open;";
                                    break;
                                }

                            case "D":
                                {
                                    status += "Invalid Firmware Config;";
                                    break;
                                }

                            case "E":
                                {
                                    status += "Printhead Thermistor Open;";
                                    break;
                                }

                            case "F":
                                {
                                    status += "Invalid Firmware Config;";
                                    status += "Printhead Thermistor Open;";
                                    break;
                                }
                        }

                        // A memory fault hides the operation and label groups.
                        if (status.Length > 0)
                        {
                            return status;
                        }

                        //If OP is 1 or 9 then "Error 11 Paper Jam during Retract."/not a overflow
                        //If OP is 2 or A then "Error 12 Presenter Not Running."/not a overflow
                        //If OP is 3 or B then "Error 11 Paper Jam during Retract. / Error 12 Presenter Not Running."/not a overflow
                        //If OP is 4 or C then "Error 13 Paper Feed Error."/not a overflow
                        //If OP is 5 then "Error 11 Paper Jam during Retract. / Error 13 Paper Feed Error."/not a overflow
                        //If OP is 6 or E then "Error 12 Presenter Not Running. / Error 13 Paper Feed Error."/not a overflow
                        //If OP is 7 or F then "Error 11 Paper Jam during Retract. / Error 12 Presenter Not Running. / Error 13 Paper Feed Error."/not a overflow
                        //If OP is 8 then "Error 14 Clear Paper Path Failed."/not a overflow
                        //If OP is 9 then "Error 11 Paper Jam during Retract. / Error 14 Clear Paper Path Failed."/not a overflow
                        //If OP is A then "Error 12 Presenter Not Running. / Error 14 Clear Paper Path Failed."/not a overflow
                        //If OP is B then "Error 11 Paper Jam during Retract. / Error 12 Presenter Not Running. / Error 14 Clear Paper Path Failed."/not a overflow
                        //If OP is c then "Error 13 Paper Feed Error. / Error 14 Clear Paper Path Failed."/not a overflow
                        //If OP is D then "Error 11 Paper Jam during Retract. / Error 13 Paper Feed Error. / Error 14 Clear Paper Path Failed."/not a overflow
                        //If OP is E then "Error 12 Presenter Not Running. / Error 13 Paper Feed Error. / Error 14 Clear Paper Path Failed."/not a overflow
                        //If OP is F then "Error 11 Paper Jam during Retract. / 12 Presenter Not Running. / Error 13 Paper Feed Error. / Error 14 Clear Paper Path Failed."/not a overflow


                        string strOP = hexDigits[4].ToString(); //OP fourth hex digit
                        // Index 4 uses all four bits: 1 Paper Jam during Retract, 2 Presenter Not
                        // Running, 4 Paper Feed Error and 8 Clear Paper Path Failed. Example: 'C'
                        // is 8+4 and appends Paper Feed Error and then Clear Paper Path Failed.
                        switch (strOP)
                        {
                            case "1":
                                {
                                    status += "Paper Jam during Retract;";
                                    break;
                                }

                            case "2":
                                {
                                    status += "Presenter Not Running;";
                                    break;
                                }

                            case "3":
                                {
                                    status += "Paper Jam during Retract;";
                                    status += "Presenter Not Running;";
                                    break;
                                }

                            case "4":
                                {
                                    status += "Paper Feed Error;";
                                    break;
                                }

                            case "5":
                                {
                                    status += "Paper Jam during Retract;";
                                    status += "Paper Feed Error;";
                                    break;
                                }

                            case "6":
                                {
                                    status += "Presenter Not Running;";
                                    status += "Paper Feed Error;";
                                    break;
                                }

                            case "7":
                                {
                                    status += "Paper Jam during Retract;";
                                    status += "Presenter Not Running;";
                                    status += "Paper Feed Error;";
                                    break;
                                }

                            case "8":
                                {
                                    status += "Clear Paper Path Failed;";
                                    break;
                                }

                            case "9":
                                {
                                    status += "Paper Jam during Retract;";
                                    status += "Clear Paper Path Failed;";
                                    break;
                                }

                            case "A":
                                {
                                    status += "Presenter Not Running;";
                                    status += "Clear Paper Path Failed;";
                                    break;
                                }

                            case "B":
                                {
                                    status += "Paper Jam during Retract;";
                                    status += "Presenter Not Running;";
                                    status += "Clear Paper Path Failed;";
                                    break;
                                }

                            case "C":
                                {
                                    status += "Paper Feed Error;";
                                    status += "Clear Paper Path Failed;";
                                    break;
                                }

                            case "D":
                                {
                                    status += "Paper Jam during Retract;";
                                    status += "Paper Feed Error;";
                                    status += "Clear Paper Path Failed;";
                                    break;
                                }

                            case "E":
                                {
                                    status += "Presenter Not Running;";
                                    status += "Paper Feed Error;";
                                    status += "Clear Paper Path Failed;";
                                    break;
                                }

                            case "F":
                                {
                                    status += "Paper Jam during Retract;";
                                    status += "Presenter Not Running;";
                                    status += "Paper Feed Error;";
                                    status += "Clear Paper Path Failed;";
                                    break;
                                }
                        }

                        // An operation fault hides the label group.
                        if (status.Length > 0)
                        {
                            return status;
                        }

                        //If LABEL is 1 or 5 or 9 or D then "Error 15 Printer Paused." / not a overflow
                        //If LABEL is 2 or 6 or A or E then "Error 16 Retract Function Timed out." 	/
                        //If LABEL is 3 or 7 or B or F then "Error 15 Printer Paused. / Error 16 Retract Function Timed out."	/
                        //If LABEL is 4 or 5 or C or D then "Error 17 Black Mark Calibrate Error."/not a overflow
                        //If LABEL is 6 or 7 or E or F then "Error 16 Retract Function Timed out. / Error 17 Black Mark Calibrate Error."/ not a overflow
                        //If LABEL is 8 or 9 or A or B then "Error 18 Black Mark not Found."/not a overflow
                        //If LABEL is C or D or E or F then "Error 17 Black Mark Calibrate Error. / Error 18 Black Mark not Found."	/not a overflow

                        string strLABEL = hexDigits[3].ToString(); //LABEL third hex digit
                        // Index 3 is the last group read. Its bits are 1 Printer Paused, 2 Retract
                        // Function Timed out, 4 Black Mark Calibrate Error and 8 Black Mark not
                        // Found. No early return follows, so whatever this switch leaves, possibly
                        // nothing, is the result.
                        switch (strLABEL)
                        {
                            case "1":
                                {
                                    status += "Printer Paused;";
                                    break;
                                }

                            case "2":
                                {
                                    status += "Retract Function Timed out;";
                                    break;
                                }

                            case "3":
                                {
                                    status += "Printer Paused;";
                                    status += "Retract Function Timed out;";
                                    break;
                                }

                            case "4":
                                {
                                    status += "Black Mark Calibrate Error;";
                                    break;
                                }

                            case "5":
                                {
                                    status += "Printer Paused;";
                                    status += "Black Mark Calibrate Error;";
                                    break;
                                }

                            case "6":
                                {
                                    status += "Retract Function Timed out;";
                                    status += "Black Mark Calibrate Error;";
                                    break;
                                }

                            case "7":
                                {
                                    status += "Printer Paused;";
                                    status += "Retract Function Timed out;";
                                    status += "Black Mark Calibrate Error;";
                                    break;
                                }

                            case "8":
                                {
                                    status += "Black Mark not Found;";
                                    break;
                                }

                            case "9":
                                {
                                    status += "Printer Paused;";
                                    status += "Black Mark not Found;";
                                    break;
                                }

                            case "A":
                                {
                                    status += "Retract Function Timed out;";
                                    status += "Black Mark not Found;";
                                    break;
                                }

                            case "B":
                                {
                                    status += "Printer Paused;";
                                    status += "Retract Function Timed out;";
                                    status += "Black Mark not Found;";
                                    break;
                                }

                            case "C":
                                {
                                    status += "Black Mark Calibrate Error;";
                                    status += "Black Mark not Found;";
                                    break;
                                }

                            case "D":
                                {
                                    status += "Printer Paused;";
                                    status += "Black Mark Calibrate Error;";
                                    status += "Black Mark not Found;";
                                    break;
                                }

                            case "E":
                                {
                                    status += "Retract Function Timed out;";
                                    status += "Black Mark Calibrate Error;";
                                    status += "Black Mark not Found;";
                                    break;
                                }

                            case "F":
                                {
                                    status += "Printer Paused;";
                                    status += "Retract Function Timed out;";
                                    status += "Black Mark Calibrate Error;";
                                    status += "Black Mark not Found;";
                                    break;
                                }
                        }

                    }
                }

                // The result is empty when the prefix was missing, the first token was not "1", or
                // every decoded digit was clear. TriggerKR403StatusUpdateEvent reads an empty
                // string as no faults.
                return status;
            }
            catch (Exception objParseEx)
            {
                throw objParseEx;
            }
        }

        #endregion
        #region Printer Power On/Off and Status Changed event triggers

        /// <summary>
        /// Power changes are signalled only by throwing, never by returning. Online raises
        /// PosControlException with extended code 2001, and offline raises extended code 2002. Any
        /// statement after a call to this method in the same block never runs, and the caller's
        /// finally blocks run as the exception passes.
        /// </summary>
        private void ThrowPrinterPowerStatus(bool Online)
        {
            if (Online)
            {
                // Besides the message text, the extended code (2001 here, 2002 below) is the only
                // field that tells the two signals apart; both use ErrorCode.Extended.
                PosControlException objException = new PosControlException("Printer OK", ErrorCode.Extended, 2001);
                throw objException;
            }
            else
            {
                PosControlException objException = new PosControlException("Printer Offline", ErrorCode.Extended, 2002);
                throw objException;
            }

        }

        #endregion

        /// <summary>
        /// Decodes a WARNINGS: line using the same prefix, token and first-token rules as
        /// GetErrorStatus. It reads index 7 and then index 5 of the third token, and returns after
        /// the first of those digits that yields text.
        /// </summary>
        private string GetWarningStatus(string warningStatus)
        {
            try
            {
                string status = string.Empty;
                warningStatus = warningStatus.Trim();
                if (warningStatus.StartsWith("WARNINGS:"))
                {
                    warningStatus = warningStatus.Replace("WARNINGS:", string.Empty);
                    warningStatus = warningStatus.Trim();
                    string[] tokens = warningStatus.Split(new Char[] { ' ' });

                    if (tokens[0] == "1") //If the first digit is 0, error code is not valid.
                    {
                        char[] hexDigits = tokens[2].ToCharArray();

                        //if ELS is 8 or A or D or F then " Warning 3 Paper Near End Sensor.

                        string strELS = hexDigits[7].ToString(); //ELS first hex digit
                        // Only 8, A, D and F at index 7 mean Paper Near End Sensor. Any other
                        // value, including '0' and lower-case letters, clears a latched
                        // RecNearEnd, returns the timer to polling and moves on to the sensor
                        // digit.
                        switch (strELS)
                        {
                            case "8":
                            case "A":
                            case "D":
                            case "F":
                                {
                                    status += "Paper Near End Sensor;";
                                    break;
                                }
                            default:
                                {
                                    if (base.Properties.RecNearEnd)
                                    {
                                        base.Properties.RecNearEnd = false;
                                        ChangeThreadIntervalToPolling();
                                    }
                                    break;
                                }
                        }


                        // A near-end warning hides the sensor warnings in the same reply.
                        if (status.Length > 0)
                        {
                            return status;
                        }


                        //if ELS is 1 or 3 or 5 or 7 or 9 or B or D or F then " Warning 6 Sensor 5 (Presenter)
                        //if ELS is 2 or 6 or A or E then " Warning 7 Sensor 6 (Retract Ready)


                        string strSensor = hexDigits[5].ToString(); //sensor flags, sixth hex digit
                        // Index 5 is read as two bits: 1 Sensor 5(Presenter) and 2 Sensor
                        // 6(Retract Ready). The 4 and 8 bits are ignored. Example: '7' is 4+2+1
                        // and yields both sensor names; '4' yields nothing.
                        switch (strSensor)
                        {
                            case "1":
                                {
                                    status += "Sensor 5(Presenter);";
                                    break;
                                }
                            case "2":
                                {
                                    status += "Sensor 6(Retract Ready);";
                                    break;
                                }
                            case "3":
                                {
                                    status += "Sensor 5(Presenter);";
                                    status += "Sensor 6(Retract Ready);";
                                    break;
                                }
                            case "5":
                                {
                                    status += "Sensor 5(Presenter);";
                                    break;
                                }
                            case "6":
                                {
                                    status += "Sensor 6(Retract Ready);";
                                    break;
                                }
                            case "7":
                                {
                                    status += "Sensor 5(Presenter);";
                                    status += "Sensor 6(Retract Ready);";
                                    break;
                                }
                            case "9":
                                {
                                    status += "Sensor 5(Presenter);";
                                    break;
                                }
                            case "A":
                                {
                                    status += "Sensor 6(Retract Ready);";
                                    break;
                                }
                            case "B":
                                {
                                    status += "Sensor 5(Presenter);";
                                    status += "Sensor 6(Retract Ready);";
                                    break;
                                }
                            case "D":
                                {
                                    status += "Sensor 5(Presenter);";
                                    break;
                                }
                            case "E":
                                {
                                    status += "Sensor 6(Retract Ready);";
                                    break;
                                }
                            case "F":
                                {
                                    status += "Sensor 5(Presenter);";
                                    status += "Sensor 6(Retract Ready);";
                                    break;
                                }
                        }

                    }
                }

                return status;
            }
            catch (Exception objParseEx)
            {
                throw objParseEx;
            }

        }
        /// <summary>
        /// Runs one status poll while holding objMutex. It queries the printer and handles online
        /// and offline transitions. Otherwise it splits the reply into blocks, picks the ERRORS and
        /// WARNINGS lines and maps their decoded names onto base.Properties. After losing the
        /// printer, the timer is rebuilt with dueTimeInterval as both delay and period. After
        /// regaining it, the period returns to periodInterval.
        /// </summary>
        private void TriggerKR403StatusUpdateEvent()
        {
            objMutex.WaitOne();
            // The counter only labels the start and end log lines so that each pair can be
            // matched. It is incremented while the mutex is held.
            statusQueryCount++;
            LogStatus("Printer Status Query:" + statusQueryCount + " started at " + DateTime.Now.Minute + ":" + DateTime.Now.Second + ":" + DateTime.Now.Millisecond);

            try
            {
                string strStatus = string.Empty;

                strStatus = QueryPrinterStatus();

                // An empty reply matters only when the printer was online. If it is already
                // offline, an empty reply changes nothing and nothing is decoded.
                if (strStatus.Length == 0)
                {

                    //during printing printer cable gets disconnected
                    if (base.Properties.PowerState == GetOnline())
                    {
                        // The old timer is disposed and replaced with one that fires every
                        // dueTimeInterval. PowerState then becomes OffOffline, and the offline
                        // signal is thrown, which ends this call.
                        objStatusTimer.Dispose();
                        objStatusTimer = new System.Threading.Timer(objStatusTimerCallback, null, dueTimeInterval, dueTimeInterval);
                        base.Properties.PowerState = GetOffOffline();
                        ThrowPrinterPowerStatus(false);
                    }
                }
                else
                {
                    // Any non-empty reply after OffLine or OffOffline counts as reconnection, even
                    // one that would decode as faulty.
                    if (base.Properties.PowerState == GetOffline() || base.Properties.PowerState == GetOffOffline())
                    {
                        objStatusTimer.Dispose();
                        // The timer gets back its periodInterval period before PowerState is set
                        // online.
                        objStatusTimer = new System.Threading.Timer(objStatusTimerCallback, null, dueTimeInterval, periodInterval);
                        base.Properties.PowerState = GetOnline();
                        initialize = true;

                        // In kiosk mode the printer settings are sent again after reconnection,
                        // continuous or non-continuous according to isContinuous, before the
                        // online signal is thrown.
                        if (operationMode.ToUpper() == "KIOSK")
                        {
                            if (isContinuous)
                            {

                                PrintData((LoadKioskPrinterSettings_Continuous()),true);
                            }
                            else
                            {
                                PrintData((LoadKioskPrinterSettings_NonContinuous()),true);
                            }
                        }

                        // This throw ends the call, so a reply that brings the printer back online
                        // is never decoded for faults; that waits for the next poll.
                        ThrowPrinterPowerStatus(true);
                    }
                }

                // Reached only with a non-empty reply when PowerState was neither of the two
                // offline states.
                if (strStatus.Length > 0)
                {
                    if (strStatus.IndexOf("\r\n") >= 0)  //since EthernetComm uses \r\n to define end of one message block.
                    {
                        // Replacing CRLF with the \x0001 character and splitting on it splits on
                        // the two-character sequence while leaving any lone \r or \n inside a
                        // block. A reply without CRLF is not decoded at all.
                        strStatus = strStatus.Replace("\r\n", "\x0001");
                        string[] messageBlocks = strStatus.Split(new Char[] { '\x0001' });
                        // With fewer than four blocks, every property is left unchanged.
                        if (messageBlocks.Length >= 4)
                        {
                            string errorStatus = "";
                            string warningStatus = "";
                            // Only blocks 0 to 5 are scanned. When several contain ERROR or
                            // WARNING, the last one wins, and a single block holding both words
                            // fills both strings.
                            for (int i = 0; i < messageBlocks.Length; i++)
                            {
                                if (messageBlocks[i].Contains("ERROR"))
                                {
                                    errorStatus = messageBlocks[i];
                                }
                                if (messageBlocks[i].Contains("WARNING"))
                                {
                                    warningStatus = messageBlocks[i];
                                }

                                if (i >= 5)
                                    break;
                            }
                            // A non-empty decode ends with ';', so Split returns the names plus a
                            // trailing empty entry, and Length > 1 means at least one fault.
                            // Example: "Media Out;Ribbon Out;" splits into three entries, while ""
                            // splits into one.
                            string[] errorStates = GetErrorStatus(errorStatus).Split(new Char[] { ';' });
                            if (errorStates.Length > 1)
                            {
                                for (int i = 0; i < errorStates.Length; i++)
                                {
                                    // Only Media Out and Print Head Open latch flags. Operational
                                    // faults write ErrorString, so the last one in the list is
                                    // kept. Names without a case, such as Ribbon Out or Bad Print
                                    // Head Element, change nothing here.
                                    switch (errorStates[i])
                                    {
                                        case "Media Out":
                                            {
                                                if (!(base.Properties.RecEmpty))
                                                {
                                                    base.Properties.RecEmpty = true;
                                                    // The flag and the interval change only on a
                                                    // false-to-true transition. A fault that persists
                                                    // across polls does not call
                                                    // ChangeThreadIntervalToDue again.
                                                    ChangeThreadIntervalToDue();
                                                }
                                                break;
                                            }
                                        case "Print Head Open":
                                            {
                                                if (!(base.Properties.CoverOpen))
                                                {
                                                    base.Properties.CoverOpen = true;
                                                    ChangeThreadIntervalToDue();
                                                }
                                                break;
                                            }
                                        case "Clear Paper Path Failed":
                                            {
                                                // ErrorString takes the fault name as it stands.
                                                // This method never clears it, so it keeps the last
                                                // value written until something else changes it.
                                                base.Properties.ErrorString = "Clear Paper Path Failed";
                                                break;
                                            }
                                        case "Cutter Fault":
                                            {
                                                base.Properties.ErrorString = "Cutter Fault";
                                                break;
                                            }
                                        case "Paper Jam during Retract":
                                            {
                                                base.Properties.ErrorString = "Paper Jam during Retract";
                                                break;
                                            }
                                        case "Motor Head Over Temperature":
                                            {
                                                base.Properties.ErrorString = "Motor Head Over Temperature";
                                                break;
                                            }
                                        case "Printer Paused":
                                            {
                                                base.Properties.ErrorString = "Printer Paused";
                                                break;
                                            }
                                        case "Retract Function Timed out":
                                            {
                                                base.Properties.ErrorString = "Retract Function Timed out";
                                                break;
                                            }
                                        case "Paper Feed Error":
                                            {
                                                base.Properties.ErrorString = "Paper Feed Error";
                                                break;
                                            }

                                    }
                                }
                            }
                            else
                            {
                                // With no faults decoded, the latched flags are cleared directly,
                                // without changing the timer interval here.
                                if (base.Properties.CoverOpen) //if cover open only; 
                                {
                                    base.Properties.CoverOpen = false;
                                }
                                if (base.Properties.RecEmpty) //if rec empty
                                {
                                    base.Properties.RecEmpty = false;
                                }
                            }

                            // The same trailing-';' rule applies: Length > 1 means at least one
                            // warning name.
                            string[] warnings = GetWarningStatus(warningStatus).Split(new Char[] { ';' });
                            if (warnings.Length > 1)
                            {
                                for (int i = 0; i < warnings.Length; i++)
                                {
                                    switch (warnings[i])
                                    {
                                        case "Paper Near End Sensor":
                                            {
                                                if (!(base.Properties.RecNearEnd))
                                                {
                                                    base.Properties.RecNearEnd = true;
                                                    ChangeThreadIntervalToDue();
                                                }
                                                break;
                                            }
                                        case "Sensor 5(Presenter)":
                                            {
                                                base.Properties.ErrorString = "Sensor 5(Presenter)";
                                                break;
                                            }

                                    }
                                }
                            }
                            else
                            {
                                // RecNearEnd is cleared only when RecEmpty is false. While the
                                // media-out flag is latched, the near-end flag stays set.
                                if (base.Properties.RecNearEnd && !(base.Properties.RecEmpty))
                                {
                                    base.Properties.RecNearEnd = false;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                // Logged and released on every exit, including the power-status throws above, so
                // this method never leaves objMutex held.
                LogStatus("Printer Status Query:" + statusQueryCount + " ended at " + DateTime.Now.Minute + ":" + DateTime.Now.Second + ":" + DateTime.Now.Millisecond);
                objMutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// The value returned by SendDataToPrinter is not checked. An unknown interfaceType sends
        /// nothing and gives no error. An interface that has not been opened throws
        /// NullReferenceException.
        /// </summary>
        private void SendCommand(string commData)
        {
            // The TX line is logged before the send, so a command that fails to send still appears
            // in the log.
            LogStatus("TX:" + commData);
            try
            {
                // These are independent ifs compared exactly against upper-case names, so at most
                // one interface receives the data.
                if (interfaceType == "USB")
                {
                    objUSBInterface.SendDataToPrinter(commData);
                }
                if (interfaceType == "ETHERNET")
                {
                    objEthernetInterface.SendDataToPrinter(commData);
                }
                if (interfaceType == "SERIAL")
                {
                    objSerialInterface.SendDataToPrinter(commData);
                }
                if (interfaceType == "PARALLEL")
                {
                    objParallelInterface.SendDataToPrinter(commData);
                }
                if (interfaceType == "BLUETOOTH")
                {
                    objBTInterface.SendDataToPrinter(commData);
                }

            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }
}
