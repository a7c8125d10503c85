/*
 * A selectable instrument row for choosing datalogs, carrying its datalog count and whether any
 * datalogs are available.
 */
namespace BrateNex.Library.Models.Panther.UI
{
    public class DatalogSerialNoSelection
    {
        public bool Selected { get; set; }
        public string SerialNo { get; set; }
        public string CustomName { get; set; }
        public int Datalogs { get; set; }
        public bool HasAvailableDatalogs { get; set; }
    }
}
