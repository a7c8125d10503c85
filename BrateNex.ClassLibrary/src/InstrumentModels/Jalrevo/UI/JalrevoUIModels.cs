/*
 * Connection states for USB and Bluetooth links; both enums share values 0 to 2 but differ from 3
 * on.
 */
namespace BrateNex.ClassLibrary.InstrumentModels.Jalrevo.UI
{
	public enum USBConnectionStatus
	{
		Available 	= 0,
		Connected 	= 1,
		Connecting 	= 2,
		Idle		= 3,
		Disconnected = 4
	}
	public enum BTConnectionStatus
	{
		Available 	= 0,
		Connected 	= 1,
		Connecting 	= 2,
		Disconnect	= 3
	}
}
