/*
 * Holds timestamped Panther readings and groups them per serial number with their master datalog.
 * The order TimeStamp, Interval, Reading sets the column order of the Excel export.
 */
using BrateNex.ClassLibrary.InstrumentModels.Panther;

namespace BrateNex.Library.Models.Panther
{
    public class PantherChartModel
    {
        public DateTime TimeStamp { get; set; }
        public int Interval { get; set; }
        public double Reading { get; set; }
    }

    public class PantherChartModelMaster
    {
        public string SerialNo { get; set; }
        public List<PantherChartModel> ChartModels { get; set; } = [];
        public PantherMasterDatalogModel MasterDatalog { get; set; }
    }
}
