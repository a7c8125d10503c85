/*
 * One USB instrument entry: serial number, custom name, COM port name and connection status.
 */
namespace BrateNex.ClassLibrary.InstrumentModels.Jalrevo.UI
{
    public class InstrumentUSBSelectItem
    {
        public string SerialNo { get; set; }
        public string CustomName { get; set; }  
        public string COMPort { get; set; }
        public USBConnectionStatus Status { get; set; }
	}
}
