/*
 * Rebuilds a Bluetooth LE link after the printer has gone away. A fresh BluetoothLeConnection is
 * made from the old one's settings and waited on through the base class helper. It is then wrapped
 * as a Link-OS printer and handed to the reconnection handler together with the returned firmware
 * string.
 */
using Zebra.Sdk.Printer;
using Zebra.Sdk.Comm.Internal;

namespace Zebra.Sdk.Comm.Btle.Internal
{

    internal class BluetoothLeConnectionReestablisher : ConnectionReestablisherBase, ConnectionReestablisher
    {
        public BluetoothLeConnectionReestablisher(BluetoothLeConnection connection, long thresholdTime) : base(connection, thresholdTime)
        {
        }

        public override void ReestablishConnection(PrinterReconnectionHandler handler)
        {
            var conn = (BluetoothLeConnection)zebraPrinterConnection;
            string macAddress = conn.MACAddress;
            int maxTimeoutForRead = conn.MaxTimeoutForRead;
            int timeToWaitForMoreData = conn.TimeToWaitForMoreData;
            // The Android Context is carried over so that the new connection's connector gets the
            // same one.
            Android.Content.Context context = conn.Context;

            BluetoothLeConnection bleConn = new BluetoothLeConnection(macAddress, maxTimeoutForRead, timeToWaitForMoreData, context);
            
            string fwVersion = WaitForPrinterToComeOnlineViaSgdAndGetFwVer(bleConn);
            ZebraPrinterLinkOs link = ZebraPrinterFactory.CreateLinkOsPrinter(ZebraPrinterFactory.GetInstance(bleConn));
            handler.PrinterOnline(link, fwVersion);
        }
    }
}
