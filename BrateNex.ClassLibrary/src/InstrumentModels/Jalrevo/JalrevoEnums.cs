/*
 * Declares an empty class with only a parameterless constructor.
 */
namespace BrateNex.ClassLibrary.InstrumentModels.Jalrevo
{
    public class JalrevoEnums
    {
        public JalrevoEnums()
        {
        }
    }
}
