/*
 * Declares an empty class with only a parameterless constructor.
 */
namespace BrateNex.ClassLibrary.InstrumentModels.Jalrevo.UI
{
    public class DatalogUIHelpers
    {
        public DatalogUIHelpers()
        {
        }
    }
}
