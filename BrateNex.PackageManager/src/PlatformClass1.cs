    /*
     * Declares an empty public class with no members or behavior.
     */
    namespace BrateNex.PackageManager
{
    public class PlatformClass1
    {
    }
}
