/*
 * Renders POS printer output for this service object in page mode, line mode and non-continuous
 * label mode, and resets the position state between jobs. PageModePrintImpl walks a
 * PageModePrintCollection, places each barcode, text or bitmap operation, and hands text to
 * PageModePrintNormal. The text paths split data into lines and escape segments, feeding FormData,
 * UPOSParser and DoJustify. The overflow helpers flush formattedPrinterData when the next object
 * would pass the label, page area or rotated width, then reset curpos, currentY, tempBitMapNo and
 * flagNonCont. All of them share formattedPrinterData and the page fields, so each job must begin
 * with its buffer and positions reset.
 */
namespace PosPrinterSO
{
	using System;
	using System.Text;

	using System.Drawing.Printing;
	using Microsoft.PointOfService;
	using Microsoft.PointOfService.BaseServiceObjects;
	using System.Windows.Forms;
	using BaseServiceObjects = Microsoft.PointOfService.BaseServiceObjects;

	// This class is for printer
	public partial class PrivaVo : Microsoft.PointOfService.BaseServiceObjects.PosPrinterBase
	{
		/// <summary>
		/// Prints a page-mode collection by mapping each operation's print area, direction and
		/// position into the shared pg fields, txtRotation, curpos and currentY, buffering output
		/// in formattedPrinterData, and flushing it once at the end.
		/// </summary>
		protected override PrintResults PageModePrintImpl(PageModePrintCollection collection)
		{

			PrinterStation station = collection.Station;
			PrintResults results = new PrintResults();
			results.ErrorCode = ErrorCode.Success;
			results.ErrorCodeExtended = 0;
			results.ErrorString = "Printer OK";
			results.PrinterStation = station;

			// When PMEnabled, the collection is first turned into XML for the remote path; if the
			// XML is empty or ConnectRemoteServer returns false, execution falls through to the
			// local rendering below.
			if (PMEnabled == true)
			{
				string xmlContent = ConvertPageModeCollectionintoXML(collection);

				//TCP connectivity

				if (ConnectRemoteServer() && xmlContent.Length > 0)
				{
					int replyID = 0;

					if (sndToDefaultPrinter)
						replyID = -2;
					else
						replyID = -2;

					if (replyID == -1)
					{
						LogInfo("Exception:", "No printer available to print with this logical name" + ":" +
								ErrorCode.Illegal.ToString() + " Exception");

						throw new PosControlException("No printer available to print with this logical name",
							ErrorCode.Illegal);
					}
					if (replyID == -2)
					{
						LogInfo("Exception:", "No Printer Connected With the Print Manager" + ":" +
								ErrorCode.Illegal.ToString() + " Exception");

						throw new PosControlException("No Printer Connected With the Print Manager", ErrorCode.Illegal);
					}

					return results;
				}
			}

			// Page state is prepared before any operation is handled: pageFlag and a fresh buffer
			// are set, and the margin reset is sent before pageModeEnabled turns on.
			MoveNextLabel();
			printImmediate = false;
			printImmediateXA = true;
			pageFlag = true;
			formattedPrinterData = new StringBuilder();
			//for Adjustment
			PrintData(ResetPageModeMargin(), false);
			pageModeEnabled = true;
			// The finally block clears pageModeEnabled on both success and exception, so a failed
			// job does not leave later prints in page mode.
			try
			{
				// Only the first operation printed without rotation loads its horizontal and
				// vertical position; later unrotated operations continue from the current curpos
				// and currentY.
				bool isFirstMatter = true;
				// This first pass only validates. Each text operation's data is checked against
				// the receipt station while txtRotation matches its direction, with noMessageBox
				// set around the call.
				for (int i = 0; i < collection.Count; i++)
				{
				    PrintOperation printObject = collection[i];
				    // The operation kind is the text after the last dot of ToString(); any other
				    // kind is skipped in both passes.
				    if (printObject.ToString().Substring(printObject.ToString().LastIndexOf(".") + 1) == "PrintNormalOperation")
				    {
				        BaseServiceObjects.PrintNormalOperation normalObject = ((BaseServiceObjects.PrintNormalOperation)printObject);

				        switch (normalObject.State.PageModePrintDirection)
				        {
				            case PageModePrintDirection.Left90:
				                txtRotation = "I";
				                break;
				            case PageModePrintDirection.Right90:
				                txtRotation = "B";
				                break;
				            case PageModePrintDirection.Rotate180:
				                txtRotation = "R";
				                break;
				            default:
				                txtRotation = "N";
				                break;
				        }

				        noMessageBox = true;
				        ValidateDataImpl(PrinterStation.Receipt, normalObject.Data);
				        noMessageBox = false;
				    }
				}

				// Resetting to "N" makes the first rotated operation of the print pass see a
				// change of direction and load its page positions.
				txtRotation = "N";

				Log("Page Mode Print Start...");
				// For each direction the positions are loaded only when txtRotation changes.
				// Consecutive operations in the same rotation keep flowing from the existing
				// curpos and currentY instead of jumping to their own position.
				for (int i = 0; i < collection.Count; i++)
				{
					PrintOperation printObject = collection[i];
					string currentPrintObject = printObject.ToString().Substring(printObject.ToString().LastIndexOf(".") + 1);
					switch (currentPrintObject)
					{
						case "PrintBarCodeOperation":
							BaseServiceObjects.PrintBarCodeOperation barobject = (BaseServiceObjects.PrintBarCodeOperation)printObject;
							pgWidth = barobject.State.PageModePrintArea.Width;
							pgHeight = barobject.State.PageModePrintArea.Height;
							pgXPos = barobject.State.PageModePrintArea.X;
							pgYPos = barobject.State.PageModePrintArea.Y;
							switch (barobject.State.PageModePrintDirection)
							{
								case Microsoft.PointOfService.PageModePrintDirection.Right90:
									// In the barcode branch pgHorPos is zeroed before the check,
									// so a barcode that repeats the current rotation is placed
									// with a horizontal offset of 0.
									pgHorPos = 0;
									if (txtRotation != "B")
									{
										pgHorPos = barobject.State.PageModeHorizontalPosition;
										pgVerPos = barobject.State.PageModeVerticalPosition;
										txtRotation = "B";
										LogPageModeProperties();
										// For Right90 the print area's X plus the vertical
										// position becomes curpos, and currentY starts at the
										// area's top minus topMargin. For example, X 40 and
										// vertical 10 give curpos 50.
										curpos = pgXPos + pgVerPos;
										currentY = pgYPos - topMargin;
									}
									break;
								case Microsoft.PointOfService.PageModePrintDirection.Left90:
									pgHorPos = 0;
									if (txtRotation != "I")
									{
										pgHorPos = barobject.State.PageModeHorizontalPosition;
										pgVerPos = barobject.State.PageModeVerticalPosition;
										txtRotation = "I";
										LogPageModeProperties();
										// For Left90 currentY starts near the area's bottom:
										// height 400, Y 0, vertical 20 and topMargin 3 give 377.
										currentY = pgHeight + pgYPos - pgVerPos - topMargin;
									}
									break;
								case Microsoft.PointOfService.PageModePrintDirection.Rotate180:
									pgHorPos = 0;
									if (txtRotation != "R")
									{
										pgHorPos = barobject.State.PageModeHorizontalPosition;
										pgVerPos = barobject.State.PageModeVerticalPosition;
										txtRotation = "R";
										LogPageModeProperties();
										// For Rotate180 curpos starts from the area's right edge:
										// width 500, X 0, vertical 10 and xPosDefault 5 give 485.
										curpos = pgWidth + pgXPos - pgVerPos - xPosDefault;
									}
									break;
								default:
									txtRotation = "N";
									pgHorPos = 0;
									pgVerPos = 0;
									if (isFirstMatter)
									{
										isFirstMatter = false;
										pgHorPos = barobject.State.PageModeHorizontalPosition;
										pgVerPos = barobject.State.PageModeVerticalPosition;
										LogPageModeProperties();
										currentY = pgYPos + pgVerPos;
										curpos = pgXPos;
									}
									break;
							}
							LogBarcodePrintInfo(barobject);
							BarcodePrint(barobject.Data, barobject.Symbology, barobject.Height, barobject.Width, barobject.Alignment,
											barobject.TextPosition, "PAGE");
							break;
						case "PrintNormalOperation":
							BaseServiceObjects.PrintNormalOperation normalObject = (BaseServiceObjects.PrintNormalOperation)printObject;
							pgWidth = normalObject.State.PageModePrintArea.Width;
							pgHeight = normalObject.State.PageModePrintArea.Height;
							pgXPos = normalObject.State.PageModePrintArea.X;
							pgYPos = normalObject.State.PageModePrintArea.Y;

							switch (normalObject.State.PageModePrintDirection)
							{
								case Microsoft.PointOfService.PageModePrintDirection.Right90:
									if (txtRotation != "B")
									{
										pgHorPos = normalObject.State.PageModeHorizontalPosition;
										pgVerPos = normalObject.State.PageModeVerticalPosition;
										txtRotation = "B";
										LogPageModeProperties();
										curpos = pgXPos + pgVerPos;
										currentY = pgYPos - topMargin;
									}
									break;
								case Microsoft.PointOfService.PageModePrintDirection.Left90:
									if (txtRotation != "I")
									{
										pgHorPos = normalObject.State.PageModeHorizontalPosition;
										pgVerPos = normalObject.State.PageModeVerticalPosition;
										txtRotation = "I";
										LogPageModeProperties();
										currentY = pgHeight + pgYPos - pgVerPos - topMargin;
									}
									break;
								case Microsoft.PointOfService.PageModePrintDirection.Rotate180:
									if (txtRotation != "R")
									{
										pgHorPos = normalObject.State.PageModeHorizontalPosition;
										pgVerPos = normalObject.State.PageModeVerticalPosition;
										txtRotation = "R";
										LogPageModeProperties();
										curpos = pgWidth + pgXPos - pgVerPos - xPosDefault;
									}
									break;
								default:
									txtRotation = "N";
									if (isFirstMatter)
									{
										isFirstMatter = false;
										pgHorPos = normalObject.State.PageModeHorizontalPosition;
										pgVerPos = normalObject.State.PageModeVerticalPosition;
										LogPageModeProperties();
										currentY = pgYPos + pgVerPos;
										curpos = pgXPos;
									}
									break;
							}
							// Attributes are reset after each text operation, so escape styles set
							// inside one operation do not carry over to the next.
							PageModePrintNormal(normalObject.Data);
							ResetTextAttributes();
							break;
						case "PrintBitmapOperation":
							BaseServiceObjects.PrintBitmapOperation bitmapObject = (BaseServiceObjects.PrintBitmapOperation)printObject;
							pgWidth = bitmapObject.State.PageModePrintArea.Width;
							pgHeight = bitmapObject.State.PageModePrintArea.Height;
							pgXPos = bitmapObject.State.PageModePrintArea.X;
							pgYPos = bitmapObject.State.PageModePrintArea.Y;

							switch (bitmapObject.State.PageModePrintDirection)
							{
								case Microsoft.PointOfService.PageModePrintDirection.Right90:
									if (txtRotation != "B")
									{
										pgHorPos = bitmapObject.State.PageModeHorizontalPosition;
										pgVerPos = bitmapObject.State.PageModeVerticalPosition;
										txtRotation = "B";
										LogPageModeProperties();
										curpos = pgXPos + pgVerPos;
										currentY = pgYPos - topMargin;
									}
									break;
								case Microsoft.PointOfService.PageModePrintDirection.Left90:
									if (txtRotation != "I")
									{
										pgHorPos = bitmapObject.State.PageModeHorizontalPosition;
										pgVerPos = bitmapObject.State.PageModeVerticalPosition;
										txtRotation = "I";
										LogPageModeProperties();
										currentY = pgHeight + pgYPos - pgVerPos - topMargin;
									}
									break;
								case Microsoft.PointOfService.PageModePrintDirection.Rotate180:
									if (txtRotation != "R")
									{
										pgHorPos = bitmapObject.State.PageModeHorizontalPosition;
										pgVerPos = bitmapObject.State.PageModeVerticalPosition;
										txtRotation = "R";
										LogPageModeProperties();
										curpos = pgWidth + pgXPos - pgVerPos - xPosDefault;
									}
									break;
								default:
									txtRotation = "N";
									if (isFirstMatter)
									{
										isFirstMatter = false;
										pgHorPos = bitmapObject.State.PageModeHorizontalPosition;
										pgVerPos = bitmapObject.State.PageModeVerticalPosition;
										LogPageModeProperties();
										currentY = pgYPos + pgVerPos;
										curpos = pgXPos;
									}
									break;
							}
							LogBitmapPrintInfo(bitmapObject);
							// A bitmap operation's result replaces the running results, so its
							// outcome is what is returned unless the status check replaces it.
							results = PrintBitmap(station, bitmapObject.FileName, bitmapObject.Alignment, "PAGE");
							break;
					}
				}
				// Leftover buffered data is sent once here. The bitmap counter restarts at 1000
				// and justification goes back to 1 for the next job.
				if (formattedPrinterData.Length > 0)
				{
					EndPageModePrint();
					formattedPrinterData = new StringBuilder();
					tempBitMapNo = 1000;
					flagNonCont = true;
					currentJustify = 1;
				}

				pgWidth = 0; pgHeight = 0; pgXPos = 0;
				pgYPos = 0; pgHorPos = 0; pgVerPos = 0; txtRotation = "N";
				pageFlag = false;

				ResetTextAttributes();

				Log("Page Mode Print End...");

				// Margins are re-initialized for the active media type after page mode, because
				// the page-mode reset at the start changed them.
				if (isContinuous)
					PrintData(InitializeMarginContinuous());
				else
					PrintData(InitializeMarginNonContinuous());

				if (additionalStatusCheck)
					results = PrinterStatusCheck(station) ?? results;

				// The station is set again because results may now be an object from PrintBitmap
				// or PrinterStatusCheck.
				results.PrinterStation = station;
				return results;
			}
			catch (Exception ex)
			{
				throw ex;
			}
			finally
			{
				pageModeEnabled = false;
			}
			
		}
		/// <summary>
		/// Closes the interface object chosen by interfaceType, compared without regard to case; an
		/// unknown type or a null interface object closes nothing.
		/// </summary>
		private void CloseCommObject()
		{
			try
			{
				switch (interfaceType.ToUpper())
				{
					case "USB":
						if (objUSBInterface != null)
							objUSBInterface.ClosePrinter();
						break;
					case "ETHERNET":
						if (objEthernetInterface != null)
							objEthernetInterface.ClosePrinter();
						break;
					case "SERIAL":
						if (objSerialInterface != null)
							objSerialInterface.ClosePrinter();
						break;
					case "BLUETOOTH":
						if (objBTInterface != null)
							objBTInterface.ClosePrinter();
						break;
					case "PARALLEL":
						if (objParallelInterface != null)
							objParallelInterface.ClosePrinter();
						break;
				}
			}
			catch (Exception e)
			{
				throw e;
			}
		}

