/*
 * Waits for a USB printer to reappear and reconnects to it. Each round runs a fresh USB discovery
 * and spins until that discovery reports completion. When a USB printer was found, permission is
 * requested if missing, and a new UsbConnection is waited on through the base class helper; the
 * Link-OS printer and firmware string then go to the handler. Rounds with no device sleep ten
 * seconds and call the inherited TimeoutCheck.
 */
using System;
using Zebra.Sdk.Comm;
using Zebra.Sdk.Printer.Discovery;
using Zebra.Sdk.Printer;
using Zebra.Sdk.Comm.Internal;
using Android.Hardware.Usb;
using Zebra.Sdk.Util.Internal;

namespace Zebra.Sdk.Comm.Internal
{
    internal class UsbConnectionReestablisher : ConnectionReestablisherBase, ConnectionReestablisher
    {
        
        public UsbConnectionReestablisher(Connection c, long thresholdTime) : base(c, thresholdTime)
        {
        }

        public override void ReestablishConnection(PrinterReconnectionHandler handler)
        {
            // The inherited startTime is restarted at the beginning of each reestablish attempt.
            startTime = Math.Abs(Environment.TickCount); //use abs to avoid
                                                            // time-out
                                                            // nuisances around
                                                            // millennium-zero
                                                            // for change of sign

            UsbConnection conn = (UsbConnection)zebraPrinterConnection;
            // May be null, in which case no permission request is made even when the manager lacks
            // permission.
            UsbPermissionRequestor requestor = conn.PermissionRequestor;

            while (true == true)
            {
                // A new handler each round, so DiscoveryComplete starts false and Device starts
                // null.
                UsbDiscoveyHandler usbDisc = new UsbDiscoveyHandler();
                UsbDiscoverer.FindPrinters(conn.Manager, usbDisc);
                // Polls every 10 ms with no limit of its own; only DiscoveryFinished or
                // DiscoveryError ends it.
                while (!usbDisc.DiscoveryComplete)
                {
                    Sleeper.Sleep(10);
                }
                // If several USB printers are reported in one round, the last one reported is
                // used.
                UsbDevice device = usbDisc.Device;
                if (device != null)
                {
                    if (!conn.Manager.HasPermission(device) && requestor != null)
                    {
                        requestor.RequestUsbPermission(device);
                    }
                    UsbConnection usbConn = new UsbConnection(conn.Manager, device);
                    String fwVersion = WaitForPrinterToComeOnlineViaSgdAndGetFwVer(usbConn);
                    ZebraPrinterLinkOs link = ZebraPrinterFactory.GetLinkOsPrinter(usbConn);
                    handler.PrinterOnline(link, fwVersion);
                    // Finding a device is the only way this loop ends normally.
                    break; // (let the C style programmer in me out) :-)
                }
                else
                {
                    Sleeper.Sleep(10000);
                    TimeoutCheck();
                }
            }
        }

        private class UsbDiscoveyHandler : DiscoveryHandler
        {

            public bool DiscoveryComplete { get; private set; }
            public UsbDevice Device { get; private set; }

            /// <summary>
            /// An error counts as completion, so the round ends with whatever Device was set before
            /// it.
            /// </summary>
            public void DiscoveryError(string message)
            {
                DiscoveryComplete = true;
            }

            public void DiscoveryFinished()
            {
                DiscoveryComplete = true;
            }

            public void FoundPrinter(DiscoveredPrinter printer)
            {
                if (printer is DiscoveredPrinterUsb)
                {
                    Device = ((DiscoveredPrinterUsb)printer).Device;
                }
            }
        }
    }
}
