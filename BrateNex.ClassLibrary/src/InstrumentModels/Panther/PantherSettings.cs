/*
 * Holds instrument settings as plain values: display brightness, timeout and type, sounder level,
 * sensitivity, units, peak hold, number format, BLE and vibration switches, a configuration name
 * and the gas to detect.
 */
using static BrateNex.ClassLibrary.InstrumentModels.Panther.PantherEnums;
namespace BrateNex.ClassLibrary.InstrumentModels.Panther
{
    public class PantherSettings
    {
        public int DisplayBrightness { get; set; }

        public bool PeakHold { get; set; }

        public int SounderLevel { get; set; }

        public int DisplayTimeout { get; set; }

        public string? Units { get; set; }

        public int Sensitivity { get; set; }

        public bool DoubleFormat { get; set; }

        public PantherGastableEntry? DetectGas { get; set; }

        public string? ConfigName { get; set; }

        public bool BLEActive { get; set; }

        public bool VibrationActive { get; set; }

        public int DisplayType { get; set; }
    }
}
