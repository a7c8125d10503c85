/*
 * One fleet grid row per instrument: serial number, custom name, user and department IDs, a float
 * firmware version and gastable name, the configuration name and seeker target gas, a calibration
 * due date, and the attached sensor module's serial number and runtime.
 */
namespace BrateNex.ClassLibrary.InstrumentModels.Jalrevo
{
    public class JalrevoFleetGridModel
    {
        public string SerialNo { get; set; }
        public string CustomName { get; set; }
        public string UserID { get; set; }
        public string DepartmentID { get; set; }
        public float FirmwareVersion { get; set; }
        public string GastableName { get; set; }

        // Instrument settings
        public string ConfigurationName { get; set; }
        public string SeekerTargetGas { get; set; }
        public DateTime CalibrationDue { get; set; }

        // Sensor module stuff
        public string SensorModuleSerialNo { get; set; }
        public int SensorModuleRuntime { get; set; }
	}
}
