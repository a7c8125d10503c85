/*
 * Has the same fields as PantherBUTFirmwareModel: a firmware release with file bytes, version,
 * file name, notes, release date and author, plus independent Test and Release flags.
 */
using System;

namespace BrateNex.ClassLibrary.InstrumentModels.Panther
{
    public class PantherFirmwareModel
    {
        public int Id { get; set; }
        public string FirmwareVersion { get; set; }
        public string? ReleaseNotes { get; set; }
        public byte[]? FirmwareFile { get; set; }
        public DateTime ReleaseDate { get; set; }
        public string? ReleasedBy { get; set; }
        public string FirmwareFileName { get; set; }
        public bool Test { get; set; }
        public bool Release { get; set; }
    }
}
