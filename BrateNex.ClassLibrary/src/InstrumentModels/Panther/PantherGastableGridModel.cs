/*
 * One gas table row for display. Every column is text, including molecular weight, response factor
 * and conductivity, so no number parsing or formatting happens in this class.
 */
namespace BrateNex.ClassLibrary.InstrumentModels.Panther
{
    public class PantherGastableGridModel
    {
        public string? GasName { get; set; }
        public string? Abbreviation { get; set; }
        public string? ChemicalFormula { get; set; }
        public string? MolecularWeight { get; set; }
        public string? ResponseFactor { get; set; }
        public string? PPM { get; set; }
        public string? CCSEC { get; set; }
        public string? MgM3 { get; set; }
        public string? GYr { get; set; }
        public string? GasGroup { get; set; }
        public string? Conductivity400K { get; set; }
        public string? ConductivityAir { get; set; }
    }
}
