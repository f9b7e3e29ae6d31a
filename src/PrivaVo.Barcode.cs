using System;
using Microsoft.PointOfService;
using Microsoft.PointOfService.BaseServiceObjects;

namespace PosPrinterSO
{
    public partial class PrivaVo : PosPrinterBase
    {
        #region Barcode Commands

        /// <summary>
        /// Builds the ZPL barcode command that goes between ^FO and ^FD: ^BY with the narrow bar
        /// width BarcodeDetails measured and a 3:1 ratio, then the symbology's command in the
        /// current orientation, with the bar height and the interpretation line (printed or not,
        /// above or below). For QR Code and Data Matrix height is the module size. OCR-A and
        /// OCR-B are printed as text in fonts H and E.
        /// </summary>
        private string ComposeBarcode(BarCodeSymbology symbology, int height, BarCodeTextPosition textPosition)
        {
            try
            {
                string textLine = "N,N";
                if (textPosition == BarCodeTextPosition.Above)
                {
                    textLine = "Y,Y";
                }
                else if (textPosition == BarCodeTextPosition.Below)
                {
                    textLine = "Y,N";
                }

                string strBarcode = "^BY" + barcodeNarrowWidth + ",3";
                string orientHeight = txtRotation + "," + height + ",";
                switch (symbology)
                {
                    case BarCodeSymbology.Codabar:
                        strBarcode += "^BK" + txtRotation + ",N," + height + "," + textLine + ",A,A";
                        break;
                    case BarCodeSymbology.Code128:
                    case BarCodeSymbology.Code128Parsed:
                        strBarcode += "^BC" + orientHeight + textLine + ",N,N";
                        break;
                    case BarCodeSymbology.Ean128:
                        // Mode D: UCC/EAN-128 with FNC1 and the subsets chosen by the printer.
                        strBarcode += "^BC" + orientHeight + textLine + ",N,D";
                        break;
                    case BarCodeSymbology.Code93:
                        strBarcode += "^BA" + orientHeight + textLine + ",N";
                        break;
                    case BarCodeSymbology.EanJan13:
                    case BarCodeSymbology.Ean13S:
                        strBarcode += "^BE" + orientHeight + textLine;
                        break;
                    case BarCodeSymbology.EanJan8:
                    case BarCodeSymbology.Ean8S:
                        strBarcode += "^B8" + orientHeight + textLine;
                        break;
                    case BarCodeSymbology.Upca:
                    case BarCodeSymbology.Upcas:
                    case BarCodeSymbology.Upcd1:
                    case BarCodeSymbology.Upcd2:
                    case BarCodeSymbology.Upcd3:
                    case BarCodeSymbology.Upcd4:
                    case BarCodeSymbology.Upcd5:
                        strBarcode += "^BU" + orientHeight + textLine + ",Y";
                        break;
                    case BarCodeSymbology.Upce:
                    case BarCodeSymbology.Upces:
                        strBarcode += "^B9" + orientHeight + textLine + ",Y";
                        break;
                    case BarCodeSymbology.Itf:
                        strBarcode += "^B2" + orientHeight + textLine + ",N";
                        break;
                    case BarCodeSymbology.TF:
                        strBarcode += "^BJ" + orientHeight + textLine;
                        break;
                    case BarCodeSymbology.Pdf417:
                        // The ^BY height is the whole symbol; the printer divides it among the rows.
                        strBarcode += "," + height + "^B7" + txtRotation;
                        break;
                    case BarCodeSymbology.Gs1DataBar:
                        strBarcode += "^BR" + txtRotation + ",1," + barcodeNarrowWidth + ",1," + height;
                        break;
                    case BarCodeSymbology.Gs1DataBarExpanded:
                        strBarcode += "^BR" + txtRotation + ",6," + barcodeNarrowWidth + ",1," + height + ",22";
                        break;
                    case BarCodeSymbology.MaxiCode:
                        // Mode 4: a standard symbol for any data.
                        strBarcode = "^BD4,1,1";
                        break;
                    case BarCodeSymbology.QRCode:
                        // ^BQ prints upright only: model 2 with height as the magnification.
                        strBarcode = "^BQN,2," + height;
                        break;
                    case BarCodeSymbology.DataMatrix:
                        strBarcode = "^BX" + orientHeight + "200";
                        break;
                    case BarCodeSymbology.Ocra:
                        strBarcode = "^AH" + txtRotation;
                        break;
                    case BarCodeSymbology.Ocrb:
                        strBarcode = "^AE" + txtRotation;
                        break;
                    default:
                        strBarcode += "^B3" + txtRotation + ",N," + height + "," + textLine;
                        break;
                }

                return strBarcode;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Asks the printer for the size of a QR Code or Data Matrix symbol: a format holding ^HB
        /// is measured instead of printed, and the printer answers with the bounding box of its
        /// fields, &lt;STX&gt;x1,y1,x2,y2&lt;ETX&gt; and CRLF. The field is composed as
        /// BarcodePrint composes it, at the origin. The raw reply is returned; "" when none came.
        /// </summary>
        private string getActualWidthHeightViaHBCmd(string data, int height, BarCodeSymbology symbology)
        {
            // The query is a format of its own, so an open immediate label is closed first, as
            // CheckHealth External does.
            if (printImmediate)
            {
                MoveNextLabel();
                printImmediate = false;
                printImmediateXA = true;
            }
            string strQuery = "^XA^HB^FO0,0" + ComposeBarcode(symbology, height, BarCodeTextPosition.None) + "^FD";
            if (symbology == BarCodeSymbology.QRCode)
            {
                strQuery += "QA,";
            }
            return QueryPrinter(strQuery + data + "^FS^XZ");
        }

        #endregion
    }
}
