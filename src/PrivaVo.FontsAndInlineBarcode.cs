/*
 * Serializes transaction-mode print operations into one XML string and reads bitmap files byte for
 * byte so they can be embedded in that XML. It also builds the font table, keyed by font index,
 * from a font XML file, writing a default file when the file is missing or has no ZPL rows, and
 * checks each file-based font face against a file listing read from the printer. Inline barcode
 * escape sequences go through GetInlineBarcodeInfo, which turns them into a BarcodeInfo. From
 * there they go either to the validation methods or to the print path, which calls BarcodePrint
 * and then moves the instance's shared position fields back by one large line.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using System.Data;

using Microsoft.PointOfService;
using Microsoft.PointOfService.BaseServiceObjects;
using Microsoft.Win32;

namespace PosPrinterSO
{
    public partial class PrivaVo : PosPrinterBase
    {
        /// <summary>
        /// Builds one row per recognised operation, in collection order, with the operation tag
        /// first and its arguments as strings; columns that an operation does not fill stay null. A
        /// page-mode operation's own collection is converted by ConvertPageModeCollectionintoXML
        /// and stored as one string in SecondArg, so it ends up as escaped text inside this XML
        /// rather than as child elements.
        /// </summary>
        private string ConvertTransactionModeCollectionintoXML(PrintOperationCollection collection)
        {
            try
            {
                // Neither the DataSet nor the DataTable is named, so the XML root and row element
                // names are the ADO.NET defaults, and whatever reads this XML must expect those
                // names.
                DataSet dsCollection = new DataSet();
                DataTable dtCollection = new DataTable();

                // OprnName holds the operation tag; the nine Arg columns are positional, and their
                // meaning depends on the tag. For a BARCODE row, FirstArg is the station and
                // SeventhArg the text position.
                DataColumn dcColOpName, dcFirstArg, dcSecondArg, dcThirdArg, dcFourthArg, dcFifthArg, dcSixthArg, dcSeventhArg, dcEighthArg, dcNinthArg;

                dcColOpName = new DataColumn("OprnName", typeof(string));
                dcFirstArg = new DataColumn("FirstArg", typeof(string));
                dcSecondArg = new DataColumn("SecondArg", typeof(string));
                dcThirdArg = new DataColumn("ThirdArg", typeof(string));
                dcFourthArg = new DataColumn("FourthArg", typeof(string));
                dcFifthArg = new DataColumn("FifthArg", typeof(string));
                dcSixthArg = new DataColumn("SixthArg", typeof(string));
                dcSeventhArg = new DataColumn("SeventhArg", typeof(string));
                dcEighthArg = new DataColumn("EighthArg", typeof(string));
                dcNinthArg = new DataColumn("NinthArg", typeof(string));



                // The order in which columns are added fixes the index used by dtRow[n] below, so
                // inserting or reordering a column shifts the arguments of every case.
                dtCollection.Columns.Add(dcColOpName);
                dtCollection.Columns.Add(dcFirstArg);
                dtCollection.Columns.Add(dcSecondArg);
                dtCollection.Columns.Add(dcThirdArg);
                dtCollection.Columns.Add(dcFourthArg);
                dtCollection.Columns.Add(dcFifthArg);
                dtCollection.Columns.Add(dcSixthArg);
                dtCollection.Columns.Add(dcSeventhArg);
                dtCollection.Columns.Add(dcEighthArg);
                dtCollection.Columns.Add(dcNinthArg);

                DataRow dtRow;
                PageModePrintOperation objPageModeOpn;
                PrintBarCodeOperation objBarCode;
                PrintNormalOperation objNormalOpn;
                PrintBitmapOperation objBMPOpn;
                // Operations keep their collection order, and an operation whose type name matches
                // no case adds no row and raises no error.
                for (int i = 0; i < collection.Count; i++)
                {
                    PrintOperation objOpn = collection[i];
                    // The type name is the text after the last dot of ToString():
                    // "A.B.PrintNormalOperation" gives "PrintNormalOperation". With no dot,
                    // LastIndexOf returns -1, the start index becomes 0 and the whole string is
                    // used.
                    string opnName = objOpn.ToString().Substring(objOpn.ToString().LastIndexOf(".") + 1);
                    switch (opnName)
                    {
                        case "PageModePrintOperation":
                            dtRow = dtCollection.NewRow();
                            objPageModeOpn = (PageModePrintOperation)objOpn;
                            dtRow[0] = "PAGEMODE";
                            // An empty string rather than null, so GetXml still writes a FirstArg
                            // element for page-mode rows.
                            dtRow[1] = string.Empty;
                            // Recursion happens here: the nested collection is turned into its own
                            // XML string before this row is added.
                            dtRow[2] = ConvertPageModeCollectionintoXML(objPageModeOpn.Collection);
                            dtCollection.Rows.Add(dtRow);

                            break;

                        case "PrintBarCodeOperation":
                            objBarCode = (PrintBarCodeOperation)objOpn;
                            dtRow = dtCollection.NewRow();
                            dtRow[0] = "BARCODE";
                            // Each barcode argument is written with ToString(), so whoever reads
                            // the XML has to parse these strings back into their original types.
                            dtRow[1] = objBarCode.Station.ToString();
                            dtRow[2] = objBarCode.Data.ToString();
                            dtRow[3] = objBarCode.Symbology.ToString();
                            dtRow[4] = objBarCode.Height.ToString();
                            dtRow[5] = objBarCode.Width.ToString();
                            dtRow[6] = objBarCode.Alignment.ToString();
                            dtRow[7] = objBarCode.TextPosition.ToString();

                            dtCollection.Rows.Add(dtRow);

                            break;

                        case "PrintNormalOperation":

                            objNormalOpn = (PrintNormalOperation)objOpn;
                            dtRow = dtCollection.NewRow();
                            dtRow[0] = "NORMAL";
                            dtRow[1] = objNormalOpn.Station.ToString();
                            dtRow[2] = objNormalOpn.Data.ToString();

                            dtCollection.Rows.Add(dtRow);

                            break;

                        case "PrintBitmapOperation":

                            objBMPOpn = (PrintBitmapOperation)objOpn;
                            // A missing or unreadable bitmap file makes LoadBitmap throw, and the
                            // rethrow below ends the whole conversion with no XML returned.
                            dtRow = dtCollection.NewRow();
                            dtRow[0] = "BITMAP";
                            dtRow[1] = objBMPOpn.Station.ToString();
                            dtRow[2] = objBMPOpn.FileName.ToString();
                            dtRow[3] = objBMPOpn.Width.ToString();
                            dtRow[4] = objBMPOpn.Alignment.ToString();
                            // The bitmap file's content, a character a byte, is embedded in the
                            // row next to its file name.
                            dtRow[5] = LoadBitmap(objBMPOpn.FileName.ToString());
                            dtCollection.Rows.Add(dtRow);

                            break;

                        case "CutPaperOperation":
                            CutPaperOperation objCut = (CutPaperOperation)objOpn;
                            dtRow = dtCollection.NewRow();
                            dtRow[0] = "CUTPAPER";
                            // Percentage is stored without ToString(); the string-typed column
                            // converts the value when it is assigned.
                            dtRow[1] = objCut.Percentage;
                            dtCollection.Rows.Add(dtRow);
                            break;
                    }
                }

                // The table joins the DataSet only after every row is built, so a failure partway
                // through returns nothing rather than a partial document.
                dsCollection.Tables.Add(dtCollection);

                // GetXml writes no XML declaration and leaves out null columns, so each row
                // element carries only the arguments its case set.
                return dsCollection.GetXml();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns the whole file as one string whose length equals the file's byte count, because
        /// Latin-1 maps each byte to exactly one character: a 1,078-byte file gives a
        /// 1,078-character string.
        /// </summary>
        private string LoadBitmap(string fileName)
        {
            FileStream fsBitmap = null;
            StreamReader srBitmap = null;
            try
            {
                // A name that does not exist throws FileNotFoundException. Latin-1 makes one
                // character of each byte, so a binary bitmap comes through whole.
                fsBitmap = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                // Passing false turns off byte-order-mark detection, so leading bytes that look
                // like a UTF-8 or UTF-16 mark stay in the string instead of switching the decoder.
                srBitmap = new StreamReader(fsBitmap, Encoding.GetEncoding(28591), false);
                return srBitmap.ReadToEnd();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // The reader is closed first, and closing it also closes fsBitmap, so the second
                // Close does nothing more. The null checks cover a failure in the FileStream
                // constructor, where neither object exists.
                if (srBitmap != null)
                    srBitmap.Close();
                if (fsBitmap != null)
                    fsBitmap.Close();
            }
        }

        //This method is used to Set font type.
        private string[] SetFontTypeface()
        {
            // Finds the font XML file, reads its ZPL table and replaces hsFont with a new
            // Hashtable that maps each row's Font_Index to a FontTypeFace. It returns the face
            // names in row order. The printer's file listing is read on every call and used only
            // to warn about missing file-based faces; nothing is removed from the result because
            // of it.
            try
            {
                string strFonts = string.Empty;
                FontTypeFace objFontTypeFace;

                // When the registry value below exists, it replaces this default and is then used
                // as a prefix to which "Font.xml" is appended, so it needs a trailing separator: a
                // value of X\ gives X\Font.xml.
                string strFileName = "Font.xml";
                int COUNT = 0;
                // On a 64-bit system the key is read from the Wow6432Node view. pathCtrlAsmbly is
                // a field, so the chosen path stays set on the instance after this call.
                if (Utility.Utility.Is64BitOperatingSystem())
                {
                    pathCtrlAsmbly = "SOFTWARE\\Wow6432Node\\POSfor.Net\\ControlAssemblies";
                }
                else
                {
                    pathCtrlAsmbly = "SOFTWARE\\POSfor.Net\\ControlAssemblies";
                }

                // OpenSubKey returns null when the key is missing, and the default file name is
                // then kept.
                RegistryKey rk = Registry.LocalMachine.OpenSubKey(pathCtrlAsmbly);
                if (rk != null)
                {
                    if (rk.GetValue("ZebraPos") != null)
                    {
                        strFileName = rk.GetValue("ZebraPos").ToString();

                    }
                    rk.Close();
                    rk = null;
                }

                strFileName = strFileName + "Font.xml";

                DataSet dsFonts = new DataSet();

                // A missing file is first written with the default fonts, so ReadXml below always
                // has a file unless creating it threw.
                if (!File.Exists(strFileName))
                {
                    CreateFontXMLFile(strFileName);
                }

                // ReadXml infers the schema, so every cell is read as a string; this is why each
                // numeric column is passed through Convert.ToInt32 below.
                dsFonts.ReadXml(strFileName);
                
                // A placeholder empty table: when no table is named "ZPL", its zero rows lead to
                // the rebuild below.
                DataTable dt = new DataTable();
                for (int i = 0; i < dsFonts.Tables.Count; i++)
                {
                    if (dsFonts.Tables[i].TableName == "ZPL")
                    {
                        dt = dsFonts.Tables[i];
                        break;
                    }
                }

                // The rebuild overwrites the whole file through FileMode.Create, so the CPCL table
                // and any edited values are replaced by the defaults. The file is then read again
                // into the same DataSet, which still holds the tables from the first read.
                if (dt.Rows.Count == 0)
                {
                    CreateFontXMLFile(strFileName);

                    dsFonts.ReadXml(strFileName);


                    for (int i = 0; i < dsFonts.Tables.Count; i++)
                    {
                        if (dsFonts.Tables[i].TableName == "ZPL")
                        {
                            dt = dsFonts.Tables[i];
                            break;
                        }
                    }
                }

                // NUL characters are trimmed from both ends and the reply is uppercased, so the
                // IndexOf test below ignores case. An empty reply leaves this string empty, which
                // turns the availability test off.
                string strNotSupported = "", strPrinterFonts = GetFontInfoFromPrinter().Trim((char)0).ToUpper();
                // The array holds one slot per row, and each row fills exactly one slot in the
                // loop below.
                COUNT = dt.Rows.Count;
                int colCount = dt.Columns.Count;
                string[] strFontList = new string[COUNT];
                hsFont = new Hashtable();
                // CreateFontXMLFile writes ten columns for ZPL. A file whose ZPL table has any
                // other column count returns an array of COUNT nulls and leaves hsFont empty, with
                // no error.
                if (COUNT > 0 && colCount == 10)
                {
                    int i = 0;
                    foreach (DataRow dr in dt.Rows)
                    {
                        // Convert.ToInt32 throws FormatException on a non-numeric cell.
                        // Hashtable.Add throws ArgumentException when two rows share a Font_Index.
                        // Both reach the caller.
                        int fontIndex = Convert.ToInt32(dr["Font_Index"].ToString());
                        // objFontTypeFace is filled field by field without new, which C# allows
                        // only for a struct. Each Add therefore boxes a copy, and reusing the
                        // variable for the next row does not change entries already stored.
                        objFontTypeFace.FontFace = dr["Font_Face"].ToString();
                        objFontTypeFace.CharacterSetNumber = dr["CharacterSetNumber"].ToString();
                        objFontTypeFace.FontSize = Convert.ToInt32(dr["Font_Size"].ToString());
                        objFontTypeFace.FontHeight = Convert.ToInt32(dr["Font_Height"].ToString());
                        objFontTypeFace.FontWidth = Convert.ToInt32(dr["Font_Width"].ToString());
                        objFontTypeFace.InterCharGap = Convert.ToInt32(dr["Char_Gap_Width"].ToString());
                        objFontTypeFace.LineHeight = Convert.ToInt32(dr["Line_Height"].ToString());
                        objFontTypeFace.TotalCharWidth = Convert.ToInt32(dr["Total_Char_Width"].ToString());
                        objFontTypeFace.RightToLeft = dr["RightToLeft"].ToString();

                        // Both branches store the font the same way, so every face is kept; a face
                        // that is not built in is looked up in the printer's file list, if it gave one.
                        if (objFontTypeFace.FontFace.ToUpper() == "D" || objFontTypeFace.FontFace.ToUpper() == "F" || objFontTypeFace.FontFace.ToUpper() == "A")
                        {
                            hsFont.Add(fontIndex, objFontTypeFace);
                            strFontList[i] = dr["Font_Face"].ToString().Trim();
                            i++;
                        }
                        else
                        {
                            // The test is a substring search: Mono1.ttf counts as present if
                            // "MONO1.TTF" appears anywhere in the listing, including inside a
                            // longer file name.
                            if (strPrinterFonts.Length > 0 && strPrinterFonts.IndexOf(objFontTypeFace.FontFace.ToUpper()) < 0)
                                strNotSupported += objFontTypeFace.FontFace + " ";
                            hsFont.Add(fontIndex, objFontTypeFace);
                            strFontList[i] = dr["Font_Face"].ToString().Trim();
                            i++;
                        }
                    }
                }
                //Here checking any font not supported by the printer.
                if (strNotSupported.Length > 0)
                {
                    // The warning is logged and a modal message box is shown. The box blocks this
                    // thread until it is dismissed, and the font list is still returned
                    // afterwards.
                    LogInfo("Warning:", strNotSupported + " Font(s) " + "not available in the printer" + ":Warning");
                    MessageBox.Show(strNotSupported + " Font(s) not available in the printer", "Zebra OPOS", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }

                return strFontList;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Sends one command over the interface that interfaceType names and returns the printer's
        /// raw reply. An interfaceType that matches none of the five cases returns an empty string,
        /// because strResult is then overwritten with strResponse, which is still empty.
        /// </summary>
        private string GetFontInfoFromPrinter()
        {
            string strResponse, strZPLCmd, strResult;
            try
            {
                strResponse = string.Empty;
                // A ZPL host directory request (^HW) for every file on the printer's E: drive,
                // framed by ^XA and ^XZ.
                strZPLCmd = "^XA^HWE:*.*^XZ";
                strResult = interfaceType;
                switch (strResult)
                {
                    case "USB":
                        // Each case sends and then reads on the same interface object, and the
                        // reply is written into strResponse by reference.
                        objUSBInterface.SendDataToPrinter(strZPLCmd);
                        objUSBInterface.RecvDataFromPrinter(ref strResponse);
                        break;

                    case "ETHERNET":
                        objEthernetInterface.SendDataToPrinter(strZPLCmd);
                        // Only the Ethernet path waits 1000 ms between sending and reading, which
                        // blocks the calling thread for that second.
                        Thread.Sleep(1000);
                        objEthernetInterface.RecvDataFromPrinter(ref strResponse);
                        break;

                    case "SERIAL":
                        objSerialInterface.SendDataToPrinter(strZPLCmd);
                        objSerialInterface.RecvDataFromPrinter(ref strResponse);
                        break;

                    case "BLUETOOTH":
                        objBTInterface.SendDataToPrinter(strZPLCmd);
                        objBTInterface.RecvDataFromPrinter(ref strResponse);
                        break;
                    case "PARALLEL":
                        objParallelInterface.SendDataToPrinter(strZPLCmd);
                        objParallelInterface.RecvDataFromPrinter(ref strResponse);
                        break;

                }

                strResult = strResponse;

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return strResult;
        }



        /// <summary>
        /// Writes the default font definitions to filePath and replaces any existing file. The
        /// DataSet name becomes the root element FontTypeFace, and each table name becomes the
        /// element name of its rows.
        /// </summary>
        private void CreateFontXMLFile(string filePath)
        {
            try
            {
                // These column names are also the keys that SetFontTypeface reads, so renaming one
                // here needs the same change there.
                string colFontIndex = "Font_Index";
                string colFontFace = "Font_Face";
                string colFontSize = "Font_Size";
                string colFontHeight = "Font_Height";
                string colFontWidth = "Font_Width";
                string colFontCharGapWidth = "Char_Gap_Width";
                string colFontLineHeight = "Line_Height";
                string colFontTotCharWidth = "Total_Char_Width";

                // The CPCL and ZPL tables share these eight columns; SetFontTypeface reads only
                // ZPL, which also has the character sets and the text direction.
                DataSet dsFontXML = new DataSet("FontTypeFace");

                DataTable dtCPCL = new DataTable("CPCL");
                DataColumn dc1 = new DataColumn(colFontIndex, typeof(string));
                DataColumn dc2 = new DataColumn(colFontFace, typeof(string));
                DataColumn dc3 = new DataColumn(colFontSize, typeof(string));
                DataColumn dc4 = new DataColumn(colFontHeight, typeof(string));
                DataColumn dc5 = new DataColumn(colFontWidth, typeof(string));
                DataColumn dc6 = new DataColumn(colFontCharGapWidth, typeof(string));
                DataColumn dc7 = new DataColumn(colFontLineHeight, typeof(string));
                DataColumn dc8 = new DataColumn(colFontTotCharWidth, typeof(string));
                dtCPCL.Columns.Add(dc1);
                dtCPCL.Columns.Add(dc2);
                dtCPCL.Columns.Add(dc3);
                dtCPCL.Columns.Add(dc4);
                dtCPCL.Columns.Add(dc5);
                dtCPCL.Columns.Add(dc6);
                dtCPCL.Columns.Add(dc7);
                dtCPCL.Columns.Add(dc8);

                // In each CPCL row, Total_Char_Width equals Font_Width plus Char_Gap_Width: 12+0,
                // 16+0 and 20+0.
                DataRow drCPCL = dtCPCL.NewRow();

                drCPCL[colFontIndex] = "0";
                drCPCL[colFontFace] = "7";
                drCPCL[colFontSize] = "0";
                drCPCL[colFontHeight] = "24";
                drCPCL[colFontWidth] = "12";
                drCPCL[colFontCharGapWidth] = "0";
                drCPCL[colFontLineHeight] = "24";
                drCPCL[colFontTotCharWidth] = "12";
                dtCPCL.Rows.Add(drCPCL);

                drCPCL = dtCPCL.NewRow();
                drCPCL[colFontIndex] = "1";
                drCPCL[colFontFace] = "0";
                drCPCL[colFontSize] = "3";
                drCPCL[colFontHeight] = "18";
                drCPCL[colFontWidth] = "16";
                drCPCL[colFontCharGapWidth] = "0";
                drCPCL[colFontLineHeight] = "18";
                drCPCL[colFontTotCharWidth] = "16";
                dtCPCL.Rows.Add(drCPCL);

                drCPCL = dtCPCL.NewRow();
                drCPCL[colFontIndex] = "2";
                drCPCL[colFontFace] = "2";
                drCPCL[colFontSize] = "1";
                drCPCL[colFontHeight] = "24";
                drCPCL[colFontWidth] = "20";
                drCPCL[colFontCharGapWidth] = "0";
                drCPCL[colFontLineHeight] = "24";
                drCPCL[colFontTotCharWidth] = "20";
                dtCPCL.Rows.Add(drCPCL);

                dsFontXML.Tables.Add(dtCPCL);

                DataTable dtZPL = new DataTable("ZPL");
                DataColumn dc11 = new DataColumn(colFontIndex, typeof(string));
                DataColumn dc12 = new DataColumn(colFontFace, typeof(string));
                DataColumn dc13 = new DataColumn(colFontSize, typeof(string));
                DataColumn dc14 = new DataColumn(colFontHeight, typeof(string));
                DataColumn dc15 = new DataColumn(colFontWidth, typeof(string));
                DataColumn dc16 = new DataColumn(colFontCharGapWidth, typeof(string));
                DataColumn dc17 = new DataColumn(colFontLineHeight, typeof(string));
                DataColumn dc18 = new DataColumn(colFontTotCharWidth, typeof(string));
                dtZPL.Columns.Add(dc11);
                dtZPL.Columns.Add(dc12);
                dtZPL.Columns.Add(dc13);
                dtZPL.Columns.Add(dc14);
                dtZPL.Columns.Add(dc15);
                dtZPL.Columns.Add(dc16);
                dtZPL.Columns.Add(dc17);
                dtZPL.Columns.Add(dc18);
                // DefaultValue fills these two columns in every new row of this table, so all four
                // ZPL rows get "437" and "NO" without being set explicitly.
                dtZPL.Columns.Add("CharacterSetNumber").DefaultValue = "437";
                dtZPL.Columns.Add("RightToLeft").DefaultValue = "NO";

                // The drCPCL variable is reused for the ZPL rows; NewRow on dtZPL gives each one
                // the ZPL schema.
                drCPCL = dtZPL.NewRow();
                drCPCL[colFontIndex] = "0";
                // In each ZPL row, Total_Char_Width is Font_Width plus Char_Gap_Width: D is
                // 10+2=12, F is 13+3=16, A is 5+1=6 and Mono1.ttf is 17+0=17. Line_Height exceeds
                // Font_Height by 6, 4, 3 and 7.
                drCPCL[colFontFace] = "D";
                drCPCL[colFontSize] = "18";
                drCPCL[colFontHeight] = "18";
                drCPCL[colFontWidth] = "10";
                drCPCL[colFontCharGapWidth] = "2";
                drCPCL[colFontLineHeight] = "24";
                drCPCL[colFontTotCharWidth] = "12";
                dtZPL.Rows.Add(drCPCL);

                drCPCL = dtZPL.NewRow();
                drCPCL[colFontIndex] = "1";
                drCPCL[colFontFace] = "F";
                drCPCL[colFontSize] = "26";
                drCPCL[colFontHeight] = "26";
                drCPCL[colFontWidth] = "13";
                drCPCL[colFontCharGapWidth] = "3";
                drCPCL[colFontLineHeight] = "30";
                drCPCL[colFontTotCharWidth] = "16";
                dtZPL.Rows.Add(drCPCL);

                drCPCL = dtZPL.NewRow();
                drCPCL[colFontIndex] = "2";
                drCPCL[colFontFace] = "A";
                drCPCL[colFontSize] = "9";
                drCPCL[colFontHeight] = "9";
                drCPCL[colFontWidth] = "5";
                drCPCL[colFontCharGapWidth] = "1";
                drCPCL[colFontLineHeight] = "12";
                drCPCL[colFontTotCharWidth] = "6";
                dtZPL.Rows.Add(drCPCL);

                // This face is neither D, F nor A, so SetFontTypeface checks it against the
                // printer's file listing.
                drCPCL = dtZPL.NewRow();
                drCPCL[colFontIndex] = "3";
                drCPCL[colFontFace] = "Mono1.ttf";
                drCPCL[colFontSize] = "23";
                drCPCL[colFontHeight] = "23";
                drCPCL[colFontWidth] = "17";
                drCPCL[colFontCharGapWidth] = "0";
                drCPCL[colFontLineHeight] = "30";
                drCPCL[colFontTotCharWidth] = "17";
                dtZPL.Rows.Add(drCPCL);

                dsFontXML.Tables.Add(dtZPL);

                // GetXml adds no declaration, so one is prepended before writing.
                string strXml = dsFontXML.GetXml();
                dsFontXML.AcceptChanges();

                strXml = "<?xml version=\"1.0\"?>" + strXml;
                // Encoding.UTF8.GetBytes writes no byte order mark, so the file begins directly
                // with the declaration.
                byte[] byData = Encoding.UTF8.GetBytes(strXml);


                // FileMode.Create truncates an existing file, so nothing from a previous version
                // of the file survives.
                FileStream objFs = new FileStream(filePath, FileMode.Create);
                objFs.Write(byData, 0, byData.Length);
                objFs.Close();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Parses the sequence and prints it in a single pass. The checks in
        /// InlineBarcodePrintValidate do not run on this path, so a field still marked "-" reaches
        /// Convert.ToInt32 in InLineBarcodeDataFormation and throws FormatException there.
        /// </summary>
        private void ParseInlineBarcodeEscape(string sequence)
        {
            try
            {
                BarcodeInfo objBarcodeInfo = GetInlineBarcodeInfo(sequence);
                InLineBarcodeDataFormation(objBarcodeInfo);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Scans left to right, collecting characters into tagValue; when the next letter arrives,
        /// the collected value is stored in the field of the previous tag. Any field whose tag
        /// never appears stays "-". An empty sequence never enters the loop and returns all six
        /// fields as "-" without error.
        /// </summary>
        private BarcodeInfo GetInlineBarcodeInfo(string sequence)
        {
            try
            {
                string currentTag = string.Empty;
                string lastTag = string.Empty;
                string currentChar = string.Empty;
                string tagValue = string.Empty;
                BarcodeInfo objBarcodeInfo;
                // BarcodeInfo is filled field by field without new, so it is a struct. "-" marks a
                // field that has not been set.
                objBarcodeInfo.Symbology = "-";
                objBarcodeInfo.Height = "-";
                objBarcodeInfo.Width = "-";
                objBarcodeInfo.TextPosition = "-";
                objBarcodeInfo.Alignment = "-";
                objBarcodeInfo.BarcodeData = "-";
                int length = sequence.Length;
                // Grammar, in the order enforced by lastTag: s<digits> h<digits> w<digits>
                // a<digits> t<digits> d<data> e. Example: "s110h50w2a-2t-13d12345e" gives
                // symbology 110, height 50, width 2, alignment -2, text position -13, data 12345.
                for (int i = 0; i < length; i++)
                {
                    // This test depends only on the sequence but runs on every pass; a sequence
                    // that does not end in "e" fails on the first pass, before any character is
                    // read.
                    if (sequence.Substring(length - 1, 1) != "e")
                    {
                        string strErr = "Invalid inline barcode escape sequence";
                        LogInfo("Exception:", "Invalid inline barcode escape sequence" + ":" + ErrorCode.Failure + " Exception");
                        throw new PosControlException(strErr, ErrorCode.Failure);
                    }
                    currentChar = sequence.Substring(i, 1);
                    // Data mode takes every character up to the next "e", of any kind. The ending
                    // check above guarantees the inner loop stops. Data cannot contain a lowercase
                    // e: in "d12e3e" the first e ends the data, the 3 then re-enters this block
                    // with lastTag already "d", and the sequence throws.
                    if (currentTag == "d")
                    {
                        while (currentChar != "e")
                        {
                            tagValue = tagValue + currentChar;
                            i++;
                            currentChar = sequence.Substring(i, 1);
                        }
                        // Data is accepted only when it is non-empty and directly follows a stored
                        // t tag; "t-13de" fails because nothing lies between d and e.
                        if (tagValue.Length > 0 && lastTag == "t")
                        {
                            objBarcodeInfo.BarcodeData = tagValue;
                            lastTag = "d";
                        }
                        else
                        {
                            string strErr = "Invalid inline barcode escape sequence";
                            LogInfo("Exception:", "Invalid inline barcode escape sequence" + ":" + ErrorCode.Failure + " Exception");
                            throw new PosControlException(strErr, ErrorCode.Failure);
                        }
                    }
                    else if (char.IsLower(currentChar, 0))
                    {
                        // The switch stores the value collected for the previous tag. The first
                        // letter finds currentTag empty, so nothing is stored, and any digits
                        // before it are discarded by the reset below.
                        switch (currentTag)
                        {
                            case "s":
                                // Each tag is accepted only when the one before it in the fixed
                                // order has been stored and its length is non-empty, so fields that
                                // are out of order, repeated or empty fail.
                                if (tagValue.Length > 0 && lastTag.Length == 0)
                                {
                                    objBarcodeInfo.Symbology = tagValue;
                                    lastTag = "s";
                                }

                                else
                                {
                                    string strErr = "Invalid inline barcode escape sequence";
                                    LogInfo("Exception:", "Invalid inline barcode escape sequence" + ":" + ErrorCode.Failure + " Exception");
                                    throw new PosControlException(strErr, ErrorCode.Failure);
                                }

                                break;
                            case "h":
                                if (tagValue.Length > 0 && lastTag == "s")
                                {
                                    objBarcodeInfo.Height = tagValue;
                                    lastTag = "h";
                                }
                                else
                                {
                                    string strErr = "Invalid inline barcode escape sequence";
                                    LogInfo("Exception:", "Invalid inline barcode escape sequence" + ":" + ErrorCode.Failure + " Exception");
                                    throw new PosControlException(strErr, ErrorCode.Failure);
                                }
                                break;
                            case "w":
                                if (tagValue.Length > 0 && lastTag == "h")
                                {
                                    objBarcodeInfo.Width = tagValue;
                                    lastTag = "w";
                                }
                                else
                                {
                                    string strErr = "Invalid inline barcode escape sequence";
                                    LogInfo("Exception:", "Invalid inline barcode escape sequence" + ":" + ErrorCode.Failure + " Exception");
                                    throw new PosControlException(strErr, ErrorCode.Failure);
                                }

                                break;
                            case "a":
                                if (tagValue.Length > 0 && lastTag == "w")
                                {
                                    // A lone minus, as in "a-t", is stored as "-", which matches
                                    // the unset marker, so InlineBarcodePrintValidate reports it
                                    // as an invalid sequence; "-2" is stored unchanged.
                                    objBarcodeInfo.Alignment = tagValue;
                                    lastTag = "a";
                                }
                                else
                                {
                                    string strErr = "Invalid inline barcode escape sequence";
                                    LogInfo("Exception:", "Invalid inline barcode escape sequence" + ":" + ErrorCode.Failure + " Exception");
                                    throw new PosControlException(strErr, ErrorCode.Failure);
                                }
                                break;
                            case "t":
                                if (tagValue.Length > 0 && lastTag == "a")
                                {
                                    objBarcodeInfo.TextPosition = tagValue;
                                    lastTag = "t";
                                }
                                else
                                {
                                    string strErr = "Invalid inline barcode escape sequence";
                                    LogInfo("Exception:", "Invalid inline barcode escape sequence" + ":" + ErrorCode.Failure + " Exception");
                                    throw new PosControlException(strErr, ErrorCode.Failure);
                                }


                                break;
                        }
                        // Start gathering the length that belongs to the letter just read.
                        tagValue = string.Empty;
                        // Letters outside s, h, w, a, t, d fall through the switch above and still
                        // become the current tag, so their length is dropped at the next letter.
                        currentTag = sequence.Substring(i, 1);

                    }
                    else if (char.IsNumber(currentChar, 0))
                    {
                        // char.IsNumber accepts any Unicode numeric character, not only 0 to 9.
                        // Digits are added to whatever tag is open, including an unknown letter,
                        // whose value is later dropped.
                        tagValue = tagValue + currentChar;
                    }
                    else if (currentChar == "-")
                    {
                        // A minus sign is allowed anywhere in a value, so "5-" or "--" get through
                        // here; only later steps decide whether the text is usable.
                        tagValue = tagValue + currentChar;
                    }
                    else
                    {
                        // Anything else fails here, including uppercase letters, spaces and
                        // punctuation.
                        PosControlException posException = new PosControlException("Invalid inline barcode escape sequence", Microsoft.PointOfService.ErrorCode.Failure);
                        LogInfo("Exception:", "Invalid inline barcode escape sequence" + ":" + ErrorCode.Failure + " Exception");
                        throw posException;
                    }
                }
                return objBarcodeInfo;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Maps the symbology and text position codes to their enums and converts height, width and
        /// alignment with Convert.ToInt32, which throws FormatException on "-" or other non-numeric
        /// text. For example, s110, h50, w2, a-2 and t-13 become Code128, 50, 2, -2 and Below.
        /// </summary>
        private void InLineBarcodeDataFormation(BarcodeInfo objBarcodeInfo)
        {
            try
            {
                BarCodeSymbology symbology;
                BarCodeTextPosition textPosition;

                symbology = GetBarcodeSymbology(objBarcodeInfo.Symbology);
                textPosition = GetBarcodeTextPosition(objBarcodeInfo.TextPosition);
                PrintInlineBarCodeImpl(objBarcodeInfo.BarcodeData, symbology, Convert.ToInt32(objBarcodeInfo.Height), Convert.ToInt32(objBarcodeInfo.Width), Convert.ToInt32(objBarcodeInfo.Alignment), textPosition);
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Logs the inputs, prints through BarcodePrint in "PAGE" or "LINE" mode depending on
        /// pageFlag, then moves the shared position fields back by one large line according to
        /// txtRotation.
        /// </summary>
        private void PrintInlineBarCodeImpl(string data, BarCodeSymbology symbology,
                                           int height, int width, int alignment,
                                           BarCodeTextPosition textPosition)
        {
            // CheckForVirtual runs only when neither page mode nor transaction mode is enabled.
            if (!pageModeEnabled && !transModeEnabled)
            {
                CheckForVirtual();
            }

            PrintResults result = new PrintResults();
            // The log message is built and written before the try, so the inputs are recorded even
            // when printing throws.
            StringBuilder message = new StringBuilder();
            message.Append("Print Barcode Input:\r\n");
            message.Append("====================\r\n");
            message.Append("Barcode Data:").Append(data).Append("\r\n");
            message.Append("Barcode Symbology:").Append(symbology).Append("\r\n");
            message.Append("Barcode Width:").Append(width).Append("\r\n");
            message.Append("Barcode Height:").Append(height).Append("\r\n");
            message.Append("Barcode Alignment:").Append(alignment).Append("\r\n");
            message.Append("Barcode TextPosition:").Append(textPosition);
            Log(message.ToString());

            try
            {

                if (pageFlag)
                {

                    // The position step is hugeLineHeight times hugeVertScale; values of 24 and 2
                    // take 48 off curpos for rotation "B" or off currentY for "N". Any other
                    // rotation moves neither field and leaves yPOSIncreased unchanged.
                    BarcodePrint(data, symbology, height, width, alignment, textPosition, "PAGE");
                    if (txtRotation == "B")
                    {
                        curpos -= (hugeLineHeight * hugeVertScale);
                        yPOSIncreased = true;
                    }
                    else if (txtRotation == "N")
                    {
                        currentY -= (hugeLineHeight * hugeVertScale);
                        yPOSIncreased = true;
                    }
                    // In page mode, pgHorPos is reset to 0 after every inline barcode, whatever
                    // the rotation.
                    pgHorPos = 0;
                }
                else
                {

                    // In line mode, rotation "B" still moves curpos, while "N" moves currentY only
                    // when isContinuous is false.
                    BarcodePrint(data, symbology, height, width, alignment, textPosition, "LINE");
                    if (txtRotation == "B")
                    {
                        curpos -= (hugeLineHeight * hugeVertScale);
                        yPOSIncreased = true;
                    }
                    else if (txtRotation == "N" && !isContinuous)
                    {
                        currentY -= (hugeLineHeight * hugeVertScale);
                        yPOSIncreased = true;
                    }

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Maps each escape code to its BarCodeSymbology member. Any code not listed returns new
        /// BarCodeSymbology(), the enum's zero value, with no error. CheckBarcodeSymbology accepts
        /// exactly the same set of codes.
        /// </summary>
        private BarCodeSymbology GetBarcodeSymbology(string symbology)
        {
            try
            {
                BarCodeSymbology objSymbology = new BarCodeSymbology();
                switch (symbology)
                {
                    case "101":
                        objSymbology = BarCodeSymbology.Upca;
                        break;
                    case "102":
                        objSymbology = BarCodeSymbology.Upce;
                        break;
                    case "103":
                        objSymbology = BarCodeSymbology.EanJan8;
                        break;
                    case "104":
                        objSymbology = BarCodeSymbology.EanJan13;
                        break;
                    case "105":
                        objSymbology = BarCodeSymbology.TF;
                        break;
                    case "106":
                        objSymbology = BarCodeSymbology.Itf;
                        break;
                    case "107":
                        objSymbology = BarCodeSymbology.Codabar;
                        break;
                    case "108":
                        objSymbology = BarCodeSymbology.Code39;
                        break;
                    case "109":
                        objSymbology = BarCodeSymbology.Code93;
                        break;
                    case "110":
                        objSymbology = BarCodeSymbology.Code128;
                        break;
                    case "111":
                        objSymbology = BarCodeSymbology.Upcas;
                        break;
                    case "112":
                        objSymbology = BarCodeSymbology.Upces;
                        break;
                    case "113":
                        objSymbology = BarCodeSymbology.Upcd1;
                        break;
                    case "114":
                        objSymbology = BarCodeSymbology.Upcd2;
                        break;
                    case "115":
                        objSymbology = BarCodeSymbology.Upcd3;
                        break;
                    case "116":
                        objSymbology = BarCodeSymbology.Upcd4;
                        break;
                    case "117":
                        objSymbology = BarCodeSymbology.Upcd5;
                        break;
                    case "118":
                        objSymbology = BarCodeSymbology.Ean8S;
                        break;
                    case "119":
                        objSymbology = BarCodeSymbology.Ean13S;
                        break;
                    case "120":
                        objSymbology = BarCodeSymbology.Ean128;
                        break;
                    case "121":
                        objSymbology = BarCodeSymbology.Ocra;
                        break;
                    // Case order does not matter in a switch, so 123 being listed before 122
                    // changes nothing.
                    case "123":
                        objSymbology = BarCodeSymbology.Code128Parsed;
                        break;
                    case "131":
                        objSymbology = BarCodeSymbology.Gs1DataBar;
                        break;
                    case "132":
                        objSymbology = BarCodeSymbology.Gs1DataBarExpanded;
                        break;
                    case "201":
                        objSymbology = BarCodeSymbology.Pdf417;
                        break;
                    case "202":
                        objSymbology = BarCodeSymbology.MaxiCode;
                        break;
                    case "203":
                        objSymbology = BarCodeSymbology.DataMatrix;
                        break;
                    case "204":
                        objSymbology = BarCodeSymbology.QRCode;
                        break;
                    case "122":
                        objSymbology = BarCodeSymbology.Ocrb;
                        break;
                }
                return objSymbology;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Only "-11", "-12" and "-13" are mapped; any other text returns the enum's zero value
        /// from new BarCodeTextPosition(), with no error.
        /// </summary>
        private BarCodeTextPosition GetBarcodeTextPosition(string textPosition)
        {
            try
            {
                BarCodeTextPosition objTextPosition = new BarCodeTextPosition();
                switch (textPosition)
                {
                    case "-11":
                        objTextPosition = BarCodeTextPosition.None;
                        break;
                    case "-12":
                        objTextPosition = BarCodeTextPosition.Above;
                        break;
                    case "-13":
                        objTextPosition = BarCodeTextPosition.Below;
                        break;

                }
                return objTextPosition;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }



        /// <summary>
        /// Parses first, so a grammar error throws from GetInlineBarcodeInfo before the length
        /// test. The symbology, alignment and text position checks follow, each throwing its own
        /// error, and missing height, width or data is tested last. "s110h50w2a-2t-13d12345e" has
        /// 23 characters: an expectedLength of 23 passes, 24 fails as too short, and 22 fails
        /// because Substring(21) is "5e". An expectedLength of 0 makes Substring throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        private void InlineBarcodePrintValidate(string sequence, int expectedLength)
        {
            try
            {
                BarcodeInfo objBarcodeInfo = GetInlineBarcodeInfo(sequence);
                string err = string.Empty;
                // A sequence shorter than expectedLength fails before the last-character test.
                if (sequence.Length < expectedLength)
                {
                    err = "Invalid inline barcode escape sequence";
                    LogInfo("Exception:", "Invalid inline barcode escape sequence" + ":" + ErrorCode.Failure + " Exception");
                    throw new PosControlException(err, ErrorCode.Failure);
                }
                // Substring(expectedLength - 1) takes everything from that index to the end, so it
                // equals "e" only when the sequence is exactly expectedLength characters long.
                if (sequence.Substring(expectedLength - 1) != "e")
                {
                    err = "Invalid inline barcode escape sequence";
                    LogInfo("Exception:", "Invalid inline barcode escape sequence" + ":" + ErrorCode.Failure + " Exception");
                    throw new PosControlException(err, ErrorCode.Failure);
                }
                CheckBarcodeSymbology(objBarcodeInfo.Symbology);
                CheckBarcodeAlignment(objBarcodeInfo.Alignment);
                CheckTextPosition(objBarcodeInfo.TextPosition);

                // A field still at "-" means its tag never appeared or held only a minus sign. The
                // error is kept and raised after the remaining checks.
                if (objBarcodeInfo.Height == "-")
                {
                    err = "Invalid inline barcode escape sequence";
                }
                if (objBarcodeInfo.Width == "-")
                {
                    err = "Invalid inline barcode escape sequence";
                }
                if (objBarcodeInfo.BarcodeData == "-")
                {
                    err = "Invalid inline barcode escape sequence";
                }

                if (objBarcodeInfo.Height.Length == 0)
                {
                    err = "Barcode height empty";
                }
                else if (objBarcodeInfo.Width.Length == 0)
                {
                    err = "Barcode width empty";
                }
                else if (objBarcodeInfo.BarcodeData.Length == 0)
                {
                    err = "Barcode data empty";
                }
                // All height, width and data problems end in one exception carrying the last
                // message that was set.
                if (err.Length > 0)
                {
                    PosControlException posException = new PosControlException(err, Microsoft.PointOfService.ErrorCode.Failure);
                    LogInfo("Exception:", err + ":" + ErrorCode.Failure.ToString() + " Exception");
                    throw posException;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// An empty string and "-" each get their own message, the listed codes pass, and every
        /// other value is reported as an invalid symbology.
        /// </summary>
        private void CheckBarcodeSymbology(string symbology)
        {
            try
            {
                string err = string.Empty;
                switch (symbology)
                {

                    case "":
                        err = "Barcode symbology empty";
                        break;
                    case "-":
                        err = "Invalid inline barcode escape sequence";
                        break;
                    case "101":
                        break;
                    case "102":
                        break;
                    case "103":
                        break;
                    case "104":
                        break;
                    case "105":
                        break;
                    case "106":
                        break;
                    case "107":
                        break;
                    case "108":
                        break;
                    case "109":
                        break;
                    case "110":
                        break;
                    case "111":
                        break;
                    case "112":
                        break;
                    case "113":
                        break;
                    case "114":
                        break;
                    case "115":
                        break;
                    case "116":
                        break;
                    case "117":
                        break;
                    case "118":
                        break;
                    case "119":
                        break;
                    case "120":
                        break;
                    case "121":
                        break;
                    case "122":
                        break;
                    case "123":
                        break;
                    case "131":
                        break;
                    case "132":
                        break;
                    case "201":
                        break;
                    case "202":
                        break;
                    case "203":
                        break;
                    case "204":
                        break;
                    default:
                        err = "Invalid barcode symbology";
                        break;
                }
                if (err.Length > 0)
                {
                    PosControlException posException = new PosControlException(err, Microsoft.PointOfService.ErrorCode.Failure);
                    LogInfo("Exception:", err + ":" + ErrorCode.Failure.ToString() + " Exception");
                    throw posException;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Only "" and "-" produce an error; "-1", "-2", "-3" and any value not listed in the
        /// switch fall through without one.
        /// </summary>
        private void CheckBarcodeAlignment(string value)
        {
            try
            {
                string err = string.Empty;
                switch (value)
                {

                    case "":
                        err = "Barcode alignment empty";
                        break;
                    case "-":
                        err = "Invalid inline barcode escape sequence";
                        break;
                    case "-1":
                        break;
                    case "-2":
                        break;
                    case "-3":
                        break;
                }
                // The message is logged with the failure code before the exception is thrown, so
                // the log entry exists even if the caller handles the exception.
                if (err.Length > 0)
                {
                    PosControlException posException = new PosControlException(err, Microsoft.PointOfService.ErrorCode.Failure);
                    LogInfo("Exception:", err + ":" + ErrorCode.Failure.ToString() + " Exception");
                    throw posException;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

    }
}
