using System;
using System.Collections;
using System.IO;
using System.Net.Sockets;
using Microsoft.PointOfService;
using Microsoft.PointOfService.BaseServiceObjects;

namespace PosPrinterSO
{
    public partial class PrivaVo : PosPrinterBase
    {
        public event EventHandler<DirectIOEventArgs> DirectIOEvent;

        #region Logging
        /// <summary>
        /// Writes one entry to the audit log (logFile, set up by InitLogging).
        /// </summary>
        /// <param name="logData">Log String</param>
        private void Log(string logData)
        {
            if (LogSwitch == "OFF")
                return;
            StreamWriter strWr = null;
            try
            {
                strWr = new StreamWriter(logFile, true);

                DateTime dt = DateTime.Now;
                strWr.WriteLine("[ZPLSO - " + dt.Day + "/" + dt.Month + "/" + dt.Year + " - " + dt.Hour + ":" + dt.Minute + ":" + dt.Second + ":" + dt.Millisecond + "]");
                strWr.WriteLine(logData);
                strWr.WriteLine("---------------------------------------------");
            }
            catch (Exception e)
            {
                // As in LogStatus, a log that cannot be written never fails the call.
                e.ToString();
            }
            finally
            {
                if (strWr != null)
                {
                    strWr.Close();
                    strWr = null;
                }
            }
        }

        private void LogInfo(string logType, string logData)
        {
            Log(logType + "\r\n" + logData);
        }
        #endregion

        #region Printer Communication
        private void PrintData(string data)
        {
            PrintData(data, false);
        }

        /// <summary>
        /// Sends data through the configured interface. initializing marks the printer settings
        /// formats (set up on enable or reapplied when the printer comes back online); those are
        /// also written to the audit log, print data is logged by the calls that make it.
        /// </summary>
        private void PrintData(string data, bool initializing)
        {
            try
            {
                if (initializing)
                {
                    LogInfo("Printer Settings:", data);
                }
                SendCommand(data);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Asks the printer for its status: ~HS, or ~HQES in kiosk mode. Returns the reply as
        /// received, or an empty string when nothing came back.
        /// </summary>
        private string QueryPrinterStatus()
        {
            string strCommand = "~HS";
            if (operationMode.ToUpper() == "KIOSK")
            {
                strCommand = "~HQES";
            }
            return QueryPrinter(strCommand);
        }

        /// <summary>
        /// Sends a query through the configured interface and returns the reply as received, or an
        /// empty string when nothing came back. The status poll's callers hold objMutex already; the
        /// others take it here, so a poll cannot take their reply.
        /// </summary>
        private string QueryPrinter(string strQuery)
        {
            string strResponse = string.Empty;
            objMutex.WaitOne();
            try
            {
                switch (interfaceType)
                {
                    case "USB":
                        objUSBInterface.SendDataToPrinter(strQuery);
                        objUSBInterface.RecvDataFromPrinter(ref strResponse);
                        break;
                    case "ETHERNET":
                        objEthernetInterface.SendDataToPrinter(strQuery);
                        objEthernetInterface.RecvDataFromPrinter(ref strResponse);
                        break;
                    case "SERIAL":
                        objSerialInterface.SendDataToPrinter(strQuery);
                        objSerialInterface.RecvDataFromPrinter(ref strResponse);
                        break;
                    case "BLUETOOTH":
                        objBTInterface.SendDataToPrinter(strQuery);
                        objBTInterface.RecvDataFromPrinter(ref strResponse);
                        break;
                    case "PARALLEL":
                        objParallelInterface.SendDataToPrinter(strQuery);
                        objParallelInterface.RecvDataFromPrinter(ref strResponse);
                        break;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                objMutex.ReleaseMutex();
            }
            return strResponse;
        }

        // Sends a ~DG graphic download as it is.
        private void SendBitmapToPrinter(string bitmapData)
        {
            try
            {
                SendCommand(bitmapData);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        // Closes the interface and opens it again.
        private void EstablishConnection()
        {
            try
            {
                CloseCommObject();
                ReOpenPrinter();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Connects to the print manager at RemoteServerName:RemotePortNo; true when it answered.
        /// </summary>
        private bool ConnectRemoteServer()
        {
            TcpClient objClient = new TcpClient();
            try
            {
                objClient.Connect(remoteServerName, Convert.ToInt32(remotePortNo));
                return objClient.Connected;
            }
            catch (Exception e)
            {
                e.ToString();
                return false;
            }
            finally
            {
                objClient.Close();
            }
        }
        #endregion

        #region Font Settings
        // Makes the font at fontIndex of the font table the current one.
        private void FontInitialize(int fontIndex)
        {
            try
            {
                FontTypeFace objFontTypeFace = (FontTypeFace)hsFont[fontIndex];
                currentFontFace = objFontTypeFace.FontFace;
                currentFontWidth = objFontTypeFace.FontWidth;
                currentFontHeight = objFontTypeFace.FontHeight;
                currentTotalCharWidth = objFontTypeFace.TotalCharWidth;
                currentLineHeight = objFontTypeFace.LineHeight;
                rightToLeft = objFontTypeFace.RightToLeft;

                // CharacterSetNumber lists the font's character sets apart by commas.
                hsCurrFontCharacterSet = new Hashtable();
                string[] characterSets = objFontTypeFace.CharacterSetNumber.Split(',');
                for (int i = 0; i < characterSets.Length; i++)
                {
                    hsCurrFontCharacterSet.Add(i, characterSets[i].Trim());
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        // Characters per line of each font in the font table, smallest first.
        private void SetRecLineCharsList()
        {
            try
            {
                int[] lineChars = new int[hsFont.Count];
                int i = 0;
                foreach (FontTypeFace objFontTypeFace in hsFont.Values)
                {
                    lineChars[i] = pageWidth / objFontTypeFace.TotalCharWidth;
                    i++;
                }
                Array.Sort(lineChars);
                Properties.RecLineCharsList = lineChars;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        // Receipt line metrics of the font, in the units of MapMode.
        private void SetReceiptLineProperties(FontTypeFace fontFace)
        {
            try
            {
                int unitsPerInch = dpi;
                switch (MapMode)
                {
                    case MapMode.Twips:
                        unitsPerInch = 1440;
                        break;
                    case MapMode.English:
                        unitsPerInch = 1000;
                        break;
                    case MapMode.Metric:
                        unitsPerInch = 2540;
                        break;
                }
                Properties.RecLineChars = pageWidth / fontFace.TotalCharWidth;
                Properties.RecLineHeight = fontFace.FontHeight * unitsPerInch / dpi;
                Properties.RecLineSpacing = fontFace.LineHeight * unitsPerInch / dpi;
                Properties.RecLineWidth = pageWidth * unitsPerInch / dpi;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion
    }
}
