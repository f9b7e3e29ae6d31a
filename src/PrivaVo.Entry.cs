using System;
using System.Reflection;
using System.Text;
using System.Threading;
using Microsoft.PointOfService;
using Microsoft.PointOfService.BaseServiceObjects;

// LogPrinterConfigurationSettings reads the product name from this attribute.
[assembly: AssemblyProduct("PosPrinterSO")]

namespace PosPrinterSO
{
    public partial class PrivaVo : PosPrinterBase
    {
        #region OPOS Common Methods

        public override void Open()
        {
            try
            {
                base.Open();

                // The settings that only the device configuration gives; an entry that is not
                // there keeps the field's default.
                operationMode = ConfigurationValue("operationmode", operationMode);
                interfaceType = ConfigurationValue("InterfaceType", interfaceType);
                trackingMode = ConfigurationValue("trackingmode", trackingMode);
                isContinuous = ConfigurationSwitch("continuous", isContinuous);
                pageWidth = Convert.ToInt32(ConfigurationValue("labelWidth", pageWidth.ToString()));
                labelLength = Convert.ToInt32(ConfigurationValue("labelLength", labelLength.ToString()));
                labelLengthChk = labelLength;
                nonContMediaGap = Convert.ToInt32(ConfigurationValue("mediaGap", nonContMediaGap.ToString()));
                isCutterEquipped = ConfigurationSwitch("cutter", isCutterEquipped);
                cutAmount = ConfigurationValue("cutAmount", cutAmount);
                cutMargin = ConfigurationValue("cutMargin", cutMargin);
                presentMethod = ConfigurationValue("presentMethod", presentMethod);
                retractTimeout = ConfigurationValue("retractTimeout", retractTimeout);
                presenterLoopLength = ConfigurationValue("presenterLoopLength", presenterLoopLength);
                presentLength = ConfigurationValue("presentLength", presentLength);
                presentClear = ConfigurationValue("presentClear", presentClear);
                presentLengthAdd = ConfigurationValue("presentLengthAdd", presentLengthAdd);
                additionalStatusCheck = ConfigurationSwitch("additionalStatusCheck", additionalStatusCheck);
                StatusUpdate = ConfigurationSwitch("StatusUpdate", StatusUpdate);
                IsNCR = ConfigurationSwitch("IsNCR", IsNCR);
                // The line-mode margins from lHomeTop and lHomeLeft, as page mode restores them; the
                // command goes out with the settings on enable.
                if (isContinuous)
                    InitializeMarginContinuous();
                else
                    InitializeMarginNonContinuous();

                // SetLogging sets the registry path that InitLogging reads.
                SetLogging();
                InitLogging();
                InitProperties();
                InitBitmap();
                LogPrinterConfigurationSettings();
                DoPropertiesLogging();
                base.Properties.PowerState = GetPowerUnknown();
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        public override void Claim(int timeout)
        {
            try
            {
                // The interface is opened before the claim is taken, so a port that does not open
                // leaves the device unclaimed.
                VerifyState(false, false);
                RaiseErrorMsg(ReOpenPrinter());
                base.Claim(timeout);

                // The fonts are loaded once the port is open, so that SetFontTypeface can ask the
                // printer which of them it holds.
                base.Properties.FontTypefaceList = SetFontTypeface();
                InitFontDetails();
                // The receipt line metrics of the default font, as the MapMode setter sets them.
                SetRecLineCharsList();
                SetReceiptLineProperties((FontTypeFace)hsFont[Convert.ToInt32(defaultFont)]);

                objStatusTimerCallback = new TimerCallback(ThreadFunction);
                objStatusTimer = new System.Threading.Timer(objStatusTimerCallback, null, dueTimeInterval, periodInterval);
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        public override void Release()
        {
            try
            {
                base.Release();
                // The open label is sent before the port closes.
                MoveNextLabel();
                printImmediate = false;
                printImmediateXA = true;

                if (objStatusTimerCallback != null)
                {
                    objStatusTimerCallback = null;
                    objStatusTimer.Dispose();
                }
                CloseCommObject();
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        public override void Close()
        {
            try
            {
                // The base does not release a claimed device on close, so it is released here.
                if (Claimed)
                {
                    Release();
                }
                base.Close();
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        #endregion OPOS Common Methods

        #region Printing Method

        protected override PrintResults PrintNormalImpl(PrinterStation station, string data)
        {
            return PrintCall(station, delegate
            {
                Log("Print Normal Data:\r\n" + data);
                ValidateDataImpl(station, data);
                PrintText(data);
            });
        }

        protected override PrintResults PrintImmediateImpl(PrinterStation station, string data)
        {
            return PrintCall(station, delegate
            {
                Log("Print Immediate Data:\r\n" + data);
                ValidateDataImpl(station, data);
                if (isContinuous)
                {
                    // Continuous media sends the text of every call at once anyway.
                    PrintText(data);
                    return;
                }
                // A label printed immediately stays open on the printer: its ^XA goes out with the
                // first call, each call sends its fields at once, and yPosPM keeps how far down the
                // label they reached. A cut, a mark feed or the next label closes it.
                printImmediate = true;
                if (printImmediateXA)
                {
                    formattedPrinterData.Insert(0, "^XA");
                }
                PrintText(data);
                PrintData(formattedPrinterData.ToString());
                formattedPrinterData = new StringBuilder();
                printImmediateXA = false;
                yPosPM = currentY;
            });
        }

        protected override PrintResults PrintBarCodeImpl(PrinterStation station, string data, BarCodeSymbology symbology, int height, int width, int alignment, BarCodeTextPosition textPosition)
        {
            return PrintCall(station, delegate
            {
                LogBarcodePrintInfo(new PrintBarCodeOperation(station, null, data, symbology, height, width, alignment, textPosition));
                BarcodePrint(data, symbology, height, width, alignment, textPosition, "LINE");
            });
        }

        protected override PrintResults PrintBitmapImpl(PrinterStation station, string fileName, int width, int alignment)
        {
            return PrintCall(station, delegate
            {
                LogBitmapPrintInfo(new PrintBitmapOperation(station, null, fileName, width, alignment));
                PrintBitmap(station, fileName, alignment, "LINE");
            });
        }

        protected override void ValidateDataImpl(PrinterStation station, string data)
        {
            try
            {
                // The split of the print path: "ESC|" and ESC '|' both become one ESC, and each
                // piece after the first begins with an escape sequence.
                string strData1 = data.Replace("ESC|", ((char)27).ToString());
                string[] segments = strData1.Replace(((char)27).ToString() + "|", ((char)27).ToString()).Split((char)27);
                for (int j = 1; j < segments.Length; j++)
                {
                    if (segments[j].Length > 0)
                        UPOSParserValidate(segments[j]);
                }
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// A plain print call: the checks the print calls run first, the printing, then a success
        /// result unless the additional status check gave one. With the print manager enabled
        /// nothing is printed here, as for a mark feed.
        /// </summary>
        private PrintResults PrintCall(PrinterStation station, Action print)
        {
            try
            {
                CheckForVirtual();
                if (printManagerEnabled)
                {
                    ConnectRemoteServer();
                    return new PrintResults();
                }
                PrintOnlineCheck();
                CheckForRotate180();
                PrintResults result = null;
                if (additionalStatusCheck)
                {
                    result = PrinterStatusCheck(station);
                }

                print();

                if (result == null)
                {
                    result = new PrintResults();
                    result.ErrorCode = ErrorCode.Success;
                    result.ErrorCodeExtended = 0;
                    result.ErrorString = "Printer OK";
                }
                result.PrinterStation = station;
                return result;
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        // One text call as a transaction prints it: label media keeps the label open, continuous
        // media has sent its format when LineModePrintNormal returns.
        private void PrintText(string data)
        {
            if (isContinuous == false)
            {
                PrintOnNonContinuous(data);
                ResetToDefaultNonContinuous();
            }
            else
            {
                LineModePrintNormal(data);
                formattedPrinterData = new StringBuilder();
                tempBitMapNo = 1000;
                flagNonCont = true;
                currentJustify = 1;
            }
            ResetTextAttributes();
        }

        #endregion Printing Method

        #region Status Polling

        /// <summary>
        /// The status timer's callback, polling while the device is enabled. The status queries
        /// report a change by throwing PosControlException with ErrorCode.Extended; its extended
        /// code goes to the application as a status update event. Nothing is thrown out of the
        /// timer thread.
        /// </summary>
        private void ThreadFunction(object state)
        {
            try
            {
                try
                {
                    if (!DeviceEnabled)
                    {
                        return;
                    }
                    if (operationMode.ToUpper() == "KIOSK")
                    {
                        TriggerKR403StatusUpdateEvent();
                    }
                    else
                    {
                        TriggerStatusUpdateEvent();
                    }
                }
                catch (PosControlException pce) when (pce.ErrorCode == ErrorCode.Extended)
                {
                    QueueEvent(new StatusUpdateEventArgs(pce.ErrorCodeExtended));
                }
            }
            catch (System.Exception ex)
            {
                LogStatus("Printer Status Query failed: " + ex.Message);
            }
        }

        #endregion Status Polling

        #region Configuration

        // The configuration entry of that name, or value when there is none.
        private string ConfigurationValue(string name, string value)
        {
            return GetConfigurationProperty(name) ?? value;
        }

        // An ON/OFF configuration entry (any letter case), or value when there is none.
        private bool ConfigurationSwitch(string name, bool value)
        {
            return ConfigurationValue(name, value ? "ON" : "OFF").ToUpper() == "ON";
        }

        #endregion Configuration
    }
}
