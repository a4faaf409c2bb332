using Android.Hardware.Usb;

namespace Zebra.Sdk.Printer.Discovery
{
    /// <summary>
    /// A printer found on USB; its address is the device name.
    /// </summary>
    public class DiscoveredPrinterUsb : DiscoveredPrinter
    {
        public DiscoveredPrinterUsb(UsbDevice device) : base(device.DeviceName)
        {
            Device = device;
        }

        public UsbDevice Device { get; }
    }
}
