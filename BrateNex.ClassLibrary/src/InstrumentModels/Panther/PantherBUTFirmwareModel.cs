/*
 * Describes one firmware release with its file bytes, version, file name, notes, date and author.
 * It also has separate Test and Release flags, which can both be set or both be clear.
 */
using System;

namespace BrateNex.ClassLibrary.InstrumentModels.Panther
{
    public class PantherBUTFirmwareModel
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