		/// <summary>
		/// Prints line-mode text in one write: builds a fresh buffer line by line, advances
		/// currentY one scaled line height per line, then ends the command and sends it.
		/// </summary>
		private void LineModePrintNormal(string data)
		{
			try
			{
				// Trailing CR/LF characters and a final literal backslash-n are removed first, so
				// the text does not end in an empty line.
				data = data.TrimEnd(CRLF);
				data = data.TrimEnd(newLine);

				if (data.EndsWith(@"\n"))
					data = data.Remove(data.LastIndexOf(@"\n"), 2);
				// Real and literal line breaks are normalized to the literal backslash-n form, and
				// a literal break next to a real one collapses into a single break. For example
				// "A\r\nB" followed by a literal "\n" and then "C" becomes three lines: A, B, C.
				data = data.Replace("\r\n", "\n");
				data = data.Replace("\r", "\n");
				data = data.Replace(@"\r", "\n");
				data = data.Replace(@"\n" + "\n", @"\n");
				data = data.Replace("\n" + @"\n", @"\n");
				data = data.Replace("\n", @"\n");
				// Char 1 serves as a one-character separator because the two-character literal
				// break cannot be passed to Split as a char.
				string[] LfData = data.Replace(@"\n", Convert.ToChar(1).ToString()).Split(Convert.ToChar(1));
				formattedPrinterData = new StringBuilder();
				for (int i = 0; i < LfData.Length; i++)
				{
					// Both "ESC|" text and the real ESC char followed by '|' become one ESC char.
					// Splitting on ESC then leaves the plain text before the first escape in
					// segment 0 and each escape sequence in its own segment.
					string strData1 = LfData[i].Replace("ESC|", ((char)27).ToString());

					string[] segments = strData1.Replace(((char)27).ToString() + "|", ((char)27).ToString()).Split((char)27);

					for (int j = 0; j < segments.Length; j++)
					{
						if (j == 0)
							FormData(segments[j]);
						else
							CheckMode(segments[j]);
					}

					DoJustify("LINE");

					// Each line moves down by hugeLineHeight times hugeVertScale, e.g. 24 × 2 = 48
					// dots.
					currentY += hugeLineHeight * hugeVertScale;
					yPOSIncreased = true;
				}

				if (formattedPrinterData.Length > 0)
				{
					CommandEndFormation();
					PrintData(formattedPrinterData.ToString());
				}
			}
			catch (Exception e)
			{
				throw e;
			}
		}

