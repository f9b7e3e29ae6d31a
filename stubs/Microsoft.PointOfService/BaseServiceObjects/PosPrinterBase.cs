// Stands in for the POS for .NET framework: the printer base class that a service object derives
// from. It does the host's part: it keeps the configuration, the device state and the properties,
// checks the state on each public call, collects the operations of TransactionPrint, RotatePrint
// and PageModePrint between their begin and end, and hands the work on to the *Impl methods.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Microsoft.Win32;

namespace Microsoft.PointOfService.BaseServiceObjects
{
    public class PosPrinterBase : IDisposable
    {
        private readonly Dictionary<string, string> configuration = new Dictionary<string, string>();
        private readonly Queue<StatusUpdateEventArgs> heldEvents = new Queue<StatusUpdateEventArgs>();
        private ControlState state = ControlState.Closed;
        private bool claimed;
        private bool enabled;
        private PrintRotation recRotationMode;
        private PrintOperationCollection transaction;
        private PageModePrintCollection pageMode;
        private RotatePrintCollection rotate;

        // Raised by QueueEvent.
        public event EventHandler<StatusUpdateEventArgs> StatusUpdateEvent;

        protected PosPrinterProperties Properties { get; } = new PosPrinterProperties();

        // The framework's install leaves its Logging key, with the log folder, for the service objects.
        static PosPrinterBase()
        {
            string path = (Environment.Is64BitOperatingSystem ? @"SOFTWARE\Wow6432Node" : "SOFTWARE") + @"\POSfor.Net\Logging";
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(path))
            {
                if (key.GetValue("Location") == null)
                {
                    key.SetValue("Location", Path.Combine(Path.GetTempPath(), "POSfor.Net", "Logs"));
                }
            }
        }

        #region Host

        // The host hands in the device's configuration entries before Open.
        public void Configure(IDictionary<string, string> entries)
        {
            configuration.Clear();
            foreach (KeyValuePair<string, string> entry in entries)
            {
                configuration[entry.Key] = entry.Value;
            }
        }

        // The configuration entry of that name, or null when there is none.
        protected string GetConfigurationProperty(string name)
        {
            string value;
            return configuration.TryGetValue(name, out value) ? value : null;
        }

        // The device path the host found for the device (used for USB printers).
        public string DevicePath { get; set; }

        // Delivers a status update to the application's handlers on the calling thread. While
        // FreezeEvents is true the event is held and delivered when FreezeEvents is set false.
        protected void QueueEvent(StatusUpdateEventArgs e)
        {
            lock (heldEvents)
            {
                if (Properties.FreezeEvents)
                {
                    heldEvents.Enqueue(e);
                    return;
                }
            }
            // This stub raises the event directly on the caller's thread. The POS for .NET
            // framework instead queues status events and delivers them to the application from its
            // own event thread.
            StatusUpdateEvent?.Invoke(this, e);
        }

        #endregion

        #region State

        public virtual ControlState State => state;

        public virtual bool Claimed => claimed;

        public virtual bool DeviceEnabled
        {
            get => enabled;
            set
            {
                if (value)
                {
                    VerifyState(true, false);
                }
                enabled = value;
            }
        }

        /// <summary>
        /// Open here only marks the device Idle; it neither checks whether the device is already
        /// open nor reads any device configuration. The POS for .NET framework rejects a second
        /// Open with an Illegal error.
        /// </summary>
        public virtual void Open()
        {
            state = ControlState.Idle;
        }

        /// <summary>
        /// The timeout is ignored, and once the device is open the claim always succeeds at once.
        /// In the POS for .NET framework, Claim gives exclusive access and waits up to the timeout
        /// while another application holds the device.
        /// </summary>
        public virtual void Claim(int timeout)
        {
            VerifyState(false, false);
            claimed = true;
        }

        public virtual void Release()
        {
            VerifyState(true, false);
            enabled = false;
            claimed = false;
        }

        public virtual void Close()
        {
            VerifyState(false, false);
            ClearOutput();
            enabled = false;
            claimed = false;
            state = ControlState.Closed;
        }

