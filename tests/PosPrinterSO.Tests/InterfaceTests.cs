/*
 * Runs the USB, Bluetooth and parallel port classes, and the service object over USB, against a
 * PrinterStandInFixture. The classes reach the fixture through kernel32's CreateFile, which finds
 * the printer by the KERNEL32_PRINTER_ADDRESS environment variable. Kernel32Printer.Start starts a
 * fixture and points that variable at its port. Every test here takes its printer from Start, so
 * the tests share that one collection. Each test opens a port, sends a label or a status query
 * (~HS or ~HQES), sets flags on the fixture and reads the reply. It checks both the integer
 * results and the exact bytes the printer received, with handles opened overlapped or not, and
 * with an offline or hung-up printer.
 */
using System;
using Microsoft.PointOfService;
using Xunit;

namespace PosPrinterSO.Tests
{
    /// <summary>
    /// Tests whose port classes reach the printer through kernel32 (stubs/kernel32) share one setting,
    /// KERNEL32_PRINTER_ADDRESS, so they run one at a time in this collection.
    /// </summary>
    [CollectionDefinition(Name)]
    public class Kernel32Printer
    {
        /// <summary>
        /// The CollectionDefinition here and the Collection attribute on InterfaceTests both use
        /// this constant, so they name the same collection.
        /// </summary>
        public const string Name = "kernel32 printer";

        /// <summary>A printer stand-in that kernel32's CreateFile connects to.</summary>
        public static PrinterStandInFixture Start()
        {
            PrinterStandInFixture printer = new PrinterStandInFixture();
            // The variable is set after the fixture exists, because its port is only known then.
            // The variable is process-wide, so a later Start overwrites it for every port class.
            Environment.SetEnvironmentVariable("KERNEL32_PRINTER_ADDRESS", "127.0.0.1:" + printer.Port);
            return printer;
        }
    }

    [Collection(Kernel32Printer.Name)]
    public class InterfaceTests
    {
        const int Success = (int)POSPrinterException.E_SUCCESS, Failure = (int)POSPrinterException.E_FAILURE;
        /// <summary>
        /// Used both as the service object's DevicePath and as the path the USB and parallel
        /// classes open.
        /// </summary>
        const string UsbPath = @"\\?\usb#vid_0000&pid_0001#1#{28d78fad-5a12-11d1-ae5b-0000f803a8c2}";
        /// <summary>
        /// A complete label; tests compare what the printer received against it, followed by the
        /// status query.
        /// </summary>
        const string Label = "^XA^FO20,20^FDhello^FS^XZ";

