// Stand-in for Android.Bluetooth: only the members that the SDK calls. RFCOMM sockets, SDP and
// BLE GATT reach the simulated printer; GATT callbacks come one at a time on a thread of their
// own, as Android's do.
using System.Collections.Concurrent;
using System.Text.RegularExpressions;
using Android.Content;
using Android.OS;
using Android.Simulation;
using Java.Util;

namespace Android.Bluetooth
{
    public enum Bond
    {
        None = 10,
        Bonding = 11,
        Bonded = 12
    }

    public enum GattStatus
    {
        Success = 0,
        Failure = 257
    }

    public enum ProfileState
    {
        Disconnected = 0,
        Connecting = 1,
        Connected = 2,
        Disconnecting = 3
    }

    public enum ProfileType
    {
        Gatt = 7
    }

    public class BluetoothManager
    {
        public BluetoothAdapter Adapter { get; } = new BluetoothAdapter();

        /// <summary>Connected while a GATT client that is not closed is connected to the device.</summary>
        public ProfileState GetConnectionState(BluetoothDevice device, ProfileType profile) => BluetoothGatt.StateOf(device);
    }

    public class BluetoothAdapter
    {
        /// <summary>
        /// This stub always returns true and does nothing, whereas Android cancels a running device
        /// scan and can return false when the adapter is off.
        /// </summary>
        public bool CancelDiscovery() => true;

        public BluetoothDevice GetRemoteDevice(string address)
        {
            if (address == null || !Regex.IsMatch(address, "^([0-9A-F]{2}:){5}[0-9A-F]{2}$"))
            {
                throw new Java.Lang.IllegalArgumentException(address + " is not a valid Bluetooth address");
            }
            return new BluetoothDevice(address);
        }
    }

    public class BluetoothDevice : Java.Lang.Object, IParcelable
    {
        public const string ActionUuid = "android.bluetooth.device.action.UUID";
        public const string ActionBondStateChanged = "android.bluetooth.device.action.BOND_STATE_CHANGED";
        public const string ExtraDevice = "android.bluetooth.device.extra.DEVICE";
        public const string ExtraUuid = "android.bluetooth.device.extra.UUID";
        public const string ExtraBondState = "android.bluetooth.device.extra.BOND_STATE";

        private bool bondRemoved;

        internal BluetoothDevice(string address)
        {
            Address = address;
        }

        public string Address { get; }

        internal SimulatedPrinter Printer => SimulatedPrinter.Find(Address);

        public string Name => Printer?.BluetoothName;

        /// <summary>
        /// Any address with a simulated printer counts as bonded here until RemoveBond; on Android
        /// the bond state follows real pairing.
        /// </summary>
        public Bond BondState => Printer != null && !bondRemoved ? Bond.Bonded : Bond.None;

        /// <summary>Reached through Java reflection, as on Android.</summary>
        public bool RemoveBond()
        {
            // This stub only sets a flag and broadcasts nothing, unlike Android, where unpairing
            // sends ActionBondStateChanged broadcasts.
            bondRemoved = true;
            return true;
        }

        public BluetoothSocket CreateRfcommSocketToServiceRecord(UUID uuid) => new BluetoothSocket(this, uuid);

        /// <summary>
        /// The same socket as the secure call in this stub; on Android this socket skips link
        /// authentication and encryption.
        /// </summary>
        public BluetoothSocket CreateInsecureRfcommSocketToServiceRecord(UUID uuid) => new BluetoothSocket(this, uuid);

        /// <summary>Broadcasts ActionUuid later, with no UUID list when the printer does not answer.</summary>
        public bool FetchUuidsWithSdp()
        {
            new Thread(() =>
            {
                var intent = new Intent(ActionUuid);
                intent.PutExtra(ExtraDevice, this);
                SimulatedPrinter printer = Printer;
                if (printer != null && printer.Online)
                {
                    intent.PutExtra(ExtraUuid, printer.ServiceUuids.Select(u => (IParcelable)new ParcelUuid(UUID.FromString(u))).ToArray());
                }
                Context.Broadcast(intent);
            }) { IsBackground = true }.Start();
            return true;
        }

        /// <summary>
        /// context and autoConnect are ignored. The connect always waits for the printer to come
        /// online, as Android does only when autoConnect is true.
        /// </summary>
        public BluetoothGatt ConnectGatt(Context context, bool autoConnect, BluetoothGattCallback callback) => new BluetoothGatt(this, callback);
    }

    public class BluetoothSocket
    {
        private readonly UUID uuid;
        private PrinterStream stream;

