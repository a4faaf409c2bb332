/*
 * Tests of the Bluetooth LE connection against simulated printers from PrinterTest, covering the
 * open, write, read and close cycle, splitting of long writes, several connections to one printer,
 * building a connection from connection text, and failures when no context is set or no printer
 * answers. Each test makes its own printers through NewPrinter, and the base class removes them
 * when the test ends.
 */
using Android.Content;
using Zebra.Sdk.Comm;
using Zebra.Sdk.Comm.Btle;

namespace Zebra.Sdk.Tests
{
    public class BluetoothLeConnectionTests : PrinterTest
    {
        [Fact]
        public void OpensWritesReadsAndCloses()
        {
            var printer = NewPrinter();
            // The Bluetooth name and the device.friendly_name setting are given different values,
            // so the asserts below show which one FriendlyName reports.
            printer.BluetoothName = "Shipping desk";
            printer.Settings["device.friendly_name"] = "XXQLJ120900310";
            var connection = new BluetoothLeConnection(printer.MacAddress, new Context());

            connection.Open();
            Assert.True(connection.Connected);
            Assert.Equal("Shipping desk", connection.FriendlyName);
            // GetVar sends a "! U1 getvar" command, and the printer's answer comes back wrapped in
            // double quotes.
            Assert.Equal("\"XXQLJ120900310\"", GetVar(connection, "device.friendly_name"));
            connection.Close();

            Assert.False(connection.Connected);
        }

        [Fact]
        public void LongDataGoesInMtuSizedPiecesAndConnectionsShareTheLink()
        {
            var printer = NewPrinter();
            printer.Settings["appl.name"] = "V68.20.15Z";
            var first = new BluetoothLeConnection(printer.MacAddress, new Context());
            // Both connections go to one printer, so a command written on first and a reply read
            // on second only work if they share one link.
            var second = new BluetoothLeConnection(printer.MacAddress, new Context());
            first.Open();
            second.Open();

            // 998 letters plus "\r\n" make a 1000-byte payload.
            first.Write(System.Text.Encoding.ASCII.GetBytes(new string('A', 998) + "\r\n"));
            Assert.Equal("\"V68.20.15Z\"", GetVar(second, "appl.name"));
            Assert.Equal("\"V68.20.15Z\"", GetVar(second, "appl.name"));
            first.Close();
            second.Close();

            // The last two recorded writes are the two getvar commands sent on second, so the
            // writes before them must add up to the 1000-byte payload, and a largest write under
            // 1000 shows the payload was split.
            Assert.Equal(1000, printer.WriteSizes.Take(printer.WriteSizes.Count - 2).Sum());
            Assert.True(printer.WriteSizes.Max() < 1000);
        }

        [Fact]
        public void SocketConnectedAgainKeepsItsLink()
        {
            var socket = new Zebra.Sdk.Comm.Internal.Btle.ZebraBluetoothLeSocket(NewPrinter().MacAddress, new Context(),
                Java.Util.UUID.FromString("38eb4a81-c570-11e3-9507-0002a5d5c51b"), Java.Util.UUID.FromString("38eb4a82-c570-11e3-9507-0002a5d5c51b"));
            socket.Connect();

            // Calling Connect a second time on a connected socket must not throw, and the test
            // passes if Connect and Close both complete.
            socket.Connect();
            socket.Close();
        }

        [Fact]
        public void IsBuiltFromEachFormOfConnectionText()
        {
            // All three accepted forms, a BTLE: prefix with colons, an mBL= pair inside an
            // &-separated list, and a BTLE: prefix with bare hex, give the same upper-case,
            // colon-separated address.
            Assert.Equal("AA:BB:CC:DD:EE:FF", new BluetoothLeConnection(new ConnectionInfo("BTLE:AA:BB:CC:DD:EE:FF"), null).MACAddress);
            Assert.Equal("AA:BB:CC:DD:EE:FF", new BluetoothLeConnection(new ConnectionInfo("x=1&mBL=aabbccddeeff&y=2"), null).MACAddress);
            Assert.Equal("AA:BB:CC:DD:EE:FF", new BluetoothLeConnection(new ConnectionInfo("BTLE:aabbccddeeff"), null).MACAddress);
            // Text for another kind of connection is rejected by the constructor itself, not later
            // at Open.
            Assert.Throws<NotMyConnectionDataException>(() => new BluetoothLeConnection(new ConnectionInfo("TCP:1.2.3.4:9100"), null));
        }

        [Fact]
        public void OpenNeedsContextSetBeforehand()
        {
            var connection = new BluetoothLeConnection(NewPrinter().MacAddress);
            // Without a context, Open fails with a ConnectionException whose message contains
            // "Context is null", and setting Context afterwards is enough for a later Open to
            // succeed.
            Assert.Contains("Context is null", Assert.Throws<ConnectionException>(() => connection.Open()).Message);

            connection.Context = new Context();
            connection.Open();
            Assert.True(connection.Connected);
        }

        [Fact]
        public void OpenToAbsentPrinterGivesConnectionException()
        {
            // NewPrinter only hands out addresses of the form AC:3F:A4:00:xx:xx, so no simulated
            // printer has this address.
            var connection = new BluetoothLeConnection("AC:3F:A4:FF:FF:FF", new Context());

            Assert.Throws<ConnectionException>(() => connection.Open());
        }

        [Fact]
        public void ReadWithNothingSentTimesOutEmpty()
        {
            var connection = new BluetoothLeConnection(NewPrinter().MacAddress, 300, 100, new Context());
            connection.Open();

            // Nothing was written, so Read gets no data and returns an empty array instead of
            // throwing.
            Assert.Empty(connection.Read());
            connection.Close();
        }
    }
}
