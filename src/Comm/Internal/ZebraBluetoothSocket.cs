/*
 * Wraps an Android Bluetooth socket as a ZebraSocket and hands out binary reader and writer views
 * over its streams. Connect arms a 35-second watchdog. If the blocking connect has not returned by
 * then, a background thread closes the socket and removes the device's pairing bond. Connect
 * returning or throwing first cancels the watchdog.
 */
using Android.Bluetooth;
using Android.Util;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Zebra.Sdk.Comm.Internal
{
    /// <summary>
    /// Creates a concrete instance of ZebraSocket to represent Bluetooth connections.
    /// </summary>
    internal class ZebraBluetoothSocket : ZebraSocket
    {
        private BluetoothSocket bSocket;
        /// <summary>
        /// Delay in milliseconds before Connect gives up on the device and unpairs it.
        /// </summary>
        private const int MAX_TIMEOUT = 35000;

        public ZebraBluetoothSocket(BluetoothSocket bSocket)
        {
            this.bSocket = bSocket;
        }

        public void Close()
        {
            bSocket.Close();
        }

        public BinaryReader GetInputStream()
        {
            return new BinaryReader(bSocket.InputStream);
        }

        public BinaryWriter GetOutputStream()
        {
            return new BinaryWriter(bSocket.OutputStream);
        }

        public void Connect()
        {
            var unpairThread = new Thread(() =>
            {
                try
                {
                    var device = bSocket.RemoteDevice;
                    Close();
                    UnpairDevice(device);
                }
                catch (IOException ioe)
                {
                    Log.Error("", "Exception Thrown during Thread: " + ioe.StackTrace);
                }
            });

            var cts = new CancellationTokenSource();

            // The continuation is tied to the token, so cancelling before the delay ends means the
            // unpair thread is never started.
            _ = Task.Delay(MAX_TIMEOUT)
                .ContinueWith(t => unpairThread.Start(), cts.Token);

            try
            {
                bSocket.Connect();
            }
            finally
            {
                cts.Cancel(); // Clean up in case the socket connected before the timeout.
            }
        }

        private void UnpairDevice(BluetoothDevice device)
        {
            try
            {
                // removeBond is reached through Java reflection, so failures surface as Java
                // exceptions and are only logged.
                device.Class.GetMethod("removeBond", null).Invoke(device, null);
            }
            catch (Java.Lang.Exception e)
            {
                Log.Error("", "Exception Thrown during Thread: " + e.StackTrace);
            }
        }
    }
}
