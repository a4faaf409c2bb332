/*
 * Walks the attached devices on the calling thread and reports each one whose vendor id matches
 * the constant to the handler as a DiscoveredPrinterUsb. It then calls DiscoveryFinished once.
 */
using Android.Hardware.Usb;

namespace Zebra.Sdk.Printer.Discovery
{
    /// <summary>
    /// Finds this maker's printers among the attached USB devices.
    /// </summary>
    public static class UsbDiscoverer
    {
        private const int ZEBRA_VENDOR_ID = 0x0A5F;

        public static void FindPrinters(UsbManager manager, DiscoveryHandler handler)
        {
            foreach (UsbDevice device in manager.DeviceList.Values)
            {
                if (device.VendorId == ZEBRA_VENDOR_ID)
                {
                    handler.FoundPrinter(new DiscoveredPrinterUsb(device));
                }
            }
            handler.DiscoveryFinished();
        }
    }
}
