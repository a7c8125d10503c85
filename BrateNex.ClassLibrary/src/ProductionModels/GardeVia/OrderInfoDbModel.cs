/*
 * Describes one production run: its number, variant, batch size, creator and a zero-run flag, plus
 * seven stage flags from PCB test through consignment. Only the first group reaches ClosedXML
 * exports.
 */
using ClosedXML.Attributes;
using BrateNex.ClassLibrary.InstrumentModels.GardeVia;

namespace BrateNex.ClassLibrary.ProductionModels.GardeVia;

public class OrderInfoDbModel
{
    [XLColumn(Ignore = true)]
    public int ID { get; set; }

    public string ProductionNo { get; set; }

    public GardeViaHelper.GardeViaTypes Variant { get; set; }

    public int BatchSize { get; set; }

    public string CreatedBy { get; set; }

    public bool ZeroProductionRun { get; set; }

    /// <summary>
    /// The stage flags are independent, and nothing here enforces the order in which they become
    /// true.
    /// </summary>
    [XLColumn(Ignore = true)]
    public bool PCBTest { get; set; }

    [XLColumn(Ignore = true)]
    public bool PCBAssembly { get; set; }

    [XLColumn(Ignore = true)]
    public bool FullAssembled { get; set; }

    [XLColumn(Ignore = true)]
    public bool StrikeTest { get; set; }

    [XLColumn(Ignore = true)]
    public bool BurnIn { get; set; }

    [XLColumn(Ignore = true)]
    public bool ResponseTest { get; set; }

    [XLColumn(Ignore = true)]
    public bool Consigned { get; set; }
}
