/*
 * One week's row of lamp production counts: starts and output for LL and Tiger lamps, Falcos,
 * strike-tested lamps split into voltage bins, and PPB.
 */
using System.ComponentModel.DataAnnotations;

namespace BrateNex.ClassLibrary.ProductionModels.Lamps;
public class LampProductionDataGridModel
{
    [Display(Name = "Week No")]
    public int WeekNo { get; set; }
    [Display(Name = "LL Starts")]
    public int LLStarts { get; set; }
    [Display(Name = "Tiger Starts")]
    public int TigerStarts { get; set; }
    [Display(Name = "LL Lamp Output")]
    public int LLLampOutput { get; set; }
    [Display(Name = "Tiger Lamp Output")]
    public int TigerLampOutput { get; set; }
    public int Falcos { get; set; }
    /// <summary>
    /// The column is labelled "Calvodor", not the property name, so search by property when tracing
    /// this column back to its data.
    /// </summary>
    [Display(Name = "Calvodor")]
    public int Mellador { get; set; }
    [Display(Name = "Strike Tested")]
    public int LampStrike { get; set; }
    [Display(Name = "0")]
    public int Zero { get; set; }
    [Display(Name = "2.9")]
    public int TwoPointNine { get; set; }
    [Display(Name = "3.0")]
    public int Three { get; set; }
    [Display(Name = "3.1")]
    public int ThreePointOne { get; set; }
    [Display(Name = "3.2")]
    public int ThreePointTwo { get; set; }
    public int PPB { get; set; }
}
