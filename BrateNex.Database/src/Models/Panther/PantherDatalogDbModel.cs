/*
 * One timed reading within a Panther datalog, keyed by an int and tied to its parent
 * PantherMasterDatalogDbModel through a foreign key.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BrateNex.Database.Models.Panther
{
    public class PantherDatalogDbModel
    {
        [Key]
        public int Id { get; set; }
        /// <summary>
        /// Kept as a string, unlike the parent's DateTime start and end times.
        /// </summary>
        public string TimeStamp { get; set; }
        public double Reading { get; set; }
        // Foreign key property
        [ForeignKey("PantherMasterDatalogDbModel")]
        public int PantherMasterDatalogDbModelId { get; set; }
        // Navigation property
        public PantherMasterDatalogDbModel PantherMasterDatalogDbModel { get; set; }
    }
}
