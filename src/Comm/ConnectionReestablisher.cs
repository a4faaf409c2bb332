using Zebra.Sdk.Printer;

namespace Zebra.Sdk.Comm
{
    /// <summary>
    /// Reconnects to a printer after it restarts.
    /// </summary>
    public interface ConnectionReestablisher
    {
        void ReestablishConnection(PrinterReconnectionHandler handler);
    }
}
