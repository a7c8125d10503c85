/*
 * Settable properties describing one gas-fill test run: order number, date, operator, jig
 * settings, comments, window batch, layout and three dwell values, with ID as the key.
 */
using System.ComponentModel.DataAnnotations;

namespace BrateNex.ProductionDatabase.Models.Lamps
{
    public class LampGasFillTestDataDbModel
	{
        [Key]
        public int ID { get; set; }
        public int ProductionOrderNo { get; set; }
        public DateTime TestDate { get; set; }
        public string JigOperator { get; set; }
        public int JigID { get; set; }
        public double JigPressure { get; set; }
        /// <summary>
        /// Nullable, so a run can be stored without a gas volume.
        /// </summary>
        public double? GasVolume { get; set; }
        public string TestComments { get; set; }
        public int WindowBatch { get; set; }
        public int Layout { get; set; }
        public int FirstDwell { get; set; }
        public int SecondDwell { get; set; }
        public int ThirdDwell { get; set; }
	}
}
