/*
 * One BLE discovery entry: serial number, custom name, RSSI value and connection status.
 */
namespace BrateNex.ClassLibrary.InstrumentModels.Jalrevo.UI
{
    public class BLESelectItem
    {
        public string SerialNo { get; set; }
        public string CustomName { get; set; }
        public int RSSI { get; set; }
        public BTConnectionStatus Status { get; set; }
	}
}
