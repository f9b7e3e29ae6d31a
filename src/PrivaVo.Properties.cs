/*
 * Extends the PrivaVo printer service object with structs for stored bitmaps, font metrics and
 * barcode settings, helpers that build printer data, and the property overrides used by POS
 * applications. Bitmap output works in two steps: FormBitmapWrap puts a numbered marker into the
 * left, center or right text buffer, and WrapBitmap emits a ^FO field-origin and ^XGR
 * graphic-recall command into formattedPrinterData while moving curpos and currentY by text
 * rotation. Enabling the device sets the power state and sends the kiosk or standard, continuous
 * or non-continuous settings through PrintData before FontInitialize(0) runs. Most other overrides
 * write to the base only when the value changes. CharacterSet, MapMode, PageModePrintArea and
 * AsyncMode add validation or side effects. The custom properties hold print-manager settings and
 * call ConnectRemoteServer.
 */
using System;
using System.Windows.Forms;

using System.Drawing;
using System.Drawing.Imaging;
using System.Text;
using System.Threading;
using Microsoft.PointOfService;
using Microsoft.PointOfService.BaseServiceObjects;
using PowerState = Microsoft.PointOfService.PowerState;

namespace PosPrinterSO
{
    public partial class PrivaVo : PosPrinterBase
    {
        #region Private Members

        /// <summary>
        /// One stored bitmap as read from hsBitmap by WrapBitmap and FormBitmapWrap; Width and
        /// Length drive the position moves and FileName names the graphic to recall.
        /// </summary>
        public struct BitmapStore
        {
            public bool IsBitmap;
            /// <summary>
            /// Vertical size; WrapBitmap adds it to or subtracts it from currentY, together with
            /// bitmapWidthIncrement.
            /// </summary>
            public int Length;
            /// <summary>
            /// WrapBitmap multiplies this by 8 when moving curpos, so a Width of 20 moves the
            /// horizontal position by 160 plus bitmapWidthIncrement.
            /// </summary>
            public int Width;
            /// <summary>
            /// Only -1, -2 and -3 are acted on: FormBitmapWrap picks the left, center or right
            /// buffer, and WrapBitmap picks its rotation "I" branch from them; any other value
            /// appends or moves nothing.
            /// </summary>
            public int Alignment;
            /// <summary>
            /// Inserted without checks between "^XGR:" and ",1,1" in the recall command.
            /// </summary>
            public string  FileName;
            public string GraphicData;
        }

        /// <summary>
        /// Font metrics held per font in hsFont; the MapMode setter reads the default font's entry
        /// and passes it to SetReceiptLineProperties.
        /// </summary>
        public struct FontTypeFace
        {
            public int FontSize;
            public string CharacterSetNumber;
            public int FontHeight;
            public int FontWidth;
            public int InterCharGap;
            public int TotalCharWidth;
            public int LineHeight;
            public string FontFace;//soft and internal font
            public string RightToLeft;
        }

        /// <summary>
        /// Barcode settings, all kept as strings, including the numeric-looking width and height.
        /// </summary>
        public struct BarcodeInfo
        {
            public string Symbology;
            public string BarcodeData;
            public string Alignment;
            public string TextPosition;
            public string Width;
            public string Height;
        }
        #endregion Private Members

        #region Private Methods

