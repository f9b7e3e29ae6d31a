// Stands in for the POS for .NET framework: the print results, and the operations that
// TransactionPrint, RotatePrint and PageModePrint collect between their begin and end.
using System.Collections.ObjectModel;
using System.Drawing;

namespace Microsoft.PointOfService.BaseServiceObjects
{
    public class PrintResults
    {
        public ErrorCode ErrorCode { get; set; }

        public int ErrorCodeExtended { get; set; }

        public string ErrorString { get; set; }

        public PrinterStation PrinterStation { get; set; }
    }

    // The printer settings in force when an operation was collected.
    public class PrinterState
    {
        public PageModePrintDirection PageModePrintDirection { get; set; }

        public Rectangle PageModePrintArea { get; set; }

        public int PageModeHorizontalPosition { get; set; }

        public int PageModeVerticalPosition { get; set; }

        public PrintRotation RecRotationMode { get; set; }
    }

    // The service object tells operations apart by the type name that ToString() returns.
    public abstract class PrintOperation
    {
        protected PrintOperation(PrinterStation station, PrinterState state)
        {
            Station = station;
            State = state;
        }

        public PrinterStation Station { get; }

        public PrinterState State { get; }
    }

    public class PrintNormalOperation : PrintOperation
    {
        public PrintNormalOperation(PrinterStation station, PrinterState state, string data)
            : base(station, state)
        {
            Data = data;
        }

        public string Data { get; }
    }

    public class PrintBarCodeOperation : PrintOperation
    {
        public PrintBarCodeOperation(PrinterStation station, PrinterState state, string data, BarCodeSymbology symbology,
            int height, int width, int alignment, BarCodeTextPosition textPosition)
            : base(station, state)
        {
            Data = data;
            Symbology = symbology;
            Height = height;
            Width = width;
            Alignment = alignment;
            TextPosition = textPosition;
        }

        public string Data { get; }

        public BarCodeSymbology Symbology { get; }

        public int Height { get; }

        public int Width { get; }

        public int Alignment { get; }

        public BarCodeTextPosition TextPosition { get; }
    }

    public class PrintBitmapOperation : PrintOperation
    {
        public PrintBitmapOperation(PrinterStation station, PrinterState state, string fileName, int width, int alignment)
            : base(station, state)
        {
            FileName = fileName;
            Width = width;
            Alignment = alignment;
        }

        public string FileName { get; }

        public int Width { get; }

        public int Alignment { get; }
    }

    public class CutPaperOperation : PrintOperation
    {
        public CutPaperOperation(PrinterStation station, PrinterState state, int percentage)
            : base(station, state)
        {
            Percentage = percentage;
        }

        public int Percentage { get; }
    }

    public class MarkFeedOperation : PrintOperation
    {
        public MarkFeedOperation(PrinterStation station, PrinterState state, PrinterMarkFeeds type)
            : base(station, state)
        {
            Type = type;
        }

        public PrinterMarkFeeds Type { get; }
    }

    public class PageModePrintOperation : PrintOperation
    {
        public PageModePrintOperation(PrinterState state, PageModePrintCollection collection)
            : base(collection.Station, state)
        {
            Collection = collection;
        }

        public PageModePrintCollection Collection { get; }
    }

    public class RotatePrintOperation : PrintOperation
    {
        public RotatePrintOperation(PrinterState state, RotatePrintCollection collection)
            : base(collection.Station, state)
        {
            Collection = collection;
        }

        public RotatePrintCollection Collection { get; }
    }

    public class PrintOperationCollection : Collection<PrintOperation>
    {
        public PrintOperationCollection(PrinterStation station)
        {
            Station = station;
        }

        public PrinterStation Station { get; }
    }

    public class PageModePrintCollection : PrintOperationCollection
    {
        public PageModePrintCollection(PrinterStation station)
            : base(station)
        {
        }
    }

    public class RotatePrintCollection : PrintOperationCollection
    {
        public RotatePrintCollection(PrinterStation station, PrintRotation rotation)
            : base(station)
        {
            Rotation = rotation;
        }

        public PrintRotation Rotation { get; }
    }
}
