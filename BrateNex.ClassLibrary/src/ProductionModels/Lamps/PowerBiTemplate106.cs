/*
 * Entity mapped to the dbo table "10.6PowerBITemplate", holding order, layout, lamp, dwell
 * settings, gas fill, output test results, strike bins and jigs. Explicit Column names are needed
 * because many SQL columns start with a digit or contain a dot, which C# identifiers cannot.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BrateNex.ClassLibrary.ProductionModels.Lamps;

[Table("10.6PowerBITemplate", Schema = "dbo")]
public class PowerBiTemplate106
{
    /// <summary>
    /// The database assigns Id on insert, so leave it unset when adding rows.
    /// </summary>
    [Key]
    [Column("Id")]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public int Id { get; set; }

    [Column("OrderNo")]
    public int OrderNo { get; set; }

    [Column("Layout")]
    public int Layout { get; set; }

    [Column("LampNo")]
    public int LampNo { get; set; }

    [Column("1stDwell")]
    public int FirstDwell { get; set; }

    [Column("2ndDwell")]
    public int SecondDwell { get; set; }

    [Column("3rdDwell")]
    public int ThirdDwell { get; set; }

    /// <summary>
    /// TypeName "date" stores only the calendar day, matching the DateOnly property.
    /// </summary>
    [Column("GasFillDate", TypeName = "date")]
    public DateOnly GasFillDate { get; set; }

    [Column("GasPressure")]
    public double GasPressure { get; set; }

    [Column("1stAvgOutput")]
    public int FirstAvgOutput { get; set; }

    [Column("FinalAvgOutput")]
    public int FinalAvgOutput { get; set; }

    [Column("BurnInFails")]
    public int BurnInFails { get; set; }

    [Column("LampOutputDate")]
    public DateOnly LampOutputDate { get; set; }

    [Column("OverallYield")]
    public int OverallYield { get; set; }

    [Column("LampsRetested")]
    public int LampsRetested { get; set; }

    [Column("Max1stOutput")]
    public int MaxFirstOutput { get; set; }

    [Column("Min1stOutput")]
    public int MinFirstOutput { get; set; }

    [Column("MaxFinalOutput")]
    public int MaxFinalOutput { get; set; }

    [Column("MinFinalOutput")]
    public int MinFinalOutput { get; set; }

    [Column("Falcos")]
    public int Falcos { get; set; }

    /// <summary>
    /// Columns named "0" to "3.2" share the strike bin labels used by the grids; the Bin properties
    /// give them legal C# names.
    /// </summary>
    [Column("0")]
    public int Bin0 { get; set; }

    [Column("2.9")]
    public int Bin2_9 { get; set; }

    [Column("3")]
    public int Bin3 { get; set; }

    [Column("3.1")]
    public int Bin3_1 { get; set; }

    [Column("3.2")]
    public int Bin3_2 { get; set; }

    [Column("PPB")]
    public int Ppb { get; set; }

    /// <summary>
    /// MaxLength(50) limits the column to 50 characters, and the string.Empty default keeps new
    /// entities from holding null.
    /// </summary>
    [Column("GasFillJig")]
    [MaxLength(50)]
    public string GasFillJig { get; set; } = string.Empty;

    [Column("BurnInJig")]
    [MaxLength(50)]
    public string BurnInJig { get; set; } = string.Empty;
}
