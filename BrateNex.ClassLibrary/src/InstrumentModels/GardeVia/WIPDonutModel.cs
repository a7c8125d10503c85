/*
 * Pairs a count with a process name. The constructor sets both, and both stay settable afterwards.
 */
namespace BrateNex.ClassLibrary.InstrumentModels.GardeVia
{
    public class WIPDonutModel
    {
        public int Amount { get; set; }
        public string? Process { get; set; }

        public WIPDonutModel(int amount, string process)
        {
            Amount = amount;
            Process = process;
        }
    }

}
