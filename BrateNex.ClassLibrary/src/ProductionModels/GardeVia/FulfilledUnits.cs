/*
 * Links one unit's sensor product serial number to a ProductionOrderModel through
 * ProductionOrderModelId and its reference. Only that serial reaches ClosedXML exports.
 */
using ClosedXML.Attributes;

namespace BrateNex.ClassLibrary.ProductionModels.GardeVia
{
    public class FulfilledUnits
    {
        [XLColumn(Ignore = true)]
        public int Id { get; set; }

        [XLColumn(Ignore = true)]
        public int ProductionOrderModelId { get; set; }

        public string SensorProductSerialNo { get; set; }

        [XLColumn(Ignore = true)]
        public string SerialNo { get; set; }

        [XLColumn(Ignore = true)]
        public ProductionOrderModel? ProductionOrderModel { get; set; }
    }
}
