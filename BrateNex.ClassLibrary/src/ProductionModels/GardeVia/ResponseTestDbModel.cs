/*
 * Header for one response test: operator, date, jig and three span values. Its get-only results
 * collection starts empty and is left out of ClosedXML exports.
 */
using ClosedXML.Attributes;

namespace BrateNex.ClassLibrary.ProductionModels.GardeVia;

public class ResponseTestDbModel
{

    [XLColumn(Ignore = true)]
    public int ID { get; set; }

    public string Operator { get; set; }

    public DateTime TestDate { get; set; }

    public string JigID { get; set; }

    [XLColumn(Ignore = true)]
    public ICollection<ResponseTestResultsDbModel> ResponseTestResults { get; } = [];

    //gases
    public double Span1 { get; set; }

    public double Span2 { get; set; }

    public double Span3 { get; set; }
}
