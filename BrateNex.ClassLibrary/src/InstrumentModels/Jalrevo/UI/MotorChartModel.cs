/*
 * One motor chart point per interval: current and three hall-effect readings.
 */
namespace BrateNex.ClassLibrary.InstrumentModels.Jalrevo.UI
{
    public class MotorChartModel
    {
        public int Interval { get; set; }
        public double Current { get; set; }
        public double HallEffect1 { get; set; }
        public double HallEffect2 { get; set; }
        public double HallEffect3 { get; set; }
	}
}
