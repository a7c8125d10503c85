/*
 * Collects one lamp's connection, gas-fill, burn-in, output and strike test data for a single row
 * of the search grid. LampCellStyler colours the jig, first and final response, and strike voltage
 * cells from these values.
 */
using System.ComponentModel.DataAnnotations;

namespace BrateNex.ClassLibrary.ProductionModels.Lamps;
public class LampSearchGridModel
{
    //Connection table info
    [Display(Name = "Serial No")]
    public int SerialNo { get; set; }
    [Display(Name = "Order No")]
    public int OrderNo { get; set; }
    [Display(Name = "Lamp Type")]
    public string LampType { get; set; }
    [Display(Name = "Lamp Stem Batch")]
    public int LampStemBatch { get; set; }
    [Display(Name = "Getter Batch")]
    public int GetterBatch { get; set; }
    [Display(Name = "Window Batch")]
    public int WindowBatch { get; set; }


    //Gas fill table info
    [Display(Name = "Gas Fill Result")]
    public string GasFillResult { get; set; }
    [Display(Name = "Gas Fill Pressure")]
    public double GasFillPressure { get; set; }
    [Display(Name = "Gas Fill Jig")]
    public string GasFillJig { get; set; }
    [Display(Name = "Gas Fill Date")]
    public DateTime GasFillDate { get; set; }
    [Display(Name = "Gas Fill Comments")]
    public string GasFillComments { get; set; }


    //Burnin table info
    [Display(Name = "Burn-in Result")]
    public string BurninResult { get; set; }
    [Display(Name = "Burn-in Jig")]
    public string BurninJig { get; set; }
    [Display(Name = "Burn-in Date")]
    public DateTime BurninDate { get; set; }
    [Display(Name = "Burn-in Comments")]
    public string BurninComments { get; set; }


    //Output table info
    public double FirstResponse { get; set; }
    public double FinalResponse { get; set; }
    public double FirstTestRange { get; set; }
    public double FinalTestRange { get; set; }
    /// <summary>
    /// A bool here, whereas LampOverviewGridModel holds an int with this name.
    /// </summary>
    public bool Falco { get; set; }
    /// <summary>
    /// DateTime.MinValue, the unset default, greys both response cells in LampCellStyler.
    /// </summary>
    public DateTime OutputTestDate { get; set; }
    public string OutputComments { get; set; }


    //Strike table info
    public double StrikeVoltage { get; set; }
    /// <summary>
    /// DateTime.MinValue greys the strike cell; otherwise StrikeVoltage must exactly equal 2.9,
    /// 3.0, 3.1 or 3.2 to get a bin colour.
    /// </summary>
    public DateTime StrikeTestDate { get; set; }
}
