/*
 * Main keeps a one-argument command line, then runs three steps in order. It sets up a simulated
 * printer with a unique id setting, and lets UsbDiscoverer fill a handler's list. It then opens a
 * connection to the first listed device for one getvar exchange. After that connection is closed,
 * it loads the image. It returns 1 on a wrong argument count and 0 when all steps finish; any
 * exception ends it without a code.
 */
using System.Text;
using Android.Hardware.Usb;
using Android.Simulation;
using Zebra.Sdk.Comm;
using Zebra.Sdk.Graphics;
using Zebra.Sdk.Printer.Discovery;

namespace Zebra.Sdk.Example
{
    // Finds a printer on USB, asks it for its unique id, then loads the PNG named on the command line.
    // Runs on the Android stand-in, with a simulated printer in place of a real one.
    public static class Program
    {
        private class UsbHandler : DiscoveryHandler
        {
            public readonly List<DiscoveredPrinterUsb> Printers = new();

            /// <summary>
            /// The cast holds because UsbDiscoverer only reports DiscoveredPrinterUsb objects; a
            /// plain DiscoveredPrinter from another source would throw InvalidCastException.
            /// </summary>
            public void FoundPrinter(DiscoveredPrinter printer) => Printers.Add((DiscoveredPrinterUsb)printer);

            public void DiscoveryFinished() { }

            public void DiscoveryError(string message) => Console.Error.WriteLine("Discovery error: " + message);
        }

        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: dotnet run --project example -- <image.png>");
                return 1;
            }
            var simulated = new SimulatedPrinter("AC:3F:A4:00:00:01");
            simulated.Settings["device.unique_id"] = "XXSIM0000001";

            var manager = new UsbManager();
            var handler = new UsbHandler();
            UsbDiscoverer.FindPrinters(manager, handler);
            Console.WriteLine("Found " + handler.Printers.Count + " USB printer(s)");

            // With no printer found, indexing the empty list throws ArgumentOutOfRangeException.
            Connection connection = new UsbConnection(manager, handler.Printers[0].Device);
            connection.Open();
            // The finally block closes the connection even when the write or read throws.
            try
            {
                connection.Write(Encoding.ASCII.GetBytes("! U1 getvar \"device.unique_id\"\r\n"));
                Console.WriteLine("device.unique_id: " + Encoding.ASCII.GetString(connection.Read()));
            }
            finally
            {
                connection.Close();
            }

            // The image is only loaded after the printer exchange.
            ZebraImageI image = ZebraImageFactory.GetImage(args[0]);
            Console.WriteLine("Image size: " + image.Width + " x " + image.Height);
            return 0;
        }
    }
}
