/*
 * Holds a current startup time and the low and high bounds for solder current, strike current and
 * strike voltage. All of them are int, so no bound can have a fractional part.
 */
namespace BrateNex.ClassLibrary.ProductionModels.GardeVia
{
    public class GardeViaSettingsModel
    {
        public int CurrentStartupTime { get; set; }
        public int SolderCurrentLow { get; set; }
        public int SolderCurrentHigh { get; set; }
        public int StrikeCurrentLow { get; set; }
        public int StrikeCurrentHigh { get; set; }
        public int StrikeVoltageLow { get; set; }
        public int StrikeVoltageHigh { get; set; }

    }
}
