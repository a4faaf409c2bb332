/*
 * Holds the shared state of every connection: the connector that subclasses set, and the socket
 * and its two streams. Open fills the socket and streams, and Close empties them. Connected is
 * simply whether the socket field is set, so Write and Read throw ConnectionException unless Open
 * has run and Close has not. Write and Read wrap the cached streams and turn IOException into
 * ConnectionException.
 */
using System.IO;
using Zebra.Sdk.Util.Internal;

namespace Zebra.Sdk.Comm
{
    /// <summary>
    /// Base of the connections: opens a ZebraSocket through a ZebraConnector, writes in pieces of
    /// MaxDataToWrite bytes and reads until the printer stops sending.
    /// </summary>
    public abstract class ConnectionA : Connection
    {
        /// <summary>
        /// Milliseconds, passed in by subclass constructors when no timeouts are given.
        /// </summary>
        protected const int DEFAULT_MAX_TIMEOUT_FOR_READ = 5000;
        protected const int DEFAULT_TIME_TO_WAIT_FOR_MORE_DATA = 500;

        /// <summary>
        /// Must be set by the subclass constructor before Open, which calls it without a check.
        /// </summary>
        private protected ZebraConnector zebraConnector;
        private protected ZebraSocket commLink;
        protected int maxTimeoutForRead;
        protected int timeToWaitForMoreData;

        private BinaryReader inputStream;
        private BinaryWriter outputStream;

        /// <summary>
        /// The largest piece handed to the socket in one write.
        /// </summary>
        public int MaxDataToWrite { get; set; } = int.MaxValue;

        public int MaxTimeoutForRead => maxTimeoutForRead;

        public int TimeToWaitForMoreData => timeToWaitForMoreData;

        public virtual bool Connected => commLink != null;

        public virtual string Manufacturer => "";

        public virtual string SimpleConnectionName => ToString();

        public virtual void Open()
        {
            // A second Open on a live connection keeps the existing socket.
            if (Connected)
            {
                return;
            }
            commLink = zebraConnector.Open();
            inputStream = commLink.GetInputStream();
            outputStream = commLink.GetOutputStream();
        }

        public virtual void Close()
        {
            // The fields are emptied before the socket is closed, so the object counts as closed
            // even when link.Close throws.
            ZebraSocket link = commLink;
            commLink = null;
            inputStream = null;
            outputStream = null;
            if (link != null)
            {
                try
                {
                    link.Close();
                }
                catch (IOException e)
                {
                    throw new ConnectionException(e.Message, e);
                }
            }
        }

        public void Write(byte[] data)
        {
            Write(data, 0, data.Length);
        }

        public virtual void Write(byte[] data, int offset, int length)
        {
            if (!Connected)
            {
                throw new ConnectionException("The connection is not open");
            }
            try
            {
                // Pieces go out in order; for example, length 10 with MaxDataToWrite 4 writes 4, 4
                // and 2 bytes from offsets 0, 4 and 8.
                for (int written = 0; written < length; written += MaxDataToWrite)
                {
                    outputStream.Write(data, offset + written, System.Math.Min(MaxDataToWrite, length - written));
                    // Each piece is flushed before the next is written.
                    outputStream.Flush();
                }
            }
            catch (IOException e)
            {
                throw new ConnectionException("Error writing to connection: " + e.Message, e);
            }
        }

        public byte[] Read()
        {
            return Read(0);
        }

        /// <summary>
        /// Waits up to maxTimeoutForRead for the first bytes, then goes on while more arrive within
        /// timeToWaitForMoreData. A maxBytesToRead of 0 sets no limit.
        /// </summary>
        public virtual byte[] Read(int maxBytesToRead)
        {
            if (!Connected)
            {
                throw new ConnectionException("The connection is not open");
            }
            MemoryStream received = new MemoryStream();
            try
            {
                // The underlying stream's Length is taken as the number of bytes ready now, so
                // reading only starts when data is already waiting.
                Stream input = inputStream.BaseStream;
                long deadline = Environment.TickCount64 + maxTimeoutForRead;
                while (Environment.TickCount64 < deadline && (maxBytesToRead <= 0 || received.Length < maxBytesToRead))
                {
                    int available = (int)input.Length;
                    if (available > 0)
                    {
                        if (maxBytesToRead > 0)
                        {
                            // For example, with a limit of 100, 90 received and 30 waiting, only
                            // 10 are read, so the result never exceeds the limit.
                            available = System.Math.Min(available, maxBytesToRead - (int)received.Length);
                        }
                        byte[] buffer = new byte[available];
                        int count = input.Read(buffer, 0, available);
                        if (count > 0)
                        {
                            received.Write(buffer, 0, count);
                            // Each arrival resets the deadline. With the defaults, the loop waits
                            // up to 5000 ms for the first byte, then stops 500 ms after the last
                            // one.
                            deadline = Environment.TickCount64 + timeToWaitForMoreData;
                        }
                    }
                    else
                    {
                        // Polls every 10 ms while nothing is waiting.
                        Sleeper.Sleep(10);
                    }
                }
            }
            catch (IOException e)
            {
                throw new ConnectionException("Error reading from connection: " + e.Message, e);
            }
            // When nothing arrives before the deadline, the result is an empty array rather than
            // an exception.
            return received.ToArray();
        }

        public abstract ConnectionReestablisher GetConnectionReestablisher(long thresholdTime);
    }
}
