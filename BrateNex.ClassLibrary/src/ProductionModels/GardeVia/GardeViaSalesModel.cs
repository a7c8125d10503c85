/*
 * Pairs a sales order with an optional production order and one unit's serial numbers.
 * ConsignedModel holds only an ID.
 */
namespace BrateNex.ClassLibrary.ProductionModels.GardeVia
{
    public class GardeViaSalesModel
    {
        public SalesOrderModel SalesModel { get; set; }

        public ProductionOrderModel? ProductionOrderModel { get; set; }

        public string SerialNo { get; set; }

        public string SensorProductSerialNo { get; set; }
    }

    public class ConsignedModel
    {
        public int ID { get; set; }
    }
}
