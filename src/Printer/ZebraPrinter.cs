using Zebra.Sdk.Comm;

namespace Zebra.Sdk.Printer
{
    /// <summary>
    /// A printer reached through a connection.
    /// </summary>
    public class ZebraPrinter
    {
        internal ZebraPrinter(Connection connection)
        {
            Connection = connection;
        }

        public Connection Connection { get; }
    }
}
