/*
 * Declares a callback that receives a UsbDevice needing USB access permission.
 */
using Android.Hardware.Usb;


namespace Zebra.Sdk.Comm
{
    public interface UsbPermissionRequestor
    {
        void RequestUsbPermission(UsbDevice usbDevice);
    }        
}
