/*
 * Declares an empty class with only a parameterless constructor.
 */
namespace BrateNex.Database;

public class PlatformClass1
{
	public PlatformClass1()
	{

	}
}