        //check Barcode text position
        private void CheckTextPosition(string value)
        {

            try
            {

                string strExMsg = string.Empty;
                // Only "-11", "-12" and "-13" pass. An empty value and "-" get their own messages,
                // and anything else, for example "-14", gets the generic "Invalid barcode text
                // Position" message.
                switch (value)
                {
                    case "":
                        strExMsg = "Barcode text position empty";
                        break;
                    case "-":
                        strExMsg = "Invalid inline barcode escape sequence";
                        break;
                    case "-11":
                        break;
                    case "-12":
                        break;
                    case "-13":
                        break;
                    default:
                        strExMsg = "Invalid barcode text Position";
                        break;
                }
                // A non-empty message means the value was rejected: the message is logged first,
                // then thrown as a PosControlException with ErrorCode.Failure.
                if (strExMsg.Length > 0)
                {
                    PosControlException ex = new PosControlException(strExMsg, ErrorCode.Failure);
                    LogInfo("Exception:", strExMsg + ":" + ErrorCode.Failure.ToString() + " Exception");
                    throw ex;
                }

            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }
        //Adds a stored bitmap's marker to the left, center or right buffer
        private void FormBitmapWrap(int bitmapNumber, BitmapStore objBitmapInfo)
        {
            try
            {
                // The marker is ctrlCharBmpIdentifier, the decimal bitmap number, then
                // ctrlCharBmpEndIdentifier. For example, bitmap 2 with Alignment -2 appends
                // identifier, "2", end identifier to centerText.
                switch (objBitmapInfo.Alignment)
                {
                    case -1:
                        leftText.Append(ctrlCharBmpIdentifier).Append(bitmapNumber.ToString()).Append(ctrlCharBmpEndIdentifier);
                        break;
                    case -2:
                        centerText.Append(ctrlCharBmpIdentifier).Append(bitmapNumber.ToString()).Append(ctrlCharBmpEndIdentifier);
                        break;
                    case -3:
                        rightText.Append(ctrlCharBmpIdentifier).Append(bitmapNumber.ToString()).Append(ctrlCharBmpEndIdentifier);
                        break;
                }
            }
            catch (System.Exception ex)
            {
                throw ex;
            }

        }
        //Moves the position on when a line grows taller than the line height given
        private void ChangeCurrentY(int lineHeight)	
		{
		    try 
		    {
                // Once yPOSIncreased is set, the position has already been moved for this line, so
                // nothing changes.
                if (yPOSIncreased == true) { return; }
		        // In rotation "I", currentY moves only when a page-mode width (pgWidth > 0) is
		        // set. In "R", curpos moves unconditionally. The step is lineHeight minus
		        // hugeLineHeight * hugeVertScale, so lineHeight 40, hugeLineHeight 24 and
		        // hugeVertScale 2 give 40 - 48 = -8.
		        if (txtRotation == "I" & pgWidth>0) 
		        {
		            currentY = currentY + lineHeight - hugeLineHeight * hugeVertScale;
		        }
		        if (txtRotation == "R") 
		        {
			        curpos = curpos + lineHeight - hugeLineHeight * hugeVertScale;
		        }
		    } 
		    catch (System.Exception ex) 
		    {
		        throw ex;
		    }
            	
        }
        //Wrap Bitmap data to printer specific command
        private void WrapBitmap(int bitmapNumber, int bmpXPos, int bmpYPos)
        {
            try
            {
                // The hsBitmap key is the given number plus an offset chosen by rotation: "I" +3,
                // "B" +1, "R" +2, and no offset for other values such as "N". For example, number
                // 10 in "R" reads entry 12.
                switch (txtRotation)
                {
                    case "I":
                        bitmapNumber += 3;
                        break;
                    case "B":
                        bitmapNumber++;
                        break;
                    case "R":
                        bitmapNumber += 2;
                        break;
                }
		        string strBitmap;
		        var bitmapData = ((BitmapStore)(hsBitmap[bitmapNumber]));
		        int Width = bitmapData.Width;
		        int Length = bitmapData.Length;
		        int alignment = bitmapData.Alignment;
		        // The default bounds are the page width less xPosDefault and the label length less
		        // topMargin. These are used only when bitmaps wrap in "I" or "B".
		        int pgWid = pageWidth - xPosDefault;
		        int pgHei = labelLength - topMargin;

		
		        // A page-mode area (pgWidth > 0) replaces the default bounds. For "I" its width is
		        // widened by pgXPos, so the wrap point becomes the area's right edge in page
		        // coordinates.
		        if (pgWidth>0) {
		            pgWid = pgWidth;
                    if (txtRotation == "I") { pgWid = pgWid + pgXPos; }
		            pgHei = pgHeight;
		        } 
		        // For "I", curpos is stepped back by Width * 8 + bitmapWidthIncrement before
		        // placing. Only left alignment wraps. For example, curpos 100, Width 20 and
		        // increment 10 give -70, which wraps to pgWid 800 - 170 = 630. Center and right
		        // take the same step without wrapping, so curpos can go negative.
		        switch (txtRotation) {
		            case "I":
			            switch (alignment.ToString()) {
			                case "-1":
				                curpos = curpos - Width * 8 - bitmapWidthIncrement;
				                if (curpos < 0) {
				                    curpos = pgWid - Width * 8 - bitmapWidthIncrement;
				                }
				                break;
			                case "-2":
                                curpos = curpos - Width * 8 - bitmapWidthIncrement;                         
				                break;
			                case "-3":
                                curpos = curpos - Width * 8 - bitmapWidthIncrement;				           
				                break;
			            }
			            break;
		            // For "B", currentY is stepped back by Length plus the increment. A negative
		            // result wraps to the bottom bound less the same amount.
		            case "B":
			            currentY = currentY - Length - bitmapWidthIncrement; 
			            if (currentY<0) {
			                currentY = pgHei - Length - bitmapWidthIncrement;
			            }
			            break;
		        }
                // The field origin is taken after the pre-placement move, so for "I" and "B" it is
                // the already-advanced position. It is built at curpos and currentY, recalls the stored graphic by file
                // name at scale 1,1, and closes the field. FileName is inserted unchecked, so a
                // null name yields "^XGR:,1,1".
                strBitmap = "^FO" + curpos.ToString() + "," + currentY.ToString() + "^XGR:" + bitmapData.FileName + ",1,1" + "^FS";
		
		        // The command is appended to the shared output buffer. The text buffers used by
		        // FormBitmapWrap are not touched here.
		        formattedPrinterData.Append(strBitmap);	
		
		        // "N" and "R" advance after placement, rightward and downward, so the next bitmap
		        // starts past this one. "I" and "B" already moved before placement. Any other
		        // rotation leaves both positions unchanged.
		        switch (txtRotation) {
		            case "N":
                        curpos += Width * 8 + bitmapWidthIncrement;
			            break;
		            case "R":
			            currentY = currentY + Length + bitmapWidthIncrement; 
			            break;
		        }
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        #endregion Private Methods

        #region Service Object Methods

        #region OPOS Common Methods

        public override bool DeviceEnabled
        {
            get
            {
                return base.DeviceEnabled;
            }

            //'Desc : Set whether the device is enabled or disabled.
            set
            {
                // Setting the same state again does nothing, so settings are not re-sent on a
                // repeated enable.
                if (value != base.DeviceEnabled)
                {
                    // The base flag is updated before the printer is initialised. If PrintData or
                    // FontInitialize throws, the base already reports the new state.
                    base.DeviceEnabled = value;
                    try
                    {
                        if (value)
                        {
                            // The power state comes from GetOnline when enabling. The flags reset
                            // here are read by other members of the class.
                            base.Properties.PowerState = GetOnline();
                            initialize = true;
                            initializePM = false;
                            // The mode test is case-insensitive because it goes through ToUpper.
                            // In the kiosk branch initialize stays true; the standard branch
                            // clears it after the settings are sent.
                            if (operationMode.ToUpper() == ("KIOSK"))
                            {
                                if (this.isContinuous)
                                {
                                    // The settings string depends on isContinuous and is sent with
                                    // PrintData's second argument true. Fonts are initialised only
                                    // after the settings are sent.
                                    PrintData(LoadKioskPrinterSettings_Continuous(), true);
                                }
                                else
                                {
                                    PrintData(LoadKioskPrinterSettings_NonContinuous(), true);
                                }
                                FontInitialize(0);
                            }
                            else
                            {
                                if (this.isContinuous)
                                {
                                    PrintData(LoadPrinterSettings_Continuous(),true);
                                }
                                else
                                {
                                    PrintData(LoadPrinterSettings_NonContinuous(),true);
                                }
                                initialize = false;
                                FontInitialize(0);
                            }
                            // Runs only after a successful enable; a throw above skips it.
                            DoPropertiesLogAfterEnable();
                        }
                        else
                        {
                            // Disabling sends no data; it only records the power state from
                            // GetOffOffline.
                            base.Properties.PowerState = GetOffOffline();
                        }
                    }
                    catch (System.Exception ex)
                    {
                        throw ex;
                    }
                }
            }
        }

        public override bool AsyncMode
        {
            get
            {
               
                return base.AsyncMode;
            }
            set
            {
                // If the device is not both claimed and enabled, the value is dropped without an
                // error and the getter keeps returning the old mode.
                if (this.Claimed && this.DeviceEnabled)
                {
                    base.AsyncMode = value;
                    // CapTransaction is always the inverse of the async mode just set.
                    if (value == true)
                    {
                        base.Properties.CapTransaction = false;
                    }
                    else
                    {
                        base.Properties.CapTransaction = true;
                    }
                    // The old status timer is disposed before a new one is created, so only one
                    // timer calls ThreadFunction. This happens on every accepted set, even when
                    // the mode is unchanged.
                    if (this.objStatusTimer != null)
                    {
                        objStatusTimerCallback = null;
                        this.objStatusTimer.Dispose();
                    }
                    objStatusTimerCallback = new TimerCallback(ThreadFunction);
                    // The new timer starts after dueTimeInterval and repeats every periodInterval,
                    // with a null state object.
                    this.objStatusTimer = new System.Threading.Timer(objStatusTimerCallback, null, this.dueTimeInterval, this.periodInterval);
                }

            }
        }
        #endregion OPOS Common Methods

        #region OPOSPOSPrinter Properties

        //'Desc : Set whether printer cartridge notification is enabled or disabled
        public override PrinterCartridgeNotify CartridgeNotify
        {
            get
            {
                return base.CartridgeNotify;
            }

            set
            {
                // Like most setters here, this writes to the base only when the value differs, so
                // repeated assignments have no effect.
                if (value != base.CartridgeNotify)
                {
                    base.CartridgeNotify = value;
                }
            }
        }

        public override bool FlagWhenIdle
        {
            get
            {
                return base.FlagWhenIdle;
            }

            set
            {
                if (value != base.FlagWhenIdle)
                {
                    base.FlagWhenIdle = value;
                }
            }
        }
        //'Desc : Hold or release events that result from changing the state of the service object
        public override bool FreezeEvents
        {
            get
            {
                return base.FreezeEvents;
            }

            set
            {
                if (value != base.FreezeEvents)
                {
                    base.FreezeEvents = value;
                }
            }
        }
        
        //Desc : Set the character set used by the printer, Character set number of the selected codepage
        public override int CharacterSet
        {
            get
            {
                return base.CharacterSet;
            }

            set
            {
                // The comparison goes through this.CharacterSet, whose getter returns the base
                // value.
                if (value != this.CharacterSet)
                {
                    // hsCurrFontCharacterSet holds character-set numbers as strings, so the value
                    // is matched by its decimal text. A set the current font lacks is logged and
                    // rejected with ErrorCode.Illegal.
                    if (hsCurrFontCharacterSet.ContainsValue(value.ToString()) == false)
                    {
                        LogInfo("Exception:", "Selected Font doesn't support the Character Set" + " " + value.ToString() + ":" + ErrorCode.Illegal.ToString() + " Exception");
                        throw new PosControlException("Selected Font doesn't support the Character Set" + " " + value.ToString(), ErrorCode.Illegal);
                    }
                    else
                    {
                        base.CharacterSet = value;
                        // 128, 129 and 130 mark the capability as Unicode; any other set, for
                        // example 437, marks it as Ascii. Both branches also copy the value into
                        // base.Properties.CharacterSet.
                        switch(base.CharacterSet.ToString())
                        {
                            case "128":
                            case "129":
                            case "130":
                                base.Properties.CapCharacterSet = CharacterSetCapability.Unicode;
                                base.Properties.CharacterSet = value;
                                break;
                            default:
                                base.Properties.CapCharacterSet = CharacterSetCapability.Ascii;
                                base.Properties.CharacterSet = value;    
                                break;
                        }
                    }
                }
            }
        }
        //Desc : Enable or disable the character set mapping
        public override bool MapCharacterSet
        {
            get
            {
                return base.MapCharacterSet;
            }

            set
            {
                if (value != base.MapCharacterSet)
                {
                    base.MapCharacterSet = value;
                }
            }
        }

        //Desc : Set the mapping unit for positioning within the printer
        public override MapMode MapMode
        {
            get
            {
                return base.MapMode;
            }

            set
            {
                if (value != base.MapMode)
                {
                    // A new mapping unit changes how line measurements convert, so the
                    // line-character list is rebuilt first. The receipt line properties are then
                    // reapplied from the default font.
                    base.MapMode = value;
                    SetRecLineCharsList();
                    // defaultFont is converted to int and boxed before lookup, so it matches an
                    // int key in hsFont rather than its text form.
                    var fontFace = ((FontTypeFace)(hsFont[(object)Convert.ToInt32(defaultFont)]));

                    SetReceiptLineProperties(fontFace);
                }
            }
        }

        //Desc : Get or set the print X coordinate
        public override int PageModeHorizontalPosition
        {
            get
            {
                return base.PageModeHorizontalPosition;
            }

            set
            {
                if (value != base.PageModeHorizontalPosition)
                {
                    base.PageModeHorizontalPosition = value;
                }
            }
        }

        //Desc : Get or set the print Y coordinate
        public override int PageModeVerticalPosition
        {
            get
            {
                return base.PageModeVerticalPosition;
            }

            set
            {
                if (value != base.PageModeVerticalPosition)
                {
                    base.PageModeVerticalPosition = value;
                }
            }
        }

        //Desc : Get or set the print area used in page mode
        public override Rectangle PageModePrintArea
        {
            get
            {
                return base.PageModePrintArea;
            }

            set
            {
                // The area is checked against pageWidth and labelLength on every set, even an
                // unchanged one. An edge exactly on the limit is accepted: X 82 with Width 750 on
                // pageWidth 832 passes, while X 100 gives 850 and throws Illegal.
                if (value.Width + value.X > this.pageWidth || value.Height + value.Y > this.labelLength)
                {
                    LogInfo("Exception:", "Page Mode Area out of boundary" + ":" + ErrorCode.Illegal.ToString() + " Exception");
                    throw new PosControlException("Page Mode Area out of boundary", ErrorCode.Illegal);
                }
                base.PageModePrintArea = value;
            }
        }

        //Desc : Get or set the page mode print direction
        public override PageModePrintDirection PageModePrintDirection
        {
            get
            {
                return base.PageModePrintDirection;
            }

            set
            {
                if (value != base.PageModePrintDirection)
                {
                    base.PageModePrintDirection = value;
                }
            }
        }

        //Desc : Get or set the station to print to the page mode buffer
        public override PrinterStation PageModeStation
        {
            get
            {
                return base.PageModeStation;
            }

            set
            {
                if (value != base.PageModeStation)
                {
                    base.PageModeStation = value;
                }
            }
        }

        //Desc : Get or set the currently selected ink or toner color ribbon cartridge
        public override PrinterColors RecCurrentCartridge
        {
            get
            {
                return base.RecCurrentCartridge;
            }

            set
            {
                if (value != base.RecCurrentCartridge)
                {
                    base.RecCurrentCartridge = value;
                }
            }
        }

        //Desc : Set the print quality
        public override bool RecLetterQuality
        {
            get
            {
                return base.RecLetterQuality;
            }

            set
            {
                if (value != base.RecLetterQuality)
                {
                    base.RecLetterQuality = value;
                }
            }
        }

        //Desc : Set the the number of columns to print for the receipt
        public override int RecLineChars
        {
            get
            {
                return base.RecLineChars;
            }

            set
            {
                if (value != base.RecLineChars)
                {
                    base.RecLineChars = value;
                }
            }
        }

        //Desc : Set the the number of pels per line to print for the receipt
        public override int RecLineHeight
        {
            get
            {
                return base.RecLineHeight;
            }

            set
            {
                if (value != base.RecLineHeight)
                {
                    base.RecLineHeight = value;
                }
            }
        }

        //Desc : Set the additional number of pels between receipt lines
        public override int RecLineSpacing
        {
            get
            {
                return base.RecLineSpacing;
            }

            set
            {
                if (value != base.RecLineSpacing)
                {
                    base.RecLineSpacing = value;
                }
            }
        }

        //Desc : Set  whether or not the margin is to be turned on and output to the device is to be rotated 90 degrees counter-clockwise
        public override Rotation RotateSpecial
        {
            get
            {
                return base.RotateSpecial;
            }

            set
            {
                if (value != base.RotateSpecial)
                {
                    base.RotateSpecial = value;
                }
            }
        }

        #endregion OPOSPOSPrinter Properties

        #region OPOSPOSPrinter Capabilites

        //Desc :Paper cut capability of the device in the receipt station
        public override bool CapRecPaperCut
        {
            // Read-only capability that passes the base value through unchanged, as do the
            // capability and status getters below.
            get
            {
                return base.CapRecPaperCut;
            }
        }
        //Desc :Compare firmware version capability of the device
        public override bool CapCompareFirmwareVersion
        {
            get
            {
                return base.CapCompareFirmwareVersion;
            }
        }
        //Desc :Update firmware capability of the device
        public override bool CapUpdateFirmware
        {
            get
            {
                return base.CapUpdateFirmware;
            }
        }
        //Desc :Returns the power reporting capability of the device.
        public override PowerReporting CapPowerReporting
        {
            get
            {
                return base.CapPowerReporting;
            }
        }
        //Desc :Returns the capability of getting statistics data.
        public override bool CapStatisticsReporting
        {
            get
            {
                return base.CapStatisticsReporting;
            }
        }
        //Desc :Update statistics capability of the device
        public override bool CapUpdateStatistics
        {
            get
            {
                return base.CapUpdateStatistics;
            }
        }
         
        #endregion OPOSPOSPrinter Capabilites

        #region OPOSPOSPrinter Status

        //Desc :Printer description
        public override string ServiceObjectDescription
        {
            get
            {
                return base.ServiceObjectDescription;
            }
        }

        //Desc :Returns the version number of this Opos ServiceObject.
        public override Version ServiceObjectVersion
        {
            get
            {
                return base.ServiceObjectVersion;
            }
        }

        //Desc : Current power state
        public override PowerState PowerState
        {
            get
            {
                // Written only by the DeviceEnabled setter, through base.Properties.PowerState.
                return base.PowerState;
            }


        }

        //'Desc :cartridge state of the printer Receipt station
        public override PrinterCartridgeStates RecCartridgeState
        {
            get
            {

                return base.RecCartridgeState;
            }


        }

        #endregion OPOSPOSPrinter Status

        #endregion Service Object Methods

        #region "Custom Defined Properties  "
        //'Desc:Enable the print manager and connect to the remote server
        public bool PMEnabled
        {
            get
            {
                return this.printManagerEnabled;
            }
            set
            {
                // The flag is stored first so ConnectRemoteServer sees the new value. A connection
                // attempt follows every assignment, including setting it to false.
                this.printManagerEnabled = value;
                this.ConnectRemoteServer();
            }
        }

        //Desc:set with Print Server Object's LogSwitch Property
        public string LogSwitch
        {
            get
            {
                return this.logSwitch;
            }
            set
            {
                // Plain storage like the server, port, logical name and log file properties below.
                // Changing them does not reconnect until PMEnabled is set again or a printer-list
                // property is read.
                this.logSwitch = value;
            }
        }

        //'Desc:set with Print Server Object's SendToDefaultPrinter Property
        public bool SendToAnyPrinter
        {
            get
            {
                return this.sndToDefaultPrinter;
            }
            set
            {
                this.sndToDefaultPrinter = value;
            }
        }

        //'Desc:set with Print Server Object's RemoteServerName Property
        public string RemoteServerName
        {
            get
            {
                return this.remoteServerName;
            }
            set
            {
                this.remoteServerName = value;
            }
        }

        //'Desc:set with Print Server Object's RemotePortNo Property
        public string RemotePortNo
        {
            get
            {
                return this.remotePortNo;
            }
            set
            {
                this.remotePortNo = value;
            }
        }

        //'Desc:set with Print Server Object's PrinterLogicalName Property
        public string PrnLogicalName
        {
            get
            {
                return this.printerLogicalName;
            }
            set
            {
                this.printerLogicalName = value;
            }
        }

        //'Desc:set with Print Server Object's LogFile Property
        public string LogFile
        {
            get
            {
                return this.logFile;
            }
            set
            {
                this.logFile = value;
            }
        }

        
        //'Desc:Connect to the print server when the print manager is enabled; returns an empty string
        public string AvalibleCPCLPrinters
        {
            get
            {
                // Reading this property has a side effect: with the print manager enabled it
                // reconnects to the remote server. Both branches return an empty string.
                if (this.PMEnabled)
                {
                    this.ConnectRemoteServer();
                    return string.Empty;
                }
                else
                {
                    return string.Empty;
                }

            }
            // Assignments are ignored.
            set
            {
                //NA
            }

        }

        /// <summary>
        /// Behaves the same as AvalibleCPCLPrinters: it reconnects when the print manager is
        /// enabled and always returns an empty string.
        /// </summary>
        public string AvalibleZPLPrinters
        {
            get
            {
                if (this.PMEnabled)
                {
                    this.ConnectRemoteServer();
                    return string.Empty;
                }
                else
                {
                    return string.Empty;
                }

            }
            set
            {
                //NA
            }

        }

        //'Desc:to check if printer is ready to print or not
        public int IsPrinterReady
        {
            get
            {
                // Each read queries the printer again through ChkPrinterIsReady; no result is
                // cached. The setter ignores assignments.
                return this.ChkPrinterIsReady();
            }
            set
            {
                 //NA
            }

        }
        public bool PMObject
        {
            get
            {
                return this.prnMgrObj;
            }
            set
            {
                // Only stores the flag. Unlike PMEnabled, it does not connect to the remote
                // server.
                this.prnMgrObj = value;
            }
        }
        #endregion
    }
}
