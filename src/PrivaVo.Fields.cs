/*
 * Declares the state that the parts of the partial PrivaVo class share: fixed separators and
 * printer metrics, configuration, the communication objects, and the text, layout, barcode and
 * mode state. Text calls fill leftText, centerText and rightText. DoJustify lays these out into
 * formattedPrinterData and then clears them. The End...Print methods close that buffer, send it
 * and reset. Queries run through QueryPrinter under objMutex, so a status poll cannot take another
 * call's reply.
 */
using System;
using System.Collections;
using System.Text;
using System.Threading;
using Microsoft.PointOfService.BaseServiceObjects;

namespace PosPrinterSO
{
    public partial class PrivaVo : PosPrinterBase
    {
        #region Constants
        // Separators of the buffered text records (FormData) and of the stored-bitmap marks in
        // them; control characters that print text never holds.
        private readonly char ctrlCharColSeparator = '\x1F';
        private readonly char ctrlCharRowSeparator = '\x1E';
        private readonly char ctrlCharBmpIdentifier = '\x0E';
        private readonly char ctrlCharBmpEndIdentifier = '\x0F';
        private readonly char pipeElement = '|';
        // The ^FH hexadecimal indicator.
        private readonly char symbolCharFieldSeparator = '_';
        private readonly char[] CRLF = { '\r', '\n' };
        private readonly char newLine = '\n';

        private string pathLogging = @"SOFTWARE\POSfor.Net\Logging";
        private readonly string pathLogging64 = @"SOFTWARE\Wow6432Node\POSfor.Net\Logging";
        private string pathCtrlAsmbly = @"SOFTWARE\POSfor.Net\ControlAssemblies";
        private string statusLogFileName = "ZPLSOStatus.log";
        private readonly string auditLogFileName = "ZPLSOAudit.log";

        // Printer resolution (dots per inch) and the cells of the OCR fonts at it: font H
        // (OCR-A) 21 dots high, 13 wide plus a 6 dot gap; font E (OCR-B) 28 high, 15 wide plus 5.
        private readonly int dpi = 203;
        private readonly int fontHHeight = 21;
        private readonly int fontHWidth = 19;
        private readonly int fontEHeight = 28;
        private readonly int fontEWidth = 20;
        private readonly string defaultFont = "0";
        /// <summary>
        /// In ProcessMultiLineRotate a row's height counts the underline thickness twice: a field
        /// height of 21 with a 2 dot underline takes 21 + 2 * 2 = 25 dots.
        /// </summary>
        private readonly int fontScale = 2;

        // Dots left after a bitmap or a barcode.
        private readonly int bitmapWidthIncrement = 4;
        private readonly int bitmapHeightIncrement = 4;
        private readonly int barcodeHeightIncrment = 10;

        // Bitmap numbers 1 to 20, four slots each from n+(n-1)*3: the last slot is 80.
        private readonly int maxBitmapStore = 81;

        // Status polling in milliseconds: the monitoring interval and the general one.
        private readonly int dueTimeInterval = 1000;
        private readonly int periodInterval = 5000;
        #endregion

        #region Configuration
        /// <summary>
        /// QueryPrinterStatus compares this in upper case with "KIOSK" to choose ~HQES over ~HS.
        /// </summary>
        private string operationMode = "TEAR OFF";
        /// <summary>
        /// QueryPrinter picks its comm object by this value; any value other than the five it knows
        /// sends nothing and returns an empty reply.
        /// </summary>
        private string interfaceType = "USB";
        private string trackingMode = "NON CONTINUOUS";
        /// <summary>
        /// When true, EndLineModePrint and EndPageModePrint do not append ^XZ themselves.
        /// </summary>
        private bool isContinuous = false;
        /// <summary>
        /// Printable width in dots, 4 inches at 203 dpi. A character width of 19 gives 812 / 19 =
        /// 42 line characters, and in Twips RecLineWidth is 812 * 1440 / 203 = 5760.
        /// </summary>
        private int pageWidth = 812;
        /// <summary>
        /// Without a page area, rotated text aligns within labelLength - topMargin.
        /// </summary>
        private int labelLength = 800;
        private int nonContMediaGap = 24;
        private bool isCutterEquipped = false;
        private bool additionalStatusCheck = false;
        private bool StatusUpdate = false;
        private bool IsNCR = false;

        // Kiosk ^KV, ^PN, ^CP and ~PL values.
        private string cutAmount = "0";
        private string cutMargin = "9";
        private string presentMethod = "0";
        private string retractTimeout = "0";
        private string presenterLoopLength = "0";
        private string presentLength = "0";
        private string presentClear = "0";
        private string presentLengthAdd = "0";
        #endregion

        #region Custom Properties
        private bool printManagerEnabled = false;
        private string logSwitch = "ON";
        private bool sndToDefaultPrinter = false;
        private string remoteServerName;
        /// <summary>
        /// ConnectRemoteServer converts this with Convert.ToInt32, so a port that is not a number
        /// makes it return false.
        /// </summary>
        private string remotePortNo;
        private string printerLogicalName;
        /// <summary>
        /// Log opens, appends to and closes this file for every entry.
        /// </summary>
        private string logFile;
        private bool prnMgrObj = false;
        #endregion

