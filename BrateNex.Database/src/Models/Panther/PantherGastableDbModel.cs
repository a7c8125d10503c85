/*
 * Stored gas table release: the file's bytes with its name and version, the release notes, author
 * and date, and flags for test, release and customised status.
 */
using BrateNex.Database.Models.Common;
using System;

namespace BrateNex.Database.Models.Panther
{
    public class PantherGastableDbModel : DbObject
    {
        public string FileName { get; set; }
        public double Version { get; set; }
        public string ReleaseNotes { get; set; }
        public string ReleasedBy { get; set; }
        public DateTime ReleaseDate { get; set; }
        /// <summary>
        /// Holds the whole gas table file inside the row.
        /// </summary>
        public byte[] GasTableFile { get; set; }
        public bool InTest { get; set; }
        public bool InRelease { get; set; }
        public bool IsCustomised { get; set; }
        public PantherGastableDbModel()
        {
        }
    }
}
