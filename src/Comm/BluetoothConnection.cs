/*
 * Opens a printer connection over classic Bluetooth. Each public constructor fills in defaults and
 * builds a socket connector from the formatted MAC address and channel, then reaches the private
 * protected constructor that stores it. Opening and closing run in ConnectionA. Around them,
 * FriendlyName is fetched from the Android Bluetooth adapter once the link is up and emptied
 * before it goes down. ToString and SimpleConnectionName show the MAC address with that name, and
 * reconnection is handed to a reestablisher built on this object.
 */
using Android.Bluetooth;
using Android.Content;
using Zebra.Sdk.Comm.Internal;

namespace Zebra.Sdk.Comm
{
    /// <summary>
    /// This class represents a classic Bluetooth (RFCOMM) connection to a printer.
    /// </summary>
    public class BluetoothConnection : ConnectionA
    {
        /// <summary>
        /// Read from the device on Open and cleared on Close.
        /// </summary>
        public string FriendlyName { get; private set; } = "";

        /// <summary>MAC Address of the Bluetooth device to connect to</summary>
        public string MACAddress { get; }

        /// <summary>
        /// Defaults come from ConnectionA: 5000 ms for the first byte and 500 ms for more data.
        /// </summary>
        public BluetoothConnection(string macAddress) : this(macAddress, DEFAULT_MAX_TIMEOUT_FOR_READ, DEFAULT_TIME_TO_WAIT_FOR_MORE_DATA)
        {
        }

        /// <summary>
        /// Without a channel, the PRINTING channel is opened.
        /// </summary>
        public BluetoothConnection(string macAddress, int maxTimeoutForRead, int timeToWaitForMoreData) : this(macAddress, ConnectionChannel.PRINTING, maxTimeoutForRead, timeToWaitForMoreData)
        {
        }

        /// <param name="channel">The printer channel to open, PRINTING or STATUS</param>
        public BluetoothConnection(string macAddress, ConnectionChannel channel, int maxTimeoutForRead, int timeToWaitForMoreData) : this(new BluetoothZebraConnectorImpl(BluetoothHelper.FormatMacAddress(macAddress), channel), macAddress, maxTimeoutForRead, timeToWaitForMoreData)
        {
        }

        /// <summary>
        /// Subclasses such as the insecure connection pass their own connector here. MACAddress
        /// uses the same formatting as the connector, so both name the same device.
        /// </summary>
        private protected BluetoothConnection(ZebraConnector zebraConnector, string macAddress, int maxTimeoutForRead, int timeToWaitForMoreData)
        {
            this.zebraConnector = zebraConnector;
            MACAddress = BluetoothHelper.FormatMacAddress(macAddress);
            this.maxTimeoutForRead = maxTimeoutForRead;
            this.timeToWaitForMoreData = timeToWaitForMoreData;
        }

        public override void Open()
        {
            base.Open();
            // The name is looked up only after base.Open has succeeded.
            FriendlyName = GetFriendlyNameFromDevice();
        }

        public override void Close()
        {
            // The name is emptied before base.Close, so it is already empty even if closing the
            // link throws ConnectionException.
            FriendlyName = "";
            base.Close();
        }

        private string GetFriendlyNameFromDevice()
        {
            try
            {
                BluetoothManager manager = (BluetoothManager)Android.App.Application.Context.GetSystemService(Context.BluetoothService);
                // Name can be null when the device is unknown; string concatenation in ToString
                // then treats it as empty.
                return manager.Adapter.GetRemoteDevice(MACAddress).Name;
            }
            catch (Java.Lang.IllegalArgumentException e)
            {
                // Only IllegalArgumentException, raised for a malformed address, is turned into a
                // ConnectionException, and the inner exception is not kept.
                throw new ConnectionException("Error reading from connection: " + e.Message);
            }
        }

        /// <summary>
        /// While closed the name is empty, so the text ends in a colon after the MAC address.
        /// </summary>
        public override string ToString() { return "Bluetooth:" + MACAddress + ":" + FriendlyName; }

        public override string SimpleConnectionName { get => MACAddress + ":" + FriendlyName; }

        public override ConnectionReestablisher GetConnectionReestablisher(long thresholdTime)
        {
            return new BluetoothConnectionReestablisher(this, thresholdTime);
        }
    }
}
