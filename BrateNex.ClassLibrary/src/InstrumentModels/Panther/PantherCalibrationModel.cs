/*
 * Holds a calibration with its gas entry, span point, value and response, leak rate, operator and
 * pending flag, plus the temperature, pressure and reading taken at span and at zero. Dates and
 * calibration type are strings, so any text is accepted.
 */
namespace BrateNex.ClassLibrary.InstrumentModels.Panther
{
    public class PantherCalibrationModel
    {
        public string? CalibrationName { get; set; }
        public string? CalibrationDate { get; set; }
        public string? CalibrationRemindDate { get; set; }
        public PantherGastableEntry? CalGas { get; set; }
        public string? CalType { get; set; }
        public double Span1 { get; set; }
        public double Span1Val { get; set; }
        public double Span1_Resp { get; set; }
        public double LeakRate { get; set; }
        public string? Operator { get; set; }
        public bool PendingCal { get; set; }
        public double Temperature { get; set; }
        public double Pressure { get; set; }
        public double ZeroPressure { get; set; }
        public double ZeroTemperature { get; set; }
        public double ZeroReading { get; set; }
        public string? Units { get; set; }
    }
}
