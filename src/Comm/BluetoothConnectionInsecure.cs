using Zebra.Sdk.Comm.Internal;

namespace Zebra.Sdk.Comm
{
    /// <summary>
    /// A classic Bluetooth connection over an insecure RFCOMM socket, which needs no
    /// authenticated link key.
    /// </summary>
    public class BluetoothConnectionInsecure : BluetoothConnection
    {
        public BluetoothConnectionInsecure(string macAddress) : this(macAddress, DEFAULT_MAX_TIMEOUT_FOR_READ, DEFAULT_TIME_TO_WAIT_FOR_MORE_DATA)
        {
        }

        public BluetoothConnectionInsecure(string macAddress, int maxTimeoutForRead, int timeToWaitForMoreData) : this(macAddress, ConnectionChannel.PRINTING, maxTimeoutForRead, timeToWaitForMoreData)
        {
        }

        /// <param name="channel">The printer channel to open, PRINTING or STATUS</param>
        public BluetoothConnectionInsecure(string macAddress, ConnectionChannel channel, int maxTimeoutForRead, int timeToWaitForMoreData) : base(new BluetoothInsecureZebraConnectorImpl(BluetoothHelper.FormatMacAddress(macAddress), channel), macAddress, maxTimeoutForRead, timeToWaitForMoreData)
        {
        }
    }
}
