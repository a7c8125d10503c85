/*
 * Describes a stored gas table release: a numeric version, notes, author, date, file bytes and
 * separate InTest and InRelease flags.
 */
using System;
namespace BrateNex.ClassLibrary.InstrumentModels.Panther
{
    public class PantherGastableModel
    {
        public int Id { get; set; }
        public double Version { get; set; }
        public string? ReleaseNotes { get; set; }
        public string? ReleasedBy { get; set; }
        public DateTime ReleaseDate { get; set; }
        public byte[]? GasTableFile { get; set; }
        public bool InTest { get; set; }
        public bool InRelease { get; set; }
    }
}
