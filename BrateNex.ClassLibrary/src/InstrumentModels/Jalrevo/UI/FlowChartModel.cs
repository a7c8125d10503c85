/*
 * One flow chart point per interval with three flow rate values.
 */
namespace BrateNex.ClassLibrary.InstrumentModels.Jalrevo.UI
{
    public class FlowChartModel
    {
        public int Interval { get; set; }
        public double Flow1 { get; set; }
        public double Flow2 { get; set; }
        public double Flow3 { get; set; }
	}
}
