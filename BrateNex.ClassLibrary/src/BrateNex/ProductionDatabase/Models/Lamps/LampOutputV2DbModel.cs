/*
 * Per-lamp output result row holding serial number, pass flag, byte failure cause, jig position,
 * measured outputs, spread, and first and final test minimum and maximum values.
 */
namespace BrateNex.ProductionDatabase.Models.Lamps
{
	public class LampOutputV2DbModel
	{
        public int ID { get; set; }
        public int SerialNo { get; set; }
        public int LampOutputTestDataV2ID { get; set; }
        public bool Passed { get; set; }
        public byte FailureCause { get; set; }
        public double CleanOutput { get; set; }
		public double GasOutput { get; set; }
		public double FinalResponse { get; set; }
		public byte Position { get; set; }
		public double StdDev { get; set; }
		public double AverageOutput { get; set; }
		/// <summary>
		/// Nullable, so a row can carry no lamp assignment.
		/// </summary>
		public byte? LampAssign { get; set; }
		public double MaxOutput { get; set; }
        public double FirstTestMin { get; set; }
        public double FirstTestMax { get; set; }
        public double FinalTestMin { get; set; }
        public double FinalTestMax { get; set; }
	}
}
