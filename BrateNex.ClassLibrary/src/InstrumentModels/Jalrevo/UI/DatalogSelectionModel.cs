/*
 * Three nested levels: a date holds its readings and each reading holds its chart points; Selected
 * flags start false.
 */
namespace BrateNex.ClassLibrary.InstrumentModels.Jalrevo.UI
{
    public class DatalogSelectionModel
    {
        public bool Selected { get; set; } = false;
        public DateTime Date { get; set; }
        /// <summary>
        /// Datalogs is a public field, not a property, so CopyProperties leaves it out.
        /// </summary>
        public List<DatalogReadingModel> Datalogs = new();
	}

    public class DatalogReadingModel
    {
        public bool Selected { get; set; } = false;
        public DateTime StartTime { get; set; }        
        public double Peak { get; set; }
        public int ElutionTime { get; set; }

        public List<DebugDatalogModel> ChartModels { get; set; } = new();
	}

    public class DebugDatalogModel
    {
        public int Interval { get; set; }
        public double PPM { get; set; }
	}
}
