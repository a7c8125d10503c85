/*
 * Describes one production order with its quantity, item code, fulfilled date, optional sales
 * order and the units fulfilled under it. FulfilledUnits is get-only and starts as an empty list,
 * so units are added to it rather than the list being replaced.
 */
using ClosedXML.Attributes;
using BrateNex.ClassLibrary.InstrumentModels.GardeVia;

namespace BrateNex.ClassLibrary.ProductionModels.GardeVia;
public class ProductionOrderModel
{
    [XLColumn(Ignore = true)]
    public int Id { get; set; }

    public string ProductionOrderNo { get; set; }

    public int Quantity { get; set; }

    public GardeViaHelper.GardeViaItemCode ItemCode { get; set; }

    public DateTime FulfilledDate { get; set; }

    [XLColumn(Ignore = true)]
    public SalesOrderModel? SalesOrderModel { get; set; }

    [XLColumn(Ignore = true)]
    public ICollection<FulfilledUnits> FulfilledUnits { get; } = new List<FulfilledUnits>();
}
