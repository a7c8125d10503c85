/*
 * Settable properties describing one strike test run: order number, date, operator, string jig ID,
 * start and finish voltages, ramp and dwell times, and comments.
 */
namespace BrateNex.ProductionDatabase.Models.Lamps
{
	public class LampStrikeTestV2DbModel
	{
        public int ID { get; set; }
        public int ProductionOrderNo { get; set; }
        public DateTime TestDate { get; set; }
        public string JigOperator { get; set; }
        public string JigID { get; set; }
        public double StartVoltage { get; set; }
        public double FinishVoltage { get; set; }
        public double RampTime { get; set; }
        public double DwellTime { get; set; }
        public string TestComments { get; set; }
	}
}
