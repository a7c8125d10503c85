/*
 * Empty class with only a parameterless constructor; it holds no state.
 */
namespace BrateNex.ClassLibrary
{
    public class PlatformClass1
    {
        public PlatformClass1()
        { }
    }
}
