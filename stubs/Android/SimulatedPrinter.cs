// Stand-in for a printer, which this machine does not have: one plain simulated printer that the
// Bluetooth, Bluetooth LE and USB stand-ins reach. Tests and the example set printers up through
// this class alone. It answers `! U1 getvar "name"` with the quoted setting ("" when unset), keeps
// every other byte as printed, and can go offline for a while to show a restart.
using System.Text;
using System.Text.RegularExpressions;

namespace Android.Simulation
{
    public class SimulatedPrinter
    {
        public const string PrintingChannel = "00001101-0000-1000-8000-00805f9b34fb";
        public const string StatusChannel = "aeb33570-0b7b-11e3-8ffd-0800200c9a66";

        private static readonly List<SimulatedPrinter> printers = new();
        private static int usbDeviceCount;

        private readonly MemoryStream printed = new();
        private readonly StringBuilder pending = new();
        private long offlineUntil;

        /// <summary>Makes a printer and switches it on.</summary>
        public SimulatedPrinter(string macAddress)
        {
            MacAddress = macAddress;
            lock (printers)
            {
                UsbDeviceName = "/dev/bus/usb/001/" + (++usbDeviceCount).ToString("D3");
                printers.Add(this);
            }
        }

        public string MacAddress { get; }
        public string BluetoothName { get; set; } = "Simulated printer";
        /// <summary>What getvar answers, by setting name.</summary>
        public Dictionary<string, string> Settings { get; } = new();
        /// <summary>The RFCOMM service UUIDs offered: printing and status unless changed.</summary>
        public List<string> ServiceUuids { get; } = new() { PrintingChannel, StatusChannel };
        /// <summary>The IEEE 1284 device id that the USB control transfer returns.</summary>
        public string DeviceId { get; set; } = "MFG:Simulated;CMD:ZPL;MDL:SIM-1;SN:SIM0001;";
        public int VendorId { get; set; } = 0x0A5F;
        public int ProductId { get; set; } = 0x0100;
        public string UsbDeviceName { get; }
        public bool UsbPermission { get; set; } = true;
        /// <summary>False when another program holds the USB interface, so it cannot be claimed.</summary>
        public bool UsbInterfaceFree { get; set; } = true;
        /// <summary>The most bytes that one USB bulk transfer moves to the printer.</summary>
        public int UsbTransferLimit { get; set; } = int.MaxValue;
        /// <summary>The size of each write that reached the printer, over any link.</summary>
        public List<int> WriteSizes { get; } = new();

        public byte[] Printed
        {
            get
            {
                lock (this)
                {
                    return printed.ToArray().Concat(Encoding.Latin1.GetBytes(pending.ToString())).ToArray();
                }
            }
        }

        public bool Online => Environment.TickCount64 >= Interlocked.Read(ref offlineUntil);

        /// <summary>Goes offline now and comes back after the given time.</summary>
        public void Restart(int offlineMillis) => Interlocked.Exchange(ref offlineUntil, Environment.TickCount64 + offlineMillis);

        /// <summary>Switches the printer off for good.</summary>
        public void Remove()
        {
            lock (printers)
            {
                printers.Remove(this);
            }
        }

        internal static SimulatedPrinter[] All
        {
            get
            {
                lock (printers)
                {
                    return printers.ToArray();
                }
            }
        }

        internal static SimulatedPrinter Find(string macAddress) => All.LastOrDefault(p => string.Equals(p.MacAddress, macAddress, StringComparison.OrdinalIgnoreCase));

        internal bool Offers(string serviceUuid) => ServiceUuids.Contains(serviceUuid, StringComparer.OrdinalIgnoreCase);

        /// <summary>Takes bytes from a host; answers go back through reply. False while offline.</summary>
        internal bool Receive(byte[] data, Action<byte[]> reply)
        {
            if (!Online)
            {
                return false;
            }
            lock (this)
            {
                WriteSizes.Add(data.Length);
                pending.Append(Encoding.Latin1.GetString(data));
                int end;
                while ((end = pending.ToString().IndexOf('\n')) >= 0)
                {
                    string line = pending.ToString(0, end + 1);
                    pending.Remove(0, end + 1);
                    Match getvar = Regex.Match(line, "^! U1 getvar \"([^\"]*)\"\r?\n$");
                    if (getvar.Success)
                    {
                        reply(Encoding.UTF8.GetBytes("\"" + Settings.GetValueOrDefault(getvar.Groups[1].Value, "") + "\""));
                    }
                    else
                    {
                        printed.Write(Encoding.Latin1.GetBytes(line));
                    }
                }
            }
            return true;
        }
    }

    /// <summary>Bytes on their way from the printer to the host.</summary>
    internal class ByteQueue
    {
        private readonly Queue<byte> bytes = new();

        public int Count
        {
            get
            {
                lock (bytes)
                {
                    return bytes.Count;
                }
            }
        }

        public void Add(byte[] data)
        {
            lock (bytes)
            {
                foreach (byte b in data)
                {
                    bytes.Enqueue(b);
                }
                Monitor.PulseAll(bytes);
            }
        }

        /// <summary>Waits up to timeoutMillis for a first byte, then takes what is there.</summary>
        public int Take(byte[] buffer, int offset, int count, int timeoutMillis)
        {
            lock (bytes)
            {
                if (bytes.Count == 0)
                {
                    Monitor.Wait(bytes, timeoutMillis);
                }
                int taken = Math.Min(count, bytes.Count);
                for (int i = 0; i < taken; i++)
                {
                    buffer[offset + i] = bytes.Dequeue();
                }
                return taken;
            }
        }
    }
}
