using Zebra.Sdk.Comm;

namespace Zebra.Sdk.Printer
{
    /// <summary>
    /// A printer that reports a Link-OS version.
    /// </summary>
    public class ZebraPrinterLinkOs : ZebraPrinter
    {
        internal ZebraPrinterLinkOs(Connection connection) : base(connection)
        {
        }
    }
}
