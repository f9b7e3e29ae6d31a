// Stands in for the POS for .NET framework: the property store behind PosPrinterBase. What the
// service object writes here (PowerState, RecEmpty, CoverOpen, DeviceName, ...) is what the
// matching public property of PosPrinterBase returns.
using System;
using System.Drawing;

namespace Microsoft.PointOfService.BaseServiceObjects
{
    /// <summary>
    /// Holds only receipt-station and shared settings plus CapJrnPresent. The library class also
    /// carries the journal and slip properties, such as JrnEmpty and SlpEmpty, which this stub
    /// lacks.
    /// </summary>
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
        public bool CapJrnPresent { get; set; }
        public bool CapRecPaperCut { get; set; }
        public bool CapRecPresent { get; set; }
        public bool CapTransaction { get; set; }
        public bool CoverOpen { get; set; }
        public string DeviceDescription { get; set; } = string.Empty;
        public string DeviceName { get; set; } = string.Empty;
        public string ErrorString { get; set; } = string.Empty;
        public string[] FontTypefaceList { get; set; } = new string[0];
        public Point PageModeArea { get; set; }
        public PowerState PowerState { get; set; }
        public bool RecEmpty { get; set; }
        public int[] RecLineCharsList { get; set; } = new int[0];
        public int RecLineWidth { get; set; }
        public bool RecNearEnd { get; set; }
    }
}
