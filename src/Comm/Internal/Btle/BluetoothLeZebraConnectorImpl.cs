/*
 * Opens Bluetooth LE connections to one device address: Open builds a ZebraBluetoothLeSocket with
 * the fixed pair of characteristic UUIDs below, connects it, pauses, and returns it as a
 * ZebraSocket. Each call creates a new socket, and the Context setter changes the context that
 * later Open calls pass in.
 */
namespace Zebra.Sdk.Comm.Internal.Btle
{
    using Android.Bluetooth;
    using Android.Content;
    using Android.OS;
    using Zebra.Sdk.Comm;
    using Zebra.Sdk.Util.Internal;

    internal class BluetoothLeZebraConnectorImpl : ZebraConnector
    {
        private static Java.Util.UUID PARSER_DATA_FROM_PRINTER_CHAR_UUID = Java.Util.UUID.FromString("38eb4a81-c570-11e3-9507-0002a5d5c51b");
        private static Java.Util.UUID PARSER_DATA_TO_PRINTER_CHAR_UUID = Java.Util.UUID.FromString("38eb4a82-c570-11e3-9507-0002a5d5c51b");

        protected string macAddress;
        protected Context context;

        public BluetoothLeZebraConnectorImpl(string macAddress, Context context)
        {
            this.macAddress = macAddress;
            this.context = context;
        }

        public ZebraSocket Open()
        {
            ZebraBluetoothLeSocket bluetoothLeSocket = new ZebraBluetoothLeSocket(macAddress, context, PARSER_DATA_FROM_PRINTER_CHAR_UUID, PARSER_DATA_TO_PRINTER_CHAR_UUID);
            try
            {
                bluetoothLeSocket.Connect();
                Sleeper.Sleep(1000);
                return bluetoothLeSocket;
            }
            catch (System.IO.IOException e)
            {
                // Only the message is carried over, and the IOException is not attached as an
                // inner exception.
                throw new Zebra.Sdk.Comm.ConnectionException(e.Message);
            }
        }

        public Context Context
        {
            set => context = value;
        }

    }
}
