/*
 * Drives the port classes directly, without the service object. EthernetComm connects to a
 * PrinterStandInFixture on the fixture's port, and each test checks the integer codes that
 * OpenPrinter, SendDataToPrinter, RecvDataFromPrinter and ClosePrinter return. The calls must go
 * in the order open, send, receive, close. A reply can only be read after a query such as ~HS has
 * been sent. The fixture's SetState decides what that reply holds, or whether a reply comes at
 * all. The USB, serial and parallel classes are checked here only for their results before open.
 */
using Xunit;

namespace PosPrinterSO.Tests
{
    public class CommTests
    {
        /// <summary>
        /// Every port class returns an int, so the exception codes are compared as ints; Failure is
        /// also what sends and reads give before OpenPrinter.
        /// </summary>
        const int Success = (int)POSPrinterException.E_SUCCESS, Failure = (int)POSPrinterException.E_FAILURE;

        [Fact]
        public void EthernetCommSendsToThePrinterAndReadsItsStatusReply()
        {
            using (PrinterStandInFixture printer = new PrinterStandInFixture())
            {
                EthernetComm comm = new EthernetComm(printer.Port);
                Assert.Equal(Success, comm.OpenPrinter("127.0.0.1", false));
                Assert.Equal(Success, comm.SendDataToPrinter("^XA^FDhello^FS^XZ"));
                // The flag is set before ~HS is sent, so the status reply read next carries it.
                printer.SetState("paperout");
                Assert.Equal(Success, comm.SendDataToPrinter("~HS"));
                string reply = "";
                Assert.Equal(Success, comm.RecvDataFromPrinter(ref reply));

                // All three blocks, each with its "\r\n" end, in one reply.
                Assert.Equal(4, reply.Split(new[] { "\r\n" }, System.StringSplitOptions.None).Length);
                // The first ~HS block starts with STX, a three-character field and a comma, so
                // index 5 is the paper-out flag; 1 means paper out.
                Assert.Equal("1", reply.Substring(5, 1));
                // The two strings arrive back to back with nothing added between them, so the data
                // is sent exactly as given.
                Assert.Equal("^XA^FDhello^FS^XZ~HS", printer.Received());
                Assert.Equal(Success, comm.ClosePrinter());
            }
        }

        [Fact]
        public void EthernetCommRefusesCallsOutOfOrder()
        {
            using (PrinterStandInFixture printer = new PrinterStandInFixture())
            {
                EthernetComm comm = new EthernetComm(printer.Port);
                string reply = "";
                Assert.Equal(Failure, comm.SendDataToPrinter("~HS"));
                Assert.Equal(Failure, comm.RecvDataFromPrinter(ref reply));
                // Closing a connection that was never opened has its own code rather than Failure.
                Assert.Equal((int)POSPrinterException.E_NOTOPEN, comm.ClosePrinter());

                Assert.Equal(Success, comm.OpenPrinter("127.0.0.1", false));
                // A second open on the same object is refused, and the first connection stays
                // usable for the close that follows.
                Assert.Equal((int)POSPrinterException.E_ALREADYOPEN, comm.OpenPrinter("127.0.0.1", false));
                Assert.Equal(Success, comm.ClosePrinter());
                Assert.Equal((int)POSPrinterException.E_NOTOPEN, comm.ClosePrinter());
            }
        }

        [Fact]
        public void EthernetCommReportsAPrinterThatDoesNotAnswer()
        {
            using (PrinterStandInFixture printer = new PrinterStandInFixture())
            {
                EthernetComm comm = new EthernetComm(printer.Port);
                Assert.Equal(Success, comm.OpenPrinter("127.0.0.1", false));
                string reply = "";
                comm.SendDataToPrinter("~HS");
                Assert.Equal(Success, comm.RecvDataFromPrinter(ref reply));
                // Offline: the open connection stays silent and new ones are refused.
                printer.SetState("offline");
                Assert.Equal(Success, comm.SendDataToPrinter("~HS"));
                // -4 is the result for a read that gets no reply; unlike a successful read, it
                // empties reply.
                Assert.Equal(-4, comm.RecvDataFromPrinter(ref reply));
                Assert.Equal("", reply);
                Assert.Equal(Failure, new EthernetComm(printer.Port).OpenPrinter("127.0.0.1", false));
            }
        }

        [Fact]
        public void PortClassesRefuseSendReceiveAndCloseBeforeOpen()
        {
            string reply = "";
            USBPortComm usb = new USBPortComm();
            // Each class has its own results before open: USB gives -1 for all three calls, serial
            // matches EthernetComm, and parallel gives -5 on close.
            Assert.Equal(-1, usb.SendDataToPrinter("~HS"));
            Assert.Equal(-1, usb.RecvDataFromPrinter(ref reply));
            Assert.Equal(-1, usb.ClosePrinter());

            SerialPortComm serial = new SerialPortComm();
            Assert.Equal(Failure, serial.SendDataToPrinter("~HS"));
            Assert.Equal(Failure, serial.RecvDataFromPrinter(ref reply));
            Assert.Equal((int)POSPrinterException.E_NOTOPEN, serial.ClosePrinter());

            ParallelPortComm parallel = new ParallelPortComm();
            Assert.Equal(Failure, parallel.SendDataToPrinter("~HS"));
            Assert.Equal(Failure, parallel.RecvDataFromPrinter(ref reply));
            Assert.Equal(-5, parallel.ClosePrinter());
        }
    }
}
