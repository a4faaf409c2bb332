using System.Text;
using Android.Simulation;
using Zebra.Sdk.Comm;

// Every simulated printer is reachable over every link, so tests run one at a time and each
// switches off the printers it made.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Zebra.Sdk.Tests
{
    public abstract class PrinterTest : IDisposable
    {
        private static int macCount;
        private readonly List<SimulatedPrinter> printers = new();

        protected SimulatedPrinter NewPrinter()
        {
            int n = Interlocked.Increment(ref macCount);
            var printer = new SimulatedPrinter("AC:3F:A4:00:" + (n / 256).ToString("X2") + ":" + (n % 256).ToString("X2"));
            printers.Add(printer);
            return printer;
        }

        protected static string GetVar(Connection connection, string name)
        {
            connection.Write(Encoding.UTF8.GetBytes("! U1 getvar \"" + name + "\"\r\n"));
            return Encoding.UTF8.GetString(connection.Read());
        }

        public void Dispose()
        {
            printers.ForEach(p => p.Remove());
        }
    }
}
