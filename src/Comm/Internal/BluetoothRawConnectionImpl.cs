/*
 * Opens RFCOMM sockets to a Bluetooth printer and finds out which of its channels it offers. Both
 * connector classes resolve the device from its MAC address through the Android BluetoothManager
 * and build a socket for either the printing or the status service UUID. They call Connect on it
 * and return it wrapped as a ZebraBluetoothSocket; they differ only in the insecure or secure
 * socket call and in where they take the Context. BtServiceDiscoverer registers for UUID
 * broadcasts and starts an SDP fetch. Once its own device answers, it reports each recognized
 * channel and then that discovery is finished.
 */
using Android.Bluetooth;
using Android.Content;
using Android.OS;
using Java.IO;
using Java.Lang;
using System.Linq;
using Zebra.Sdk.Comm;
using Zebra.Sdk.Printer.Discovery;

namespace Zebra.Sdk.Comm.Internal
{
    /// <summary>
    /// Connects to the printing or status channel of a printer over an insecure Bluetooth RFCOMM socket.
    /// </summary>
    internal class BluetoothInsecureZebraConnectorImpl : ZebraConnector
    {
        private Context context;
        private readonly string macAddress;
        /// <summary>
        /// Printing is the default; the constructor swaps in the status UUID only for
        /// ConnectionChannel.STATUS.
        /// </summary>
        private readonly string channelId = BluetoothUuids.PRINTING_CHANNEL_ID;

        public BluetoothInsecureZebraConnectorImpl(string macAddress, ConnectionChannel channel)
        {
            // The application Context is captured once here, while BluetoothZebraConnectorImpl
            // fetches it anew on each Open.
            context = Android.App.Application.Context;
            this.macAddress = macAddress;
            if (channel == ConnectionChannel.STATUS)
            {
                channelId = BluetoothUuids.STATUS_CHANNEL_ID;
            }
        }

        public ZebraSocket Open()
        {
            try
            {
                BluetoothManager manager = (BluetoothManager)context.GetSystemService(Context.BluetoothService);
                BluetoothAdapter bluetoothAdapter = manager.Adapter;
                BluetoothDevice bondedDevice = bluetoothAdapter.GetRemoteDevice(macAddress);
                // Insecure socket: unlike the CreateRfcommSocketToServiceRecord call below,
                // Android makes this link without authentication or encryption.
                BluetoothSocket bondedDeviceSocket = bondedDevice.CreateInsecureRfcommSocketToServiceRecord(Java.Util.UUID.FromString(channelId));
                ZebraBluetoothSocket zebraBluetoothSocket = new ZebraBluetoothSocket(bondedDeviceSocket);
                zebraBluetoothSocket.Connect();
                return zebraBluetoothSocket;
            }
            catch (Java.IO.IOException e)
            {
                // Only Java IOException is turned into ConnectionException, keeping its message
                // and cause; an IllegalArgumentException from GetRemoteDevice for a malformed
                // address passes through unchanged.
                throw new ConnectionException(e.Message, e);
            }
        }
    }

    /// <summary>
    /// This is the default class utilized by the BluetoothConnection to connect. It sets up a ZebraBluetoothSocket using the BluetoothSocket from the native android Bluetooth Adapter.
    /// </summary>
    internal class BluetoothZebraConnectorImpl : ZebraConnector
    {
        private readonly string macAddress;
        private readonly string channelId = BluetoothUuids.PRINTING_CHANNEL_ID;

        public BluetoothZebraConnectorImpl(string macAddress, ConnectionChannel channel)
        {
            this.macAddress = macAddress;
            if (channel == ConnectionChannel.STATUS)
            {
                channelId = BluetoothUuids.STATUS_CHANNEL_ID;
            }
        }

