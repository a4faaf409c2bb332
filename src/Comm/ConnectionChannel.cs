namespace Zebra.Sdk.Comm
{
    /// <summary>
    /// The printer channel that a Bluetooth connection opens.
    /// </summary>
    public enum ConnectionChannel
    {
        PRINTING,
        STATUS
    }
}
