/*
 * Groups the active settings and calibration file names with a zone, an operator, a lock flag and
 * an integer calibration type.
 */
namespace BrateNex.ClassLibrary.InstrumentModels.Panther
{
    public class PantherActiveFiles
    {
        public string? SettingsFN { get; set; }
        public string? CalFN { get; set; }
        public bool IsLocked { get; set; }
        public string? Zone { get; set; }
        public int calType { get; set; }
        public string? Operator { get; set; }
    }
}
