/*
 * One logged reading with its timestamp held as text.
 */
namespace BrateNex.ClassLibrary.InstrumentModels.Panther
{
    public class PantherDatalog
    {
        public string? TimeStamp { get; set; }
        public double Reading { get; set; }
    }
}