		/// <summary>
		/// Splits page-mode text like the line-mode path but appends to the page buffer owned by
		/// PageModePrintImpl, which sends the buffer.
		/// </summary>
		private void PageModePrintNormal(string data)
		{
			try
			{
				Log("Print Normal Data:\r\n" + data);
				data = data.TrimEnd(CRLF);
				data = data.TrimEnd(newLine);

				if (data.EndsWith(@"\n"))
					data = data.Remove(data.LastIndexOf(@"\n"), 2);
				data = data.Replace("\r\n", "\n");
				data = data.Replace("\r", "\n");
				data = data.Replace(@"\r", "\n");
				data = data.Replace(@"\n" + "\n", @"\n");
				data = data.Replace("\n" + @"\n", @"\n");
				data = data.Replace("\n", @"\n");
				string[] LfData = data.Replace(@"\n", Convert.ToChar(1).ToString()).Split(Convert.ToChar(1));
				for (int i = 0; i < LfData.Length; i++)
				{
					string strData1 = LfData[i].Replace("ESC|", ((char)27).ToString());

					string[] segments = strData1.Replace(((char)27).ToString() + "|", ((char)27).ToString()).Split((char)27);

					for (int j = 0; j < segments.Length; j++)
					{
						if (j == 0)
							FormData(segments[j]);
						else
							CheckMode(segments[j]);
					}

					DoJustify("PAGE");

					// The line advance depends on rotation. "B" moves curpos, "N" and other values
					// move currentY, and "I" and "R" only set yPOSIncreased. Just after a flush,
					// flagNonCont skips one advance and is then cleared.
					if (!flagNonCont)
					{
						if (txtRotation == "I" && pgWidth > 0)
						{
							yPOSIncreased = true;
						}
						else if (txtRotation == "B")
						{
							curpos += hugeLineHeight * hugeVertScale;
							yPOSIncreased = true;
						}
						else if (txtRotation == "R")
						{
							yPOSIncreased = true;
						}
						else
						{
							currentY += hugeLineHeight * hugeVertScale;
							yPOSIncreased = true;
						}
					}
					else
						flagNonCont = false;
				}
			}
			catch (Exception e)
			{
				throw e;
			}
		}

