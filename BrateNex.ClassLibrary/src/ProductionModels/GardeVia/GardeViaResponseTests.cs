/*
 * Bundles a response test header with its results, both created empty. Variant here is a plain
 * string, not the variant enum.
 */
namespace BrateNex.ClassLibrary.ProductionModels.GardeVia
{
    public class GardeViaResponseTests
    {
        public string Variant { get; set; }
        public ResponseTestDbModel Test { get; set; } = new ResponseTestDbModel();

        public ResponseTestResultsDbModel Results { get; set; } = new ResponseTestResultsDbModel();
    }
}
