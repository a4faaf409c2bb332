/*
 * Parses symbolic names and semicolon-separated device ID strings into SERIAL_NUMBER, ADDRESS,
 * MFG, MODEL and CMD entries of an OrderedDictionary. Two checks read MFG and CMD back to classify
 * the printer, and a numeric serial can be rewritten into a formatted one from its bit fields.
 * Keys are case-sensitive, and each writer replaces an existing entry instead of adding a second
 * one.
 */
using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Text;

namespace Zebra.Sdk.Comm.Internal
{
    internal class UsbUtils
    {
        /// <summary>
        /// True only when an MFG entry exists and either it contains "card" in any case or CMD,
        /// trimmed, is "zmotif" in any case. With no MFG entry the result is false even for a
        /// zmotif command; MFG "X Card" with no CMD gives true.
        /// </summary>
        internal static bool IsCardPrinter(Dictionary<string, string> connectionAttributes)
        {
            bool isCard = false;
            string command = "";
            if (connectionAttributes.ContainsKey("CMD"))
            {
                command = connectionAttributes["CMD"];
            }
            if (connectionAttributes.ContainsKey("MFG"))
            {
                if (connectionAttributes["MFG"].ToLower().Contains("card") ||
                        // Network attributes: manufacturer = "", command = "ZML",  product = servername
                        // USB attributes: manufacturer, product, serialNumber, command = ZML
                        command.Trim().Equals("zmotif", StringComparison.OrdinalIgnoreCase))
                {
                    isCard = true;
                }
            }
            return isCard;
        }

        /// <summary>
        /// Stricter than IsCardPrinter: MFG, trimmed, must equal the whole phrase below ignoring
        /// case, unless CMD is "zmotif"; as there, a missing MFG key gives false.
        /// </summary>
        internal static bool IsZMotifPrinter(OrderedDictionary connectionAttributes)
        {
            bool iszMotif = false;
            var command = "";
            if (connectionAttributes.Contains("CMD"))
            {
                command = (string)connectionAttributes["CMD"];
            }
            if (connectionAttributes.Contains("MFG"))
            {
                if (connectionAttributes["MFG"].ToString().Trim().Equals("zebra digital card printer", StringComparison.OrdinalIgnoreCase) ||
                        command.Trim().Equals("zmotif", StringComparison.OrdinalIgnoreCase))
                {
                    iszMotif = true;
                }
            }
            return iszMotif;
        }

        internal static void AddSymbolicNameAttributesToMap(string symbolicName, OrderedDictionary map)
        {
            // An empty string is stored when the name yields no serial, so SERIAL_NUMBER is always
            // present afterwards, together with the full name under ADDRESS.
            string serialNumber = GetSerialNumberFromSymbolicName(symbolicName);

            if (map.Contains("SERIAL_NUMBER"))
            {
                map["SERIAL_NUMBER"] = serialNumber;
            }
            else
            {
                map.Add("SERIAL_NUMBER", serialNumber);
            }

            if (map.Contains("ADDRESS"))
            {
                map["ADDRESS"] = symbolicName;
            }
            else
            {
                map.Add("ADDRESS", symbolicName);
            }
        }

        private static string GetSerialNumberFromSymbolicName(string symbolicName)
        {
            string serialNumber = string.Empty;
            // Searches for '#' from index 8 onward and returns the text up to the next '#', so
            // "abcdefgh#XYZ#rest" gives "XYZ". Names of 8 characters or fewer, or with fewer than
            // two '#' from index 8, give an empty string.
            if (symbolicName != null && symbolicName.Length > 8)
            {
                int startIndex = symbolicName.IndexOf("#", 8);
                int lastIndex = symbolicName.IndexOf("#", startIndex + 1);
                if (startIndex > -1 && lastIndex > 0)
                {
                    serialNumber = symbolicName.Substring(startIndex + 1, lastIndex - (startIndex + 1));
                }
            }
            return serialNumber;
        }

