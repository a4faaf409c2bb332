/*
 * Tests that a closed Bluetooth LE, classic Bluetooth or USB connection can be re-established
 * after the printer restarts. ReestablishConnection reports back through a handler, which receives
 * the firmware version and either a Link-OS printer or null. A printer that never returns ends in
 * a ConnectionException.
 */
using Android.Content;
using Android.Hardware.Usb;
using Android.Simulation;
using Zebra.Sdk.Comm;
using Zebra.Sdk.Comm.Btle;
using Zebra.Sdk.Printer;

namespace Zebra.Sdk.Tests
{
    public class ReestablishTests : PrinterTest
    {
        /// <summary>
        /// Records the printer and firmware version passed to PrinterOnline, so the test can check
        /// them after ReestablishConnection returns.
        /// </summary>
        private class Handler : PrinterReconnectionHandler
        {
            public ZebraPrinterLinkOs Printer;
            public string FwVersion;

            public void PrinterOnline(ZebraPrinterLinkOs printer, string fwVersion)
            {
                Printer = printer;
                FwVersion = fwVersion;
            }
        }

        /// <summary>
        /// Sets a firmware name and a Link-OS version, and the version setting is the one
        /// PrinterWithoutLinkOsComesBackAsNull leaves out.
        /// </summary>
        private SimulatedPrinter NewLinkOsPrinter()
        {
            var printer = NewPrinter();
            printer.Settings["appl.name"] = "V84.20.18Z";
            printer.Settings["appl.link_os_version"] = "6.3";
            return printer;
        }

        private static void ReestablishAfterRestart(SimulatedPrinter printer, Connection connection)
        {
            // The connection is opened and closed once before the restart, so the reestablisher
            // starts from a connection that has been used.
            connection.Open();
            connection.Close();
            printer.Restart(1500);
            var handler = new Handler();
            // The asserts run right after this call, so the handler must already have been called
            // by the time ReestablishConnection returns.
            connection.GetConnectionReestablisher(30000).ReestablishConnection(handler);
            Assert.Equal("V84.20.18Z", handler.FwVersion);
            Assert.NotNull(handler.Printer);
            Assert.True(handler.Printer.Connection.Connected);
            // The printer handed to the handler comes with an open connection that can carry a
            // getvar command straight away.
            Assert.Equal("\"6.3\"", GetVar(handler.Printer.Connection, "appl.link_os_version"));
            handler.Printer.Connection.Close();
        }

        [Fact]
        public void BluetoothLeConnectionComesBackAfterRestart()
        {
            var printer = NewLinkOsPrinter();
            ReestablishAfterRestart(printer, new BluetoothLeConnection(printer.MacAddress, new Context()));
        }

        [Fact]
        public void BluetoothConnectionComesBackAfterRestart()
        {
            var printer = NewLinkOsPrinter();
            ReestablishAfterRestart(printer, new BluetoothConnection(printer.MacAddress));
        }

        [Fact]
        public void UsbConnectionIsFoundAgainAndAsksPermissionAfterRestart()
        {
            var printer = NewLinkOsPrinter();
            var manager = new UsbManager();
            var connection = new UsbConnection(manager, manager.DeviceList[printer.UsbDeviceName]);
            bool asked = false;
            // Permission is switched off before the restart, so getting it back relies on the
            // requestor, which records the request and grants permission.
            connection.PermissionRequestor = new RequestorOf(() => { asked = true; printer.UsbPermission = true; });
            printer.UsbPermission = false;

            ReestablishAfterRestart(printer, connection);
            Assert.True(asked);
            Assert.True(printer.UsbPermission);
        }

        private class RequestorOf : UsbPermissionRequestor
        {
            private readonly Action grant;

            public RequestorOf(Action grant)
            {
                this.grant = grant;
            }

            /// <summary>
            /// Ignores the device and just runs the action given to the constructor.
            /// </summary>
            public void RequestUsbPermission(UsbDevice usbDevice) => grant();
        }

        [Fact]
        public void PrinterWithoutLinkOsComesBackAsNull()
        {
            var printer = NewPrinter();
            printer.Settings["appl.name"] = "V53.17.1Z";
            var handler = new Handler();

            new BluetoothConnection(printer.MacAddress).GetConnectionReestablisher(5000).ReestablishConnection(handler);

            Assert.Equal("V53.17.1Z", handler.FwVersion);
            // Without appl.link_os_version, the firmware version is still reported but the printer
            // passed to the handler is null.
            Assert.Null(handler.Printer);
        }

        [Fact]
        public void PrinterThatStaysAwayEndsInConnectionException()
        {
            var printer = NewLinkOsPrinter();
            var connection = new BluetoothConnection(printer.MacAddress);
            // The printer is removed before reestablishing, so it never answers and the call ends
            // in a ConnectionException.
            printer.Remove();

            Assert.Throws<ConnectionException>(() => connection.GetConnectionReestablisher(1000).ReestablishConnection(new Handler()));
        }
    }
}
