/*
 * Flags the process steps a lamp has passed: etch, gas fill and burn-in. InProgressBurnIn is
 * [NotMapped], so the database never supplies it.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BrateNex.ClassLibrary.ProductionModels.Lamps;
public class LampsProcessSummaryDGModel
{
    //Etch
    [Display(Name = "Etch")]
    public bool Etched { get; set; }
    //Gas Fill
    [Display(Name = "Gas Fill")]
    public bool GasFilled { get; set; }
    [Display(Name = "Burn-in")]
    public bool BurnIn { get; set; }
    [NotMapped]
    public bool InProgressBurnIn { get; set; }
}
