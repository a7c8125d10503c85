/*
 * One row for an offline unit: serial number, custom name and last connection time.
 */
namespace BrateNex.ClassLibrary.InstrumentModels.Jalrevo.UI
{
    public class OfflineTableViewModel
    {
        public string SerialNo { get; set; }
        public string CustomName { get; set; }
        public DateTime LastConnected { get; set; }
	}
}
