using Android.Content;
using Android.Hardware.Usb;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using Zebra.Sdk.Comm.Internal;
using Zebra.Sdk.Util.Internal;
using Zebra.Sdk.Printer.Discovery;
using Zebra.Sdk.Printer;
using System.Linq;

namespace Zebra.Sdk.Comm
{
    ///<summary>
    /// This class represents a Universal Serial Bus connection to a printer.
    ///</summary>
    public class UsbConnection : ConnectionA
    {
        /// <summary>
        /// Written to MaxDataToWrite before each Write to a card printer.
        /// </summary>
        private const int MAX_CARD_USB_WRITE_SIZE = 16384;
        /// <value>A UsbManager object for the given connection.</value>
        public UsbManager Manager { get; set; }
        private UsbDevice device;
        public string DeviceName
        {
            get => device.DeviceName;
        }
        public override string SimpleConnectionName
        {
            get => DeviceName;
        }

        /// <summary>
        /// Empty when the attributes were never loaded.
        /// </summary>
        public override string Manufacturer
        {
            get
            {
                var manufacturer = "";
                if (ConnectionAttributes != null && ConnectionAttributes.Count > 0)
                {                 
                    manufacturer = ConnectionAttributes["MFG"];
                }

                return manufacturer;
            }
        }
        internal Dictionary<string, string> ConnectionAttributes { get; private set; }
        /// <summary>
        /// Filled during construction from these sources in order: the device name, the device ID
        /// string, a device.unique_id query, and then the model.
        /// </summary>
        public virtual string SerialNumber { get; set; } = "";

        /// <summary>
        /// Only to be used internally.
        /// </summary>
        public UsbPermissionRequestor PermissionRequestor { get; set; }

        ///<summary>
        /// Returns a {@link UsbConnection} using the given UsbDevice and UsbManager object.
        /// Uses default max timeout for read operations, and default extra time to wait for extra data.
        ///</summary>
        ///<param name="manager">A UsbManager for the given connection</param>
        ///<param name="device">The UsbDevice to connect to</param>
        public UsbConnection(UsbManager manager, UsbDevice device) : this(manager, device, DEFAULT_MAX_TIMEOUT_FOR_READ, DEFAULT_TIME_TO_WAIT_FOR_MORE_DATA)
        {
        }

        ///<summary>
        /// Returns a {@link UsbConnection} using the given UsbDevice and UsbManager object, custom timeout-for-read, and custom delay-for-additional-data.
        ///</summary>
        ///<param name="manager">A UsbManager for the given connection</param>
        ///<param name="device">The UsbDevice to connect to</param>
        ///<param name="maxTimeoutForRead">The number of milliseconds to wait for a response from the printer. When using the {@link #read(byte[] buffer)} method without specifying this value, this is the amount of time spent waiting for the printer before timing out and returning the zero or more bytes that were already received.</param>
        ///<param name="timeToWaitForMoreData">The number of milliseconds to wait for the second packet of data to come.  This happens because of the variance in the time to transmit and receive data.</param>
        ///
        public UsbConnection(UsbManager manager, UsbDevice device, int maxTimeoutForRead, int timeToWaitForMoreData)
        {
            // Manager, device and both timeouts must be set before LoadDeviceMap, because it opens
            // the device and reads from it.
            Manager = manager;
            this.device = device;
            zebraConnector = new UsbZebraConnectorImpl(manager, device);

            this.maxTimeoutForRead = maxTimeoutForRead;
            this.timeToWaitForMoreData = timeToWaitForMoreData;
            // A device that cannot be queried still yields a connection object.
            // ConnectionAttributes then stays null and SerialNumber stays empty.
            try
            {
                LoadDeviceMap();
            }
            catch (ConnectionException e) { }
        }

        public override string ToString()
        {
            return "USB:" + DeviceName;
        }

        /// <summary>
        /// Card printers get no reestablisher, so callers must handle a null return.
        /// </summary>
        public override ConnectionReestablisher GetConnectionReestablisher(long thresholdTime)
        {
            if (UsbUtils.IsCardPrinter(ConnectionAttributes))
            {
                return null;
            }
            else
            {
                return new UsbConnectionReestablisher(this, thresholdTime);
            }
        }

        /// <summary>
        /// A serial already in the attributes wins. Only when it is empty is the printer queried,
        /// with the model as the last resort. The result is written back so the attributes and the
        /// property agree.
        /// </summary>
        private void LoadSerialNumber()
        {
            if (ConnectionAttributes.ContainsKey("SERIAL_NUMBER")) {
               SerialNumber = ConnectionAttributes["SERIAL_NUMBER"];
            }

            if (string.IsNullOrEmpty(SerialNumber))
            {
                SerialNumber = GetSerialNumberFromDevice();

                if (SerialNumber == "" && ConnectionAttributes.ContainsKey("MODEL"))
                {
                    SerialNumber = ConnectionAttributes["MODEL"];
                }
                ConnectionAttributes["SERIAL_NUMBER"] = SerialNumber;
            }
        }

