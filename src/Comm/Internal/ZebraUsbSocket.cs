/*
 * Drives a USB printer through Android's USB host API. Connect finds bulk endpoints on the
 * device's first interface, opens and claims it, and wraps the endpoints in stream adapters. Reads
 * go through UsbInputStream, which buffers bytes from bulk transfers in a queue and hands them out
 * on demand. Writes go through UsbOutputStream, which sends each buffer as one bulk transfer with
 * a single retry of what it did not send. The stream getters return what Connect built, so they
 * return null until it has run.
 */
using Android.Hardware.Usb;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Zebra.Sdk.Comm.Internal
{
    /// <summary>
    /// Creates a concrete instance of ZebraSocket to represent a USB connection.
    /// </summary>
    internal class ZebraUsbSocket : ZebraSocket
    {
        private UsbManager usbManager;
        private UsbDevice device;
        private UsbEndpoint outEndpoint;
        private UsbEndpoint inEndpoint;
        private UsbDeviceConnection connection;
        private UsbInterface usbInterface;

        private BinaryWriter outputStream;
        private BinaryReader inputStream;

        public ZebraUsbSocket(UsbManager manager, UsbDevice device)
        {
            usbManager = manager;
            this.device = device;
        }

        public void Connect()
        {
            // Only interface 0 is used. If several bulk endpoints share a direction the last one
            // listed wins, and a missing direction leaves its endpoint null.
            usbInterface = device.GetInterface(0);
            for (int i = 0; i < usbInterface.EndpointCount; i++)
            {
                var endpoint = usbInterface.GetEndpoint(i);
                if (endpoint.Direction == UsbAddressing.Out && endpoint.Type == UsbAddressing.XferBulk)
                {
                    outEndpoint = endpoint;
                }
                else if (endpoint.Direction == UsbAddressing.In && endpoint.Type == UsbAddressing.XferBulk)
                {
                    inEndpoint = endpoint;
                }
            }

            connection = usbManager.OpenDevice(device);
            // The true argument forces the claim, disconnecting a kernel driver bound to the
            // interface if necessary.
            if (!connection.ClaimInterface(usbInterface, true))
            {
                throw new IOException("Failed to claim USB interface");
            }

            outputStream = new BinaryWriter(new UsbOutputStream(connection, outEndpoint));
            inputStream = new BinaryReader(new UsbInputStream(connection, inEndpoint));
        }

        public void Close()
        {
            connection.ReleaseInterface(usbInterface);
            connection.Close();
        }

        public BinaryWriter GetOutputStream()
        {
            return outputStream;
        }

        public BinaryReader GetInputStream()
        {
            return inputStream;
        }

        internal string GetDeviceIdString()
        {
            var requestType = (UsbAddressing)0xA1; // device-to-host, class request, interface recipient
            var requestCode = 0;
            var value = 0;
            var index = 0;
            byte[] id = new byte[256];

            // Blocks for up to 2000 ms, and the 256-byte buffer caps the reply length.
            int count = connection.ControlTransfer(requestType, requestCode, value, index, id, id.Length, 2000);
            if (count <= 0)
                throw new ConnectionException("Unable to retrieve Device ID");

            // The first two bytes of the reply are skipped, so a 50-byte reply yields a 48-byte
            // string.
            return Encoding.UTF8.GetString(id, 2, count - 2);
        }

        /// <summary>
        /// Affects only later bulk reads. The cast holds because Connect builds the reader over a
        /// UsbInputStream.
        /// </summary>
        public void SetReadTimeout(int timeout)
        {
            ((UsbInputStream)inputStream.BaseStream).ReadTimeout = timeout;
        }
    }

    internal class UsbInputStream : MemoryStream
    {
        private UsbDeviceConnection connection;
        private readonly UsbEndpoint inEndpoint;

        private Queue fifo;
        /// <summary>
        /// Bulk read timeout in milliseconds, changed through the ReadTimeout setter.
        /// </summary>
        private int readTimeout = 500;

        public UsbInputStream(UsbDeviceConnection connection, UsbEndpoint inEndpoint)
        {
            this.connection = connection;
            this.inEndpoint = inEndpoint;
            fifo = new Queue();
        }

        public override int ReadByte()
        {
            int result = -1;

            // Reading Length refills an empty queue with one bulk transfer, so this can wait up to
            // the read timeout. It returns -1 only when nothing arrived.
            if (Length > 0)
            {
                result = ((byte)fifo.Dequeue()) & 0xFF;
            }

            return result;
        }

        /// <summary>
        /// Reports the queued byte count rather than a stream size. When the queue is empty it
        /// pulls up to 4096 bytes from the device into the queue, and reports 0 if the transfer
        /// failed.
        /// </summary>
        public override long Length
        {
            get
            {
                if (fifo.Count > 0)
                {
                    return fifo.Count;
                }
                else
                {
                    byte[] buffer = new byte[4096];
                    int bytesRead = Read(buffer);
                    for (int i = 0; i < bytesRead; i++)
                    {
                        fifo.Enqueue(buffer[i]);
                    }
                    return bytesRead >= 0 ? bytesRead : 0;
                }
            }
        }

        public int Read(byte[] destination)
        {
            return Read(destination, 0, destination.Length);
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // Queued bytes are served first, and a single call never mixes them with fresh device
            // data. For example, with 10 bytes queued and count 4, it returns 4 and leaves 6 in
            // the queue.
            if (fifo.Count > 0)
            {
                int maxCount = fifo.Count < count ? fifo.Count : count;
                for (int i = 0; i < maxCount; i++)
                {
                    buffer[offset + i] = (byte)fifo.Dequeue();
                }
                return maxCount;
            }
            else
            {
                byte[] tmp = new byte[count];
                int response = connection.BulkTransfer(inEndpoint, tmp, count, readTimeout);
                // A failed transfer is passed back as -1, which Length maps to 0.
                if (response == -1)
                {
                    return response;
                }

                for (int i = 0; i < response; i++)
                {
                    buffer[offset + i] = tmp[i];
                }

                return response;
            }
        }

        public override long Seek(long offset, SeekOrigin loc)
        {
            // Instead of moving a position, this reads offset bytes from the device and discards
            // them. It returns how many arrived, or 0 on failure.
            int response = connection.BulkTransfer(this.inEndpoint, new byte[(int)offset], (int)offset, 500);
            return response < 0 ? 0 : response;
        }

        public override int ReadTimeout { set => readTimeout = value; }
    }

    internal class UsbOutputStream : MemoryStream
    {
        private UsbDeviceConnection connection;
        private readonly UsbEndpoint outEndpoint;

        public UsbOutputStream(UsbDeviceConnection connection, UsbEndpoint outEndpoint)
        {
            this.connection = connection;
            this.outEndpoint = outEndpoint;
        }

        public override void WriteByte(byte value)
        {
            byte[] data = { value };
            connection.BulkTransfer(outEndpoint, data, 1, 500);
        }

        public void Write(byte[] buffer)
        {
            int bytesWritten = connection.BulkTransfer(outEndpoint, buffer, buffer.Length, 500);
            // A short or failed transfer resends, once, the bytes that it did not send. A second
            // shortfall throws.
            if (bytesWritten != buffer.Length)
            {
                int alreadyWritten = System.Math.Max(bytesWritten, 0);
                int retryWritten = connection.BulkTransfer(outEndpoint, buffer.Skip(alreadyWritten).ToArray(), buffer.Length - alreadyWritten, 500);
                if (retryWritten != buffer.Length - alreadyWritten)
                {
                    throw new ConnectionException("Error writing to connection: Failed to write all of the data.");
                }
            }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            // Copies the requested slice so the single-argument overload can send it as one
            // transfer.
            Write(buffer.Skip(offset).Take(count).ToArray());
        }
    }
}
