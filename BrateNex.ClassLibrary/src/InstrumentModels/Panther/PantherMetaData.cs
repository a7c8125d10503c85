/*
 * Describes an instrument through text fields for type, model, serial, firmware and gas table
 * versions and bootloader state, plus the target gas entry and the span and leak units.
 */
namespace BrateNex.ClassLibrary.InstrumentModels.Panther
{
    public class PantherMetaData
    {
        public string? MetaName { get; set; }
        public string? InstrumentType { get; set; }
        public string? Model { get; set; }
        public string? SerialNumber { get; set; }
        public string? FirmwareVersion { get; set; }
        public string? GastableVersion { get; set; }
        public string? InBootloaderMode { get; set; }
        public string? GastableName { get; set; }
        public PantherGastableEntry? TargetGas { get; set; }
        public string? SpanUnit { get; set; }
        public string? LeakUnit { get; set; }
    }
}