        internal static void AddDeviceIdAttributesToMap(OrderedDictionary map, string deviceId)
        {
            // Only the first two colon-separated tokens of each part are used, so a value
            // containing ':' is cut at that colon. Parts without a colon, such as the empty part
            // after a trailing ';', are skipped; "MFG:X;MDL:Y;" sets MFG to X and MODEL to Y.
            string[] parts = deviceId.Split(';');
            foreach (string part in parts)
            {
                string[] tokens = part.Split(':');
                if (tokens.Length > 1)
                {
                    String attribute = tokens[0];
                    String value = tokens[1].Trim();

                    // Keys are matched exactly and case-sensitively and are not trimmed. Both
                    // spellings of a key go to one entry, a later part overwrites an earlier one,
                    // and unknown keys are ignored.
                    switch (attribute)
                    {
                        case "MFG":
                        case "MANUFACTURER":
                            if (map.Contains("MFG"))
                            {
                                map["MFG"] = value;
                            }
                            else
                            {
                                map.Add("MFG", value);
                            }
                            break;
                        case "MDL":
                        case "MODEL":
                            if (map.Contains("MODEL"))
                            {
                                map["MODEL"] = value;
                            }
                            else
                            {
                                map.Add("MODEL", value);
                            }
                            break;
                        case "CMD":
                        case "COMMAND SET":
                            if (map.Contains("CMD"))
                            {
                                map["CMD"] = value;
                            }
                            else
                            {
                                map.Add("CMD", value);
                            }
                            break;
                        case "SN":
                        case "SERIAL NUMBER":
                            if (map.Contains("SERIAL_NUMBER"))
                            {
                                map["SERIAL_NUMBER"] = value;
                            }
                            else
                            {
                                map.Add("SERIAL_NUMBER", value);
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Splits a decimal serial's 32 bits into fields: bits 31-25 choose a three-character
        /// prefix from the table, and bits 24-19 and 18-13 are written as two digits each. Then
        /// comes a literal 0, then bits 12-0 padded to four digits; 36200490 has fields 1, 5, 3 and
        /// 42 and becomes "06A050300042".
        /// </summary>
        internal static String DecodeZmotifSerialNumber(String serialNumber)
        {
            StringBuilder decodedSN = new StringBuilder();
            int exactSerialNum = 0;
            try
            {
                // Anything that int.Parse rejects, including null, non-numeric text or a value
                // beyond the int range, is returned unchanged.
                exactSerialNum = int.Parse(serialNumber, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception e)
            {
                return serialNumber;
            }

            StringBuilder binarySerialString = new StringBuilder();
            // Reads the bits from most to least significant into a binary string and parses it in
            // base 2, giving 0 to 127; only 1 to 12 are in the table.
            for (int index = 31; index >= 25; index--)
            {
                binarySerialString.Append(Convert.ToString(exactSerialNum >> index & 0x1));
            }
            int whichModel = Convert.ToInt32(binarySerialString.ToString(), 2);
            switch (whichModel)
            {
                case 1:
                    decodedSN.Append("06A");
                    break;
                case 2:
                    decodedSN.Append("06C");
                    break;
                case 3:
                    decodedSN.Append("06J");
                    break;
                case 4:
                    decodedSN.Append("10A");
                    break;
                case 5:
                    decodedSN.Append("10C");
                    break;
                case 6:
                    decodedSN.Append("10J");
                    break;
                case 7:
                    decodedSN.Append("12A");
                    break;
                case 8:
                    decodedSN.Append("12C");
                    break;
                case 9:
                    decodedSN.Append("12J");
                    break;
                case 10:
                    decodedSN.Append("Z9J");
                    break;
                case 11:
                    decodedSN.Append("C1J");
                    break;
                case 12:
                    decodedSN.Append("C3J");
                    break;
                default:
                    return serialNumber; // return original SN if we don't find a match with the model
            }

            // Now do the YY
            binarySerialString = new StringBuilder();
            for (int index = 24; index >= 19; index--)
            {
                binarySerialString.Append(Convert.ToString(exactSerialNum >> index & 0x1));
            }
            int whichYear = Convert.ToInt32(binarySerialString.ToString(), 2);
            // A 6-bit field is at most 63, so one leading 0 always makes two digits.
            if (whichYear < 10)
            {
                decodedSN.Append("0");
            }
            decodedSN = decodedSN.Append(Convert.ToString(whichYear, System.Globalization.CultureInfo.CurrentCulture));

            // Now do the WW
            binarySerialString = new StringBuilder();
            for (int index = 18; index >= 13; index--)
            {
                binarySerialString.Append(Convert.ToString(exactSerialNum >> index & 0x1));
            }
            int whichWW = Convert.ToInt32(binarySerialString.ToString(), 2);
            if (whichWW < 10)
            {
                decodedSN.Append("0");
            }
            decodedSN = decodedSN.Append(Convert.ToString(whichWW, System.Globalization.CultureInfo.CurrentCulture));

            // Now do nnnn

            binarySerialString = new StringBuilder();
            // 13 bits give at most 8191, so padding to four digits never truncates and the number
            // never exceeds four digits.
            for (int index = 12; index >= 0; index--)
            {
                binarySerialString.Append(Convert.ToString(exactSerialNum >> index & 0x1));
            }
            int remainingNumber = Convert.ToInt32(binarySerialString.ToString(), 2);

            // UI NEEDS TO KNOW ITS A LasterCard if its >= zero after the models 
            // Datacards have a 7 digit serial, our printers are only 6 at best
            decodedSN.Append("0");


            var remainingNumberString = Convert.ToString(remainingNumber, System.Globalization.CultureInfo.CurrentCulture);
            var length = remainingNumberString.Length;
            // Adds one 0 for each digit short of four, so "42" becomes "0042".
            for (int i = length; i < 4; i++)
            {
                decodedSN.Append("0");
            }
            decodedSN.Append(remainingNumberString);

            return decodedSN.ToString();
            
        }
    }
}
