/*
 * Declares a predicate that decides whether a discovered BluetoothDevice is added as a printer.
 */
using Android.Bluetooth;

namespace Zebra.Sdk.Printer.Discovery
{
	public interface DeviceFilter
	{
		bool ShouldAddPrinter(BluetoothDevice device);
	}
}
