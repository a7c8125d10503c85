/*
 * Holds a sensor module's serial number and its firmware version as a double.
 */
namespace BrateNex.ClassLibrary.InstrumentModels.Jalrevo
{
    public class SensorModuleInfo
    {
        public string SerialNo { get; set; }
        public double FirmwareVersion { get; set; }
	}
}
