namespace Zebra.Sdk.Comm
{
    /// <summary>
    /// A connection to a printer.
    /// </summary>
    public interface Connection
    {
        void Open();

        void Close();

        bool Connected { get; }

        void Write(byte[] data);

        /// <summary>
        /// Reads what the printer sends within the connection's timeouts.
        /// </summary>
        byte[] Read();

        int MaxTimeoutForRead { get; }

        int TimeToWaitForMoreData { get; }

        string SimpleConnectionName { get; }

        string Manufacturer { get; }

        /// <summary>
        /// Gives what reconnects to the printer after it restarts, waiting up to thresholdTime ms.
        /// </summary>
        ConnectionReestablisher GetConnectionReestablisher(long thresholdTime);
    }
}
