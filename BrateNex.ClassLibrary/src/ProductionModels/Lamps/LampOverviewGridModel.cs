/*
 * One row of the lamp overview grid per order and lamp ID range, grouping gas-fill, burn-in,
 * output-test, strike-test and comment data. Display names label the columns, and the ClosedXML
 * XLColumn attribute keeps Passed out of worksheets written from this type. LampCellStyler colours
 * the jig, yield, average output and burn-in fail cells from these values.
 */
using System.ComponentModel.DataAnnotations;
using ClosedXML.Attributes;

namespace BrateNex.ClassLibrary.ProductionModels.Lamps;
public class LampOverviewGridModel
{
    //---Lamp Info---
    [Display(Name = "Order No")]
    public int OrderNo { get; set; }
    [Display(Name = "Lamp ID Start")]
    public int LampIDStart { get; set; }
    [Display(Name = "Lamp ID Finish")]
    public int LampIDFinish { get; set; }


    //---Gas-Fill---
    [Display(Name = "Gas Fill Jig")]
    public string? GasFillJig { get; set; }
    public DateTime GasFillDate { get; set; }


    //---Burn-in---
    [Display(Name = "Burn-in Jig")]
    public string? BurnInJig { get; set; }
    public DateTime BurnInDate { get; set; }


    //---Output Test---
    [Display(Name = "Lamp Output Date")]
    public DateTime LampOutputDate { get; set; }
    public int Layout { get; set; }
    public int FirstDwell { get; set; }
    public int SecondDwell { get; set; }
    public int ThirdDwell { get; set; }
    public double GasFillPressure { get; set; }
    /// <summary>
    /// LampCellStyler treats 65 to 140 inclusive as in range.
    /// </summary>
    public int AverageOutput { get; set; }
    public int FinalOutputAvg { get; set; }
    /// <summary>
    /// Ten or more turns the cell red in LampCellStyler.
    /// </summary>
    public int BurnInFails { get; set; }
    /// <summary>
    /// LampCellStyler shows values below 90, or NaN, in red.
    /// </summary>
    [Display(Name = "Overall Yield (%)")]
    public double LampOutputYield { get; set; }
    [Display(Name = "Re-tested")]
    public double Lampsretested { get; set; }
    [Display(Name = "1st Test Range")]
    public double FirstTestRange { get; set; }
    [Display(Name = "Final Test Range")]
    public double FinalTestRange { get; set; }
    public int Falco { get; set; }

    //---Strike Test---
    [Display(Name = "Lamp Strike Date")]
    public DateTime LampStrikeDate { get; set; }
    /// <summary>
    /// Each strike field is labelled with a voltage bin, matching the column names of the Bin
    /// properties in PowerBiTemplate106.
    /// </summary>
    [Display(Name = "0")]
    public int StrikeMinusZero { get; set; }
    [Display(Name = "2.9")]
    public int StrikeTwoNine { get; set; }
    [Display(Name = "3")]
    public int StrikeThree { get; set; }
    [Display(Name = "3.1")]
    public int StrikeThreeOne { get; set; }
    [Display(Name = "3.2")]
    public int StrikeThreeTwo { get; set; }
    //---Additional---
    public int PPB { get; set; }
    //---Comments---
    [Display(Name = "Etch Comments")]
    public string EtchComments { get; set; }
    [Display(Name = "Gas Fill Comments")]
    public string GasFillComments { get; set; }
    [Display(Name = "Burn-in Comments")]
    public string BurnInComments { get; set; }
    [Display(Name = "Lamp Output Comments")]
    public string LampOutputComments { get; set; }

    //---Unused--
    [XLColumn(Ignore = true)]
    public int Passed { get; set; }
}
