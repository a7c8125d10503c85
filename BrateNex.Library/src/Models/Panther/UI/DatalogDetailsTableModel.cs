/*
 * One row of a datalog details table, with start and end dates kept as strings next to numeric
 * peak and average values.
 */
namespace BrateNex.Library.Models.Panther.UI
{
    public class DatalogDetailsTableModel
    {
        public bool Enabled { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }
        public double Peak { get; set; }
        public double Average { get; set; }
        public string TargetGas { get; set; }
        public string Units { get; set; }
    }
}
