/*
 * One gastable entry: gas name, abbreviation, formula and molecular weight, a favourite flag, and
 * a response factor that starts at zero.
 */
namespace BrateNex.ClassLibrary.InstrumentModels.Jalrevo
{
    public class JalrevoGastableModel
    {
        public bool Favourite { get; set; }
        public string GasName { get; set; }
        public string Abbreviation { get; set; }
        public string Formula { get; set; }
        public float MolecularWeight { get; set; }
        public float ResponseFactor { get; set; } = 0.0f;
	}
}
