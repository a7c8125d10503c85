/*
 * Gathers the inputs for a new Panther calibration. The span concentration stays null until it is
 * entered, the gas name list starts empty, and the chosen gas table entry and calibration type are
 * carried alongside.
 */
using BrateNex.ClassLibrary.InstrumentModels.Panther;

namespace BrateNex.Library.Models.Panther
{
    public class PantherNewCalibrationModel
    {
        public string Operator { get; set; }
        public string CalName { get; set; }
        public List<string> GasNames { get; set; } = [];
        public string SelectedGas { get; set; }
        public double? SpanConcentration { get; set; }
        public PantherGastableEntry GastableEntry { get; set; }
        public PantherEnums.PantherCalType PantherCalType { get; set; }
    }
}
