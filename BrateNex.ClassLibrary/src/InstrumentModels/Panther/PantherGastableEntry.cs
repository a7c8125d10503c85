/*
 * Keeps a gas name with two numbers, RF and MW, which the constructor sets together. The setters
 * stay public, so each value can be changed later.
 */
namespace BrateNex.ClassLibrary.InstrumentModels.Panther
{
    public class PantherGastableEntry
    {
        public PantherGastableEntry(string _gasName, double _RF, double _MW)
        {
            GasName = _gasName;
            RF = _RF;
            MW = _MW;
        }
        public string? GasName {  get; set; }
        public double RF { get; set; }
        public double MW { get; set; }
    }
}
