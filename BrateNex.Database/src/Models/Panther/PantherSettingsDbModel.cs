/*
 * One named Panther configuration for an instrument serial, holding display, alarm, sensitivity
 * and detection gas settings. SerialNumber together with ConfigName picks out a row, and
 * SavedOnDevice marks the configurations that are on the instrument.
 */
using BrateNex.Database.Models.Common;

namespace BrateNex.Database.Models.Panther
{
    public class PantherSettingsDbModel : DbObject
    {
        public string SerialNumber { get; set; }
        public string Units { get; set; }
        public int DisplayBrightness { get; set; }
        public int Sensitivity { get; set; }
        public string DetectionGas { get; set; }
        public double DetectionRF { get; set; }
        public double DetectionMW { get; set; }
        public bool PeakHold { get; set; }
        public bool VibrationActive { get; set; }
        public int AlarmSounder { get; set; }
        public string ConfigName { get; set; }
        /// <summary>
        /// Set and cleared by PantherSettingsRepo.UpdateWithActiveSettingsFiles;
        /// PantherSettingsRepo.GetAsync reads the row where this is true.
        /// </summary>
        public bool SavedOnDevice { get; set; }
        public bool DoubleFormat { get; set; }
        public bool BLEActive { get; set; }
        public int DisplayTimeout { get; set; }
        public int ReadingDisplay { get; set; }
        public PantherSettingsDbModel()
        {
        }
    }
}
