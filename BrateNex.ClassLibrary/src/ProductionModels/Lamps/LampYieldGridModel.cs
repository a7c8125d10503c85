/*
 * One week's yield row with a value per Hermes jig group, Nancy and Tiger, plus a total;
 * LampCellStyler treats zero as no data and below 90 as failing.
 */
namespace BrateNex.ClassLibrary.ProductionModels.Lamps;
public  class LampYieldGridModel
{
    public int WeekNo { get; set; }
    public double Hermes1 { get; set; }
    public double Hermes2A { get; set; }
    public double Hermes2B { get; set; }
    public double Hermes3A { get; set; }
    public double Hermes3B { get; set; }
    public double Nancy { get; set; }
    public double Tiger { get; set; }
    public double Total { get; set; }
    public int LampType { get; set; }
}
