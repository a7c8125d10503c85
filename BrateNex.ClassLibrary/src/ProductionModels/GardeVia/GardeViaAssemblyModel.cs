/*
 * Pairs an assembly record with order info, which starts as an empty FulfilledUnits instead of
 * null.
 */
namespace BrateNex.ClassLibrary.ProductionModels.GardeVia
{
    public class GardeViaAssemblyModel
    {
        public AssemblyDbModel Assembly { get; set; }

        public FulfilledUnits? OrderInfo { get; set; } = new FulfilledUnits();
    }
}
