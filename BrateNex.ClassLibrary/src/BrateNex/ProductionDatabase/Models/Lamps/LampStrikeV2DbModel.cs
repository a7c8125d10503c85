/*
 * Per-lamp strike result row holding serial number, test data id, jig position, standard deviation
 * and measured strike voltage.
 */
namespace BrateNex.ProductionDatabase.Models.Lamps
{
    public class LampStrikeV2DbModel
	{
        public int ID { get; set; }
        public int SerialNo { get; set; }
        public int LampStrikeTestDataV2ID { get; set; }
        public byte Position { get; set; }
        public double StdDev { get; set; }
        public double StrikeVoltage { get; set; }
	}
}
