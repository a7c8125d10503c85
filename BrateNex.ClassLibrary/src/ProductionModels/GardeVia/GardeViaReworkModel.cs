/*
 * Carries a rework record, created empty, together with the PCB type and part lists held as
 * optional strings.
 */
namespace BrateNex.ClassLibrary.ProductionModels.GardeVia
{
    public class GardeViaReworkModel
    {
        public string? PCBType { get; set; }

        public string? ReplacedParts { get; set; }

        public string? ResolderedParts { get; set; }

        public PCBReworkDbModel ReworkModel { get; set; } = new PCBReworkDbModel();
    }
}
