/*
 * One chart point per interval with two PID channel values.
 */
namespace BrateNex.ClassLibrary.InstrumentModels.Jalrevo.UI
{
    public class PIDChartModels
    {
        public int Interval { get; set; }
        public double PID1 { get; set; }
        public double PID2 { get; set; }
	}
}
