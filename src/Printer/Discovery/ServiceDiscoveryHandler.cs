/*
 * Receives discovered connection channels, then a notice when discovery finishes.
 */
using Zebra.Sdk.Comm;

namespace Zebra.Sdk.Printer.Discovery
{
    public interface ServiceDiscoveryHandler
    {
        void FoundService(ConnectionChannel channel);

        void DiscoveryFinished();
    }
}