		/// <summary>
		/// Prints text on non-continuous labels line by line, advancing currentY between lines but
		/// not after the last line.
		/// </summary>
		private void PrintOnNonContinuous(string data)
		{
			try
			{
				data = data.TrimEnd(CRLF);
				data = data.TrimEnd(newLine);

				if (data.EndsWith(@"\n"))
					data = data.Remove(data.LastIndexOf(@"\n"), 2);
				// The escape ESC|1lF is turned into a newline character, so it splits lines like
				// any other break.
				if (data.Contains("\u001B|1lF"))
					data = data.Replace("\u001B|1lF", newLine.ToString());
				data = data.Replace("\r\n", "\n");
				data = data.Replace("\r", "\n");
				data = data.Replace(@"\r", "\n");
				data = data.Replace(@"\n" + "\n", @"\n");
				data = data.Replace("\n" + @"\n", @"\n");
				data = data.Replace("\n", @"\n");
				if (data.Equals("\n"))
					data = "";
				string[] LfData = data.Replace(@"\n", Convert.ToChar(1).ToString()).Split(Convert.ToChar(1));
				for (int i = 0; i < LfData.Length; i++)
				{
					string strData1 = LfData[i].Replace("ESC|", ((char)27).ToString());
					string[] segments = strData1.Replace(((char)27).ToString() + "|", ((char)27).ToString()).Split((char)27);

					shouldGoToNextLine = false;
					// shouldGoToNextLine is true for every line but the last, so three lines give
					// two advances.
					if (LfData.Length > 1)
					{
						if (i < LfData.Length - 1)
							shouldGoToNextLine = true;
					}

					for (int j = 0; j < segments.Length; j++)
					{
						if (j == 0)
							FormData(segments[j]);
						else
							CheckMode(segments[j]);
					}

					DoJustify("LINE");

					if (!flagNonCont)
					{
						if (shouldGoToNextLine)
						{
							currentY += hugeLineHeight * hugeVertScale;

							yPOSIncreased = true;
						}
					}
					else
						flagNonCont = false;
				}
			}
			catch (Exception e)
			{
				throw e;
			}
		}

