/*
 * Groups one PCB test header with its top, middle and bottom board results. Each is created empty,
 * so fields can be filled without null checks.
 */
namespace BrateNex.ClassLibrary.ProductionModels.GardeVia
{
    public class GardeViaPCBTests
    {
        public PCBTestDbModel Test { get; set; } = new PCBTestDbModel();

        public TopPCBTestResultDbModel TopResults { get; set; } = new TopPCBTestResultDbModel();

        public MidPCBTestResultDbModel MidResults { get; set; } = new MidPCBTestResultDbModel();

        public BotPCBTestResultDbModel BotResults { get; set; } = new BotPCBTestResultDbModel();
    }
}
