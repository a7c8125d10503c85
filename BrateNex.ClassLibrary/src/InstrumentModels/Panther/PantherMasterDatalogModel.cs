/*
 * Summarises one datalog session: start and end as text, reading count, high and low alarm
 * settings, gas, calibration file, zone, assignee, average and peak reading, and units.
 */
namespace BrateNex.ClassLibrary.InstrumentModels.Panther
{
    public class PantherMasterDatalogModel
    {
        public string? StartTime { get; set; }
        public string? EndTime { get; set; }
        public int TotalReadings { get; set; }
        public double HighAlarmSetting { get; set; }
        public double LowAlarmSetting { get; set; }
        public string? DetectionGas { get; set; }
        public string? CalibrationFile { get; set; }
        public string? Zone { get; set; }
        public string? Assignee { get; set; }
        public double Average { get; set; }
        public double PeakReading { get; set; }
        public string? Units { get; set; }
    }
}
