/*
 * One chart point: a timestamp with analysis and seeker PID values.
 */
namespace BrateNex.ClassLibrary.InstrumentModels.Jalrevo
{
    public class DatalogChartModel
    {
        public DateTime Timestamp { get; set; }
        public float AnalysisPID { get; set; }
        public float SeekerPID { get; set; }
	}
}
