/*
 * Holds three span values for one variant, in the same shape as Span1 to Span3 on
 * ResponseTestDbModel.
 */
using BrateNex.ClassLibrary.InstrumentModels.GardeVia;

namespace BrateNex.ClassLibrary.ProductionModels.GardeVia;

public class ResponseGasSpans
{
    public GardeViaHelper.GardeViaTypes Variant { get; set; }
    public double Span1 { get; set; }
    public double Span2 { get; set; }
    public double Span3 { get; set; }
}
