namespace Zebra.Sdk.Printer.Discovery
{
    /// <summary>
    /// Receives each printer found, and a call when discovery ends or fails.
    /// </summary>
    public interface DiscoveryHandler
    {
        void FoundPrinter(DiscoveredPrinter printer);

        void DiscoveryFinished();

        void DiscoveryError(string message);
    }
}
