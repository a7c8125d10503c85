/*
 * One pressure chart point per interval with three pressure readings.
 */
namespace BrateNex.ClassLibrary.InstrumentModels.Jalrevo.UI
{
    public class PressureChartModel
    {
        public int Interval { get; set; }
        public double Pressure1 { get; set; }
        public double Pressure2 { get; set; }
        public double Pressure3 { get; set; }
    }
}
