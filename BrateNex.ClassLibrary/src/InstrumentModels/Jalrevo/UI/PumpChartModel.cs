/*
 * One pump chart point per interval: an integer PWM and a current.
 */
namespace BrateNex.ClassLibrary.InstrumentModels.Jalrevo.UI
{
    public class PumpChartModel
    {
        public int Interval { get; set; }
        public int PWM { get; set; }
        public double Current { get; set; }
	}
}
