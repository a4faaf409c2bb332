namespace Zebra.Sdk.Printer
{
    /// <summary>
    /// Told when a restarted printer is back, with its firmware version.
    /// </summary>
    public interface PrinterReconnectionHandler
    {
        void PrinterOnline(ZebraPrinterLinkOs printer, string fwVersion);
    }
}