        [Fact]
        public void PrivaVoPrintsOverUsbAtTheFrameworksDevicePath()
        {
            using (PrinterStandInFixture printer = Kernel32Printer.Start())
            {
                PrivaVo so = printer.Open("InterfaceType=USB", "continuous=ON");
                // Set after Open and before Claim, because Claim is the call that connects to the
                // printer.
                so.DevicePath = UsbPath;
                so.Claim(1000);
                so.DeviceEnabled = true;
                // With continuous media the line goes out during the call, as a label one 24-dot
                // line long (^LL24).
                Assert.Equal("^XA^LL24^FO0,0^ADN,18,10^FDover USB^FS^XZ", printer.After(() => so.PrintNormal(PrinterStation.Receipt, "over USB\n")));
                so.Close();
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void UsbPortCommPrintsAndReadsTheStatus(bool overlapped)
        {
            using (PrinterStandInFixture printer = Kernel32Printer.Start())
            {
                USBPortComm usb = new USBPortComm();
                // The theory runs the same calls twice, with the handle opened overlapped and not
                // overlapped.
                Assert.Equal(0, usb.OpenPrinter(UsbPath, overlapped));
                Assert.Equal(0, usb.SendDataToPrinter(Label));
                printer.SetState("paperout");
                Assert.Equal(0, usb.SendDataToPrinter("~HS"));
                string reply = "";
                Assert.Equal(0, usb.RecvDataFromPrinter(ref reply));
                // Index 5 of the ~HS reply is the paper-out flag, and the reply keeps its closing
                // CRLF.
                Assert.Equal("1", reply.Substring(5, 1));
                Assert.Equal("\r\n", reply.Substring(reply.Length - 2));
                Assert.Equal(Label + "~HS", printer.Received());
                Assert.Equal(0, usb.ClosePrinter());
            }
        }

        [Fact]
        public void PortClassesReportReadsThatGetNothingOrFail()
        {
            using (PrinterStandInFixture printer = Kernel32Printer.Start())
            {
                // Each class appears as a pair: the first of each pair opens overlapped and the
                // second does not, because reads that get nothing behave differently in the two
                // modes.
                USBPortComm usb = new USBPortComm(), usbBlocking = new USBPortComm();
                BlueToothComm bluetooth = new BlueToothComm(), bluetoothBlocking = new BlueToothComm();
                ParallelPortComm parallel = new ParallelPortComm(), parallelBlocking = new ParallelPortComm();
                Assert.Equal(0, usb.OpenPrinter(UsbPath, true));
                Assert.Equal(0, usbBlocking.OpenPrinter(UsbPath, false));
                Assert.Equal(Success, bluetooth.OpenPrinter("COM5", true));
                // The overlapped Bluetooth port is given settings here; the blocking one below is
                // not, and it still reads.
                Assert.Equal(Success, bluetooth.InitSettings(19200, 8, 0, 0, 100, 1));
                Assert.Equal(Success, bluetoothBlocking.OpenPrinter("COM6", false));
                Assert.Equal(Success, parallel.OpenPrinter("LPT1", true));
                Assert.Equal(Success, parallelBlocking.OpenPrinter("LPT2", false));
                // Nothing was asked: an overlapped read stays pending until it is given up.
                string reply = "before";
                Assert.Equal(-4, usb.RecvDataFromPrinter(ref reply));
                Assert.Equal(-4, bluetooth.RecvDataFromPrinter(ref reply));
                Assert.Equal(-4, parallel.RecvDataFromPrinter(ref reply));
                // After these -4 results reply still holds its old value, so that value must not
                // be taken as a new status.
                Assert.Equal("before", reply);
                Assert.Equal(Success, bluetooth.SendDataToPrinter("~HS"));
                // Once ~HS has been sent, the same overlapped port that just gave -4 reads the
                // reply, which opens with STX.
                Assert.Equal(Success, bluetooth.RecvDataFromPrinter(ref reply));
                Assert.StartsWith("\u0002", reply);
                // USB reports success as 0 in both modes, while Bluetooth and parallel return
                // Success.
                Assert.Equal(0, usb.SendDataToPrinter("~HS"));
                Assert.Equal(0, usb.RecvDataFromPrinter(ref reply));
                Assert.Equal(0, usbBlocking.SendDataToPrinter("~HS"));
                Assert.Equal(0, usbBlocking.RecvDataFromPrinter(ref reply));
                Assert.Equal(Success, bluetoothBlocking.SendDataToPrinter("~HS"));
                Assert.Equal(Success, bluetoothBlocking.RecvDataFromPrinter(ref reply));
                Assert.Equal(Success, parallelBlocking.SendDataToPrinter("~HS"));
                Assert.Equal(Success, parallelBlocking.RecvDataFromPrinter(ref reply));

                // The printer hangs up: every read fails.
                printer.Dispose();
                reply = "before";
                // After the hang-up the overlapped USB read also gives -4 and keeps reply. The
                // blocking ports are read as bytes here, and data stays null.
                Assert.Equal(-4, usb.RecvDataFromPrinter(ref reply));
                Assert.Equal("before", reply);
                byte[] data = null;
                Assert.Equal(-4, usbBlocking.RecvByteDataFromPrinter(ref data));
                Assert.Equal(-4, bluetoothBlocking.RecvByteDataFromPrinter(ref data));
                Assert.Equal(-4, parallelBlocking.RecvByteDataFromPrinter(ref data));
                Assert.Null(data);
            }
        }

        [Fact]
        public void BlueToothCommPrintsAndReadsTheStatusOnItsComPort()
        {
            using (PrinterStandInFixture printer = Kernel32Printer.Start())
            {
                BlueToothComm bluetooth = new BlueToothComm();
                // A two-digit port number with a leading zero is accepted after COM.
                Assert.Equal(Success, bluetooth.OpenPrinter("COM04", false));
                Assert.Equal(Success, bluetooth.InitSettings(19200, 8, 0, 0, 500, 1));
                Assert.Equal(Success, bluetooth.SendDataToPrinter(Label));
                printer.SetState("headopen");
                // ~HQES asks for the extended host status; its ERRORS line then carries the bits
                // that headopen sets.
                Assert.Equal(Success, bluetooth.SendDataToPrinter("~HQES"));
                string reply = "";
                Assert.Equal(Success, bluetooth.RecvDataFromPrinter(ref reply));
                Assert.Contains("ERRORS:         1 00000000 00000004", reply);
                Assert.Equal(Label + "~HQES", printer.Received());
                Assert.Equal(Success, bluetooth.ClosePrinter());
            }
        }

        [Fact]
        public void ParallelPortCommOpensOverlappedPrintsAndReadsTheStatus()
        {
            using (PrinterStandInFixture printer = Kernel32Printer.Start())
            {
                ParallelPortComm parallel = new ParallelPortComm();
                Assert.Equal(Success, parallel.OpenPrinter("LPT1", true));
                Assert.Equal(Success, parallel.InitSettings(4096));
                Assert.Equal(Success, parallel.SendDataToPrinter(Label));
                printer.SetState("paused");
                Assert.Equal(Success, parallel.SendDataToPrinter("~HS"));
                string reply = "";
                Assert.Equal(Success, parallel.RecvDataFromPrinter(ref reply));
                // Index 7 of the ~HS reply is the pause flag, which paused sets to 1.
                Assert.Equal("1", reply.Substring(7, 1));
                Assert.Equal(Label + "~HS", printer.Received());
                Assert.Equal(Success, parallel.ClosePrinter());
            }
        }

        [Fact]
        public void PortClassesFailToOpenWhatDoesNotAnswerAsTheirDevice()
        {
            using (PrinterStandInFixture printer = Kernel32Printer.Start())
            {
                // A USB path answers no parallel device ID query.
                Assert.Equal(Failure, new ParallelPortComm().OpenPrinter(UsbPath, true));
                // The port number is read after an upper-case "COM" only.
                Assert.Equal(Failure, new BlueToothComm().OpenPrinter("com4", false));

                // Offline refuses new connections, so opens that succeed elsewhere in this file
                // fail here: USB gives -1 and the others give Failure.
                printer.SetState("offline");
                Assert.Equal(-1, new USBPortComm().OpenPrinter(UsbPath, false));
                Assert.Equal(Failure, new BlueToothComm().OpenPrinter("COM4", false));
                Assert.Equal(Failure, new ParallelPortComm().OpenPrinter("LPT1", true));
            }
        }

        [Fact]
        public void UsbPortCommReportsAPrinterThatStopsAnswering()
        {
            using (PrinterStandInFixture printer = Kernel32Printer.Start())
            {
                USBPortComm usb = new USBPortComm();
                Assert.Equal(0, usb.OpenPrinter(UsbPath, false));
                string reply = "";
                usb.SendDataToPrinter("~HS");
                Assert.Equal(0, usb.RecvDataFromPrinter(ref reply));
                // Offline: the open connection stays silent. Nothing within the 3000 ms read
                // timeout is a zero-byte read.
                printer.SetState("offline");
                Assert.Equal(0, usb.SendDataToPrinter("~HS"));
                // This -4 read sets reply to empty, unlike the overlapped reads, which leave reply
                // as it was.
                Assert.Equal(-4, usb.RecvDataFromPrinter(ref reply));
                Assert.Equal("", reply);
                // Close still succeeds on a connection whose printer went silent.
                Assert.Equal(0, usb.ClosePrinter());
            }
        }
    }
}