        protected void VerifyState(bool mustBeClaimed, bool mustBeEnabled)
        {
            if (state == ControlState.Closed)
            {
                throw new PosControlException("Device not open", ErrorCode.Closed);
            }
            if (mustBeClaimed && !claimed)
            {
                throw new PosControlException("Device not claimed", ErrorCode.NotClaimed);
            }
            if (mustBeEnabled && !enabled)
            {
                throw new PosControlException("Device not enabled", ErrorCode.Disabled);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            transaction = null;
            pageMode = null;
            rotate = null;
            enabled = false;
            claimed = false;
            state = ControlState.Closed;
        }

        #endregion

        #region Properties

        public virtual bool FreezeEvents
        {
            get => Properties.FreezeEvents;
            set
            {
                Properties.FreezeEvents = value;
                while (!value)
                {
                    StatusUpdateEventArgs e;
                    lock (heldEvents)
                    {
                        if (heldEvents.Count == 0)
                        {
                            break;
                        }
                        e = heldEvents.Dequeue();
                    }
                    StatusUpdateEvent?.Invoke(this, e);
                }
            }
        }

        public virtual bool AsyncMode { get => Properties.AsyncMode; set => Properties.AsyncMode = value; }
        public virtual PrinterCartridgeNotify CartridgeNotify { get => Properties.CartridgeNotify; set => Properties.CartridgeNotify = value; }
        public virtual bool FlagWhenIdle { get => Properties.FlagWhenIdle; set => Properties.FlagWhenIdle = value; }
        public virtual int CharacterSet { get => Properties.CharacterSet; set => Properties.CharacterSet = value; }
        public virtual bool MapCharacterSet { get => Properties.MapCharacterSet; set => Properties.MapCharacterSet = value; }
        public virtual MapMode MapMode { get => Properties.MapMode; set => Properties.MapMode = value; }
        public virtual int PageModeHorizontalPosition { get => Properties.PageModeHorizontalPosition; set => Properties.PageModeHorizontalPosition = value; }
        public virtual int PageModeVerticalPosition { get => Properties.PageModeVerticalPosition; set => Properties.PageModeVerticalPosition = value; }
        public virtual Rectangle PageModePrintArea { get => Properties.PageModePrintArea; set => Properties.PageModePrintArea = value; }
        public virtual PageModePrintDirection PageModePrintDirection { get => Properties.PageModePrintDirection; set => Properties.PageModePrintDirection = value; }
        public virtual PrinterStation PageModeStation { get => Properties.PageModeStation; set => Properties.PageModeStation = value; }
        public virtual PrinterColors RecCurrentCartridge { get => Properties.RecCurrentCartridge; set => Properties.RecCurrentCartridge = value; }
        public virtual bool RecLetterQuality { get => Properties.RecLetterQuality; set => Properties.RecLetterQuality = value; }
        public virtual int RecLineChars { get => Properties.RecLineChars; set => Properties.RecLineChars = value; }
        public virtual int RecLineHeight { get => Properties.RecLineHeight; set => Properties.RecLineHeight = value; }
        public virtual int RecLineSpacing { get => Properties.RecLineSpacing; set => Properties.RecLineSpacing = value; }
        public virtual Rotation RotateSpecial { get => Properties.RotateSpecial; set => Properties.RotateSpecial = value; }
        public virtual PowerNotification PowerNotify { get => Properties.PowerNotify; set => Properties.PowerNotify = value; }
        public virtual CharacterSetCapability CapCharacterSet => Properties.CapCharacterSet;
        public virtual bool CapJrnPresent => Properties.CapJrnPresent;
        public virtual bool CapRecPaperCut => Properties.CapRecPaperCut;
        public virtual bool CapRecPresent => Properties.CapRecPresent;
        public virtual bool CapTransaction => Properties.CapTransaction;
        public virtual bool CoverOpen => Properties.CoverOpen;
        public virtual string DeviceDescription => Properties.DeviceDescription;
        public virtual string DeviceName => Properties.DeviceName;
        public virtual string ErrorString => Properties.ErrorString;
        public virtual string[] FontTypefaceList => Properties.FontTypefaceList;
        public virtual Point PageModeArea => Properties.PageModeArea;
        public virtual PowerState PowerState => Properties.PowerState;
        public virtual bool RecEmpty => Properties.RecEmpty;
        public virtual int[] RecLineCharsList => Properties.RecLineCharsList;
        public virtual int RecLineWidth => Properties.RecLineWidth;
        public virtual bool RecNearEnd => Properties.RecNearEnd;

        // What the service object never sets keeps the framework's default.
        public virtual bool CapCompareFirmwareVersion => false;
        public virtual bool CapConcurrentJrnRec => false;
        public virtual bool CapConcurrentJrnSlp => false;
        public virtual bool CapConcurrentPageMode => false;
        public virtual bool CapConcurrentRecSlp => false;
        public virtual bool CapCoverSensor => false;
        public virtual bool CapJrn2Color => false;
        public virtual bool CapJrnBold => false;
        public virtual bool CapJrnCartridgeSensor => false;
        public virtual bool CapJrnColor => false;
        public virtual bool CapJrnDHigh => false;
        public virtual bool CapJrnDWide => false;
        public virtual bool CapJrnDWideDHigh => false;
        public virtual bool CapJrnEmptySensor => false;
        public virtual bool CapJrnItalic => false;
        public virtual bool CapJrnNearEndSensor => false;
        public virtual bool CapJrnUnderline => false;
        public virtual bool CapMapCharacterSet => false;
        public virtual PowerReporting CapPowerReporting => PowerReporting.None;
        public virtual bool CapRec2Color => false;
        public virtual bool CapRecBarCode => false;
        public virtual bool CapRecBitmap => false;
        public virtual bool CapRecBold => false;
        public virtual bool CapRecCartridgeSensor => false;
        public virtual bool CapRecColor => false;
        public virtual bool CapRecDHigh => false;
        public virtual bool CapRecDWide => false;
        public virtual bool CapRecDWideDHigh => false;
        public virtual bool CapRecEmptySensor => false;
        public virtual bool CapRecItalic => false;
        public virtual bool CapRecLeft90 => false;
        public virtual bool CapRecMarkFeed => false;
        public virtual bool CapRecNearEndSensor => false;
        public virtual bool CapRecPageMode => false;
        public virtual bool CapRecRight90 => false;
        public virtual bool CapRecRotate180 => false;
        public virtual bool CapRecRuledLine => false;
        public virtual bool CapRecStamp => false;
        public virtual bool CapRecUnderline => false;
        public virtual bool CapSlp2Color => false;
        public virtual bool CapSlpBarCode => false;
        public virtual bool CapSlpBitmap => false;
        public virtual bool CapSlpBold => false;
        public virtual bool CapSlpBothSidesPrint => false;
        public virtual bool CapSlpCartridgeSensor => false;
        public virtual bool CapSlpColor => false;
        public virtual bool CapSlpDHigh => false;
        public virtual bool CapSlpDWide => false;
        public virtual bool CapSlpDWideDHigh => false;
        public virtual bool CapSlpEmptySensor => false;
        public virtual bool CapSlpFullSlip => false;
        public virtual bool CapSlpItalic => false;
        public virtual bool CapSlpLeft90 => false;
        public virtual bool CapSlpNearEndSensor => false;
        public virtual bool CapSlpPageMode => false;
        public virtual bool CapSlpPresent => false;
        public virtual bool CapSlpRight90 => false;
        public virtual bool CapSlpRotate180 => false;
        public virtual bool CapSlpRuledLine => false;
        public virtual bool CapSlpUnderline => false;
        public virtual bool CapStatisticsReporting => false;
        public virtual bool CapUpdateFirmware => false;
        public virtual bool CapUpdateStatistics => false;
        public virtual int[] CharacterSetList => new int[0];
        public virtual string CheckHealthText => string.Empty;
        public virtual int Compatibility => 0;
        public virtual int ErrorLevel => 0;
        public virtual PrinterStation ErrorStation => PrinterStation.None;
        public virtual PrinterCartridgeStates JrnCartridgeState => PrinterCartridgeStates.Unknown;
        public virtual PrinterColors JrnCurrentCartridge => PrinterColors.None;
        public virtual bool JrnEmpty => false;
        public virtual bool JrnLetterQuality => false;
        public virtual int JrnLineChars => 0;
        public virtual int[] JrnLineCharsList => new int[0];
        public virtual int JrnLineHeight => 0;
        public virtual int JrnLineSpacing => 0;
        public virtual int JrnLineWidth => 0;
        public virtual bool JrnNearEnd => false;
        public virtual int OutputId => 0;
        public virtual int PageModeDescriptor => 0;
        public virtual Rotation[] RecBarCodeRotationList => new Rotation[0];
        public virtual Rotation[] RecBitmapRotationList => new Rotation[0];
        public virtual PrinterCartridgeStates RecCartridgeState => PrinterCartridgeStates.Unknown;
        public virtual int RecLinesToPaperCut => 0;
        public virtual int RecSidewaysMaxChars => 0;
        public virtual int RecSidewaysMaxLines => 0;
        public virtual string ServiceObjectDescription => string.Empty;
        public virtual Version ServiceObjectVersion => new Version();

        #endregion

        #region Printer calls

        // Each call checks the state. Between the begin and end of TransactionPrint, RotatePrint
        // (Left90/Right90) and PageModePrint the call is collected with the current settings and
        // returns null; otherwise it runs at once and returns what the *Impl method returns.

        public virtual PrintResults PrintNormal(PrinterStation station, string data)
        {
            VerifyState(true, true);
            if (Collect(new PrintNormalOperation(station, Snapshot(), data)))
            {
                return null;
            }
            return PrintNormalImpl(station, data);
        }

        public virtual PrintResults PrintImmediate(PrinterStation station, string data)
        {
            VerifyState(true, true);
            return PrintImmediateImpl(station, data);
        }

        public virtual PrintResults PrintBarCode(PrinterStation station, string data, BarCodeSymbology symbology, int height, int width, int alignment, BarCodeTextPosition textPosition)
        {
            VerifyState(true, true);
            if (Collect(new PrintBarCodeOperation(station, Snapshot(), data, symbology, height, width, alignment, textPosition)))
            {
                return null;
            }
            return PrintBarCodeImpl(station, data, symbology, height, width, alignment, textPosition);
        }

        public virtual PrintResults PrintBitmap(PrinterStation station, string fileName, int width, int alignment)
        {
            VerifyState(true, true);
            if (Collect(new PrintBitmapOperation(station, Snapshot(), fileName, width, alignment)))
            {
                return null;
            }
            return PrintBitmapImpl(station, fileName, width, alignment);
        }

        public virtual void SetBitmap(int bitmapNumber, PrinterStation station, string fileName, int width, int alignment)
        {
            VerifyState(true, true);
            SetBitmapImpl(bitmapNumber, station, fileName, width, alignment);
        }

        public virtual PrintResults CutPaper(int percentage)
        {
            VerifyState(true, true);
            if (Collect(new CutPaperOperation(PrinterStation.Receipt, Snapshot(), percentage)))
            {
                return null;
            }
            return CutPaperImpl(percentage);
        }

        public virtual PrintResults MarkFeed(PrinterMarkFeeds type)
        {
            VerifyState(true, true);
            if (Collect(new MarkFeedOperation(PrinterStation.Receipt, Snapshot(), type)))
            {
                return null;
            }
            return MarkFeedImpl(type);
        }

        public virtual void ValidateData(PrinterStation station, string data)
        {
            VerifyState(false, false);
            ValidateDataImpl(station, data);
        }

        // Transaction begins collecting; Normal ends it and prints the collection.
        public virtual PrintResults TransactionPrint(PrinterStation station, PrinterTransactionControl control)
        {
            VerifyState(true, true);
            if (control == PrinterTransactionControl.Transaction)
            {
                transaction = new PrintOperationCollection(station);
                return null;
            }
            if (transaction == null)
            {
                throw new PosControlException("No transaction to end", ErrorCode.Illegal);
            }
            PrintOperationCollection collection = transaction;
            transaction = null;
            return TransactionPrintImpl(collection);
        }

        // Left90 and Right90 begin collecting; Normal ends it and prints the collection (inside a
        // transaction it becomes one operation of the transaction). Rotate180 and Normal also set
        // the rotation mode that later operations carry in their State.
        public virtual PrintResults RotatePrint(PrinterStation station, PrintRotation rotation)
        {
            VerifyState(true, true);
            if (rotation == PrintRotation.Left90 || rotation == PrintRotation.Right90)
            {
                rotate = new RotatePrintCollection(station, rotation);
                return null;
            }
            recRotationMode = rotation;
            if (rotation != PrintRotation.Normal || rotate == null)
            {
                return null;
            }
            RotatePrintCollection collection = rotate;
            rotate = null;
            if (transaction != null)
            {
                transaction.Add(new RotatePrintOperation(Snapshot(), collection));
                return null;
            }
            return RotatePrintImpl(collection);
        }

        // PageMode begins collecting for PageModeStation; PrintSave ends it and prints the
        // collection (inside a transaction it becomes one operation of the transaction); Cancel
        // drops it.
        public virtual PrintResults PageModePrint(PageModePrintControl control)
        {
            VerifyState(true, true);
            if (control == PageModePrintControl.PageMode)
            {
                pageMode = new PageModePrintCollection(PageModeStation);
                return null;
            }
            if (pageMode == null)
            {
                throw new PosControlException("Not in page mode", ErrorCode.Illegal);
            }
            PageModePrintCollection collection = pageMode;
            pageMode = null;
            if (control == PageModePrintControl.Cancel)
            {
                return null;
            }
            if (transaction != null)
            {
                transaction.Add(new PageModePrintOperation(Snapshot(), collection));
                return null;
            }
            return PageModePrintImpl(collection);
        }

        // Drops whatever has been collected and not printed.
        public virtual void ClearOutput()
        {
            transaction = null;
            pageMode = null;
            rotate = null;
        }

        /// <summary>
        /// In this stub, CheckHealth always throws an Illegal PosControlException. In the POS for
        /// .NET framework, the service object itself must implement CheckHealth.
        /// </summary>
        public virtual string CheckHealth(HealthCheckLevel level)
        {
            throw NotSupported("CheckHealth");
        }

        /// <summary>
        /// DirectIO likewise always throws Illegal in this stub. In the POS for .NET framework, the
        /// service object itself must implement DirectIO.
        /// </summary>
        public virtual DirectIOData DirectIO(int command, int data, object obj)
        {
            throw NotSupported("DirectIO");
        }

        #endregion

        #region Service object's part

        protected virtual PrintResults PrintNormalImpl(PrinterStation station, string data)
        {
            throw NotSupported("PrintNormal");
        }

        protected virtual PrintResults PrintImmediateImpl(PrinterStation station, string data)
        {
            throw NotSupported("PrintImmediate");
        }

        protected virtual PrintResults PrintBarCodeImpl(PrinterStation station, string data, BarCodeSymbology symbology, int height, int width, int alignment, BarCodeTextPosition textPosition)
        {
            throw NotSupported("PrintBarCode");
        }

        protected virtual PrintResults PrintBitmapImpl(PrinterStation station, string fileName, int width, int alignment)
        {
            throw NotSupported("PrintBitmap");
        }

        protected virtual void SetBitmapImpl(int bitmapNumber, PrinterStation station, string fileName, int width, int alignment)
        {
            throw NotSupported("SetBitmap");
        }

        protected virtual PrintResults CutPaperImpl(int percentage)
        {
            throw NotSupported("CutPaper");
        }

        protected virtual PrintResults MarkFeedImpl(PrinterMarkFeeds type)
        {
            throw NotSupported("MarkFeed");
        }

        protected virtual void ValidateDataImpl(PrinterStation station, string data)
        {
            throw NotSupported("ValidateData");
        }

        protected virtual PrintResults TransactionPrintImpl(PrintOperationCollection collection)
        {
            throw NotSupported("TransactionPrint");
        }

        protected virtual PrintResults RotatePrintImpl(RotatePrintCollection collection)
        {
            throw NotSupported("RotatePrint");
        }

        protected virtual PrintResults PageModePrintImpl(PageModePrintCollection collection)
        {
            throw NotSupported("PageModePrint");
        }

        #endregion

        private static PosControlException NotSupported(string call)
        {
            return new PosControlException(call + " is not supported by this service object", ErrorCode.Illegal);
        }

        // The collection that is open, innermost first.
        private bool Collect(PrintOperation operation)
        {
            PrintOperationCollection open = rotate ?? pageMode ?? transaction;
            if (open == null)
            {
                return false;
            }
            open.Add(operation);
            return true;
        }

        private PrinterState Snapshot()
        {
            return new PrinterState
            {
                PageModePrintDirection = PageModePrintDirection,
                PageModePrintArea = PageModePrintArea,
                PageModeHorizontalPosition = PageModeHorizontalPosition,
                PageModeVerticalPosition = PageModeVerticalPosition,
                RecRotationMode = recRotationMode
            };
        }
    }
}
