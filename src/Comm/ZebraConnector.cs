namespace Zebra.Sdk.Comm
{
    /// <summary>
    /// Opens the socket that a connection talks through.
    /// </summary>
    internal interface ZebraConnector
    {
        ZebraSocket Open();
    }
}
