using Android.Content;
using Android.Bluetooth;
using Java.Lang;
using Zebra.Sdk.Comm.Btle.Internal;
using Zebra.Sdk.Comm.Internal;
using Zebra.Sdk.Comm.Internal.Btle;
using Zebra.Sdk.Printer;
using Zebra.Sdk.Printer.Discovery;
using Zebra.Sdk.Util.Internal;
using System.Collections.Generic;

namespace Zebra.Sdk.Comm.Btle
{
    /// <summary>
    /// This class represents a Bluetooth LE connection to a printer.
    /// </summary>
    public class BluetoothLeConnection : ConnectionA
    {
        /// <summary>
        /// Read from the device on Open and cleared on Close, so it is empty while the connection
        /// is closed.
        /// </summary>
        public string FriendlyName { get; private set; } = "";

        private Context context;

        /// <summary>
        /// Accepts any ZebraConnector, but the Context setter casts it to
        /// BluetoothLeZebraConnectorImpl.
        /// </summary>
        internal BluetoothLeConnection(ZebraConnector zebraConnector, string macAddress, int maxTimeoutForRead, int timeToWaitForMoreData, Context context)
        {
            this.zebraConnector = zebraConnector;
            this.MACAddress = macAddress;
            this.maxTimeoutForRead = maxTimeoutForRead;
            this.timeToWaitForMoreData = timeToWaitForMoreData;
            this.context = context;
        }

        private static string GetConnectionBuilderPrefix()
        {
            return "BTLE";
        }

        /// <summary>
        /// No Context is supplied here. One must be assigned before Open, which reaches the
        /// Bluetooth service through it.
        /// </summary>
        public BluetoothLeConnection(string macAddress) : this(macAddress, DEFAULT_MAX_TIMEOUT_FOR_READ, DEFAULT_TIME_TO_WAIT_FOR_MORE_DATA, null)
        {
        }

        /// <summary>
        /// Constructs a new BluetoothLeConnection with the supplied MAC address and the given context. 
        /// </summary>
        /// <param name="macAddress">A string containing the MAC Address of the Bluetooth device to connect to</param>
        /// <param name="context">An Android Context</param>
        public BluetoothLeConnection(string macAddress, Context context) : this(macAddress, DEFAULT_MAX_TIMEOUT_FOR_READ, DEFAULT_TIME_TO_WAIT_FOR_MORE_DATA, context)
        {
        }

        /// <summary>
        /// Constructs a new BluetoothLeConnection with the supplied MAC address and the given context.
        /// </summary>
        /// <param name="macAddress">A string containing the MAC Address of the Bluetooth device to connect to</param>
        /// <param name="maxTimeoutForRead">The number of milliseconds to wait for a response from the printer. When using the Read method without specifying this value, this is the amount of time spent waiting for the printer before timing out and returning the zero or more bytes that were already received.</param>
        /// <param name="timeToWaitForMoreData">The number of milliseconds to wait for the second packet of data to come. This happens because of the variance in the time to transmit and receive data.</param>
        /// <param name="context">An Android Context</param>
        public BluetoothLeConnection(string macAddress, int maxTimeoutForRead, int timeToWaitForMoreData, Context context) : this(new BluetoothLeZebraConnectorImpl(BluetoothHelper.FormatMacAddress(macAddress), context), BluetoothHelper.FormatMacAddress(macAddress), maxTimeoutForRead, timeToWaitForMoreData, context)
        {
        }

        protected BluetoothLeConnection(ConnectionInfo connectionInfo) : this(connectionInfo, null)
        {
        }