		/// <summary>
		/// Passes one escape segment to UPOSParser. Empty segments, such as the one between two
		/// adjacent escapes, are skipped.
		/// </summary>
		private void CheckMode(string data)
		{
			try
			{
				if (data.Length > 0)
					UPOSParser(data);
			}
			catch (Exception e)
			{
				throw e;
			}
		}

		/// <summary>
		/// Decides before an object of objectHeight dots is printed on a label whether the current
		/// label must be sent first. Variable-continuous tracking is handed to
		/// KioskContinuousPrint.
		/// </summary>
		private void NonContinuousPrint(int objectHeight)
		{
			try
			{
				if (trackingMode.ToUpper() == "VARIABLE CONTINUOUS")
				{
					KioskContinuousPrint();
				}
				else
				{

					// The space left on the label after this object plus 3 dots. For example,
					// labelLengthChk 800, currentY 700 and height 90 leave 7.
					int tempLabelLength = labelLengthChk - (currentY + (objectHeight + 3));
					if (printImmediate == true)
					{
						// If the space left is below media gap plus topMargin, the buffer is
						// closed with ^XZ, prefixed once with ^SP0 on non-continuous media, and
						// sent. A new buffer starts with ^XA at the top of the label.
						if (tempLabelLength < nonContMediaGap + topMargin)
						{
							formattedPrinterData.Append("^XZ");
							if (!initialize && !isContinuous)
							{
								formattedPrinterData = formattedPrinterData.Insert(0, "^SP0");
								initialize = true;
							}
							PrintData(formattedPrinterData.ToString());
							formattedPrinterData = new StringBuilder();
							formattedPrinterData.Append("^XA");
							printImmediateXA = true;
							labelLengthChk = labelLength;
							tempBitMapNo = 1000;
							flagNonCont = true;
							yPosDefault = 0;
							currentY = yPosDefault;
							labelLeftMargin = xPosDefault;
						}

					}
					else
					{
						// Without immediate printing, the buffered label is ended once the object
						// would pass the label length less media gap and topMargin.
						if (((labelLength - nonContMediaGap - objectHeight) - topMargin) < currentY)
						{
							if (formattedPrinterData.Length > 0)
							{
								EndLineModePrint();
								formattedPrinterData = new StringBuilder();
								tempBitMapNo = 1000;
								flagNonCont = true;
							}

						}
					}
				}
			}
			catch (Exception e)
			{
				throw e;
			}
		}

