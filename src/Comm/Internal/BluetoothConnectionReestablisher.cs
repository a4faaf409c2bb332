/*
 * Classic Bluetooth counterpart of the LE reestablisher: it copies the MAC address and both read
 * timeouts from the old BluetoothConnection and opens a new one. It waits on it through the base
 * class helper and passes the Link-OS printer and firmware string to the handler.
 */
using Zebra.Sdk.Printer;

namespace Zebra.Sdk.Comm.Internal
{

    internal class BluetoothConnectionReestablisher : ConnectionReestablisherBase, ConnectionReestablisher
    {
        public BluetoothConnectionReestablisher(Connection c, long thresholdTime) : base(c, thresholdTime)
        {
        }

        public override void ReestablishConnection(PrinterReconnectionHandler handler)
        {
            // The cast assumes the base was given a BluetoothConnection; any other type throws
            // InvalidCastException here.
            var conn = (BluetoothConnection)zebraPrinterConnection;
            string macAddress = conn.MACAddress;
            int maxTimeoutForRead = conn.MaxTimeoutForRead;
            int timeToWaitForMoreData = conn.TimeToWaitForMoreData;

            Connection bluetoothConn = new BluetoothConnection(macAddress, maxTimeoutForRead, timeToWaitForMoreData);
            string fwVersion = WaitForPrinterToComeOnlineViaSgdAndGetFwVer(bluetoothConn);
            ZebraPrinterLinkOs link = ZebraPrinterFactory.CreateLinkOsPrinter(ZebraPrinterFactory.GetInstance(bluetoothConn));
            handler.PrinterOnline(link, fwVersion);
        }
    }
}
