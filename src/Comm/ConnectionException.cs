namespace Zebra.Sdk.Comm
{
    /// <summary>
    /// Thrown when a connection to a printer cannot be opened, written or read.
    /// </summary>
    public class ConnectionException : Exception
    {
        public ConnectionException(string message) : base(message)
        {
        }

        public ConnectionException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
