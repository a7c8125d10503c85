/*
 * Defines two calibration chart points: one pairs a response with a span, the other pairs a
 * response with an integer interval.
 */
namespace BrateNex.Library.Models.ConnectION
{
    public class CalibrationChartModel
    {
        public float Span { get; set; }
        public float Response { get; set; }
    }

    public class CalibrationLiveChartModel
    {
        public float Response { get; set; }
        public int Interval { get; set; }
    }
}