        public ZebraSocket Open()
        {
            try
            {
                BluetoothManager manager = (BluetoothManager)Android.App.Application.Context.GetSystemService(Context.BluetoothService);
                BluetoothAdapter bluetoothAdapter = manager.Adapter;
                BluetoothDevice bondedDevice = bluetoothAdapter.GetRemoteDevice(macAddress);
                // Secure variant of the socket call above; the rest of Open is the same.
                BluetoothSocket bondedDeviceSocket = bondedDevice.CreateRfcommSocketToServiceRecord(Java.Util.UUID.FromString(channelId));
                ZebraBluetoothSocket zebraBluetoothSocket = new ZebraBluetoothSocket(bondedDeviceSocket);
                zebraBluetoothSocket.Connect();
                return zebraBluetoothSocket;
            }
            catch (Java.IO.IOException e)
            {
                throw new ConnectionException(e.Message, e);
            }
        }
    }

    internal class BtServiceDiscoverer : BroadcastReceiver
    {
        /// <summary>
        /// Resolved once in the constructor; its Address is what incoming broadcasts are compared
        /// against.
        /// </summary>
        private readonly BluetoothDevice device;
        readonly Zebra.Sdk.Printer.Discovery.ServiceDiscoveryHandler serviceDiscoveryHandler;

        public BtServiceDiscoverer(string macAddress, Zebra.Sdk.Printer.Discovery.ServiceDiscoveryHandler serviceDiscoveryHandler)
        {
            this.serviceDiscoveryHandler = serviceDiscoveryHandler;
            BluetoothManager manager = (BluetoothManager)Android.App.Application.Context.GetSystemService(Context.BluetoothService);
            BluetoothAdapter bluetoothAdapter = manager.Adapter;
            device = bluetoothAdapter.GetRemoteDevice(macAddress);
        }

        public void DoDiscovery(Context context)
        {
            // The receiver is registered before FetchUuidsWithSdp is called, so a UUID broadcast
            // that comes back quickly is not missed.
            IntentFilter intent = new IntentFilter(BluetoothDevice.ActionUuid);
            context.RegisterReceiver(this, intent);
            device.FetchUuidsWithSdp();
        }

        public override void OnReceive(Context context, Intent intent)
        {
            string action = intent.Action;

            // UUID broadcasts for other devices are ignored and leave the receiver registered. The
            // first broadcast for this device unregisters it, so the handler gets one result set
            // only.
            if (BluetoothDevice.ActionUuid.Equals(action) && ((BluetoothDevice)intent.GetParcelableExtra(BluetoothDevice.ExtraDevice)).Address.Equals(device.Address))
            {
                context.UnregisterReceiver(this);
                ProcessFoundServices(intent);
            }
        }

        void ProcessFoundServices(Intent intent)
        {
            // When the broadcast carries no UUID array, no channel is reported, but
            // DiscoveryFinished is still called.
            var UuidExtra = intent.GetParcelableArrayExtra(BluetoothDevice.ExtraUuid);
            if (UuidExtra != null)
            {
                for (int i = 0; i < UuidExtra.Length; i++)
                {
                    // UUIDs matching neither channel are skipped; a UUID listed twice is reported
                    // twice.
                    var channel = ServiceUUIDToChannel(UuidExtra.ElementAt(i));
                    if (channel != null)
                    {
                        serviceDiscoveryHandler.FoundService(channel.Value);
                    }
                }
            }
            serviceDiscoveryHandler.DiscoveryFinished();
        }

        ConnectionChannel? ServiceUUIDToChannel(IParcelable parcelable)
        {
            // The UUID's text is uppercased before comparing because both constants are written in
            // uppercase; a lowercase form would otherwise never match.
            if (parcelable.ToString().ToUpper().Equals(BluetoothUuids.STATUS_CHANNEL_ID))
                return ConnectionChannel.STATUS;
            else if (parcelable.ToString().ToUpper().Equals(BluetoothUuids.PRINTING_CHANNEL_ID))
                return ConnectionChannel.PRINTING;
            else
                return null;
        }
    }
}
