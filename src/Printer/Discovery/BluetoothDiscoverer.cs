using Android.Content;
using Zebra.Sdk.Comm.Internal;

namespace Zebra.Sdk.Printer.Discovery
{
    /// <summary>
    /// Finds which channels a Bluetooth printer offers.
    /// </summary>
    public static class BluetoothDiscoverer
    {
        /// <summary>
        /// The handler hears each channel found, then DiscoveryFinished, on a later thread.
        /// </summary>
        public static void DiscoverServices(Context context, string macAddress, ServiceDiscoveryHandler handler)
        {
            new BtServiceDiscoverer(macAddress, handler).DoDiscovery(context);
        }
    }
}
