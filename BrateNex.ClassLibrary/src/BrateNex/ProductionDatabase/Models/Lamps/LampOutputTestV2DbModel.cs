/*
 * Settable properties for one lamp output test run: jig details, clean and span gas differential
 * pressures, lamp type and comments, with JigID held as a string.
 */
namespace BrateNex.ProductionDatabase.Models.Lamps
{
	public class LampOutputTestV2DbModel
	{
        public int ID { get; set; }
        public int ProductionOrderNo { get; set; }
        public DateTime TestDate { get; set; }
        public string JigOperator { get; set; }
        public string JigID { get; set; }
        public double CleanGasDiffPressure { get; set; }
        public double SpanGasDiffPressure { get; set; }
        public int LampType { get; set; }
        public string TestComments { get; set; }
	}
}