        /// <param name="connectionInfo">A ConnectionInfo object</param>
        /// <param name="context">An Android Context</param>
        internal BluetoothLeConnection(ConnectionInfo connectionInfo, Context context)
        {
            // Three forms are tried in order. First, an optional BTLE: prefix with a
            // colon-separated MAC. Second, text holding mBL=value&. Third, an optional prefix with
            // any colon-free text. The MAC is always taken from entry 2.
            List<string> matches;
            string macAddress;
            string connectionInfoMyData = connectionInfo.GetMyData();

            matches = RegexUtil.GetMatches("^\\s*(" + GetConnectionBuilderPrefix()
                            + ":)?([a-fA-F0-9]{2}:[a-fA-F0-9]{2}:[a-fA-F0-9]{2}:[a-fA-F0-9]{2}:[a-fA-F0-9]{2}:[a-fA-F0-9]{2})\\s*$",
                    connectionInfoMyData);

            // Any count other than three means the strict MAC form did not match.
            if (matches.Count != 3)
            {
                matches = RegexUtil.GetMatches("(.*)mBL=(.*?)&(.*)", connectionInfoMyData);

                if (matches.Count <= 0)
                {
                    // a more lenient search than the strict MAC syntax above.
                    matches = RegexUtil.GetMatches("^\\s*(" + GetConnectionBuilderPrefix() + ":)?([^:]+)\\s*$",
                                    connectionInfoMyData);
                    if (matches.Count <= 0)
                    {
                        throw new NotMyConnectionDataException("BTLE Connection doesn't understand " + connectionInfoMyData);
                    }
                }
            }

            // Whichever form matched, the text is normalized by FormatMacAddress and used for both
            // the connector and MACAddress.
            macAddress = BluetoothHelper.FormatMacAddress(matches[2]);
            this.context = context;
            zebraConnector = new BluetoothLeZebraConnectorImpl(macAddress, this.context);
            MACAddress = macAddress;
            maxTimeoutForRead = DEFAULT_MAX_TIMEOUT_FOR_READ;
            timeToWaitForMoreData = DEFAULT_TIME_TO_WAIT_FOR_MORE_DATA;
        }

        public override void Open()
        {
            // Discovery is cancelled before connecting. The friendly name is read only after the
            // base open succeeds.
            CancelBluetoothDiscovery();
            base.Open();
            FriendlyName = GetFriendlyNameFromDevice();
        }

        private void CancelBluetoothDiscovery()
        {
            //re: https://developer.android.com/develop/connectivity/bluetooth/bt-overview.html#QueringPairedDevices
            BluetoothManager bm = (BluetoothManager)context?.GetSystemService(Context.BluetoothService);
            BluetoothAdapter bluetoothAdapter = bm?.Adapter;
            // A null adapter means the device has no Bluetooth; the connect attempt still goes
            // ahead.
            if(bluetoothAdapter != null)
            {
                bluetoothAdapter.CancelDiscovery();
            }
        }

        public override void Close()
        {
            //give some open time for printer if necessary
            if (Connected)
            {
                // Closing an open connection always costs five seconds.
                Sleeper.Sleep(5000);
            }
            FriendlyName = "";
            base.Close();
        }

        public override string ToString() { return "BluetoothLe:" + MACAddress + ":" + FriendlyName; }

        public override string SimpleConnectionName { get => MACAddress + ":" + FriendlyName; }

        /// <summary>
        /// The returned name may be null. An address rejected by GetRemoteDevice becomes a
        /// ConnectionException.
        /// </summary>
        private string GetFriendlyNameFromDevice()
        {
            try
            {
                BluetoothManager bm = (BluetoothManager)context.GetSystemService(Context.BluetoothService);
                BluetoothDevice bondedDevice = bm.Adapter.GetRemoteDevice(MACAddress);

                return bondedDevice.Name;
            }
            catch (Java.Lang.IllegalArgumentException e)
            {
                throw new ConnectionException("Error reading from connection: " + e.Message);
            }
        }


        public override ConnectionReestablisher GetConnectionReestablisher(long thresholdTime)
        {
            return new BluetoothLeConnectionReestablisher(this, thresholdTime);
        }

        /// <summary>MAC Address of the Bluetooth device to connect to</summary>
        public string MACAddress { get; }

        /// <summary>
        /// Setting the context also pushes it to the connector, so both open through the same one.
        /// </summary>
        public Context Context { get => context; set
            {
                if (zebraConnector != null)
                {
                    ((BluetoothLeZebraConnectorImpl)zebraConnector).Context = value;
                }
                context = value;
            } }
    }
}
