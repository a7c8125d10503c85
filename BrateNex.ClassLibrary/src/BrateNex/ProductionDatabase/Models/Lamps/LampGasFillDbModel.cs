/*
 * Per-lamp gas-fill result row holding a serial number, a pass flag and an integer failure cause,
 * keyed by ID through the Key attribute.
 */
using System.ComponentModel.DataAnnotations;

namespace BrateNex.ProductionDatabase.Models.Lamps
{
    public class LampGasFillDbModel
	{
        [Key]
        public int ID { get; set; }
        public int SerialNo { get; set; }
        public int LampGasFillTestDataID { get; set; }
        public bool Passed { get; set; }
        public int FailureCause { get; set; }
	}
}
