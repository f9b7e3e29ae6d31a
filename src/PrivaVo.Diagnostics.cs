/*
 * Logs the printer service object's properties, runs its CheckHealth levels and builds a printer
 * setup command string from configuration. The two logging methods each gather property values
 * into one text block and pass it to Log in a single call. CheckHealth picks a kiosk or standard
 * routine according to the operationMode field. Its external level also prints a fixed test label
 * that includes rewindMode, a field that LoadPrinterSettings_NonContinuous sets from the operation
 * mode. The settings builder also changes top and topMargin, so the values it leaves behind carry
 * into later calls, and CheckHealth stores its result in MyHealthText only when it finishes
 * without an exception.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Net.Sockets;
using System.Xml.Serialization;
using System.Threading;
using Microsoft.PointOfService;
using Microsoft.PointOfService.BaseServiceObjects;
using System.Text;

namespace PosPrinterSO
{
    public partial class PrivaVo : PosPrinterBase
    {
        #region Logging Utilities
        /// <summary>
        /// Writes one snapshot of the capability and status properties to the log: a header, then
        /// one "Name=value" line per property, each ended by CRLF. Every value is read and
        /// converted with ToString before anything is logged. A property that throws, or a string
        /// property that is null, therefore ends the method before Log runs, and the exception
        /// reaches the caller through the catch below.
        /// </summary>
        private void DoPropertiesLogging()
        {
            try
            {
                // The whole text is built in one StringBuilder and handed to Log in a single call,
                // so the snapshot appears as one block rather than as separate entries.
                System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
                string conversion = string.Empty;
                Version controlObjVersion;
                string controlObjDescription = string.Empty;

                controlObjVersion = new Version();
                // Conversion mode and the control-object description and version are read only
                // when this object implements ILegacyControlObject. Otherwise the log shows
                // "None". controlObjDescription and controlObjVersion are collected here but never
                // appended to the log.
                if (this is ILegacyControlObject)
                {
                    // Only Nibble and Decimal are named here. Any other BinaryConversion value
                    // leaves conversion as the empty string, so the log line then reads
                    // "BinaryConversion =" with no value after it.
                    switch (((ILegacyControlObject)this).BinaryConversion)
                    {
                        case BinaryConversion.Nibble: conversion = "Nibble"; break;
                        case BinaryConversion.Decimal: conversion = "Decimal"; break;
                        default:
                            break;
                    }
                    controlObjDescription = ((ILegacyControlObject)this).ControlObjectDescription;
                    controlObjVersion = ((ILegacyControlObject)this).ControlObjectVersion;
                }
                else
                {
                    conversion = "None";
                }
                stringBuilder.Append("UPOS Read only Properties:");
                stringBuilder.Append("\r\n");
                stringBuilder.Append("----------------------------");
                stringBuilder.Append("\r\n");
                stringBuilder.Append("AsyncMode=").Append(base.AsyncMode.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("CapCharacterSet=").Append(base.CapCharacterSet.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("CapCompareFirmwareVersion=").Append(base.CapCompareFirmwareVersion.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("CapConcurrentJrnRec=").Append(base.CapConcurrentJrnRec.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("CapConcurrentRecSlp=").Append(base.CapConcurrentRecSlp.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("CapConcurrentJrnSlp=").Append(base.CapConcurrentJrnSlp.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("CapConcurrentPageMode=").Append(base.CapConcurrentPageMode.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("CapCoverSensor=").Append(base.CapCoverSensor.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("CapJrn2Color=").Append(base.CapJrn2Color.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("CapJrnBold=").Append(base.CapJrnBold.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("CapJrnCartridgeSensor=").Append(base.CapJrnCartridgeSensor.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("CapJrnColor=").Append(base.CapJrnColor.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("CapJrnDHigh=").Append(base.CapJrnDHigh.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("CapJrnDWide=").Append(base.CapJrnDWide.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("CapJrnDWideDHigh=").Append(base.CapJrnDWideDHigh.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("CapJrnEmptySensor=").Append(base.CapJrnEmptySensor.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("CapJrnItalic=").Append(base.CapJrnItalic.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("CapJrnNearEndSensor=").Append(base.CapJrnNearEndSensor.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("CapJrnPresent=").Append(base.CapJrnPresent.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("CapJrnUnderline=").Append(base.CapJrnUnderline.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("CapMapCharacterSet=").Append(base.CapMapCharacterSet.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("CapPowerReporting=").Append(base.CapPowerReporting.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("CapRecPresent=").Append(base.CapRecPresent.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("CapRec2Color=").Append(base.CapRec2Color.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("CapRecBarCode=").Append(base.CapRecBarCode.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("CapRecBitmap=").Append(base.CapRecBitmap.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("CapRecBold=").Append(base.CapRecBold.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("CapRecCartridgeSensor=").Append(base.CapRecCartridgeSensor.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("CapRecColor=").Append(base.CapRecColor.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("CapRecDHigh=").Append(base.CapRecDHigh.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("CapRecDWide=").Append(base.CapRecDWide.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("CapRecDWideDHigh=").Append(base.CapRecDWideDHigh.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("CapRecEmptySensor=").Append(base.CapRecEmptySensor.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("CapRecItalic=").Append(base.CapRecItalic.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("CapRecLeft90=").Append(base.CapRecLeft90.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("CapRecRight90=").Append(base.CapRecRight90.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("CapRecRotate180=").Append(base.CapRecRotate180.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("CapRecRuledLine=").Append(base.CapRecRuledLine.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("CapRecNearEndSensor=").Append(base.CapRecNearEndSensor.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("CapRecStamp=").Append(base.CapRecStamp.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("CapRecUnderline=").Append(base.CapRecUnderline.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("CapSlp2Color=").Append(base.CapSlp2Color.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("CapSlpBarCode=").Append(base.CapSlpBarCode.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("CapSlpBitmap=").Append(base.CapSlpBitmap.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("CapSlpBold=").Append(base.CapSlpBold.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("CapSlpBothSidesPrint=").Append(base.CapSlpBothSidesPrint.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("CapSlpCartridgeSensor=").Append(base.CapSlpCartridgeSensor.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("CapSlpColor=").Append(base.CapSlpColor.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("CapSlpDHigh=").Append(base.CapSlpDHigh.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("CapSlpDWide=").Append(base.CapSlpDWide.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("CapSlpDWideDHigh=").Append(base.CapSlpDWideDHigh.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("CapSlpEmptySensor=").Append(base.CapSlpEmptySensor.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("CapSlpFullSlip=").Append(base.CapSlpFullSlip.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("CapSlpItalic=").Append(base.CapSlpItalic.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("CapSlpLeft90=").Append(base.CapSlpLeft90.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("CapSlpNearEndSensor=").Append(base.CapSlpNearEndSensor.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("CapSlpPageMode=").Append(base.CapSlpPageMode.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("CapSlpPresent=").Append(base.CapSlpPresent.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("CapSlpRight90=").Append(base.CapSlpRight90.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("CapSlpRotate180=").Append(base.CapSlpRotate180.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("CapSlpRuledLine=").Append(base.CapSlpRuledLine.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("CapSlpUnderline=").Append(base.CapSlpUnderline.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("CapStatisticsReporting=").Append(base.CapStatisticsReporting.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("CapTransaction=").Append(base.CapTransaction.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("CapUpdateFirmware=").Append(base.CapUpdateFirmware.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("CapUpdateStatistics=").Append(base.CapUpdateStatistics.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("CartridgeNotify=").Append(base.CartridgeNotify.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("CheckHealthText=").Append(base.CheckHealthText.ToString());
                stringBuilder.Append("\r\n");
                // Claimed, State, Compatibility, DeviceDescription and PowerNotify are read
                // through this rather than base, so any override in this class supplies those
                // values.
                stringBuilder.Append("Claimed=").Append(this.Claimed.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("State=").Append(this.State.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("Compatibility=").Append(this.Compatibility.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("DeviceDescription=").Append(this.DeviceDescription.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("DeviceEnabled=").Append(base.DeviceEnabled.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("ErrorLevel=").Append(base.ErrorLevel.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("ErrorStation=").Append(base.ErrorStation.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("ErrorString=").Append(base.ErrorString.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("FlagWhenIdle=").Append(base.FlagWhenIdle.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("FreezeEvents=").Append(base.FreezeEvents.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("MapCharacterSet=").Append(base.MapCharacterSet.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("MapMode=").Append(base.MapMode.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("OutputId=").Append(base.OutputId.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("PageModeArea=").Append(base.PageModeArea.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("PageModeDescriptor=").Append(base.PageModeDescriptor.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("PageModeHorizontalPosition=").Append(base.PageModeHorizontalPosition.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("PageModePrintArea=").Append(base.PageModePrintArea.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("PageModePrintDirection=").Append(base.PageModePrintDirection.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("PageModeStation=").Append(base.PageModeStation.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("PageModeVerticalPosition=").Append(base.PageModeVerticalPosition.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("PowerNotify=").Append(this.PowerNotify.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("PowerState=").Append(base.PowerState.ToString());
                stringBuilder.Append("\r\n");
                // From here on, labels are written with a space before the equals sign, unlike the
                // entries above, so anything that parses this log by "Name=" must accept both
                // forms.
                stringBuilder.Append("RotateSpecial =").Append(base.RotateSpecial.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("CapRecMarkFeed =").Append(base.CapRecMarkFeed.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("CapRecPageMode =").Append(base.CapRecPageMode.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("CapRecPaperCut =").Append(base.CapRecPaperCut.ToString());
                stringBuilder.Append("\r\n");
                // conversion comes from the branch at the top of the method: "Nibble" or "Decimal"
                // for a legacy object, "None" for a non-legacy one, or empty for any other
                // conversion value.
                stringBuilder.Append("BinaryConversion =").Append(conversion);
                stringBuilder.Append("\r\n");
                // The service object name is written as a fixed literal, not read from any
                // property, so it does not change with configuration.
                stringBuilder.Append("ServiceObjectName =").Append("ZPLSO");
                stringBuilder.Append("\r\n");
                stringBuilder.Append("ServiceObjectDescription =").Append(base.ServiceObjectDescription.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("ServiceObjectVersion =").Append(base.ServiceObjectVersion.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("PhysicalDeviceName =").Append(this.DeviceName.ToString());
                stringBuilder.Append("\r\n");
                // DeviceDescription is read a second time here, so the physical description in the
                // log is the same value as the DeviceDescription line above.
                stringBuilder.Append("PhysicalDeviceDescription =").Append(this.DeviceDescription.ToString());
                stringBuilder.Append("\r\n");
                Log(stringBuilder.ToString());
            }
            catch (Exception ex)
            {
                // The same exception object is rethrown to the caller. No partial log is written,
                // because Log is the last step of the try block.
                throw ex;
            }
        }
        /// <summary>
        /// Logs a second block of station settings, state flags and supported-value lists, in the
        /// same CRLF-separated "Name=value" format as DoPropertiesLogging and through one Log call.
        /// Each list is flattened to a comma-separated string: an array of {42, 56} is logged as
        /// "RecLineCharsList Values=42,56" and an empty array as "RecLineCharsList Values=".
        /// </summary>
        private void DoPropertiesLogAfterEnable()
        {
            try
            {
                System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
                stringBuilder.Append("UPOS Read/Write Properties:");
                stringBuilder.Append("\r\n");
                stringBuilder.Append("----------------------------");
                stringBuilder.Append("\r\n");
                stringBuilder.Append("CharacterSet=").Append(base.CharacterSet.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("CoverOpen=").Append(base.CoverOpen.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("JrnCartridgeState=").Append(base.JrnCartridgeState.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("JrnCurrentCartridge=").Append(base.JrnCurrentCartridge.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("JrnEmpty=").Append(base.JrnEmpty.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("JrnLetterQuality=").Append(base.JrnLetterQuality.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("JrnLineChars=").Append(base.JrnLineChars.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("JrnLineHeight=").Append(base.JrnLineHeight.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("JrnLineSpacing=").Append(base.JrnLineSpacing.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("JrnLineWidth=").Append(base.JrnLineWidth.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("JrnNearEnd=").Append(base.JrnNearEnd.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("RecCartridgeState=").Append(base.RecCartridgeState.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("RecCurrentCartridge=").Append(base.RecCurrentCartridge.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("RecEmpty=").Append(base.RecEmpty.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("RecLetterQuality=").Append(base.RecLetterQuality.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("RecLineChars=").Append(base.RecLineChars.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("RecLineHeight=").Append(base.RecLineHeight.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("RecLineSpacing=").Append(base.RecLineSpacing.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("RecLinesToPaperCut=").Append(base.RecLinesToPaperCut.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("RecLineWidth=").Append(base.RecLineWidth.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("RecNearEnd=").Append(base.RecNearEnd.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("RecSidewaysMaxChars=").Append(base.RecSidewaysMaxChars.ToString());
                stringBuilder.Append("\r\n");
                stringBuilder.Append("RecSidewaysMaxLines=").Append(base.RecSidewaysMaxLines.ToString());
                stringBuilder.Append("\r\n");
                // val is reused as the accumulator for each list in turn. It has to be reset to
                // empty before each loop, or the previous list's text would lead the next one.
                string val = string.Empty;
                for (int i = 0; i < base.FontTypefaceList.Length; i++)
                {
                    // The comma is added only once val already holds text, which keeps a leading
                    // comma off the first element; for {a, b, c} the steps give "a", then "a,b",
                    // then "a,b,c".
                    if (val.Length > 0)
                    {
                        val = val + ',' + base.FontTypefaceList[i].ToString();
                    }
                    else
                    {
                        val = base.FontTypefaceList[i].ToString();
                    }
                }

                stringBuilder.Append("FontTypefaceList Values=").Append(val);
                stringBuilder.Append("\r\n");

                // Without this reset, the rotation values would be appended after the typeface
                // list and logged under the wrong name.
                val = string.Empty;
                for (int i = 0; i < base.RecBarCodeRotationList.Length; i++)
                {
                    if (val.Length > 0)
                    {
                        val = val + ',' + base.RecBarCodeRotationList[i].ToString();
                    }
                    else
                    {
                        val = base.RecBarCodeRotationList[i].ToString();
                    }
                }

                stringBuilder.Append("RecBarCodeRotationList Values=").Append(val);
                stringBuilder.Append("\r\n");

                val = string.Empty;
                for (int i = 0; i < base.RecBitmapRotationList.Length; i++)
                {
                    if (val.Length > 0)
                    {
                        val = val + ',' + base.RecBitmapRotationList[i].ToString();
                    }
                    else
                    {
                        val = base.RecBitmapRotationList[i].ToString();
                    }
                }

                stringBuilder.Append("RecBitmapRotationList Values=").Append(val);
                stringBuilder.Append("\r\n");

                val = string.Empty;
                for (int i = 0; i < base.RecLineCharsList.Length; i++)
                {
                    if (val.Length > 0)
                    {
                        val = val + ',' + base.RecLineCharsList[i].ToString();
                    }
                    else
                    {
                        val = base.RecLineCharsList[i].ToString();
                    }
                }

                stringBuilder.Append("RecLineCharsList Values=").Append(val);
                stringBuilder.Append("\r\n");

                val = string.Empty;
                for (int i = 0; i < base.JrnLineCharsList.Length; i++)
                {
                    if (val.Length > 0)
                    {
                        val = val + ',' + base.JrnLineCharsList[i].ToString();
                    }
                    else
                    {
                        val = base.JrnLineCharsList[i].ToString();
                    }
                }

                stringBuilder.Append("JrnLineCharsList Values=").Append(val);
                stringBuilder.Append("\r\n");


                // The character sets are joined the same way. If any of these list properties
                // returns null, reading Length throws, and nothing from this method reaches the
                // log.
                val = string.Empty;
                for (int i = 0; i < base.CharacterSetList.Length; i++)
                {
                    if (val.Length > 0)
                    {
                        val = val + ',' + base.CharacterSetList[i].ToString();
                    }
                    else
                    {
                        val = base.CharacterSetList[i].ToString();
                    }
                }

                stringBuilder.Append("CharacterSetList Values=").Append(val);
                stringBuilder.Append("\r\n");
                Log(stringBuilder.ToString());
            }
            catch (Exception ex)
            {
                // The same exception object goes back to the caller, and no part of this block is
                // logged.
                throw ex;
            }

        }
        #endregion
        #region CheckHealth
        //*******************************************************************************

        /// <summary>
        /// Verifies that the device is functioning properly.
        /// </summary>
        /// <param name="level">Indicates the level of check to be performed on the POS device.</param>
        public override string CheckHealth(HealthCheckLevel level)
        {
            // retString stays empty when the level matches none of the three cases below, so an
            // unrecognised level returns an empty string and also stores it in MyHealthText.
            string retString = string.Empty;
            string healthText;

			try
			{
				// VerifyState receives the claim and enable flags first. The explicit checks that
				// follow log through LogInfo and then throw NotClaimed or Disabled in that order,
				// so an unclaimed device reports NotClaimed even when it is also disabled.
				VerifyState(base.Claimed, DeviceEnabled);

				if (!this.Claimed)
				{
					LogInfo("Exception:", "Printer not claimed:" + ErrorCode.NotClaimed.ToString() + " Exception");
					throw new PosControlException("Printer not claimed", ErrorCode.NotClaimed);
				}

				if (!DeviceEnabled)
				{
					LogInfo("Exception:", "Printer not enabled:" + ErrorCode.Disabled.ToString() + " Exception");
					throw new PosControlException("Printer not enabled", ErrorCode.Disabled);
				}
				healthText = string.Empty;

				// The level is matched by its enum name in upper case, so
				// HealthCheckLevel.Internal becomes "INTERNAL"; the switch relies on those names
				// staying as they are.
				switch (level.ToString().ToUpper())
				{
					case "INTERNAL":
						// Kiosk mode, compared case-insensitively, uses a separate status routine.
						// In that branch any non-empty text counts as a failure and is thrown with
						// ErrorCode.Failure, while an empty string means healthy and yields
						// "Success".
						if (operationMode.ToUpper() != "KIOSK")
						{
							// In every mode other than kiosk, the status text goes to
							// RaiseCheckHealthError, and whatever that returns becomes the result
							// for the internal level.
							healthText = CheckHealthStatus();
							retString = RaiseCheckHealthError(healthText);
						}
						else
						{
							healthText = KioskCheckHealthStatusCheck();
							if (healthText.Length > 0)
							{
								throw new PosControlException(healthText, ErrorCode.Failure);
							}
							else
							{
								retString = ErrorCode.Success.ToString();
							}
						}
						break;
					case "INTERACTIVE":
						{
							// frm is declared outside the loop so the previous dialog can be
							// disposed when the user retries, and so the last one can be disposed
							// after the loop ends.
							ChkHealth frm = null;

							// Each pass reruns the interactive check and builds a new dialog from
							// its result. The loop repeats only while the dialog closes with
							// DialogResult.Retry, so any other way of closing it ends the loop.
							do
							{
								// The form shown last is disposed before the next is built.
								if (frm != null)
									frm.Dispose();

								if (operationMode.ToUpper() != "KIOSK")
								{
									frm = new ChkHealth(CheckHealthInteractive());
								}
								else
								{
									frm = new ChkHealth(KioskCheckHealthInteractive());
								}
							} while (frm.ShowDialog() == DialogResult.Retry);
							frm.Dispose();
							// The interactive level reports Success whichever button closed the
							// dialog.
							retString = ErrorCode.Success.ToString();
						}
						break;
					case "EXTERNAL":
						// The calling thread is blocked for two seconds before the status check,
						// so CheckHealth at the external level takes at least that long.
						System.Threading.Thread.Sleep(2000);
						if (operationMode.ToUpper() != "KIOSK")
						{
							healthText = CheckHealthStatus();
							retString = RaiseCheckHealthError(healthText);
						}
						else
						{
							healthText = KioskCheckHealthStatusCheck();
							if (healthText.Length > 0)
							{
								throw new PosControlException(healthText, ErrorCode.Failure);
							}
							else
							{
								retString = ErrorCode.Success.ToString();
							}
						}

						// After the status check, the external level prints a test label built
						// entirely from literal commands plus three fields: rewindMode, pageWidth
						// and operationMode.
						System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();


						// A pending immediate print is advanced with MoveNextLabel before the test
						// label is sent. The two flags are then left as printImmediate false and
						// printImmediateXA true after this check, whatever they were before.
						if (printImmediate == true)
						{
							this.MoveNextLabel();
						}
						printImmediate = false;
						printImmediateXA = true;
						// rewindMode holds the value that LoadPrinterSettings_NonContinuous last
						// stored: "^MMR" for the cutter mode and empty for the other matched
						// modes. The test label therefore carries that command only after the
						// settings were built in cutter mode.
						stringBuilder.Append("^XA" + rewindMode + "^LL0203^PW406^LS0^FO102,91^GB53,0,8^FS");
						stringBuilder.Append("^FO353,31^GB0,143,8^FS^FO35,31^GB0,143,8^FS");
						stringBuilder.Append("^FO281,104^GB0,70,8^FS^FO219,31^GB0,70,8^FS");
						stringBuilder.Append("^FO219,96^GB70,0,8^FS^FO101,166^GB70,0,8^FS");
						stringBuilder.Append("^FO102,31^GB70,0,8^FS^FO219,31^GB70,0,8^FS");
						stringBuilder.Append("^FO219,166^GB70,0,8^FS^FO322,31^GB70,0,8^FS");
						stringBuilder.Append("^FO101,31^GB0,143,8^FS^FO5,31^GB69,0,8^FS");
						// The width comes from pageWidth, the same field written after ^PW in the
						// settings string, so the test label follows the configured width.
						stringBuilder.Append("^PW").Append(pageWidth);
						if (operationMode.ToUpper() == "KIOSK")
						{
							// The kiosk check repeats the case-insensitive comparison used above,
							// so these extra commands are added only in that mode, just before the
							// terminator.
							stringBuilder.Append("^CN0^CP0");
						}
						stringBuilder.Append("^XZ");
						PrintData(stringBuilder.ToString());
						// The status result from above is replaced with Success here, so in the
						// non-kiosk path the caller does not receive the value
						// RaiseCheckHealthError returned. A kiosk failure has already thrown
						// before this point.
						retString = ErrorCode.Success.ToString();
						break;
					default:
						break;
				}
			}
			catch (Exception e)
			{
                // Any exception, including the PosControlException thrown above, leaves the method
                // here, so MyHealthText keeps its previous value whenever a check fails.
                throw e;
            }

            // Only a completed check reaches this line, and the stored text is the same string
            // returned to the caller.
            MyHealthText = retString;
            return retString;
        }
        #endregion
        #region Printer Settings
        /// <summary>
        /// Builds the printer setup command string from configuration in a fixed order: header,
        /// print mode, media type, mirror, speed, darkness, tracking mode, print width and label
        /// home position. It also updates top, topMargin and rewindMode and calls
        /// ResetNonContinuousMode before returning, so calling it changes state even if the caller
        /// discards the string. The returned text opens with ^XA but has no closing ^XZ.
        /// </summary>
        private string LoadPrinterSettings_NonContinuous()
        {
            System.Text.StringBuilder strPrinterData;


            string retString;


            try
            {
                /*label width crosses fiducial while printing on 4 inch roll, so need to reduce the top print position */
                top = yPosDefault;
                // The trackingMode field, not the "trackingmode" configuration value read further
                // down, decides the top offset. For any mode other than "CONTINUOUS" and "NON
                // CONTINUOUS", topMargin is raised to at least 40 and used as top. For example,
                // "VARIABLE CONTINUOUS" with topMargin 25 gives top 40, while topMargin 60 gives
                // top 60.
                if ((trackingMode.ToUpper() != "CONTINUOUS") && (trackingMode.ToUpper() != "NON CONTINUOUS"))
                {
                    if (topMargin < 40)
                    {
                        // The clamp writes back to the field, so later reads of topMargin see 40
                        // rather than the lower configured value.
                        topMargin = 40;
                    }


                    top = topMargin;

                }

                // A label length above 350 overrides every earlier choice and sets top to 40, even
                // in the continuous modes where top would otherwise be yPosDefault. With
                // labelLength 351 and topMargin 60, top ends at 40.
                if (labelLength > 350)
                {
                    top = 40;
                }

				strPrinterData = new System.Text.StringBuilder();
                strPrinterData.Append("^XA~JSN^LT0^POI");

                // Only the five listed modes append an ^MM command and set rewindMode. Any other
                // value, including "KIOSK", appends nothing and leaves rewindMode as an earlier
                // call set it. CUTTER and REWIND both send ^MMR, but only CUTTER stores it in
                // rewindMode for the external health-check label.
                switch (operationMode.ToUpper())
                {
                    case "TEAR OFF": strPrinterData.Append("^MMT"); rewindMode = string.Empty; break;
                    case "APPLICATOR": strPrinterData.Append("^MMA"); rewindMode = string.Empty; break;
                    case "PEEL OFF": strPrinterData.Append("^MMP"); rewindMode = string.Empty; break;
                    case "REWIND": strPrinterData.Append("^MMR"); rewindMode = string.Empty; break;
                    case "CUTTER": strPrinterData.Append("^MMR"); rewindMode = "^MMR"; break;
                }
                // A missing mediatype sends no media command. Any configured value other than
                // "DIRECT", compared case-insensitively, selects ^MTT.
                if (GetConfigurationProperty("mediatype") != null)
                {
                    if (GetConfigurationProperty("mediatype").ToUpper() == "DIRECT")
                    {
                        strPrinterData.Append("^MTD");
                    }
                    else
                    {
                        strPrinterData.Append("^MTT");
                    }
                }

                //Mirror Image: when not configured, the default ^PMN.


                switch ((GetConfigurationProperty("mirrorimage") ?? "").ToUpper())
                {
                    case "OFF": strPrinterData.Append("^PMN"); break;
                    case "ON": strPrinterData.Append("^PMY"); break;
                    default: strPrinterData.Append("^PMN"); break;
                }

                //speed
                switch (GetConfigurationProperty("printspeed"))
                {
                    // The setting is matched as an exact string, so only "2", "3", "4", "5", "6"
                    // and "8" are recognised. A null value, "7" or " 4" all fall through to
                    // ^PR2,2.
                    case "2": strPrinterData.Append("^PR2,2"); break;
                    case "3": strPrinterData.Append("^PR3,3"); break;
                    case "4": strPrinterData.Append("^PR4,4"); break;
                    case "5": strPrinterData.Append("^PR5,8"); break;
                    case "6": strPrinterData.Append("^PR6,6"); break;
                    case "8": strPrinterData.Append("^PR8,8"); break;
                    default: strPrinterData.Append("^PR2,2"); break;
                }

                // darkness
                strPrinterData.Append("^MD");
                // The darkness value is appended as configured, without a check. When it is not
                // set, appending a null string adds nothing, so ^MD is sent with no value after
                // it.
                strPrinterData.Append(GetConfigurationProperty("darkness"));

                //tracking mode: when not configured, the default ^MNN.
                switch ((GetConfigurationProperty("trackingmode") ?? "").ToUpper())
                {
                    // This switch reads the "trackingmode" configuration value, which is separate
                    // from the trackingMode field used for the top offset above. Both continuous
                    // variants send ^MNN, and so does an unset or unrecognised value.
                    case "CONTINUOUS": strPrinterData.Append("^MNN"); break;
                    case "VARIABLE CONTINUOUS": strPrinterData.Append("^MNN"); break;
                    case "NON CONTINUOUS": strPrinterData.Append("^MNY"); break;
                    case "NON CONTINUOUS MARK SENSING": strPrinterData.Append("^MNM"); break;
                    default: strPrinterData.Append("^MNN"); break;
                }
                //print width
				strPrinterData.Append("^PW");
                strPrinterData.Append(pageWidth.ToString());

                //label left margin
                strPrinterData.Append("^LH");
                // The home position is labelLeftMargin followed by top, joined by a comma; with
                // labelLeftMargin 10 and top 40 the string ends in "^LH10,40".
                strPrinterData.Append(labelLeftMargin.ToString());
                strPrinterData.Append(",").Append(top.ToString());
                // ResetNonContinuousMode runs after the string is complete but before it is
                // returned, so if it throws, the caller gets the exception instead of the settings
                // string.
                ResetNonContinuousMode();
                retString = strPrinterData.ToString();
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return retString;
        }
        #endregion // Printer Settings

    }
}
