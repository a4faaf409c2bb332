namespace Zebra.Sdk.Comm
{
    /// <summary>
    /// Thrown when a connection cannot read the connection text it is given.
    /// </summary>
    public class NotMyConnectionDataException : Exception
    {
        public NotMyConnectionDataException(string message) : base(message)
        {
        }
    }
}
