/*
 * Stores the factory calibration as two parallel groups, span and leak. Each group has its own
 * value, response, zero, temperature, pressure, pump offset and units, alongside the gas entry,
 * operator and dates as text. Span1 and LeakRate sit apart from Span1Val and LeakVal, and nothing
 * here links them.
 */
namespace BrateNex.ClassLibrary.InstrumentModels.Panther
{
    public class PantherFactoryCalibration
    {
        public string? CalibrationDate { get; set; }
        public string? CalibrationRemindDate { get; set; }
        public PantherGastableEntry? CalGas { get; set; }
        public string? Operator { get; set; }
        public double Span1 { get; set; }
        public double PumpOffset {  get; set; }
        public double Span1Val { get; set; }
        public double Span1_Resp { get; set; }
        public double Temperature { get; set; }
        public double Pressure { get; set; }
        public string? Units { get; set; }
        public double SpanZero { get; set; }
        public double LeakRate { get; set; }
        public double LeakPumpOffset {  get; set; }
        public double LeakPressure {  get; set; }
        public double LeakTemperature { get; set; }
        public double LeakVal { get; set; }
        public double Leak_Resp { get; set; }
        public string? LeakUnits { get; set; }
        public double LeakZero { get; set; }
    }
}
