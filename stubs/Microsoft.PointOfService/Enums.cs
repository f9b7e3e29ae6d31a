// Stands in for the POS for .NET framework: the enumerations the service object uses.
namespace Microsoft.PointOfService
{
    /// <summary>
    /// Members count up from 0 here. The library uses the UnifiedPOS codes (Closed 101, Extended
    /// 114) and also has Claimed, NoService, NoHardware, NoExist, Exists and Busy.
    /// </summary>
    public enum ErrorCode
    {
        Success = 0,
        Closed,
        NotClaimed,
        Disabled,
        Illegal,
        Offline,
        Failure,
        Timeout,
        Extended
    }

    public enum ControlState
    {
        Closed,
        Idle
    }

    /// <summary>
    /// Only None and Receipt here, with Receipt as 1. The library also has Journal and Slip, and
    /// its Receipt is 2.
    /// </summary>
    public enum PrinterStation
    {
        None,
        Receipt
    }

    public enum PowerState
    {
        Unknown,
        Online,
        Offline,
        OffOffline
    }

    public enum PowerNotification
    {
        Disabled,
        Enabled
    }

    public enum PowerReporting
    {
        None
    }

    public enum BarCodeSymbology
    {
        Codabar,
        Code128,
        Code128Parsed,
        Code39,
        Code93,
        DataMatrix,
        Ean128,
        Ean13S,
        Ean8S,
        EanJan13,
        EanJan8,
        Gs1DataBar,
        Gs1DataBarExpanded,
        Itf,
        MaxiCode,
        Maxicode = MaxiCode,
        Ocra,
        Ocrb,
        Pdf417,
        QRCode,
        TF,
        Upca,
        Upcas,
        Upcd1,
        Upcd2,
        Upcd3,
        Upcd4,
        Upcd5,
        Upce,
        Upces
    }

    public enum BarCodeTextPosition
    {
        None,
        Above,
        Below
    }

    // The service object compares these with the alignment numbers it is handed.
    public enum BarCodeAlignment
    {
        Center = -2,
        Right = -3
    }

    public enum PrintBitmapAlignment
    {
        Center = -2,
        Right = -3
    }

    public enum PageModePrintDirection
    {
        LeftToRight,
        RightToLeft,
        TopToBottom,
        BottomToTop,
        Left90,
        Right90,
        Rotate180
    }

    // A bit mask: the service object tests Rotate180 as a bit of the rotation mode.
    public enum PrintRotation
    {
        Normal = 0,
        Right90 = 1,
        Left90 = 2,
        Rotate180 = 4
    }

    public enum Rotation
    {
        Normal,
        Right90,
        Left90,
        Rotate180
    }

    public enum HealthCheckLevel
    {
        Internal,
        External,
        Interactive
    }

    public enum MapMode
    {
        Dots,
        Twips,
        English,
        Metric
    }

    public enum PrinterMarkFeeds
    {
        ToTakeUp,
        ToCutter,
        ToCurrentTopOfForm,
        ToNextTopOfForm
    }

    public enum PrinterTransactionControl
    {
        Transaction,
        Normal
    }

    public enum PageModePrintControl
    {
        PageMode,
        PrintSave,
        Cancel
    }

    public enum CharacterSetCapability
    {
        Ascii,
        Unicode
    }

    public enum BinaryConversion
    {
        Nibble,
        Decimal
    }

    public enum PrinterColors
    {
        None
    }

    public enum PrinterCartridgeStates
    {
        Unknown
    }

    public enum PrinterCartridgeNotify
    {
        Disabled,
        Enabled
    }
}
