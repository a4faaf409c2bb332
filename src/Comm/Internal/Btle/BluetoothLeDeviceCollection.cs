/*
 * Keeps process-wide records of Bluetooth LE connections keyed by MAC address. One map holds each
 * device's connection data, and another counts how many users share it. All state is static, so
 * every instance and caller sees the same tables. The two maps are updated independently except in
 * RemoveConnectionData, which drops both entries.
 */
using Android.Bluetooth;

using System;
using System.Collections.Generic;

namespace Zebra.Sdk.Comm.Internal.Btle
{
    /// <summary>
    /// This is used to track the active gatt connections across all instances of BluetoothLeConnection
    /// </summary>
    internal class BluetoothLeDeviceCollection
    {
        private static Dictionary<String, BluetoothLeDeviceConnectionData> gattMap = new Dictionary<String, BluetoothLeDeviceConnectionData>();

        private static Dictionary<String, int> referenceCounts = new Dictionary<String, int>();

        public BluetoothLeDeviceCollection()
        {

        }

        public static BluetoothLeDeviceConnectionData FindConnectionData(System.String macAddress)
        {
            if (gattMap.ContainsKey(macAddress))
            {
                return gattMap[macAddress];
            }

            return null;
        }


        public static void RecordConnectionData(System.String macAddress, BluetoothGatt gatt, System.Boolean paired)
        {
            // Dictionary.Add throws if the address is already recorded, so an old entry must be
            // removed before the address is recorded again.
            gattMap.Add(macAddress, new BluetoothLeDeviceConnectionData(gatt, paired));
        }


        public static void RecordConnectionData(System.String macAddress)
        {
            gattMap.Add(macAddress, new BluetoothLeDeviceConnectionData());
        }

        public static void IncrementReferenceCount(System.String macAddress)
        {
            var count = GetReferenceCount(macAddress);
            referenceCounts[macAddress] = count + 1;
        }

        public static void DecrementReferenceCount(System.String macAddress)
        {
            // The count never goes below zero, and an unknown address ends up stored with a count
            // of 0.
            var count = GetReferenceCount(macAddress);
            int newCount = 0;
            if (count > 0)
            {
                newCount = count - 1;
            }

            referenceCounts[macAddress] = newCount;
        }

        public static int GetReferenceCount(System.String macAddress)
        {
            if (referenceCounts.ContainsKey(macAddress))
            {
                return referenceCounts[macAddress];
            }

            return 0;
        }

        public static void RemoveConnectionData(System.String macAddress)
        {
            // Removing an address that is absent from either map does nothing.
            gattMap.Remove(macAddress);
            referenceCounts.Remove(macAddress);
        }
    }
}
