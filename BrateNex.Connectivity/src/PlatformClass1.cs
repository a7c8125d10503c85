/*
 * Declares an empty public class whose only member is a parameterless constructor.
 */
namespace BrateNex.Connectivity;

public class PlatformClass1
{
    public PlatformClass1()
    {
    }
}
