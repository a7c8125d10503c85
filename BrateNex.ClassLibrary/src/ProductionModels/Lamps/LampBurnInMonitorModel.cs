/*
 * Describes a range of lamps in one order, with lamp type, start and end dates, and the gas-fill
 * and burn-in jigs used. LampCellStyler reads it to colour the jig, pass-rate and elapsed-time
 * cells. Passed and Total are [NotMapped], so Entity Framework never loads or stores them and code
 * must set them before the pass-rate style is asked for.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BrateNex.ClassLibrary.ProductionModels.Lamps;
public class LampBurnInMonitorModel
{
    [Display(Name = "Order No")]
    public int OrderNo { get; set; }
    [Display(Name = "Start Lamp No")]
    public int StartLampNo { get; set; }
    [Display(Name = "End Lamp No")]
    public int EndLampNo { get; set; }
    [Display(Name = "Lamp Type")]
    public string LampType { get; set; }
    public string Passes { get; set; }
    [Display(Name = "Start Date")]
    public DateTime StartDate { get; set; }
    [Display(Name = "End Date")]
    public DateTime EndDate { get; set; }
    [Display(Name = "Gas Fill Jig")]
    public string GasFillJig { get; set; }
    [Display(Name = "Burn-in Jig")]
    public string BurninJig { get; set; }
    [NotMapped]
    public int Passed { get; set; }
    [NotMapped]
    public int Total { get; set; }
}
