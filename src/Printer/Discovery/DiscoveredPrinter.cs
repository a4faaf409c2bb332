namespace Zebra.Sdk.Printer.Discovery
{
    /// <summary>
    /// A printer found by discovery, known by its address.
    /// </summary>
    public class DiscoveredPrinter
    {
        public DiscoveredPrinter(string address)
        {
            Address = address;
        }

        public string Address { get; }
    }
}
