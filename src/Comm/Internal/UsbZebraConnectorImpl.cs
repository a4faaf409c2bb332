/*
 * Opens a USB socket to a device through the Android USB manager and returns it connected, or
 * turns an IOException raised during connect into a ConnectionException.
 */
using System.IO;
using Android.Hardware.Usb;
using Zebra.Sdk.Comm;

namespace Zebra.Sdk.Comm.Internal;

/// <summary>
/// Internal implementation of ZebraConnector for USB connections.
/// </summary>
internal class UsbZebraConnectorImpl : ZebraConnector
{
    private readonly UsbDevice device;
    private readonly UsbManager manager;

    public UsbZebraConnectorImpl(UsbManager manager, UsbDevice device)
    {
        this.manager = manager;
        this.device = device;
    }

    public ZebraSocket Open()
    {
        var socket = new ZebraUsbSocket(manager, device);
        try
        {
            // If Connect throws, this socket is never handed back to the caller.
            socket.Connect();
            return socket;
        }
        catch (System.IO.IOException)
        {
            // The caught IOException is not attached, so its details are lost.
            throw new ConnectionException("Cannot open USB Connection");
        }
    }
}