		/// <summary>
		/// Sends the buffered kiosk output through EndKioskContinuousPrint when the objectHeight
		/// field would take currentY past the usable label length. This path does not clear the
		/// buffer itself.
		/// </summary>
		private void KioskContinuousPrint()
		{
			try
			{
				if (((labelLength - nonContMediaGap - objectHeight) - topMargin) < currentY)
				{
					if (formattedPrinterData.Length > 0)
					{
						EndKioskContinuousPrint();
						tempBitMapNo = 1000;
						flagNonCont = true;
					}

				}
			}
			catch (Exception e)
			{
				throw e;
			}
		}

		/// <summary>
		/// Flushes the page buffer when an object of objectHeight would leave the page-mode print
		/// area, and resets currentY for the next area.
		/// </summary>
		private void PrintOnPageMode(int objectHeight)
		{
			try
			{
				// The lowest Y the object may start at: area Y 0, height 400, object 30 and
				// vertical 0 give 370, or 350 with a media gap of 20.
				int pgMainY = pgYPos + pgHeight - objectHeight - pgVerPos;
				if (!isContinuous)
					pgMainY = pgYPos + pgHeight - (nonContMediaGap) - objectHeight - pgVerPos;
				if (txtRotation != "I")
				{
					if (pgMainY < currentY)
					{
						if (formattedPrinterData.Length > 0)
						{
							EndPageModePrint();
							formattedPrinterData = new StringBuilder();
							tempBitMapNo = 1000;
							flagNonCont = true;
							currentY = pgYPos;
						}
					}
				}
				else
				{
					// For "I" the check is reversed: the flush happens when currentY falls below
					// the area's Y plus the object height. Then currentY restarts one scaled line
					// below the area's bottom less topMargin.
					pgMainY = pgYPos + objectHeight;
					if (!isContinuous)
						pgMainY -= (nonContMediaGap);

					if (pgMainY > currentY)
					{
						if (formattedPrinterData.Length > 0)
						{
							EndPageModePrint();
							formattedPrinterData = new StringBuilder();
							tempBitMapNo = 1000;
							flagNonCont = true;
						}
						currentY = pgHeight + pgYPos - topMargin;
						currentY -= hugeLineHeight * hugeVertScale;
					}
				}
			}
			catch (Exception e)
			{
				throw e;
			}
			finally
			{
				// Runs after every check: pgVerPos applies to one object only, while pgHorPos is
				// kept for "I".
				pgVerPos = 0;
				if (txtRotation != "I")
					pgHorPos = 0;
			}
		}

