/*
 * Opens a Bluetooth LE GATT link to a printer by MAC address and exposes it as a pair of byte
 * streams. Connect publishes this socket's characteristic UUIDs to static fields and records
 * per-address connection data in BluetoothLeDeviceCollection. It then either reuses a stored gatt,
 * counting one more reference, or calls ConnectGatt and polls until the callback has found the
 * send characteristic and a descriptor write has set Paired. The callbacks report failure through
 * gattSuccess, fill per-UUID receive buffers that the input stream drains under a lock, and
 * acknowledge each packet the output stream writes. Close drops one reference and, at zero,
 * disconnects and waits for the connection data to be removed.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Java.Lang;
using Java.Util;
using Android.Content;
using Android.Bluetooth;
using Android.Runtime;
using Zebra.Sdk.Comm.Internal.Btle;
using Zebra.Sdk.Util.Internal;

namespace Zebra.Sdk.Comm.Internal.Btle
{
	internal class ZebraBluetoothLeSocket : ZebraSocket
	{
		/// <summary>
		/// Milliseconds, applied separately to the service-discovery wait and to the pairing wait
		/// in Connect, so a new connection can take up to 60000 ms before it fails.
		/// </summary>
		private const long DEFAULT_CONNECTION_TIMEOUT_INTERVAL = 30000;
		/// <summary>
		/// Milliseconds Close waits for the disconnect callback to remove the connection data
		/// before removing it itself.
		/// </summary>
		private const long DEFAULT_CONNECTION_CLOSE_TIMEOUT_INTERVAL = 1500;
		/// <summary>
		/// Milliseconds each packet in Write may wait for OnCharacteristicWrite to mark it
		/// finished.
		/// </summary>
		private const long DEFAULT_WRITE_TIMEOUT_INTERVAL = 10000;
		/// <summary>
		/// If the device grants this size, OnMtuChanged stores 515 - 3 = 512 as the payload size of
		/// each packet.
		/// </summary>
		private const int MAX_MTU_SIZE = 515; // 512 + Header(3) bytes
		private const int MTU_OFFSET = 3; // 3 bytes for MTU header
		/// <summary>
		/// A descriptor write reporting this status clears gattSuccess and closes the socket, which
		/// makes Connect's wait throw.
		/// </summary>
		private const int GATT_BUSY = 132;
		/// <summary>
		/// Below this SDK level RequestMtu is not called, so packets use whatever Mtu the
		/// connection data already holds.
		/// </summary>
		private const int MTU_REQUEST_API_LEVEL = 21;
		private readonly UUID PARSER_DATA_FROM_PRINTER_CHAR_UUID;
		private readonly UUID PARSER_DATA_TO_PRINTER_CHAR_UUID;
		private static readonly UUID PARSER_DATA_SERVICE_UUID = UUID.FromString("38eb4a80-c570-11e3-9507-0002a5d5c51b");
		private static readonly UUID DATA_NOTIFICATION_UUID = UUID.FromString("00002902-0000-1000-8000-00805f9b34fb");
		/// <summary>
		/// Static copies set under connectLock in Connect and read by OnServicesDiscovered, so the
		/// callback picks characteristics for whichever socket connected most recently.
		/// </summary>
		private static UUID CURRENT_DATA_FROM_PRINTER_UUID;
		private static UUID CURRENT_DATA_TO_PRINTER_UUID;
		/// <summary>
		/// Serializes Connect across all instances, because the static UUIDs and the shared device
		/// collection are changed inside it.
		/// </summary>
		private static readonly object connectLock = new object();

		private readonly BluetoothManager bluetoothManager;
		private readonly BluetoothAdapter bluetoothAdapter;
		private BluetoothDevice bluetoothDevice;
		/// <summary>
		/// Set by OnServicesDiscovered; Connect treats its becoming non-null as the sign that
		/// service discovery finished.
		/// </summary>
		private BluetoothGattCharacteristic sendDataCharacteristic;
		private BluetoothGattCharacteristic receiveDataCharacteristic;
		/// <summary>
		/// Guards UnregisterReceiver so a second Close, for example from a callback after a
		/// failure, does not unregister again.
		/// </summary>
		private bool receiverRegistered = false;

		private string macAddress;
		/// <summary>
		/// Cleared by callbacks on failure; both wait loops in Connect throw as soon as it is
		/// false.
		/// </summary>
		private bool gattSuccess = true;
		private Context context;
		private bool firstWriteSuccessful = false;
		/// <summary>
		/// Set when Close starts a disconnect; the bonding waits in OnServicesDiscovered return
		/// early once it is true.
		/// </summary>
		private bool connectionIsClosing = false;
		private BondingBroadcastReceiver bondingBroadcastReceiver;

		/// <summary>
		/// Constructor - stores MAC address of printer and gets default BluetoothAdapter
		/// </summary>
		/// <param name="macAddress">MAC address of printer</param>
		/// <param name="context">Android app Context (NOT activity)</param>
		/// <param name="dataFromPrinterUUID">the UUID for the characteristic used to read data coming from the printer</param>
		/// <param name="dataToPrinterUUID">the UUID for the characteristic used to write data going to the printer</param>
		public ZebraBluetoothLeSocket(string macAddress, Context context, UUID dataFromPrinterUUID, UUID dataToPrinterUUID)
		{
			this.macAddress = macAddress;
			this.context = context;
			// With a null context both manager and adapter stay null; Connect then throws, and
			// Close returns after unregistering without touching the reference count.
			bluetoothManager = (BluetoothManager)context?.GetSystemService(Android.Content.Context.BluetoothService);
			bluetoothAdapter = bluetoothManager?.Adapter;

			this.PARSER_DATA_FROM_PRINTER_CHAR_UUID = dataFromPrinterUUID;
			this.PARSER_DATA_TO_PRINTER_CHAR_UUID = dataToPrinterUUID;
		}

		/// <summary>
		/// The granted size arrives asynchronously in OnMtuChanged, which also clears
		/// WaitingForMtuToChange.
		/// </summary>
		private void RequestLargerMtu(BluetoothGatt gatt)
		{
			if ((int)Android.OS.Build.VERSION.SdkInt >= MTU_REQUEST_API_LEVEL)
			{
				gatt.RequestMtu(MAX_MTU_SIZE);
			}
		}

		/// <summary>
		/// Create a connection to the Printer.
		/// </summary>
		public void Connect()
		{
			if (context == null)
			{
				throw new IOException("Context is null. Set the context prior to calling Open.");
			}

			lock (connectLock)
			{
				// Publishing this socket's UUIDs here lets OnServicesDiscovered, which only sees
				// the static fields, choose the matching characteristics.
				CURRENT_DATA_FROM_PRINTER_UUID = PARSER_DATA_FROM_PRINTER_CHAR_UUID;
				CURRENT_DATA_TO_PRINTER_UUID = PARSER_DATA_TO_PRINTER_CHAR_UUID;
				// Null means this address has no entry yet, so the bond receiver is registered and
				// a fresh entry is created.
				BluetoothLeDeviceConnectionData bluetoothLeDeviceConnectionData = BluetoothLeDeviceCollection.FindConnectionData(macAddress);
				//if we do not have a device with our address in our dictionary, establish the connection and add the gatt and devices to the dictionary.

				if (bluetoothLeDeviceConnectionData == null)
				{
					IntentFilter deviceBondedStatusChanged;
					deviceBondedStatusChanged = new IntentFilter(BluetoothDevice.ActionBondStateChanged);
					bondingBroadcastReceiver = new BondingBroadcastReceiver(this);
					context.RegisterReceiver(bondingBroadcastReceiver, deviceBondedStatusChanged);
					receiverRegistered = true;
					connectionIsClosing = false;

					// Records the entry, then fetches it again so the rest of Connect works on the
					// stored instance.
					BluetoothLeDeviceCollection.RecordConnectionData(macAddress);
					bluetoothLeDeviceConnectionData = BluetoothLeDeviceCollection.FindConnectionData(macAddress);
				}

				// Optimized 8/1/14 to reuse the existing BTLE GATT.
				else
				{
					BluetoothGatt gatt = bluetoothLeDeviceConnectionData.Gatt;
					if (gatt == null)
					{
						throw new IOException("No bluetoothGatt found for connection.");
					}

					// Already connected through a shared gatt: nothing to do, and the reference
					// count is not incremented on this path. BluetoothGatt cannot report its own
					// connection state, so BluetoothManager is asked.
					if (bluetoothDevice != null && bluetoothManager.GetConnectionState(bluetoothDevice, ProfileType.Gatt) == ProfileState.Connected)
					{
						return;
					}
				}

				// Reset so that only a later successful indication-descriptor write, reported by
				// OnDescriptorWrite, lets the pairing wait below finish.
				bluetoothLeDeviceConnectionData.Paired = false;

				// Each address holds one receive buffer per characteristic UUID; a new connect
				// replaces the old one.
				bluetoothLeDeviceConnectionData.ChannelReadOutputStreamMap[CURRENT_DATA_FROM_PRINTER_UUID] = new BinaryWriter(new MemoryStream());

				// check manually to verify bluetooth is initialized appropriately
				if (bluetoothAdapter == null || macAddress == null)
				{
					throw new System.IO.IOException("Invalid Bluetooth Configuration");
				}


				// When the entry already holds a gatt, rediscovering services reruns
				// OnServicesDiscovered, which re-enables indications, and Connect returns without
				// waiting for pairing.
				BluetoothGatt bluetoothGatt = bluetoothLeDeviceConnectionData.Gatt;
				if (bluetoothGatt != null)
				{
					BluetoothLeDeviceCollection.IncrementReferenceCount(macAddress);
					bluetoothGatt.DiscoverServices();
					return;
				}

				long timeAtStartOfTry = JavaSystem.CurrentTimeMillis();//for new gatt connections, wait until paired and services are discovered before allowing connect to return.

				bluetoothDevice = bluetoothAdapter.GetRemoteDevice(macAddress);
				// A failure of an earlier attempt must not end this one's waits.
				gattSuccess = true;
				// Passing false for autoConnect makes a direct connection attempt; the callback
				// carries this socket so its events update this instance's fields.
				BluetoothGatt newBluetoothGatt = bluetoothDevice.ConnectGatt(context, false, new BluetoothLeGattCallback(this));

				// The reference is counted only when ConnectGatt returned a gatt.
				if (newBluetoothGatt != null)
				{
					bluetoothLeDeviceConnectionData = BluetoothLeDeviceCollection.FindConnectionData(macAddress);
					bluetoothLeDeviceConnectionData.Gatt = newBluetoothGatt;
					BluetoothLeDeviceCollection.IncrementReferenceCount(macAddress);
				}
				// Polls every millisecond until OnServicesDiscovered sets the send characteristic,
				// a callback clears gattSuccess, or the timeout passes.
				while (sendDataCharacteristic == null)
				{
					Sleeper.Sleep(1);
					if (!gattSuccess)
					{
						throw new IOException("Bluetooth LE Gatt failed to Connect");
					}
					if (JavaSystem.CurrentTimeMillis() >= timeAtStartOfTry + DEFAULT_CONNECTION_TIMEOUT_INTERVAL)
					{
						// Closing before throwing releases the reference counted above and, when
						// it was the last one, disconnects the gatt.
						Close();
						throw new IOException("Printer not found");
					}
				}

				long bondingTimestart = JavaSystem.CurrentTimeMillis();

				// Paired becomes true only in OnDescriptorWrite after the indication descriptor is
				// written, which on a first pairing happens after bonding completes.
				while (!bluetoothLeDeviceConnectionData.Paired)
				{
					Sleeper.Sleep(1);
					if (!gattSuccess)
					{
						throw new IOException("Bluetooth LE Gatt failed to Connect");
					}
					if (JavaSystem.CurrentTimeMillis() >= bondingTimestart + DEFAULT_CONNECTION_TIMEOUT_INTERVAL)
					{
						Close();
						throw new IOException("Passkey not entered");
					}
				}
			}
		}

		/// <summary>
		/// Close the currently open connection to the Printer.
		/// </summary>
		public void Close()
		{
			// Unregistering comes first so the receiver is released even when the adapter is null
			// and Close returns early.
			if (receiverRegistered && context != null)
			{
				receiverRegistered = false;
				context.UnregisterReceiver(bondingBroadcastReceiver);
			}

			if (bluetoothAdapter == null)
			{
				return;
			}

			// Every Close drops one reference, including the Close calls made from callbacks after
			// a failure.
			BluetoothLeDeviceCollection.DecrementReferenceCount(macAddress);
			// Only the last user of the address disconnects; other sockets keep sharing the gatt.
			if (BluetoothLeDeviceCollection.GetReferenceCount(macAddress) == 0)
			{
				bluetoothDevice = null;

				BluetoothLeDeviceConnectionData connectionDataToReuse = BluetoothLeDeviceCollection.FindConnectionData(macAddress);

				if (connectionDataToReuse == null)
				{
					return;
				}

				BluetoothGatt gatt = connectionDataToReuse.Gatt;
				if (gatt != null)
				{
					connectionIsClosing = true;
					// Disconnect leads to OnConnectionStateChange with Disconnected, which calls
					// RemoveConnectionData and ends the wait loop below.
					gatt.Disconnect();

					long timeAtStartOfTry = JavaSystem.CurrentTimeMillis();

					// Polls every 10 ms; after 1500 ms it removes the entry itself, and the next
					// check then finds nothing and exits.
					while (BluetoothLeDeviceCollection.FindConnectionData(macAddress) != null)
					{
						if (JavaSystem.CurrentTimeMillis() >= timeAtStartOfTry + DEFAULT_CONNECTION_CLOSE_TIMEOUT_INTERVAL)
						{
							//if the disconnect has not been fired yet, assume that gatt will not give us status updates, make a call to remove the gatt object
							RemoveConnectionData();
						}
						Sleeper.Sleep(10);
					}
				}
			}
		}

		/// <summary>
		/// Get the InputStream for communicating with the Printer.
		/// </summary>
		/// <returns>An InputStream for communicating with the Printer.</returns>
		public BinaryReader GetInputStream()
		{
			// Each call makes a new reader with its own leftover buffer, so bytes held by one
			// reader are not visible to another.
			return new BinaryReader(new BluetoothLeInputStream(this));
		}

		/// <summary>
		/// Get the OutputStream for communicating with the Printer.
		/// </summary>
		/// <returns>An OutputStream for communicating with the Printer.</returns>
		public BinaryWriter GetOutputStream()
		{
			// Each call makes a new writer; all writers share the static write lock in
			// BluetoothLeOutputStream.
			return new BinaryWriter(new BluetoothLeOutputStream(this));
		}

		/// <summary>
		/// Closes the stored gatt and drops the entry for this address; called by the disconnect
		/// callback and by Close's timeout.
		/// </summary>
		private void RemoveConnectionData()
		{
			BluetoothLeDeviceConnectionData connectionDataToReuse = BluetoothLeDeviceCollection.FindConnectionData(macAddress);
			// Removes the BluetoothLeDeviceConnectionData lists holding the mac address.
			if (connectionDataToReuse != null)
			{
				connectionDataToReuse.Gatt.Close();
				BluetoothLeDeviceCollection.RemoveConnectionData(macAddress);
			}
		}


		public class BluetoothLeOutputStream : MemoryStream
 {
     private ZebraBluetoothLeSocket socket;

     /// <summary>
     /// Static, so writes from every socket and every stream are serialized, not just writes on one
     /// connection.
     /// </summary>
     private static readonly object writeLock = new object();


     public BluetoothLeOutputStream(ZebraBluetoothLeSocket socket)
         : base()
     {
         this.socket = socket;
     }

     /// <summary>
     /// Sends data as a sequence of characteristic writes, each at most Mtu bytes, and waits for
     /// each one to be acknowledged before sending the next.
     /// </summary>
     public void Write(byte[] data)
     {
         lock (writeLock)
         {
             BluetoothLeDeviceConnectionData connectionData =
                                    BluetoothLeDeviceCollection.FindConnectionData(socket.macAddress);
             BluetoothGatt gatt = connectionData.Gatt;
             if (gatt != null)
             {
                 BluetoothGattService service = gatt.GetService(PARSER_DATA_SERVICE_UUID);
                 if (service != null)
                 {
                     // Fetched again on each write from the discovered service, using this
                     // socket's own UUID rather than the static one.
                     socket.sendDataCharacteristic = service.GetCharacteristic(socket.PARSER_DATA_TO_PRINTER_CHAR_UUID);
                     // The MTU is negotiated once per connection entry; later writes use the
                     // stored Mtu without asking again.
                     if (connectionData.FirstWriteForThisChannel)
                     {
                         connectionData.FirstWriteForThisChannel = false;
                         socket.RequestLargerMtu(gatt);

                         int tryCount = 100;// wait up to 10 Sec for the MTU request to succeed, otherwise proceed with the previous default
                         while (connectionData.WaitingForMtuToChange && (tryCount-- > 0))
                         {
                             Sleeper.Sleep(100);
                         }
                     }

                     // For example, with an Mtu of 512 and 1200 bytes of data, packets cover bytes
                     // 0 to 512, 512 to 1024 and 1024 to 1200.
                     int amountToWritePerPacket = connectionData.Mtu;
                     int amountAlreadyWritten = 0;
                     int amountActuallyWritten = 0;
                     while (amountAlreadyWritten < data.Length)
                     {
                         int endOfPacket = amountAlreadyWritten + amountToWritePerPacket;
                         if (endOfPacket >= data.Length)
                         {
                             endOfPacket = data.Length;
                         }
                         byte[] subData = Arrays.CopyOfRange(data, amountAlreadyWritten, endOfPacket);
                         amountActuallyWritten += subData.Length;

                         Dictionary<UUID, bool> channelWriteFinished = connectionData.ChannelWriteFinishedMap;
                         // Cleared before each write so that only OnCharacteristicWrite for this
                         // packet can set it true; only one packet is ever in flight.
                         channelWriteFinished[socket.PARSER_DATA_TO_PRINTER_CHAR_UUID] = false;

                         socket.sendDataCharacteristic.SetValue(subData);
                         // A false return means the write request was not started, so no
                         // acknowledgement will come.
                         if (!gatt.WriteCharacteristic(socket.sendDataCharacteristic))
                         {
                             throw new IOException("Bluetooth LE Write failed");
                         }

                         amountAlreadyWritten = endOfPacket;
                         long startTime = JavaSystem.CurrentTimeMillis();

                         // Waits for the acknowledgement of this packet; if it does not arrive
                         // within DEFAULT_WRITE_TIMEOUT_INTERVAL the whole Write throws.
                         while (!channelWriteFinished[socket.PARSER_DATA_TO_PRINTER_CHAR_UUID])
                         {
                             Sleeper.Sleep(1);

                             if (JavaSystem.CurrentTimeMillis() >= startTime + DEFAULT_WRITE_TIMEOUT_INTERVAL)
                             {
                                 throw new IOException("Bluetooth LE Write timed out");
                             }
                         }
                     }

                     if (amountActuallyWritten != data.Length)
                     {
                         throw new IOException("Amount of data written does not match amount of data brought in to be written.");
                     }
                 }
                 else
                 {
                     throw new IOException("Gatt Service not found.");
                 }
             }
             else
             {
                 throw new IOException("No bluetoothGatt found for connection.");
             }
         }
     }

     /// <summary>
     /// Each single byte becomes its own packet with its own acknowledgement wait.
     /// </summary>
     public override void WriteByte(byte value)
     {
         Write(new byte[] { value });
     }

     /// <summary>
     /// Copies the requested slice and sends it through Write(byte[]), so it is packetized the same
     /// way.
     /// </summary>
     public override void Write(byte[] buffer, int offset, int count)
     {
         Write(buffer.Skip(offset).Take(count).ToArray());
     }
 }
		public class BluetoothLeInputStream : MemoryStream
		{
			/// <summary>
			/// Bytes already taken out of the shared receive buffer but not yet returned; ReadByte,
			/// Read and Length all serve these first.
			/// </summary>
			private byte[] tempBufferedData = null;
			private ZebraBluetoothLeSocket socket;

			public BluetoothLeInputStream(ZebraBluetoothLeSocket socket) : base()
			{
				this.socket = socket;
			}

			/// <summary>
			/// Does not block: it returns -1 when nothing has arrived yet, so -1 means no data at
			/// the moment rather than end of stream.
			/// </summary>
			public override int ReadByte()
			{
				if (tempBufferedData != null && tempBufferedData.Length > 0)
				{
					byte tempValue = tempBufferedData[0];
					tempBufferedData = Arrays.CopyOfRange(tempBufferedData, 1, tempBufferedData.Length);
					return tempValue;
				}
				BinaryWriter outputStream = BluetoothLeDeviceCollection.FindConnectionData(socket.macAddress).ChannelReadOutputStreamMap[socket.PARSER_DATA_FROM_PRINTER_CHAR_UUID];
				int valuesRead;
				// OnCharacteristicChanged writes under the same lock, so no notification lands
				// between the copy and the emptying.
				lock (outputStream)
				{
					tempBufferedData = ((MemoryStream)outputStream.BaseStream).ToArray();
					valuesRead = tempBufferedData.Length;
					// Empties the shared buffer so later notifications are written from its start.
					outputStream.BaseStream.SetLength(0);
				}
				if (valuesRead <= 0)
				{
					return -1;
				}

				byte returnValue = tempBufferedData[0];
				tempBufferedData = Arrays.CopyOfRange(tempBufferedData, 1, tempBufferedData.Length);
				return returnValue;
			}

			/// <summary>
			/// Reports how many bytes are readable by pulling up to 1024 into the leftover buffer
			/// without consuming them.
			/// </summary>
			public override long Length
			{
				get
				{
					if (tempBufferedData != null && tempBufferedData.Length > 0)
					{
						return tempBufferedData.Length;
					}
					byte[] destination = new byte[1024];
					int bytesRead = Read(destination);
					if (bytesRead > 0)
					{
						byte[] readData = Arrays.CopyOfRange(destination, 0, bytesRead);
						// Read has already kept any bytes beyond 1024 as leftovers, so putting
						// readData in front restores the original order. For example, 1500 arrived
						// bytes end up all in the leftover buffer and Length returns 1024.
						if (tempBufferedData != null && tempBufferedData.Length > 0)
						{
							tempBufferedData = readData.Concat(tempBufferedData).ToArray();
						}
						else
						{
							tempBufferedData = readData;
						}
					}
					return bytesRead >= 0 ? bytesRead : 0;
				}
			}
			public int Read(byte[] destination)
			{
				return Read(destination, 0, destination.Length);
			}

			/// <summary>
			/// Returns either leftovers only or fresh data only, never both in one call, and
			/// returns 0 when nothing has arrived.
			/// </summary>
			public override int Read(byte[] buffer, int offset, int count)
			{
				/*
				 * First, send up all the data that was buffered last time
				 */
				if (tempBufferedData != null && tempBufferedData.Length > 0)
				{
					int m = 0;
					// Stops at whichever limit comes first: the count, the space left in buffer,
					// or the leftovers available.
					for (int i = 0; i < count && offset + i < buffer.Length && i < tempBufferedData.Length; i++)
					{
						buffer[offset + i] = tempBufferedData[i];
						m++;
					}
					if (m < tempBufferedData.Length)
					{
						tempBufferedData =
						Arrays.CopyOfRange(tempBufferedData, m, tempBufferedData.Length);
					}
					else
					{
						tempBufferedData = null;
					}
					 return m;
				}


				BinaryWriter outputStream = BluetoothLeDeviceCollection.FindConnectionData(socket.macAddress).ChannelReadOutputStreamMap[socket.PARSER_DATA_FROM_PRINTER_CHAR_UUID];

				byte[] valuesReadFromPrinter;
				int valuesRead;
				lock (outputStream)
				{
					// Make a copy of the bytes read from the printer.
					valuesReadFromPrinter = ((MemoryStream)outputStream.BaseStream).ToArray();
					valuesRead = valuesReadFromPrinter.Length;

					outputStream.BaseStream.SetLength(0);
				}

				if (valuesRead == -1)
				{
					return -1;
				}

				// For example, with 300 bytes received and count 256, it copies 256 bytes and
				// keeps the other 44 as leftovers.
				int copyLength = System.Math.Max(0, System.Math.Min(valuesRead, System.Math.Min(count, buffer.Length - offset)));
				for (int position = 0; position < copyLength; position++)
				{
					buffer[offset + position] = valuesReadFromPrinter[position];
				}
				if (copyLength < valuesRead)
				{
					tempBufferedData = Arrays.CopyOfRange(valuesReadFromPrinter, copyLength, valuesRead);
				}
				return copyLength;

			}
			/// <summary>
			/// The position is ignored and 0 is always returned.
			/// </summary>
			public override long Seek(long offset, System.IO.SeekOrigin loc)
			{
				return 0;
			}
		}
		private class BluetoothLeGattCallback : BluetoothGattCallback
		{
			private ZebraBluetoothLeSocket socket;
			public BluetoothLeGattCallback(ZebraBluetoothLeSocket socket)
			{
				this.socket = socket;
			}

			/// <summary>
			/// Success sets Paired, which ends the pairing wait in Connect; any status other than
			/// success or busy changes nothing, so Connect waits until its timeout.
			/// </summary>
			public override void OnDescriptorWrite(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, [GeneratedEnum] GattStatus status)
			{
				if (status == GattStatus.Success)
				{
					BluetoothLeDeviceConnectionData connectionData = BluetoothLeDeviceCollection.FindConnectionData(socket.macAddress);
					connectionData.Paired = true;
				}
				else if ((int)status == GATT_BUSY)
				{
					socket.gattSuccess = false;
					socket.Close();
				}
			}

			/// <summary>
			/// Marks the packet finished whatever the status, so the wait in Write ends even when
			/// the write reports an error.
			/// </summary>
			public override void OnCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, [GeneratedEnum] GattStatus status)
			{

				BluetoothLeDeviceCollection.FindConnectionData(socket.macAddress).ChannelWriteFinishedMap[characteristic.Uuid] = true;
				base.OnCharacteristicWrite(gatt, characteristic, status);
			}

			/// <summary>
			/// Connected starts service discovery, and Disconnected removes the entry, which ends
			/// Close's wait. Any other state except Connecting is treated as failure.
			/// </summary>
			public override void OnConnectionStateChange(BluetoothGatt gatt, [GeneratedEnum] GattStatus status, [GeneratedEnum] ProfileState newState)
			{
				if (newState == ProfileState.Connected)
				{
					gatt.DiscoverServices();
				}
				else if (newState == ProfileState.Disconnected)
				{
					socket.RemoveConnectionData();
				}
				else if (newState != ProfileState.Connecting)
				{
					socket.gattSuccess = false;
					socket.Close();
				}
				base.OnConnectionStateChange(gatt, status, newState);
			}

			public override void OnServicesDiscovered(BluetoothGatt gatt, [GeneratedEnum] GattStatus status)
			{
				if (status == GattStatus.Success)
				{
					// Takes characteristics by the static UUIDs that the most recent Connect
					// published.
					BluetoothGattService service = gatt.GetService(PARSER_DATA_SERVICE_UUID);
					if (service != null)
					{
						socket.sendDataCharacteristic = service.GetCharacteristic(CURRENT_DATA_TO_PRINTER_UUID);
						socket.receiveDataCharacteristic = service.GetCharacteristic(CURRENT_DATA_FROM_PRINTER_UUID);

						//if first pair, wait for bonding process to finish
						while (gatt.Device.BondState == Bond.Bonding)
						{
							Sleeper.Sleep(10);
							if (socket.connectionIsClosing)
							{
								return;
							}
						}

						// Enabling indications is the write whose result OnDescriptorWrite uses to
						// mark the connection paired.
						BluetoothGattDescriptor descript = socket.receiveDataCharacteristic.GetDescriptor(DATA_NOTIFICATION_UUID);
						descript.SetValue(BluetoothGattDescriptor.EnableIndicationValue.ToArray());
						socket.firstWriteSuccessful = gatt.WriteDescriptor(descript);
						// A failed write during bonding only waits; once the bond completes,
						// BondingBroadcastReceiver writes the descriptor again.
						if (!socket.firstWriteSuccessful)
						{
							// on Samsung 9xx's not paired yet, write fails
							if (gatt.Device.BondState == Bond.Bonding)
							{
								// wait for bonding to finish
								while (gatt.Device.BondState == Bond.Bonding)
								{
									Sleeper.Sleep(10);
									if (socket.connectionIsClosing)
									{
										return;
									}
								}
							}
							else
							{
								socket.gattSuccess = false;
								socket.Close();
								return;
							}
						}
						else
						{
							while (gatt.Device.BondState == Bond.Bonding)
							{
								Sleeper.Sleep(10);
								if (socket.connectionIsClosing)
								{
									return;
								}
							}
						}

						gatt.SetCharacteristicNotification(socket.receiveDataCharacteristic, true);

						//if gatt fails all of the sudden, we want to send the disconnected message
						socket.gattSuccess = true;

					}
					else
					{
						socket.gattSuccess = false;
						socket.Close();
					}

				}
				else
				{
					socket.gattSuccess = false;
					socket.Close();
				}
			}


			
			/// <summary>
			/// Appends the value to the receive buffer for the matching UUID, under the same lock
			/// the readers hold; values for unknown UUIDs are dropped.
			/// </summary>
			public override void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic)
			{
				try
				{
					BluetoothLeDeviceConnectionData data = BluetoothLeDeviceCollection.FindConnectionData(socket.macAddress);
					if (data != null && data.ChannelReadOutputStreamMap.ContainsKey(characteristic.Uuid))
					{
						// If both the uuids and channels match then write the data to their respective channel
						BinaryWriter channel = data.ChannelReadOutputStreamMap[characteristic.Uuid];
						lock (channel)
						{
							channel.Write(characteristic.GetValue());
						}
					}
				}
				catch
				{
					//swallow this exception, we cant respond to it here
				}
			}

			/// <summary>
			/// The status is not checked. A granted size of 185, for example, gives packets of 182
			/// bytes, and clearing the flag ends the wait in Write.
			/// </summary>
			public override void OnMtuChanged(BluetoothGatt gatt, int mtu, [GeneratedEnum] GattStatus status)
			{
				BluetoothLeDeviceConnectionData connectionData = BluetoothLeDeviceCollection.FindConnectionData(socket.macAddress);
				connectionData.Mtu = mtu - MTU_OFFSET;
				connectionData.WaitingForMtuToChange = false;
			}
		}

		/// <summary>
		/// Registered by Connect when it creates a new entry; handles bond completion that happens
		/// after the first descriptor write failed.
		/// </summary>
		private class BondingBroadcastReceiver : BroadcastReceiver
		{

			private ZebraBluetoothLeSocket socket;

			public BondingBroadcastReceiver(ZebraBluetoothLeSocket socket)
			{
				this.socket = socket;
			}


			/// <summary>
			/// When the bond for this socket's address completes and the connection is not yet
			/// paired, it waits one second and writes the indication descriptor again.
			/// </summary>
			public override void OnReceive(Context context, Intent intent)
			{
					BluetoothDevice device = (BluetoothDevice)intent.GetParcelableExtra(BluetoothDevice.ExtraDevice);
					// A missing extra gives -1, which never matches Bonded, so such broadcasts are
					// ignored.
					int bondState = intent.GetIntExtra(BluetoothDevice.ExtraBondState, -1);
					// check to see if connection related to this socket
					if (device != null)
					{
						if (!device.Address.Equals(socket.macAddress))
						{
							return;
						}

						// Device is now bonded after entering passkey on android lock screen
						if (bondState == (int)Bond.Bonded)
						{
							// Delay slightly to allow printer side bonding to complete
							Sleeper.Sleep(1000);

							BluetoothLeDeviceConnectionData connectionData = BluetoothLeDeviceCollection.FindConnectionData(socket.macAddress);
							if (connectionData != null && connectionData.Paired == false)
							{
								if (socket.receiveDataCharacteristic != null)
								{
									BluetoothGattDescriptor descript = socket.receiveDataCharacteristic.GetDescriptor(DATA_NOTIFICATION_UUID);
									if (descript != null)
									{
										descript.SetValue(BluetoothGattDescriptor.EnableIndicationValue.ToArray());
										if (!BluetoothLeDeviceCollection.FindConnectionData(socket.macAddress).Gatt.WriteDescriptor(descript))
										{
											socket.gattSuccess = false;
											socket.Close();
										}
									}
								}
							}
						}
					}
				}
		}
	}
}
