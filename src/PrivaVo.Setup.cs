/*
 * Builds the ZPL command strings that set up labels and margins for a POS for .NET printer service
 * object, and turns printer status replies into fault flags or PosControlException errors. The
 * setup and margin methods read configuration properties into shared fields such as labelLength,
 * labelLeftMargin, yPosDefault and top, and return the finished ^XA...^XZ text for the caller to
 * send. The load method reads labelLeftMargin as the margin methods leave it. The health methods
 * call QueryPrinterStatus and map the reply to a seven-element bool array whose indexes keep the
 * same meaning in both modes. Registry access sets up the log paths and the logging switch, and
 * the logging methods write the resulting settings out.
 */
using Microsoft.PointOfService;
using Microsoft.PointOfService.BaseServiceObjects;
using PosPrinterSO.Utility;
using System;
using System.Data;
using System.Text;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Drawing;
using Microsoft.Win32;

namespace PosPrinterSO
{
    /// <summary>
    /// This class implements an POS SO for printer device.
    /// </summary>
    public partial class PrivaVo : PosPrinterBase
    {
        #region Private Methods

        /// <summary>
        /// Builds the full setup format for a kiosk printer with non-continuous media and returns
        /// it unsent. It also marks the object as initialized and resets non-continuous mode before
        /// returning. Each optional configuration property adds its command only when present or
        /// falls back to a default.
        /// </summary>
        private string LoadKioskPrinterSettings_NonContinuous()
        {
            StringBuilder command;
            try
            {
                // Starts the label home from yPosDefault, discarding any top value that a margin
                // method raised earlier.
                top = yPosDefault;
                // Left-pads the present length to three digits: "7" becomes "007" and "45" becomes
                // "045". Three or more characters, or an empty string, pass through unchanged.
                switch (presentLengthAdd.Length)
                {
                    case 1:
                        presentLengthAdd = "00" + presentLengthAdd;
                        break;
                    case 2:
                        presentLengthAdd = "0" + presentLengthAdd;
                        break;
                }

                if (GetConfigurationProperty("labelLength") != null)
                {
                    // The configured length is reduced by the cut margin times 8. For example,
                    // labelLength "1200" with cutMargin "5" gives 1200 - 40 = 1160, which is also
                    // kept in labelLengthChk.
                    labelLength = Convert.ToInt32(GetConfigurationProperty("labelLength").ToString());
                    int cutMarginDot = Convert.ToInt32(cutMargin) * 8;
                    labelLength = labelLength - cutMarginDot;
                    labelLengthChk = labelLength;
                }
                // Uses the reduced length. When "labelLength" is not configured, the page mode
                // area keeps whatever labelLength already held.
                Properties.PageModeArea = new Point(pageWidth, labelLength);

                command = new StringBuilder();

                // ~PL is a tilde command, so it is placed ahead of ^XA, outside the format block.
                command.Append("~PL").Append(presentLengthAdd);

                // ^XA opens the format. Every following caret command up to ^XZ belongs to this
                // one block.
                command.Append("^XA~JSB");
                command.Append("^LT0");
                command.Append("^POI");

                command.Append("^MMK");

                // "DIRECT" in any letter case selects direct thermal (^MTD), and any other value
                // selects thermal transfer (^MTT). If the property is missing, no media type
                // command is sent and the printer keeps its current setting.
                if (GetConfigurationProperty("mediatype") != null)
                {
                    if (GetConfigurationProperty("mediatype").ToUpper() == "DIRECT")
                    {
                        command.Append("^MTD");
                    }
                    else
                    {
                        command.Append("^MTT");
                    }
                }

                // Any value other than ON, or no "mirrorimage" property at all, gives ^PMN.
                string mirrorImage = (GetConfigurationProperty("mirrorimage") ?? "").ToUpper();
                switch (mirrorImage)
                {
                    case "OFF":
                        command.Append("^PMN");
                        break;
                    case "ON":
                        command.Append("^PMY");
                        break;
                    default:
                        command.Append("^PMN");
                        break;
                }

                string printSpeed = GetConfigurationProperty("printspeed");
                // The match is exact and case-sensitive with no trimming. A missing property
                // (null) or any unlisted value such as "7" falls to the default ^PR2,2, and "5" is
                // sent as ^PR5,8.
                switch (printSpeed)
                {
                    case "2":
                        command.Append("^PR2,2");
                        break;
                    case "3":
                        command.Append("^PR3,3");
                        break;
                    case "4":
                        command.Append("^PR4,4");
                        break;
                    case "5":
                        command.Append("^PR5,8");
                        break;
                    case "6":
                        command.Append("^PR6,6");
                        break;
                    case "8":
                        command.Append("^PR8,8");
                        break;
                    default:
                        command.Append("^PR2,2");
                        break;
                }

                // If "darkness" is missing, StringBuilder.Append(null) adds nothing, so a bare ^MD
                // is sent.
                command.Append("^MD"); command.Append(GetConfigurationProperty("darkness"));
                // Only the exact text "NON CONTINUOUS MARK SENSING", in any letter case, selects
                // ^MNM. Every other value, or no "trackingmode" property, selects ^MNN.
                if ((GetConfigurationProperty("trackingmode") ?? "").ToUpper() == "NON CONTINUOUS MARK SENSING")
                {
                    command.Append("^MNM");
                }
                else
                {
                    command.Append("^MNN");
                }
                // Print width and label length come from the shared fields, so the printer's label
                // size matches PageModeArea set above.
                command.Append("^PW"); command.Append(pageWidth.ToString());

                command.Append("^LL"); command.Append(labelLength.ToString());
                // Label home uses labelLeftMargin and top, which was just reset to yPosDefault.
                // For example, margin 20 and yPosDefault 10 give ^LH20,10.
                command.Append("^LH"); command.Append(labelLeftMargin.ToString()); command.Append(","); command.Append(top.ToString());

                // ^KV takes cutAmount, cutMargin, presentMethod, retractTimeout and
                // presenterLoopLength as positional values, so their order must not change.
                command.Append("^KV"); command.Append(cutAmount); command.Append(","); command.Append(cutMargin); command.Append(",");
                command.Append(presentMethod); command.Append(","); command.Append(retractTimeout); command.Append(","); command.Append(presenterLoopLength);

                command.Append("^XZ");

                // The flags are set before the string is returned, so the object already counts as
                // initialized even though the caller has not sent the commands yet.
                initialize = true;
                ResetNonContinuousMode();

                return command.ToString();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Maps a status keyword to a result. An empty status returns the text of
        /// ErrorCode.Success, and each known fault keyword is logged and then thrown as a
        /// PosControlException.
        /// </summary>
        private string RaiseCheckHealthError(string status)
        {
            try
            {
                // Upper-casing makes the match case-insensitive, but the case labels must still
                // match the incoming keyword exactly as spelled. A null status throws before the
                // switch.
                switch (status.ToUpper())
                {
                    case "":
                        return ErrorCode.Success.ToString();
                    case "TIMED_OUT":
                        LogInfo("Exception:", "Not Responding" + ":" + ErrorCode.Timeout + " Exception");
                        // TIMED_OUT alone maps to ErrorCode.Timeout. Every other listed fault uses
                        // ErrorCode.Offline.
                        throw new PosControlException("Not Responding", ErrorCode.Timeout);
                    case "PAUSE_ACTIVE":
                        LogInfo("Exception:", "The Printer is Paused" + ":" + ErrorCode.Offline + " Exception");
                        throw new PosControlException("The Printer is Paused", ErrorCode.Offline);
                    case "RIBBON_OUT":
                        LogInfo("Exception:", "Ribbon Out" + ":" + ErrorCode.Offline + " Exception");
                        throw new PosControlException("Ribbon Out", ErrorCode.Offline);
                    case "HEAD_UP":
                        LogInfo("Exception:", "Head In Up Posistion" + ":" + ErrorCode.Offline + " Exception");
                        throw new PosControlException("Head In Up Posistion", ErrorCode.Offline);
                    case "UNDER_TEMPRATURE":
                        LogInfo("Exception:", "Head Under Temperature" + ":" + ErrorCode.Offline + " Exception");
                        throw new PosControlException("Head Under Temperature", ErrorCode.Offline);
                    case "OVER_TEMPRATURE":
                        LogInfo("Exception:", "Head Over Temperature" + ":" + ErrorCode.Offline + " Exception");
                        throw new PosControlException("Head Over Temperature", ErrorCode.Offline);
                    case "OFFLINE":
                        LogInfo("Exception:", "Printer not connected" + ":" + ErrorCode.Offline + " Exception");
                        throw new PosControlException("Printer not connected", ErrorCode.Offline);
                    default:
                        // An unlisted keyword returns an empty string, not "Success", so callers
                        // can tell "no status" apart from "unknown status".
                        return string.Empty;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region Initialization methods
        /// -----------------------------------------------------------------------------
        /// Function	 : InitProperties
        /// Parameter(s) : 
        /// Return		 : 
        /// Purpose	     : This method will initialize the common printer properties .
        /// -----------------------------------------------------------------------------
        private void InitProperties()
        {
            try
            {
                string strModelName = string.Empty;
                // Receipt, journal and receipt-cut capabilities are reported as present no matter
                // what the configuration says.
                Properties.CapRecPresent = true;
                Properties.CapJrnPresent = true;
                Properties.CapRecPaperCut = true;

                if (GetConfigurationProperty("ModelName") != null)
                {
                    strModelName = GetConfigurationProperty("ModelName");
                }
                // When "ModelName" is not configured, DeviceName is set to an empty string rather
                // than left unchanged.
                Properties.DeviceName = strModelName;
                Properties.DeviceDescription = "Zebra ZPL Printer";
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// -----------------------------------------------------------------------------
        /// Function	 : InitBitmap
        /// Parameter(s) : 
        /// Return		 : 
        /// Purpose	     : This method will initialize the bitmap array.
        /// -----------------------------------------------------------------------------
        private void InitBitmap()
        {
            try
            {
                // Replaces any existing store with a new array of maxBitmapStore slots and marks
                // every slot as empty, with no bitmap, zero length and width, and no file name.
                storedBitmap = new BitmapStore[maxBitmapStore];
                for (int iCount = 0; iCount < maxBitmapStore; iCount++)
                {
                    storedBitmap[iCount].IsBitmap = false;
                    storedBitmap[iCount].Length = 0;
                    storedBitmap[iCount].Width = 0;
                    storedBitmap[iCount].FileName = string.Empty;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// -----------------------------------------------------------------------------
        /// Function	 : InitLogging
        /// Parameter(s) : 
        /// Return		 : 
        /// Purpose	     : This method will initialize the log file.
        /// -----------------------------------------------------------------------------
        private void InitLogging()
        {
            // Works out the log file locations from the registry. The primary logging key is
            // chosen by OS bitness, and its "Location" value becomes the log folder.
            RegistryKey key = null;
            LogFile = string.Empty;
            try
            {
                // A 64-bit OS reads pathLogging64, and any other OS reads pathLogging.
                if (Utility.Utility.Is64BitOperatingSystem())
                {
                    key = Registry.LocalMachine.OpenSubKey(pathLogging64);
                }
                else
                {
                    key = Registry.LocalMachine.OpenSubKey(pathLogging);
                }
                if (key != null)
                {
                    if (key.GetValue("Location") != null)
                    {
                        // Without a "Location" value, LogFile stays empty.
                        LogFile = key.GetValue("Location").ToString();
                    }
                    //Create Log Directory if it does not exist
                    if (!Directory.Exists(LogFile))
                    {
                        // The folder is created up front so that later writes to the status and
                        // audit logs have a directory to land in.
                        Directory.CreateDirectory(LogFile);
                    }

                    //Assign Log Files to Global Local Variable
                    statusLogFileName = LogFile + "\\" + statusLogFileName;
                    // The audit path goes into logFile here, while LogFile keeps the folder. The
                    // fallback branch below stores the audit path in LogFile instead. Each call
                    // also prepends the folder to statusLogFileName again, so repeated calls stack
                    // the prefix.
                    logFile = LogFile + "\\" + auditLogFileName;
                }
                else
                {
                    // When the logging key is missing, the fallback reads the control-assembly
                    // registry key under the Wow6432Node path on 64-bit systems, and the log files
                    // go into its LOGS subfolder.
                    if (Utility.Utility.Is64BitOperatingSystem())
                    {
                        pathCtrlAsmbly = @"SOFTWARE\Wow6432Node\POSfor.Net\ControlAssemblies";
                    }
                    else
                    {
                        pathCtrlAsmbly = @"SOFTWARE\POSfor.Net\ControlAssemblies";
                    }

                    key = Registry.LocalMachine.OpenSubKey(pathCtrlAsmbly);

                    if (key.GetValue("ZebraPos") != null)
                    {
                        LogFile = key.GetValue("ZebraPos").ToString();
                    }

                    //Assign Log Files to Global Local Variable
                    statusLogFileName = LogFile + @"\LOGS\" + statusLogFileName;
                    // For example, a folder value of X gives X\LOGS\ followed by the audit file
                    // name in LogFile, and likewise for the status log.
                    LogFile = LogFile + @"\LOGS\" + auditLogFileName;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Closes whichever registry key was opened last, on both the success path and the
                // failure path.
                key.Close();
                key = null;
            }
        }

        /// -----------------------------------------------------------------------------
        /// Function	 : InitFontDetails
        /// Parameter(s) : 
        /// Return		 : 
        /// Purpose	     : This method will initialize the font to default values only 
        ///                if the client contain font values in configuration XML.
        /// -----------------------------------------------------------------------------
        private void InitFontDetails()
        {
            try
            {
                // The default font is set up only when the font table contains key 0.
                if (hsFont.ContainsKey(0) == true)
                {
                    FontInitialize(0);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// -----------------------------------------------------------------------------
        /// Function	 : CheckHealthInteractive
        /// Parameter(s) : 
        /// Return		 : faultFlags
        /// Purpose	     : This method check the health of printer
        /// -----------------------------------------------------------------------------
        private bool[] CheckHealthInteractive()
        {
            try
            {
                string result = string.Empty;
                result = QueryPrinterStatus();
                // All seven flags start false, and a flag becomes true only when its status
                // character is exactly '1'.
                bool[] faultFlags = new bool[7];
                // An empty reply is treated as a disconnected printer.
                if (result.Length == 0)
                {
                    LogInfo("Exception:", "Printer not connected" + ":" + ErrorCode.Offline + " Exception");
                    throw new PosControlException("Printer not connected", ErrorCode.Offline);
                }

                // A reply whose first two characters are both NUL counts as a timeout rather than
                // a fault report.
                if (result[0] == '\0' && result[1] == '\0')
                {
                    LogInfo("Exception:", "Not Responding" + ":" + ErrorCode.Timeout + " Exception");
                    throw new PosControlException("Not Responding", ErrorCode.Timeout);
                }

                // The offsets 7, 5, 45, 53, 43, 30 and 32 fill faultFlags[0] through [6] in that
                // order. Callers depend on each index keeping its meaning.
                if (result.Substring(7, 1) == "1")
                {
                    // The reply must be at least 54 characters long, because the highest offset
                    // read is 53. A shorter reply makes Substring throw, and that exception is
                    // rethrown.
                    faultFlags[0] = true;
                }
                else
                {
                    faultFlags[0] = false;
                }

                if (result.Substring(5, 1) == "1")
                {
                    faultFlags[1] = true;
                }
                else
                {
                    faultFlags[1] = false;
                }

                if (result.Substring(45, 1) == "1")
                {
                    faultFlags[2] = true;
                }
                else
                {
                    faultFlags[2] = false;
                }

                if (result.Substring(53, 1) == "1")
                {
                    faultFlags[3] = true;
                }
                else
                {
                    faultFlags[3] = false;
                }

                if (result.Substring(43, 1) == "1")
                    faultFlags[4] = true;
                else
                    faultFlags[4] = false;

                if (result.Substring(30, 1) == "1")
                    faultFlags[5] = true;
                else
                    faultFlags[5] = false;

                if (result.Substring(32, 1) == "1")
                    faultFlags[6] = true;
                else
                    faultFlags[6] = false;

                return faultFlags;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// -----------------------------------------------------------------------------
        /// Function	 : KioskCheckHealthInteractive
        /// Parameter(s) : 
        /// Return		 : faultFlags
        /// Purpose	     : This method check the health of printer
        /// -----------------------------------------------------------------------------
        private bool[] KioskCheckHealthInteractive()
        {
            try
            {
                // Returns the same seven-slot layout as CheckHealthInteractive but decodes a text
                // reply. Every flag stays false unless an "ERRORS:" line carries a code.
                bool[] faultFlags = new bool[7];
                faultFlags[0] = false;
                faultFlags[1] = false;
                faultFlags[2] = false;
                faultFlags[3] = false;
                faultFlags[4] = false;
                faultFlags[5] = false;
                faultFlags[6] = false;



                //To get the status of the printer on various printer states

                string result = string.Empty;


                result = QueryPrinterStatus();
                if (result.Length == 0)
                {
                    LogInfo("Exception:", "Printer not connected" + ":" + ErrorCode.Offline + " Exception");
                    throw new PosControlException("Printer not connected", ErrorCode.Offline);
                }

                string[] strResult = result.Replace("\r\n", '\u0001'.ToString()).Split('\u0001');


                string errorLine = "";
                // When several lines contain "ERROR", the last one wins because each match
                // overwrites errorLine.
                for (int iCount = 0; iCount < strResult.Length; iCount++)
                {
                    if (strResult[iCount].Contains("ERROR"))
                        errorLine = strResult[iCount].Trim();

                }
                if (errorLine.StartsWith("ERRORS:")) //this has an error and can perform a deeper probe
                {
                    // Strips the prefix and surrounding blanks so that the first space-separated
                    // token is the count field.
                    errorLine = errorLine.Replace("ERRORS:", string.Empty);
                    errorLine = errorLine.Trim();
                    // Splits on single spaces, so two spaces in a row produce an empty token and
                    // shift the positions of later tokens.
                    string[] strErrorInfo = errorLine.Split(Convert.ToChar(" "));
                    if (strErrorInfo[0] == "1") //A code exists
                    {
                        // The third token is read as a character array. Characters 7, 6 and 3 are
                        // inspected below.
                        char[] code = strErrorInfo[2].ToCharArray();
                        // The labels follow the 1, 2 and 4 bits of a hex digit: the 1 bit sets
                        // flag 1, the 2 bit sets flag 2, and the 4 bit sets flag 4. For example,
                        // '5' sets flags 1 and 4 and 'F' sets all three, while '0' and '8' match
                        // no label and set nothing.
                        switch (code[7].ToString())
                        {
                            case "1":
                                faultFlags[1] = true;
                                break;
                            case "2":
                                faultFlags[2] = true;
                                break;
                            case "3":
                                faultFlags[1] = true;
                                faultFlags[2] = true;
                                break;
                            case "4":
                                faultFlags[4] = true;
                                break;
                            case "5":
                                faultFlags[1] = true;
                                faultFlags[4] = true;
                                break;
                            case "6":
                                faultFlags[2] = true;
                                faultFlags[4] = true;
                                break;
                            case "7":
                                faultFlags[1] = true;
                                faultFlags[2] = true;
                                faultFlags[4] = true;
                                break;
                            case "9":
                                faultFlags[1] = true;
                                break;
                            case "A":
                                faultFlags[2] = true;
                                break;
                            case "B":
                                faultFlags[1] = true;
                                faultFlags[2] = true;
                                break;
                            case "C":
                                faultFlags[4] = true;
                                break;
                            case "D":
                                faultFlags[1] = true;
                                faultFlags[4] = true;
                                break;
                            case "E":
                                faultFlags[2] = true;
                                faultFlags[4] = true;
                                break;
                            case "F":
                                faultFlags[1] = true;
                                faultFlags[2] = true;
                                faultFlags[4] = true;
                                break;
                        }
                        // Odd hex digits set flag 6, except '7', which sets flag 5 instead. Even
                        // digits set nothing.
                        switch (code[6].ToString())
                        {
                            case "1":
                                faultFlags[6] = true;
                                break;
                            case "3":
                                faultFlags[6] = true;
                                break;
                            case "5":
                                faultFlags[6] = true;
                                break;
                            case "7":
                                faultFlags[5] = true;
                                break;
                            case "9":
                                faultFlags[6] = true;
                                break;
                            case "B":
                                faultFlags[6] = true;
                                break;
                            case "D":
                                faultFlags[6] = true;
                                break;
                            case "F":
                                faultFlags[6] = true;
                                break;

                        }


                        // Any odd hex digit, in upper case, sets flag 0. Even digits and
                        // lower-case letters leave it false.
                        switch (code[3].ToString())
                        {
                            case "1":
                                faultFlags[0] = true;
                                break;
                            case "3":
                                faultFlags[0] = true;
                                break;
                            case "5":
                                faultFlags[0] = true;
                                break;
                            case "7":
                                faultFlags[0] = true;
                                break;
                            case "9":
                                faultFlags[0] = true;
                                break;
                            case "B":
                                faultFlags[0] = true;
                                break;
                            case "D":
                                faultFlags[0] = true;
                                break;
                            case "F":
                                faultFlags[0] = true;
                                break;

                        }
                    }
                }


                return faultFlags;

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion

        #region Set Methods
        /// <summary>
        /// Turns POS for .NET logging on or off by writing the "Enabled" value under the logging
        /// key. It opens the key with write access.
        /// </summary>
        private void SetLogging()
        {
            // Overwrites the pathLogging field, so InitLogging on a 32-bit OS reads whatever path
            // this method last set.
            if (Utility.Utility.Is64BitOperatingSystem())
            {
                pathLogging = @"SOFTWARE\Wow6432Node\POSfor.Net\Logging";
            }
            else
            {
                pathLogging = @"SOFTWARE\POSfor.Net\Logging";
            }
            RegistryKey key = Registry.LocalMachine.OpenSubKey(pathLogging, true); //To enable logging
            try
            {
                // The comparison is case-sensitive: only "ON" enables logging, and "on" or any
                // other value disables it.
                if (LogSwitch == "ON")
                {
                    // Convert.ToInt32 stores true as 1 and false as 0.
                    key.SetValue("Enabled", Convert.ToInt32(true));
                }
                else
                {
                    key.SetValue("Enabled", Convert.ToInt32(false));
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // The key is closed only when one was actually opened.
                if (key != null)
                {
                    key.Close();
                    key = null;
                }
            }
        }
        #endregion

        #region Printing methods
        /// -----------------------------------------------------------------------------
        /// Function	 : InitializeMarginContinuous
        /// Parameter(s) : 
        /// Return		 : 
        /// Purpose	     : This method is used to set the margins for printer.
        /// -----------------------------------------------------------------------------
        private string InitializeMarginContinuous()
        {
            // Sets up the margins for continuous media and returns a label-home format. The top
            // offset is fixed at 3 whatever the configuration says.
            try
            {
                string loadValue = GetConfigurationProperty("lHomeTop");
                if (loadValue != null)
                {
                    // Only the presence of "lHomeTop" matters here. Its value is ignored, and the
                    // row and top defaults are reset to 0 and 3.
                    currentY = 0;
                    yPosDefault = 3;
                    topMargin = 3;
                    loadValue = string.Empty;
                }

                loadValue = GetConfigurationProperty("lHomeLeft");
                if (loadValue != null)
                {
                    // A non-numeric "lHomeLeft" makes Convert.ToInt32 throw, and the exception is
                    // rethrown.
                    labelLeftMargin = Convert.ToInt32(loadValue);
                    xPosDefault = labelLeftMargin;
                    curpos = 0;
                }

                StringBuilder command = new StringBuilder();

                // For example, an "lHomeLeft" of "20" produces ^XA^LH20,3^XZ.
                command.Append("^XA");
                command.Append("^LH");
                command.Append(labelLeftMargin.ToString());
                command.Append(",3");
                command.Append("^XZ");

                return command.ToString();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// -----------------------------------------------------------------------------
        /// Function	 : InitializeMarginNonContinuous
        /// Parameter(s) : 
        /// Return		 : 
        /// Purpose	     : This method is used to set the margins for printer.
        /// -----------------------------------------------------------------------------
        private string InitializeMarginNonContinuous()
        {
            // Sets up the margins for non-continuous media. It reads the configured top and left
            // home, then may raise the top offset before building the label-home format.
            try
            {
                string loadValue = GetConfigurationProperty("lHomeTop");
                if (loadValue != null)
                {
                    // Unlike the continuous version, the "lHomeTop" value is used here as the
                    // default top and the top margin.
                    yPosDefault = Convert.ToInt32(loadValue);
                    topMargin = yPosDefault;
                    loadValue = string.Empty;
                }

                loadValue = GetConfigurationProperty("lHomeLeft");
                if (loadValue != null)
                {
                    labelLeftMargin = Convert.ToInt32(loadValue);
                    xPosDefault = labelLeftMargin;
                    curpos = 0;
                }

                top = yPosDefault;
                // Kiosk mode keeps top at yPosDefault. Only the other modes apply the adjustments
                // below.
                if (operationMode.ToUpper() != "KIOSK")
                {
                    // Tracking modes other than CONTINUOUS and NON CONTINUOUS force a top margin
                    // of at least 40. For example, "lHomeTop" 10 becomes 40, while 60 stays 60.
                    if (trackingMode.ToUpper() != "CONTINUOUS" && trackingMode.ToUpper() != "NON CONTINUOUS")
                    {
                        if (topMargin < 40)
                        {
                            topMargin = 40;
                        }
                        top = topMargin;
                    }

                    // Labels longer than 350 always get a top of 40, replacing the value above. So
                    // 60 with labelLength 400 ends as 40.
                    if (labelLength > 350)
                    {
                        top = 40;
                    }
                }

                StringBuilder command = new StringBuilder();

                // For example, a left margin of 20 and a top of 40 produce ^XA^LH20,40^XZ.
                command.Append("^XA");
                command.Append("^LH");
                command.Append(labelLeftMargin.ToString());
                command.Append(","); command.Append(top.ToString());
                command.Append("^XZ");



                return command.ToString();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Closes off the current label. Buffered line-mode data is printed and ended first.
        /// Otherwise a positive yPosPM gets a closing ^XZ sent and is reset to 0. When neither
        /// applies, nothing is sent.
        /// </summary>
        private void MoveNextLabel()
        {
            try
            {
                if (formattedPrinterData.Length > 0)
                {
                    EndLineModePrint();
                }
                else if (yPosPM > 0)
                {
                    PrintData("^XZ");
                    yPosPM = 0;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region Logging Methods
        /// -----------------------------------------------------------------------------
        /// Function	 : LogPrinterConfigurationSettings
        /// Parameter(s) : 
        /// Return		 : 
        /// Purpose	     : This method will log the printer’s configuration settings.
        /// -----------------------------------------------------------------------------
        private void LogPrinterConfigurationSettings()
        {
            // Writes one block listing the build version and the current label, margin and mode
            // settings, so it shows whatever values were loaded before it ran.
            try
            {
                StringBuilder Log_String = new StringBuilder();
                // Reads the product attribute from the assembly that declares this object's
                // runtime type. An assembly without that attribute makes attributes[0] throw.
                object[] attributes = this.GetType().Assembly.GetCustomAttributes(typeof(AssemblyProductAttribute), false);
                string ProductName = ((AssemblyProductAttribute)attributes[0]).Product;
                Version Build = Assembly.GetExecutingAssembly().GetName().Version;
                // Joins all four version parts with dots, for example 1.2.3.4.
                string BuildVersion = Build.Major.ToString() + "." + Build.Minor.ToString() + "." + Build.Build.ToString() +
                    "." + Build.Revision.ToString();

                Log_String.Append("====================\r\n");
                Log_String.Append("ZPL Service Object Bulid Version "+ BuildVersion + "\r\n");
                Log_String.Append("====================\r\n");
                Log_String.Append("Printer configuration values:\r\n");
                Log_String.Append("====================\r\n");
                Log_String.Append("Label Width:").Append(pageWidth.ToString()).Append("\r\n");
                Log_String.Append("Label Height:").Append(labelLength.ToString()).Append("\r\n");
                Log_String.Append("Label Left Margin:").Append(xPosDefault.ToString()).Append("\r\n");
                Log_String.Append("Label Top Margin:").Append(yPosDefault.ToString()).Append("\r\n");
                Log_String.Append("Tracking Mode:").Append(trackingMode.ToString()).Append("\r\n");
                Log_String.Append("Operation Mode:").Append(operationMode.ToString()).Append("\r\n");
                // The cut-capability line is the last one written and ends without CRLF.
                if (isCutterEquipped == true)
                    Log_String.Append("Has cut capability:").Append("Yes");
                else
                    Log_String.Append("Has cut capability:").Append("No");
                Log(Log_String.ToString());
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// -----------------------------------------------------------------------------
        /// Function	 : LogPageModeProperties
        /// Parameter(s) : 
        /// Return		 : 
        /// Purpose	     : This method will log the page mode properties.
        /// -----------------------------------------------------------------------------
        private void LogPageModeProperties()
        {
            // Logs the page mode print area values that are held in the pg-prefixed fields.
            try
            {
                StringBuilder Log_String = new StringBuilder();
                Log_String.Append("Page mode print properties value:\r\n");
                Log_String.Append("====================\r\n");
                // The comparison is case-sensitive. N, I, R and B map to the four print
                // directions, and any other txtRotation value writes no direction line.
                switch (txtRotation)
                {
                    case "N":
                        Log_String.Append("PageModePrintArea Direction:").Append(PageModePrintDirection.LeftToRight).Append("\r\n");
                        break;
                    case "I":
                        Log_String.Append("PageModePrintArea Direction:").Append(PageModePrintDirection.RightToLeft).Append("\r\n");
                        break;
                    case "R":
                        Log_String.Append("PageModePrintArea Direction:").Append(PageModePrintDirection.TopToBottom).Append("\r\n");
                        break;
                    case "B":
                        Log_String.Append("PageModePrintArea Direction:").Append(PageModePrintDirection.BottomToTop).Append("\r\n");
                        break;
                }
                Log_String.Append("PageModePrintArea Width:").Append(pgWidth.ToString()).Append("\r\n");
                Log_String.Append("PageModePrintArea Height:").Append(pgHeight.ToString()).Append("\r\n");
                Log_String.Append("PageModePrintArea X Position:").Append(pgXPos.ToString()).Append("\r\n");
                Log_String.Append("PageModePrintArea Y Position:").Append(pgYPos.ToString()).Append("\r\n");
                Log_String.Append("PageModePrintArea Horzontal Position:").Append(pgHorPos.ToString()).Append("\r\n");
                Log_String.Append("PageModePrintArea Vertical Position:").Append(pgVerPos.ToString());
                Log(Log_String.ToString());
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region Exceptions
        /// <summary>
        /// Rejects a print request with ErrorCode.Illegal whenever PowerState differs from the
        /// value GetOnline returns.
        /// </summary>
        private void PrintOnlineCheck()
        {
            if (PowerState != GetOnline())
            {
                LogInfo("Exception:", "Printer not connected" + ":" + ErrorCode.Illegal + " Exception");
                throw new PosControlException("Printer not connected", ErrorCode.Illegal);
            }
        }
        #endregion

        #region Events

        /// <summary>
        /// Checks the printer before a print on the given station. A mismatched PowerState throws
        /// with ErrorCode.Offline, and otherwise the result depends on operation mode and
        /// StatusUpdate.
        /// </summary>
        private PrintResults PrinterStatusCheck(PrinterStation station)
        {
            try
            {
                if (PowerState != GetOnline())
                {
                    LogInfo("Exception:", "Printer not connected" + ":" + ErrorCode.Offline + " Exception");
                    throw new PosControlException("Printer not connected", ErrorCode.Offline);
                }
                // The mode check ignores letter case, so "kiosk" also takes the kiosk path.
                if (operationMode.ToUpper() == "KIOSK")
                {
                    if (StatusUpdate)
                    {
                        return KioskStatusCheck();
                    }
                    else
                    {
                        // With StatusUpdate off, a new PrintResults is returned without querying
                        // the printer.
                        return new PrintResults();
                    }
                }
                else
                {
                    if (StatusUpdate)
                    {
                        // StatusUpdate is always true at this point, so the event trigger always
                        // receives true.
                        return TriggerStatusUpdateEvent(station, StatusUpdate);
                    }
                    else
                    {
                        return new PrintResults();
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion
    }
}
