// Stands in for the POS for .NET framework: the property store behind PosPrinterBase. What the
// service object writes here (PowerState, RecEmpty, CoverOpen, DeviceName, ...) is what the
// matching public property of PosPrinterBase returns.
using System;
using System.Drawing;

namespace Microsoft.PointOfService.BaseServiceObjects
{
    public class PosPrinterProperties
    {
        public bool FreezeEvents { get; set; }
        public bool AsyncMode { get; set; }
        public PrinterCartridgeNotify CartridgeNotify { get; set; }
        public bool FlagWhenIdle { get; set; }
        public int CharacterSet { get; set; }
        public bool MapCharacterSet { get; set; }
        public MapMode MapMode { get; set; }
        public int PageModeHorizontalPosition { get; set; }
        public int PageModeVerticalPosition { get; set; }
        public Rectangle PageModePrintArea { get; set; }
        public PageModePrintDirection PageModePrintDirection { get; set; }
        public PrinterStation PageModeStation { get; set; }
        public PrinterColors RecCurrentCartridge { get; set; }
        public bool RecLetterQuality { get; set; }
        public int RecLineChars { get; set; }
        public int RecLineHeight { get; set; }
        public int RecLineSpacing { get; set; }
        public Rotation RotateSpecial { get; set; }
        public PowerNotification PowerNotify { get; set; }
        public CharacterSetCapability CapCharacterSet { get; set; }
        public bool CapCompareFirmwareVersion { get; set; }
        public bool CapConcurrentJrnRec { get; set; }
        public bool CapConcurrentJrnSlp { get; set; }
        public bool CapConcurrentPageMode { get; set; }
        public bool CapConcurrentRecSlp { get; set; }
        public bool CapCoverSensor { get; set; }
        public bool CapJrn2Color { get; set; }
        public bool CapJrnBold { get; set; }
        public bool CapJrnCartridgeSensor { get; set; }
        public bool CapJrnColor { get; set; }
        public bool CapJrnDHigh { get; set; }
        public bool CapJrnDWide { get; set; }
        public bool CapJrnDWideDHigh { get; set; }
        public bool CapJrnEmptySensor { get; set; }
        public bool CapJrnItalic { get; set; }
        public bool CapJrnNearEndSensor { get; set; }
        public bool CapJrnPresent { get; set; }
        public bool CapJrnUnderline { get; set; }
        public bool CapMapCharacterSet { get; set; }
        public PowerReporting CapPowerReporting { get; set; }
        public bool CapRec2Color { get; set; }
        public bool CapRecBarCode { get; set; }
        public bool CapRecBitmap { get; set; }
        public bool CapRecBold { get; set; }
        public bool CapRecCartridgeSensor { get; set; }
        public bool CapRecColor { get; set; }
        public bool CapRecDHigh { get; set; }
        public bool CapRecDWide { get; set; }
        public bool CapRecDWideDHigh { get; set; }
        public bool CapRecEmptySensor { get; set; }
        public bool CapRecItalic { get; set; }
        public bool CapRecLeft90 { get; set; }
        public bool CapRecMarkFeed { get; set; }
        public bool CapRecNearEndSensor { get; set; }
        public bool CapRecPageMode { get; set; }
        public bool CapRecPaperCut { get; set; }
        public bool CapRecPresent { get; set; }
        public bool CapRecRight90 { get; set; }
        public bool CapRecRotate180 { get; set; }
        public bool CapRecRuledLine { get; set; }
        public bool CapRecStamp { get; set; }
        public bool CapRecUnderline { get; set; }
        public bool CapSlp2Color { get; set; }
        public bool CapSlpBarCode { get; set; }
        public bool CapSlpBitmap { get; set; }
        public bool CapSlpBold { get; set; }
        public bool CapSlpBothSidesPrint { get; set; }
        public bool CapSlpCartridgeSensor { get; set; }
        public bool CapSlpColor { get; set; }
        public bool CapSlpDHigh { get; set; }
        public bool CapSlpDWide { get; set; }
        public bool CapSlpDWideDHigh { get; set; }
        public bool CapSlpEmptySensor { get; set; }
        public bool CapSlpFullSlip { get; set; }
        public bool CapSlpItalic { get; set; }
        public bool CapSlpLeft90 { get; set; }
        public bool CapSlpNearEndSensor { get; set; }
        public bool CapSlpPageMode { get; set; }
        public bool CapSlpPresent { get; set; }
        public bool CapSlpRight90 { get; set; }
        public bool CapSlpRotate180 { get; set; }
        public bool CapSlpRuledLine { get; set; }
        public bool CapSlpUnderline { get; set; }
        public bool CapStatisticsReporting { get; set; }
        public bool CapTransaction { get; set; }
        public bool CapUpdateFirmware { get; set; }
        public bool CapUpdateStatistics { get; set; }
        public int[] CharacterSetList { get; set; } = new int[0];
        public string CheckHealthText { get; set; } = string.Empty;
        public int Compatibility { get; set; }
        public bool CoverOpen { get; set; }
        public string DeviceDescription { get; set; } = string.Empty;
        public string DeviceName { get; set; } = string.Empty;
        public int ErrorLevel { get; set; }
        public PrinterStation ErrorStation { get; set; }
        public string ErrorString { get; set; } = string.Empty;
        public string[] FontTypefaceList { get; set; } = new string[0];
        public PrinterCartridgeStates JrnCartridgeState { get; set; }
        public PrinterColors JrnCurrentCartridge { get; set; }
        public bool JrnEmpty { get; set; }
        public bool JrnLetterQuality { get; set; }
        public int JrnLineChars { get; set; }
        public int[] JrnLineCharsList { get; set; } = new int[0];
        public int JrnLineHeight { get; set; }
        public int JrnLineSpacing { get; set; }
        public int JrnLineWidth { get; set; }
        public bool JrnNearEnd { get; set; }
        public int OutputId { get; set; }
        public Point PageModeArea { get; set; }
        public int PageModeDescriptor { get; set; }
        public PowerState PowerState { get; set; }
        public Rotation[] RecBarCodeRotationList { get; set; } = new Rotation[0];
        public Rotation[] RecBitmapRotationList { get; set; } = new Rotation[0];
        public PrinterCartridgeStates RecCartridgeState { get; set; }
        public bool RecEmpty { get; set; }
        public int[] RecLineCharsList { get; set; } = new int[0];
        public int RecLineWidth { get; set; }
        public int RecLinesToPaperCut { get; set; }
        public bool RecNearEnd { get; set; }
        public int RecSidewaysMaxChars { get; set; }
        public int RecSidewaysMaxLines { get; set; }
        public string ServiceObjectDescription { get; set; } = string.Empty;
        public Version ServiceObjectVersion { get; set; } = new Version();
    }
}
