using Zebra.Sdk.Printer;
using Zebra.Sdk.Util.Internal;

namespace Zebra.Sdk.Comm.Internal
{
    /// <summary>
    /// What the reestablishers share: the old connection, and a wait for the printer to answer on
    /// a new one that gives up once thresholdTime ms have passed since startTime.
    /// </summary>
    internal abstract class ConnectionReestablisherBase
    {
        protected Connection zebraPrinterConnection;
        protected long startTime;
        private readonly long thresholdTime;

        protected ConnectionReestablisherBase(Connection zebraPrinterConnection, long thresholdTime)
        {
            this.zebraPrinterConnection = zebraPrinterConnection;
            this.thresholdTime = thresholdTime;
            startTime = Math.Abs(Environment.TickCount);
        }

        public abstract void ReestablishConnection(PrinterReconnectionHandler handler);

        /// <summary>
        /// Opens the connection and asks for appl.name until the printer answers; the connection
        /// is left open and the firmware version returned.
        /// </summary>
        protected string WaitForPrinterToComeOnlineViaSgdAndGetFwVer(Connection connection)
        {
            while (true)
            {
                try
                {
                    connection.Open();
                    string fwVersion = ZebraPrinterFactory.GetSgdValue(connection, "appl.name");
                    if (!string.IsNullOrEmpty(fwVersion))
                    {
                        return fwVersion;
                    }
                }
                catch (ConnectionException)
                {
                    // The printer is not back yet.
                }
                try
                {
                    connection.Close();
                }
                catch (ConnectionException)
                {
                }
                TimeoutCheck();
                Sleeper.Sleep(500);
            }
        }

        protected void TimeoutCheck()
        {
            if (Math.Abs(Environment.TickCount) - startTime > thresholdTime)
            {
                throw new ConnectionException("The printer did not come back online within " + thresholdTime + " ms");
            }
        }
    }
}
