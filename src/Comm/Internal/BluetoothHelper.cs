/*
 * Normalizes MAC address strings for the Bluetooth classes and converts them to numbers.
 */
using System;
using System.Text;

namespace Zebra.Sdk.Comm.Internal
{
    internal static class BluetoothHelper
    {
        /// <summary>
        /// Trims the input, inserts colons into a bare 12-character address and uppercases the
        /// result, so " a1b2c3d4e5f6 " becomes "A1:B2:C3:D4:E5:F6". Any other length, including an
        /// already colon-separated address, is only trimmed and uppercased, with no check that it
        /// is hex.
        /// </summary>
        internal static string FormatMacAddress(string initialMacAddress)
        {
            // It is possible for the MAC address to be passed in with additional padding.
            // Handle this by first stripping the string of leading and trailing whitespace characters.
            if (initialMacAddress == null)
            {
                return null;
            }

            initialMacAddress = initialMacAddress.Trim();

            StringBuilder macAddressBuilder = new StringBuilder();
            if (initialMacAddress.Length == 12)
            {
                macAddressBuilder.Append(initialMacAddress.Substring(0, 2));
                macAddressBuilder.Append(":");
                macAddressBuilder.Append(initialMacAddress.Substring(2, 2));
                macAddressBuilder.Append(":");
                macAddressBuilder.Append(initialMacAddress.Substring(4, 2));
                macAddressBuilder.Append(":");
                macAddressBuilder.Append(initialMacAddress.Substring(6, 2));
                macAddressBuilder.Append(":");
                macAddressBuilder.Append(initialMacAddress.Substring(8, 2));
                macAddressBuilder.Append(":");
                macAddressBuilder.Append(initialMacAddress.Substring(10, 2));
            }
            else
            {
                macAddressBuilder.Append(initialMacAddress);
            }
            return macAddressBuilder.ToString().ToUpper();
        }

        /// <summary>
        /// Drops the colons and parses the rest as hexadecimal, so "00:00:00:00:01:0A" gives 266; a
        /// null input, non-hex characters or more than 16 hex digits make the call throw.
        /// </summary>
        internal static ulong ConvertMacAddressToUlong(string macAddress)
        {
            var macAddressBuilder = macAddress.Replace(":", "");
            return Convert.ToUInt64(macAddressBuilder, 16);
        }
    }
}
