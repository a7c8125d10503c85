/*
 * Holds one chart point, a position and its fail total. The explicit constructor sets nothing.
 */
namespace BrateNex.ClassLibrary.ProductionModels.Lamps.ChartModels
{
    public class BurninFailChartModel
    {
        public int Position { get; set; }

        public int FailTotal { get; set; }

        public BurninFailChartModel()
        {
            
        }
    }
}
