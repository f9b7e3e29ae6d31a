// Namespaces that the service object's files import but take no type from.
namespace ZPLBarcodeLib { }
namespace ZPLBarcode { }
namespace ZPLPrinter.ZPLBarcodeResourceManager { }
namespace Zebra.Epson.POSPrinter { }
namespace TorvoVoSO { }
namespace PosPrinterSO.Printer { }
