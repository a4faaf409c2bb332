// Stand-in for Android.Hardware.Usb: only the members that the SDK calls. Each simulated printer
// that is online is attached as a USB device with one interface of two bulk endpoints; the control
// transfer returns its IEEE 1284 device id and bulk transfers carry bytes to and from it.
using System.Text;
using Android.Simulation;

namespace Android.Hardware.Usb
{
    public enum UsbAddressing
    {
        Out = 0,
        XferBulk = 2,
        In = 0x80
    }

    public class UsbManager
    {
        public IDictionary<string, UsbDevice> DeviceList => SimulatedPrinter.All.Where(p => p.Online).ToDictionary(p => p.UsbDeviceName, p => new UsbDevice(p));

        public bool HasPermission(UsbDevice device) => device.Printer.UsbPermission;

        public UsbDeviceConnection OpenDevice(UsbDevice device) => new UsbDeviceConnection(device.Printer);
    }

    public class UsbDevice
    {
        internal readonly SimulatedPrinter Printer;

        internal UsbDevice(SimulatedPrinter printer)
        {
            Printer = printer;
        }

        public string DeviceName => Printer.UsbDeviceName;
        public int VendorId => Printer.VendorId;
        public int ProductId => Printer.ProductId;

        public UsbInterface GetInterface(int index) => new UsbInterface();
    }

    public class UsbInterface
    {
        public int EndpointCount => 2;

        public UsbEndpoint GetEndpoint(int index) => new UsbEndpoint(index == 0 ? UsbAddressing.Out : UsbAddressing.In);
    }

    public class UsbEndpoint
    {
        internal UsbEndpoint(UsbAddressing direction)
        {
            Direction = direction;
        }

        public UsbAddressing Direction { get; }
        public UsbAddressing Type => UsbAddressing.XferBulk;
    }

    public class UsbDeviceConnection
    {
        private const int GET_DEVICE_ID = 0;
        private readonly SimulatedPrinter printer;
        private readonly ByteQueue input = new();

        internal UsbDeviceConnection(SimulatedPrinter printer)
        {
            this.printer = printer;
        }

        public bool ClaimInterface(UsbInterface usbInterface, bool force) => printer.UsbInterfaceFree;

        public bool ReleaseInterface(UsbInterface usbInterface) => true;

        public void Close() { }

        /// <summary>The printer class request GET_DEVICE_ID: two length bytes, then the id.</summary>
        public int ControlTransfer(UsbAddressing requestType, int request, int value, int index, byte[] buffer, int length, int timeout)
        {
            if (!printer.Online || (int)requestType != 0xA1 || request != GET_DEVICE_ID)
            {
                return -1;
            }
            byte[] id = Encoding.ASCII.GetBytes(printer.DeviceId);
            byte[] reply = new byte[] { (byte)((id.Length + 2) >> 8), (byte)(id.Length + 2) }.Concat(id).ToArray();
            int count = Math.Min(length, reply.Length);
            Array.Copy(reply, buffer, count);
            return count;
        }

        /// <summary>Returns the bytes moved, or -1 on failure or when a read times out.</summary>
        public int BulkTransfer(UsbEndpoint endpoint, byte[] buffer, int length, int timeout)
        {
            if (endpoint.Direction == UsbAddressing.Out)
            {
                int moved = Math.Min(length, printer.UsbTransferLimit);
                return printer.Receive(buffer.Take(moved).ToArray(), input.Add) ? moved : -1;
            }
            int count = input.Take(buffer, 0, length, timeout);
            return count > 0 ? count : -1;
        }
    }
}
