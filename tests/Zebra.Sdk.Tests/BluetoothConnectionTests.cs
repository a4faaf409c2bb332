/*
 * Checks the SDK's Bluetooth connections and service discovery against simulated printers. Each
 * test sets up a printer through NewPrinter and may change its name, settings or offered service
 * UUIDs. It then either opens connections by the printer's MAC address and checks what they read
 * and what the printer kept, or runs discovery with a handler that records each channel found and
 * signals when discovery ends.
 */
using Android.Content;
using Android.Simulation;
using Zebra.Sdk.Comm;
using Zebra.Sdk.Printer.Discovery;

namespace Zebra.Sdk.Tests
{
    public class BluetoothConnectionTests : PrinterTest
    {
        [Fact]
        public void SecureConnectionOpensWritesReadsAndCloses()
        {
            var printer = NewPrinter();
            printer.BluetoothName = "Dock 4";
            printer.Settings["appl.name"] = "V84.20.18Z";
            var connection = new BluetoothConnection(printer.MacAddress);

            connection.Open();
            Assert.Equal("Dock 4", connection.FriendlyName);
            // The expected answer keeps its quotes because the simulated printer wraps the
            // setting's value in double quotes when it answers a getvar line.
            Assert.Equal("\"V84.20.18Z\"", GetVar(connection, "appl.name"));
            connection.Write(System.Text.Encoding.ASCII.GetBytes("^XA^FDHello^FS^XZ\n"));
            connection.Close();

            // Close must leave Connected false even though the printer itself stays online.
            Assert.False(connection.Connected);
            // Only the label appears in Printed, because the simulated printer answers the getvar
            // line instead of keeping it as printed bytes.
            Assert.Equal("^XA^FDHello^FS^XZ\n", System.Text.Encoding.ASCII.GetString(printer.Printed));
        }

        [Fact]
        public void InsecureConnectionReachesEachChannel()
        {
            var printer = NewPrinter();
            printer.Settings["appl.name"] = "V84.20.18Z";
            foreach (var channel in new[] { ConnectionChannel.PRINTING, ConnectionChannel.STATUS })
            {
                var connection = new BluetoothConnectionInsecure(printer.MacAddress, channel, 2000, 200);
                connection.Open();
                Assert.Equal("\"V84.20.18Z\"", GetVar(connection, "appl.name"));
                connection.Close();
            }
            // Once the status UUID is gone, the printer no longer offers that channel, so opening
            // a STATUS connection must fail with ConnectionException rather than connect.
            printer.ServiceUuids.Remove(SimulatedPrinter.StatusChannel);

            Assert.Throws<ConnectionException>(() => new BluetoothConnection(printer.MacAddress, ConnectionChannel.STATUS, 2000, 200).Open());
        }

        [Fact]
        public void FailedOpenGivesConnectionExceptionForEachConnector()
        {
            // This address is expected to match no simulated printer, so both connectors must
            // surface the failure as ConnectionException and not as another exception type.
            string absent = "AC:3F:A4:FF:FF:FE";

            Assert.Throws<ConnectionException>(() => new BluetoothConnection(absent).Open());
            Assert.Throws<ConnectionException>(() => new BluetoothConnectionInsecure(absent).Open());
        }

        [Fact]
        public void ServiceDiscoveryFindsEachChannelThenFinishes()
        {
            var handler = new ServiceHandler();

            BluetoothDiscoverer.DiscoverServices(new Context(), NewPrinter().MacAddress, handler);

            // Waiting at most five seconds on Finished stops the test from hanging if
            // DiscoveryFinished is never called. It also means the channel list is complete before
            // it is checked.
            Assert.True(handler.Finished.Wait(5000));
            // The channels are sorted before comparison, so the test does not depend on the order
            // in which discovery reports them.
            Assert.Equal(new[] { ConnectionChannel.PRINTING, ConnectionChannel.STATUS }, handler.Channels.Order());
        }

        [Fact]
        public void ServiceDiscoveryOfPrintingOnlyPrinter()
        {
            var printer = NewPrinter();
            printer.ServiceUuids.Remove(SimulatedPrinter.StatusChannel);
            var handler = new ServiceHandler();

            BluetoothDiscoverer.DiscoverServices(new Context(), printer.MacAddress, handler);

            Assert.True(handler.Finished.Wait(5000));
            // With only the printing UUID left, discovery must report exactly one channel and
            // still signal that it has finished.
            Assert.Equal(new[] { ConnectionChannel.PRINTING }, handler.Channels);
        }

        private class ServiceHandler : ServiceDiscoveryHandler
        {
            public List<ConnectionChannel> Channels { get; } = new();
            public ManualResetEventSlim Finished { get; } = new();

            public void FoundService(ConnectionChannel channel) => Channels.Add(channel);

            public void DiscoveryFinished() => Finished.Set();
        }
    }
}