        internal BluetoothSocket(BluetoothDevice device, UUID uuid)
        {
            RemoteDevice = device;
            this.uuid = uuid;
        }

        public BluetoothDevice RemoteDevice { get; }

        public Stream InputStream => stream;

        public Stream OutputStream => stream;

        public void Connect()
        {
            SimulatedPrinter printer = RemoteDevice.Printer;
            if (printer == null || !printer.Online || !printer.Offers(uuid.ToString()))
            {
                throw new Java.IO.IOException("read failed, socket might closed or timeout, read ret: -1");
            }
            stream = new PrinterStream(printer);
        }

        public void Close() => stream?.Close();

        /// <summary>Both directions of an RFCOMM link; Length tells how many bytes wait to be read.</summary>
        private class PrinterStream : Stream
        {
            private readonly SimulatedPrinter printer;
            private readonly ByteQueue input = new();
            private bool closed;

            public PrinterStream(SimulatedPrinter printer)
            {
                this.printer = printer;
            }

            public override bool CanRead => true;
            public override bool CanSeek => false;
            public override bool CanWrite => true;
            public override long Length => input.Count;
            public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

            /// <summary>
            /// This read ignores closed and blocks until bytes arrive, unlike Android's socket
            /// stream, which fails once the socket is closed.
            /// </summary>
            public override int Read(byte[] buffer, int offset, int count) => input.Take(buffer, offset, count, Timeout.Infinite);

            public override void Write(byte[] buffer, int offset, int count)
            {
                // Android's stream wrappers turn Java's IOException into System.IO.IOException.
                if (closed || !printer.Receive(buffer.Skip(offset).Take(count).ToArray(), input.Add))
                {
                    throw new IOException("Broken pipe");
                }
            }

            public override void Close() => closed = true;
            public override void Flush() { }
            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();
        }
    }

