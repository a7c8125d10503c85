/*
 * Record of one instrument: its identity (name, serial number, model, type), firmware and gas
 * table versions, the names of its active calibration, configuration and gas table, its lock,
 * archive and registration flags, and its target gas. Its Guid key comes from DbObject.
 */
namespace BrateNex.Database.Models.Common
{
    public class InstrumentDbModel : DbObject
    {

        public string CustomName { get; set; }
        public string SerialNumber { get; set; }
        public string Model { get; set; }
        public string InstrumentType { get; set; }
        public double FirmwareVersion { get; set; }
        public double GastableVersion { get; set; }
        public string ActiveCalibration { get; set; }
        public string ActiveConfig { get; set; }
        public string ActiveGastable { get; set; }
        public bool IsLocked { get; set; }
        public bool IsArchived { get; set; }
        public bool IsRegistered { get; set; }
        public string TargetGas { get; set; }
        public InstrumentDbModel()
        {
        }
    }
}
