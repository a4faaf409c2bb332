namespace Zebra.Sdk.Comm
{
    /// <summary>
    /// Connection text, such as "BTLE:AA:BB:CC:DD:EE:FF", that a connection is built from.
    /// </summary>
    public class ConnectionInfo
    {
        private readonly string myData;

        public ConnectionInfo(string connectionText)
        {
            myData = connectionText;
        }

        public string GetMyData()
        {
            return myData;
        }
    }
}
