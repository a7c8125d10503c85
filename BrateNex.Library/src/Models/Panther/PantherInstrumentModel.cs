/*
 * Holds only the device name of a Panther instrument.
 */
namespace BrateNex.Library.Models.Panther
{
    public class PantherInstrumentModel
    {
        public string DeviceName { get; set; }
    }
}