        private void LoadDeviceMap()
        {
            // The attributes must be assigned before LoadSerialNumber, which reads them to tell
            // card printers apart.
            ConnectionAttributes = LoadDeviceIdMap(DeviceName);
            LoadSerialNumber();
        }

        /// <summary>
        /// Builds attributes from the device name, the product and vendor IDs, and the device ID
        /// string. The device is opened only for this read and is closed again even on failure.
        /// Later sources overwrite earlier SERIAL_NUMBER values.
        /// </summary>
        private Dictionary<string, string> LoadDeviceIdMap(string symbolicName)
        {
            var map = new OrderedDictionary();

            UsbUtils.AddSymbolicNameAttributesToMap(symbolicName, map);

            map.Add("pid", Convert.ToString(device.ProductId));
            map.Add("vid", Convert.ToString(device.VendorId));

            try
            {
                // Great.  We got a dumb unmanaged USB device.  Now let's figure out what type of printer it is.
                Open();

                // The link opened above must be a ZebraUsbSocket.
                String deviceId = ((ZebraUsbSocket) commLink).GetDeviceIdString();
                UsbUtils.AddDeviceIdAttributesToMap(map, deviceId);

                // ZMotif printers report a numeric serial, which is replaced by its decoded form.
                if (UsbUtils.IsZMotifPrinter(map))
                {
                    String decodedSerialNumber = UsbUtils.DecodeZmotifSerialNumber((string) map["SERIAL_NUMBER"]);
                    if (map.Contains("SERIAL_NUMBER"))
                    {
                        map["SERIAL_NUMBER"] = decodedSerialNumber;
                    }
                    else
                    {
                        map.Add("SERIAL_NUMBER", decodedSerialNumber);
                    }
                }
            }
            finally
            {
                Close();
            }

            // The keys are already unique, so ToDictionary cannot meet a duplicate. Insertion
            // order is not kept.
            return map.Cast<DictionaryEntry>().ToDictionary(k => (string)k.Key, v => (string)v.Value);
        }

        /// <summary>
        /// Sends a getvar for device.unique_id and returns the reply with its quotes stripped.
        /// Returns empty for card printers, for an empty reply, or after a ConnectionException.
        /// </summary>
        private String GetSerialNumberFromDevice()
        {
            var sn = "";
            if (!UsbUtils.IsCardPrinter(ConnectionAttributes))
            {
                try
                {
                    Open();
                    Write(Encoding.UTF8.GetBytes("! U1 getvar \"device.unique_id\"\r\n"));
                    var unique_id = Encoding.UTF8.GetString(Read());
                    if (!string.IsNullOrEmpty(unique_id))
                    {
                        sn = StringUtilities.StripQuotes(unique_id);
                    }
                }
                catch (ConnectionException e)
                {
                    //Earlier versions of android return UTF-8 or Unsupported Encoding when unsupported chars are sent
                }
                finally
                {
                    // A failing Close is ignored so that it cannot replace the result.
                    try
                    {
                        Close();
                    }
                    catch (ConnectionException e) { }
                }
            }
            return sn;
        }

        /// <summary>
        /// <para>
        /// Implements the abstract method as required by the super class.  Performs a read operation directly against the
        /// Communications Link using the provided constructor arguments for maximum time to receive data, and delay for additional data.
        /// </para>
        /// <para>
        /// This method requires a <paramref name="maxBytesToRead"/> as a basic sanity check against the number of bytes you are expecting to
        /// read back from the printer.  It is very important that this value is accurate and based on documented numbers from the
        /// printer documentation.  The value itself is the maximum number of bytes that will be read before returning from the
        /// method.  If the value provided is zero, or if fewer bytes are sent from the printer, the method will return when its 
        /// timeout criteria are met.
        /// </para>
        /// </summary>
        /// <param name="maxBytesToRead">The maximum number of bytes to read back before returning.</param>
        /// <returns>byte[] containing the bytes that are returned before timeout or <paramref name="maxBytesToRead"/> is met.</returns>
        public override byte[] Read(int maxBytesToRead)
        {
            byte[] readbuffer = null;

            // Values of 0 or 1 go to the base timeout-driven read. Larger values do a single
            // stream read, and give back only the bytes that it read.
            if (maxBytesToRead > 1)
            {
                readbuffer = new byte[maxBytesToRead];
                try
                {
                    int count = commLink.GetInputStream().BaseStream.Read(readbuffer, 0, readbuffer.Length);
                    Array.Resize(ref readbuffer, System.Math.Max(count, 0));
                }
                catch (IOException e)
                {
                    throw new ConnectionException(e.Message, e);
                }
            }
            else
            {
                readbuffer = base.Read(maxBytesToRead);
            }
            return readbuffer;
        }

        public override void Write(byte[] data, int offset, int length)
        {
            // Card printers get MaxDataToWrite set to 16384 on every write. Other printers keep
            // its current value.
            if(UsbUtils.IsCardPrinter(ConnectionAttributes))
            {
                MaxDataToWrite = MAX_CARD_USB_WRITE_SIZE;
            }
            base.Write(data, offset, length);
        }
    }
}
