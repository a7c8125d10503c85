/*
 * Models data-capture chart points that carry a response, PPB and environmental readings, plus a
 * per-instrument series that holds them. The series uses an ObservableCollection so that bound UI
 * sees added or removed points, and it starts empty rather than null.
 */
using System.Collections.ObjectModel;

namespace BrateNex.Library.Models.ConnectION
{
    public class DataCaptureChartModel
    {
        public float Response { get; set; }
        public uint Interval { get; set; }
        public float PPB { get; set; }
        public float RH { get; set; }
        public float Temperature { get; set; }
        public float Pressure { get; set; }
    }

    public class DataCaptureChartModelMaster
    {
        public string SerialNo { get; set; }
        public DateTime StartTime { get; set; }
        public uint Interval { get; set; }
        public ObservableCollection<DataCaptureChartModel> ChartModels { get; set; } = [];
    }
}