        #region Runtime Objects
        private StringBuilder leftText = new StringBuilder();
        private StringBuilder centerText = new StringBuilder();
        private StringBuilder rightText = new StringBuilder();
        private StringBuilder formattedPrinterData = new StringBuilder();
        /// <summary>
        /// Keyed by slot, not by bitmap number: bitmap n sits at n+(n-1)*3, so bitmap 2 is at slot
        /// 5.
        /// </summary>
        private Hashtable hsBitmap = new Hashtable();
        private Hashtable hsFont = new Hashtable();
        /// <summary>
        /// Rebuilt by each FontInitialize call and keyed 0, 1, ... by each character set's position
        /// in the list.
        /// </summary>
        private Hashtable hsCurrFontCharacterSet = new Hashtable();
        private BitmapStore[] storedBitmap;
        private Mutex objMutex = new Mutex();
        private System.Threading.Timer objStatusTimer;
        private TimerCallback objStatusTimerCallback;
        private USBPortComm objUSBInterface;
        private EthernetComm objEthernetInterface;
        private SerialPortComm objSerialInterface;
        private BlueToothComm objBTInterface;
        private ParallelPortComm objParallelInterface;
        private string MyHealthText = string.Empty;
        #endregion

        #region Text State
        /// <summary>
        /// 1 left, 2 centre, 3 right, as UPOSParser sets it.
        /// </summary>
        private int currentJustify = 1;
        private bool isBold = false;
        private bool isUnderline = false;
        private bool reverseVideo = false;
        private int userThickness;
        private int currentHorzScale = 1;
        private int currentVertScale = 1;
        private int lineFeedValue;
        private int UnitFeedValue;
        /// <summary>
        /// Paired with cutPercentage, which holds the complement: ESC|75P stores 25 and a full cut
        /// stores 0.
        /// </summary>
        private string paperCutValue = "N";
        private int cutPercentage;
        private string currentFontFace = string.Empty;
        private int currentFontWidth;
        private int currentFontHeight;
        private int currentTotalCharWidth;
        private int currentLineHeight;
        private string rightToLeft = string.Empty;
        /// <summary>
        /// Rebuilt for each field, e.g. font "0", rotation "N", height 28 at vertical scale 2 and
        /// width 20 give "^A0N,56,20".
        /// </summary>
        private string defaultFontText = string.Empty;
        private bool shouldGoToNextLine = false;
        #endregion

        #region Layout State
        private int currentY;
        private int curpos;
        private int top;
        private int topMargin;
        private int leftMargin;
        private int labelLeftMargin;
        private int xPosDefault;
        private int yPosDefault;
        private int labelLengthChk;
        private int objectHeight;
        private int yPosPM;
        private int leftXPosStart;
        /// <summary>
        /// Where a column's text ended on the current line; 0 means nothing was printed, and
        /// DoJustify resets it for the next line.
        /// </summary>
        private int leftXPosEnd;
        private int centerXPosStart;
        private int centerXPosEnd;
        private int rightXPosStart;
        /// <summary>
        /// The tallest item of the current line; the line advances by hugeLineHeight *
        /// hugeVertScale.
        /// </summary>
        private int hugeLineHeight;
        private int hugeVertScale = 1;
        /// <summary>
        /// True at the start of a line, so its first item sets the line height instead of only
        /// raising it.
        /// </summary>
        private bool yPOSIncreased = true;
        /// <summary>
        /// One of "N", "I", "B", "R"; it goes into the ^A command and sets which way curpos or
        /// currentY moves.
        /// </summary>
        private string txtRotation = "N";
        /// <summary>
        /// A value above 0 means a page area is set, which replaces the label bounds for alignment.
        /// </summary>
        private int pgWidth;
        private int pgHeight;
        private int pgXPos;
        private int pgYPos;
        /// <summary>
        /// A left-aligned row takes this as its offset, then sets it back to 0.
        /// </summary>
        private int pgHorPos;
        private int pgVerPos;
        private int topTextSpace;
        private int tempBitMapNo = 1000;
        #endregion

        #region Barcode State
        private int byWidth;
        private int barcodeActualWidth;
        private int barcodeActualHeight;
        private int barcodeNarrowWidth;
        private char code128ParsedSubset = 'N';
        private int code128SubsetSwitchCount;
        #endregion

        #region Mode State
        /// <summary>
        /// EndLineModePrint sets this so that a label sent by a cut opens its own format.
        /// </summary>
        private bool initialize = false;
        private bool initializePM = false;
        private bool printImmediate = false;
        private bool printImmediateXA = true;
        private bool pageFlag = false;
        private bool pageModeEnabled = false;
        private bool transModeEnabled = false;
        /// <summary>
        /// Makes an "R" row step left even when it is not a new line; ProcessMultiLineRotate then
        /// clears it.
        /// </summary>
        private bool flagNonCont = false;
        /// <summary>
        /// Tells whether the sequence carried a value; without one, "uC" uses a thickness of 1 and
        /// "lF" one line.
        /// </summary>
        private bool flagChk = false;
        private bool noMessageBox = false;
        private bool printDirectIO = false;
        private bool lineModeatDispose = false;
        private string rewindMode = string.Empty;
        private int valueN;
        private int statusQueryCount;
        #endregion
    }
}
