/*
 * Tests of USB connections and USB discovery against simulated printers. They cover how the
 * manufacturer, serial number and model are taken from the device ID string and printer settings,
 * reading and writing, splitting of writes for card printers, a device whose interface cannot be
 * claimed, and discovery that reports only printers from one vendor. One UsbManager per test
 * instance is shared by all of that test's lookups.
 */
using Android.Hardware.Usb;
using Zebra.Sdk.Comm;
using Zebra.Sdk.Printer.Discovery;

namespace Zebra.Sdk.Tests
{
    public class UsbConnectionTests : PrinterTest
    {
        private readonly UsbManager manager = new UsbManager();

        /// <summary>
        /// Finds the simulated printer's UsbDevice in the manager's device list by its device name.
        /// </summary>
        private UsbDevice DeviceOf(Android.Simulation.SimulatedPrinter printer) => manager.DeviceList[printer.UsbDeviceName];

        [Fact]
        public void ReadsAttributesThenOpensWritesReadsAndCloses()
        {
            var printer = NewPrinter();
            // The device ID is a series of key:value fields ended by semicolons, and MFG, MDL and
            // SN feed the manufacturer, model and serial number.
            printer.DeviceId = "MFG:Zebra Technologies;CMD:ZPL;MDL:ZD421;SN:D2J204501234;";
            printer.ProductId = 0x0181;
            printer.Settings["appl.name"] = "V84.20.18Z";
            var connection = new UsbConnection(manager, DeviceOf(printer));

            // The connection attributes are read here before Open is called.
            Assert.Equal("Zebra Technologies", connection.Manufacturer);
            Assert.Equal("D2J204501234", connection.SerialNumber);
            Assert.Equal("ZD421", connection.ConnectionAttributes["MODEL"]);
            // The product ID 0x0181 is reported in decimal, 1×256 + 8×16 + 1 = 385.
            Assert.Equal("385", connection.ConnectionAttributes["pid"]);
            Assert.Equal(printer.UsbDeviceName, connection.ConnectionAttributes["ADDRESS"]);
            connection.Open();
            Assert.Equal("\"V84.20.18Z\"", GetVar(connection, "appl.name"));
            connection.Write(System.Text.Encoding.ASCII.GetBytes("! U1 getvar \"appl.name\"\r\n"));
            // Read(4) returns only the first four bytes of the reply, and Read(100) then returns
            // the remaining eight, fewer than the limit.
            Assert.Equal("\"V84", System.Text.Encoding.ASCII.GetString(connection.Read(4)));
            Assert.Equal(".20.18Z\"", System.Text.Encoding.ASCII.GetString(connection.Read(100)));
            // With a 10-byte limit on each transfer, the 15-byte label must still arrive whole, as
            // the Printed check below shows.
            printer.UsbTransferLimit = 10;
            connection.Write(System.Text.Encoding.ASCII.GetBytes("^XA^FDHi^FS^XZ\n"));
            connection.Close();

            Assert.False(connection.Connected);
            Assert.Equal("^XA^FDHi^FS^XZ\n", System.Text.Encoding.ASCII.GetString(printer.Printed));
        }

        [Fact]
        public void SerialNumberComesFromPrinterThenModel()
        {
            var printer = NewPrinter();
            printer.DeviceId = "MFG:Zebra Technologies;CMD:ZPL;MDL:ZD421;";
            printer.Settings["device.unique_id"] = "XXZEJ184400123";
            var model = NewPrinter();
            model.DeviceId = printer.DeviceId;

            // No SN field is present, so the serial number comes from device.unique_id, and the
            // second printer, which lacks that setting, falls back to the MDL value.
            Assert.Equal("XXZEJ184400123", new UsbConnection(manager, DeviceOf(printer), 1000, 200).SerialNumber);
            Assert.Equal("ZD421", new UsbConnection(manager, DeviceOf(model), 1000, 200).SerialNumber);
        }

        [Fact]
        public void ZMotifSerialNumberIsDecoded()
        {
            var printer = NewPrinter();
            printer.DeviceId = "MFG:Zebra Digital Card Printer;CMD:ZMOTIF;MDL:ZXP Series 7;SN:142139515;";

            // The SN field of this card printer's device ID is not returned as written, so the
            // expected value differs from it.
            Assert.Equal("10A150700123", new UsbConnection(manager, DeviceOf(printer)).SerialNumber);
        }

        [Fact]
        public void CardPrinterWritesIn16KPiecesAndHasNoReestablisher()
        {
            var printer = NewPrinter();
            printer.DeviceId = "MFG:Zebra Card Printer;CMD:ZMOTIF;MDL:ZC300;SN:C1J123;";
            var connection = new UsbConnection(manager, DeviceOf(printer));
            connection.Open();

            connection.Write(new byte[40000]);
            connection.Close();

            // 40000 bytes split as 16384 + 16384 + 7232.
            Assert.Equal(new[] { 16384, 16384, 7232 }, printer.WriteSizes);
            // For this card printer GetConnectionReestablisher returns null rather than a
            // reestablisher.
            Assert.Null(connection.GetConnectionReestablisher(1000));
        }

        [Fact]
        public void DeviceThatCannotBeClaimedStillGivesConnection()
        {
            var printer = NewPrinter();
            printer.UsbInterfaceFree = false;

            var connection = new UsbConnection(manager, DeviceOf(printer));

            // An interface that cannot be claimed still gives a connection, with empty serial
            // number and manufacturer, but Open throws.
            Assert.Equal("", connection.SerialNumber);
            Assert.Equal("", connection.Manufacturer);
            Assert.Throws<ConnectionException>(() => connection.Open());
        }

        [Fact]
        public void DiscoveryReportsEachPrinterOfThisMakerThenFinishes()
        {
            var first = NewPrinter();
            var second = NewPrinter();
            // The third printer has a different vendor ID, so discovery must leave it out.
            NewPrinter().VendorId = 0x04B8;
            var found = new List<string>();
            bool finished = false;

            UsbDiscoverer.FindPrinters(manager, new Handler(p => found.Add(((DiscoveredPrinterUsb)p).Device.DeviceName), () => finished = true));

            Assert.True(finished);
            // Sorting the found names makes the check independent of the order discovery reports
            // them in.
            Assert.Equal(new[] { first.UsbDeviceName, second.UsbDeviceName }, found.Order());
        }

        private class Handler : DiscoveryHandler
        {
            private readonly Action<DiscoveredPrinter> found;
            private readonly Action finished;

            public Handler(Action<DiscoveredPrinter> found, Action finished)
            {
                this.found = found;
                this.finished = finished;
            }

            public void FoundPrinter(DiscoveredPrinter printer) => found(printer);

            public void DiscoveryFinished() => finished();

            /// <summary>
            /// Any discovery error is turned into an exception, so the test fails instead of
            /// missing it.
            /// </summary>
            public void DiscoveryError(string message) => throw new Exception(message);
        }
    }
}
