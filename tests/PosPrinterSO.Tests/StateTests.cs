using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Microsoft.PointOfService;
using Stubs.PrintManager;
using Xunit;

namespace PosPrinterSO.Tests
{
    /// <summary>
    /// The status query, the sending and logging of PrintData and the print manager connection,
    /// through the calls that use them, against the printer stand-in over Ethernet.
    /// </summary>
    public class StateTests
    {
        const PrinterStation Receipt = PrinterStation.Receipt;

        [Fact]
        public void StatusRepliesAreReadByTheirForm()
        {
            using (PrinterStandInFixture printer = new PrinterStandInFixture())
            {
                PrivaVo so = printer.Enable();
                // No reply at all: the printer is not there.
                printer.SetState("offline");
                Assert.Equal(2, so.IsPrinterReady);
                printer.SetState();
                so.Close();
            }
            using (PrinterStandInFixture printer = new PrinterStandInFixture())
            {
                // Kiosk mode asks ~HQES and reads its ERRORS line.
                PrivaVo so = printer.Enable("operationmode=KIOSK");
                Assert.Equal("Success", so.CheckHealth(HealthCheckLevel.Internal));
                printer.SetState("paperout");
                // With paper out, the ~HQES reply makes CheckHealth throw Failure with "Media Out"
                // as its message.
                PosControlException fault = Assert.Throws<PosControlException>(() => so.CheckHealth(HealthCheckLevel.Internal));
                Assert.Equal(ErrorCode.Failure, fault.ErrorCode);
                Assert.Equal("Media Out", fault.Message);
                // Received is used here rather than After, because After strips the ~HQES queries
                // this check looks for.
                Assert.Contains("~HQES", printer.Received());
                printer.SetState();
                so.Close();
            }
        }

        [Fact]
        public void SettingsFormatsAreAuditLoggedAndEverySendIsStatusLogged()
        {
            using (PrinterStandInFixture printer = new PrinterStandInFixture())
            {
                PrivaVo so = printer.Enable();
                // The status log is expected beside the audit log, so its path is built by
                // swapping the file name.
                string statusLog = so.LogFile.Replace("ZPLSOAudit.log", "ZPLSOStatus.log");
                Assert.Contains("Printer Settings:\r\n^XA~JSN", File.ReadAllText(so.LogFile));

                // A fresh GUID keeps this data distinct from anything earlier runs left in the
                // shared log files.
                string data = "^FD" + Guid.NewGuid().ToString("N") + "^FS^XZ";
                so.DirectIO(0, 0, "^XA" + data);
                Assert.Contains(data, printer.Received());
                Assert.Contains("TX:" + data, File.ReadAllText(statusLog));
                // Sent data goes to the status log as a TX: line, never to the audit log.
                Assert.DoesNotContain(data, File.ReadAllText(so.LogFile));

                string quiet = "^FD" + Guid.NewGuid().ToString("N") + "^FS^XZ";
                // With LogSwitch OFF, the data is still sent to the printer but is no longer
                // status logged.
                so.LogSwitch = "OFF";
                so.DirectIO(0, 0, quiet);
                Assert.Contains(quiet, printer.Received());
                Assert.DoesNotContain(quiet, File.ReadAllText(statusLog));
                so.Close();
            }
        }

        [Fact]
        public void APrintManagerThatDoesNotAnswerLeavesThePrintingLocal()
        {
            PrintManagerStandIn manager = new PrintManagerStandIn(0);
            manager.Start();
            using (PrinterStandInFixture printer = new PrinterStandInFixture())
            {
                PrivaVo so = printer.Enable();
                so.RemoteServerName = "127.0.0.1";
                so.RemotePortNo = manager.Port.ToString();
                so.PMEnabled = true;
                // Waits at most 3 s (30 × 100 ms) for the connection to the manager.
                for (int i = 0; i < 30 && manager.Connections == 0; i++)
                    Thread.Sleep(100);
                Assert.Equal(1, manager.Connections);

                // The manager is stopped after connecting, and printing must then still reach the
                // printer.
                manager.Stop();
                so.TransactionPrint(Receipt, PrinterTransactionControl.Transaction);
                so.PrintNormal(Receipt, "local");
                so.TransactionPrint(Receipt, PrinterTransactionControl.Normal);
                Assert.Contains("^FDlocal^FS", printer.Received());
                so.Close();
            }
        }
    }
}