    public abstract class BluetoothGattCallback
    {
        public virtual void OnConnectionStateChange(BluetoothGatt gatt, GattStatus status, ProfileState newState) { }
        public virtual void OnServicesDiscovered(BluetoothGatt gatt, GattStatus status) { }
        public virtual void OnDescriptorWrite(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, GattStatus status) { }
        public virtual void OnCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status) { }
        public virtual void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic) { }
        public virtual void OnMtuChanged(BluetoothGatt gatt, int mtu, GattStatus status) { }
    }

    /// <summary>
    /// A GATT client link to the simulated printer's one service: writes to 38eb4a82 reach the
    /// printer, and its answers come back as notifications from 38eb4a81 once descriptor 2902 is
    /// written. A connect waits until the printer is there and online, or until Disconnect.
    /// </summary>
    public class BluetoothGatt
    {
        private static readonly UUID ServiceUuid = UUID.FromString("38eb4a80-c570-11e3-9507-0002a5d5c51b");
        private static readonly UUID FromPrinterUuid = UUID.FromString("38eb4a81-c570-11e3-9507-0002a5d5c51b");
        private static readonly UUID ToPrinterUuid = UUID.FromString("38eb4a82-c570-11e3-9507-0002a5d5c51b");

        private static readonly List<BluetoothGatt> clients = new();
        private readonly BlockingCollection<Action> callbacks = new();
        private readonly BluetoothGattCallback callback;
        private readonly BluetoothGattService service;
        private volatile ProfileState state = ProfileState.Connecting;
        private volatile bool notifying;
        private int mtu = 23;

        internal BluetoothGatt(BluetoothDevice device, BluetoothGattCallback callback)
        {
            Device = device;
            this.callback = callback;
            lock (clients)
            {
                clients.Add(this);
            }
            service = new BluetoothGattService(new BluetoothGattCharacteristic(FromPrinterUuid), new BluetoothGattCharacteristic(ToPrinterUuid));
            new Thread(() =>
            {
                foreach (Action action in callbacks.GetConsumingEnumerable())
                {
                    action();
                }
            }) { IsBackground = true }.Start();
            Post(() =>
            {
                while (state == ProfileState.Connecting && !(Device.Printer?.Online ?? false))
                {
                    Thread.Sleep(10);
                }
                if (state == ProfileState.Connecting)
                {
                    state = ProfileState.Connected;
                    callback.OnConnectionStateChange(this, GattStatus.Success, ProfileState.Connected);
                }
            });
        }

        public BluetoothDevice Device { get; }

        private void Post(Action action)
        {
            try
            {
                callbacks.Add(action);
            }
            catch (InvalidOperationException)
            {
                // Closed: Android drops callbacks of a closed client too.
            }
        }

        /// <summary>As on Android, which asks for BluetoothManager.GetConnectionState instead.</summary>
        public ProfileState GetConnectionState(BluetoothDevice device) => throw new Java.Lang.UnsupportedOperationException("Use BluetoothManager#getConnectionState instead.");

        internal static ProfileState StateOf(BluetoothDevice device)
        {
            lock (clients)
            {
                return clients.Any(c => c.Device.Address == device.Address && c.state == ProfileState.Connected) ? ProfileState.Connected : ProfileState.Disconnected;
            }
        }

        public bool DiscoverServices()
        {
            Post(() => callback.OnServicesDiscovered(this, state == ProfileState.Connected ? GattStatus.Success : GattStatus.Failure));
            return true;
        }

        public void Disconnect()
        {
            state = ProfileState.Disconnected;
            Post(() => callback.OnConnectionStateChange(this, GattStatus.Success, ProfileState.Disconnected));
        }

        public void Close()
        {
            lock (clients)
            {
                clients.Remove(this);
            }
            callbacks.CompleteAdding();
        }

        public BluetoothGattService GetService(UUID uuid) => state == ProfileState.Connected && uuid.Equals(ServiceUuid) ? service : null;

        /// <summary>
        /// Any requested size is granted unchanged in this stub. On Android the reported size is
        /// negotiated with the device and capped at 517.
        /// </summary>
        public bool RequestMtu(int mtu)
        {
            Post(() =>
            {
                this.mtu = mtu;
                callback.OnMtuChanged(this, mtu, GattStatus.Success);
            });
            return true;
        }

        public bool WriteCharacteristic(BluetoothGattCharacteristic characteristic)
        {
            SimulatedPrinter printer = Device.Printer;
            if (state != ProfileState.Connected || printer == null || !characteristic.Uuid.Equals(ToPrinterUuid)
                || !printer.Receive(characteristic.GetValue(), Notify))
            {
                return false;
            }
            Post(() => callback.OnCharacteristicWrite(this, characteristic, GattStatus.Success));
            return true;
        }

        public bool WriteDescriptor(BluetoothGattDescriptor descriptor)
        {
            if (state != ProfileState.Connected)
            {
                return false;
            }
            notifying = descriptor.Value != null && descriptor.Value.Length > 0 && descriptor.Value[0] != 0;
            Post(() => callback.OnDescriptorWrite(this, descriptor, GattStatus.Success));
            return true;
        }

        /// <summary>
        /// This stub ignores the call and returns true. On Android, notifications reach
        /// OnCharacteristicChanged only after this is enabled, besides the descriptor write.
        /// </summary>
        public bool SetCharacteristicNotification(BluetoothGattCharacteristic characteristic, bool enable) => true;

        private void Notify(byte[] data)
        {
            if (!notifying)
            {
                return;
            }
            BluetoothGattCharacteristic fromPrinter = service.GetCharacteristic(FromPrinterUuid);
            for (int start = 0; start < data.Length; start += mtu - 3)
            {
                byte[] piece = data.Skip(start).Take(mtu - 3).ToArray();
                Post(() =>
                {
                    fromPrinter.SetValue(piece);
                    callback.OnCharacteristicChanged(this, fromPrinter);
                });
            }
        }
    }

    public class BluetoothGattService
    {
        private readonly BluetoothGattCharacteristic[] characteristics;

        internal BluetoothGattService(params BluetoothGattCharacteristic[] characteristics)
        {
            this.characteristics = characteristics;
        }

        public BluetoothGattCharacteristic GetCharacteristic(UUID uuid) => characteristics.FirstOrDefault(c => c.Uuid.Equals(uuid));
    }

    public class BluetoothGattCharacteristic
    {
        private static readonly UUID ConfigurationUuid = UUID.FromString("00002902-0000-1000-8000-00805f9b34fb");
        private readonly BluetoothGattDescriptor descriptor = new BluetoothGattDescriptor();
        private byte[] value;

        internal BluetoothGattCharacteristic(UUID uuid)
        {
            Uuid = uuid;
        }

        public UUID Uuid { get; }

        public bool SetValue(byte[] value)
        {
            this.value = value;
            return true;
        }

        public byte[] GetValue() => value;

        public BluetoothGattDescriptor GetDescriptor(UUID uuid) => uuid.Equals(ConfigurationUuid) ? descriptor : null;
    }

    public class BluetoothGattDescriptor
    {
        public static readonly byte[] EnableIndicationValue = { 0x02, 0x00 };

        internal byte[] Value { get; private set; }

        public bool SetValue(byte[] value)
        {
            Value = value;
            return true;
        }
    }
}
