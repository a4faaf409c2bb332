/*
 * Holds the mutable state of one Bluetooth LE connection: the GATT handle, whether the device was
 * paired, the MTU value, and maps keyed by characteristic UUID of write-finished flags and read
 * output writers. The two status flags are guarded by one static lock, so all instances share it,
 * while the maps and other properties have no locking.
 */
using System.Collections.Generic;
using Android.Bluetooth;

namespace Zebra.Sdk.Comm.Internal.Btle
{
	class BluetoothLeDeviceConnectionData
	{
		private static object syncLock = new object();

		public BluetoothLeDeviceConnectionData() : this(null, false)
		{
		}

		public BluetoothLeDeviceConnectionData(BluetoothGatt gatt, bool paired)
		{
			Gatt = gatt;
			Paired = paired;
			// Both flags start true, so a new connection begins waiting for an MTU change and
			// treats its next write as the first; Mtu starts at 20 until changed.
			WaitingForMtuToChange = true;
			FirstWriteForThisChannel = true;
			Mtu = 20;
			ChannelWriteFinishedMap = new Dictionary<Java.Util.UUID, bool>();
			ChannelReadOutputStreamMap = new Dictionary<Java.Util.UUID, System.IO.BinaryWriter>();
		}

		public BluetoothGatt Gatt { get; set; }

		public Dictionary<Java.Util.UUID, bool> ChannelWriteFinishedMap { get; set; }

		public Dictionary<Java.Util.UUID, System.IO.BinaryWriter> ChannelReadOutputStreamMap { get; set; }

		public bool Paired { get; set; }

		public int Mtu { get; set; }

		private bool waitingForMtuChanged;

		public bool WaitingForMtuToChange
		{
			get
			{
				lock (syncLock)
				{
					return waitingForMtuChanged;
				}
			}
			set
			{
				lock (syncLock)
				{
					waitingForMtuChanged = value;
				}
			}
		}

		private bool firstWriteForThisChannel;

		public bool FirstWriteForThisChannel
		{
			get
			{
				lock (syncLock)
				{
					return firstWriteForThisChannel;
				}
			}
			set
			{
				lock (syncLock)
				{
					firstWriteForThisChannel = value;
				}
			}
		}
	}

}