		/// <summary>
		/// Flushes the page buffer when rotated output would cross the horizontal limit, then moves
		/// curpos back to the start edge for that rotation.
		/// </summary>
		private void PrintOnRotateMode(int objectHeight)
		{
			try
			{
				int pgXWidth = pageWidth - objectHeight - xPosDefault;
				if (pgWidth > 0)
					pgXWidth = (pgWidth + pgXPos) - objectHeight;

				// For "B", curpos grows with each line, so the limit is the right edge less the
				// object height. For example, width 500, X 0, xPosDefault 5 and height 30 give
				// 465.
				if (txtRotation == "B")
				{
					if (pgWidth > 0)
						pgXWidth = (pgWidth + pgXPos - xPosDefault) - objectHeight;

					if (pgXWidth < curpos)
					{
						pgVerPos = 0;
						if (formattedPrinterData.Length > 0)
						{
							EndPageModePrint();
							formattedPrinterData = new StringBuilder();
							tempBitMapNo = 1000;
							flagNonCont = true;
						}

						curpos = 0;
						currentY = labelLength - topMargin;
						if (pgWidth > 0)
						{
							curpos = pgXPos;
							currentY = pgYPos + pgHeight - topMargin;
						}
					}
				}
				else
				{
					// For other rotations curpos shrinks, so the flush happens when curpos drops
					// below X plus the object height, and curpos restarts at the right edge less
					// xPosDefault.
					pgXWidth = objectHeight;
					if (pgWidth > 0)
						pgXWidth = pgXPos + objectHeight;

					if (pgXWidth > curpos)
					{
						if (formattedPrinterData.Length > 0)
						{
							EndPageModePrint();
							formattedPrinterData = new StringBuilder();
							tempBitMapNo = 1000;
							flagNonCont = true;
						}

						curpos = pageWidth - xPosDefault;
						currentY = pgYPos;
						if (pgWidth > 0)
						{
							curpos = pgWidth + pgXPos;
							curpos -= xPosDefault;
						}
					}
				}
			}
			catch (Exception e)
			{
				throw e;
			}
		}

		/// <summary>
		/// Starts continuous mode from the origin with an empty buffer, left margin xPosDefault and
		/// topMargin 3.
		/// </summary>
		private void ResetContinuousMode()
		{
			try
			{
				formattedPrinterData = new StringBuilder();
				labelLeftMargin = xPosDefault;
				currentY = 0;
				curpos = 0;
				topMargin = 3;
			}
			catch (Exception e)
			{
				throw e;
			}
		}

		/// <summary>
		/// In KIOSK operation mode, compared without regard to case, the position restarts at
		/// topMargin; in any other mode it restarts at 0.
		/// </summary>
		private void ResetKioskContinuousMode()
		{
			try
			{
				formattedPrinterData = new StringBuilder();
				if (operationMode.ToUpper() == "KIOSK")
					currentY = topMargin;
				else
					currentY = 0;
			}
			catch (Exception e)
			{
				throw e;
			}
		}

		private void ResetNonContinuousMode()
		{
			try
			{
				formattedPrinterData = new StringBuilder();
				if (operationMode.ToUpper() == "KIOSK")
					currentY = topMargin;
				else
					currentY = 0;
			}
			catch (Exception e)
			{
				throw e;
			}
		}

		private void ResetPageMode()
		{
			try
			{
				formattedPrinterData = new StringBuilder();
				if (operationMode.ToUpper() == "KIOSK")
					currentY = topMargin;
				else
					currentY = 0;
			}
			catch (Exception e)
			{
				throw e;
			}
		}
	}
}
