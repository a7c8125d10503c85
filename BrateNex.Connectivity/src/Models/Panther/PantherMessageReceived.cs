/*
 * Declares a class with no members, so its instances carry no data.
 */
namespace BrateNex.Connectivity.Models.Panther
{
    public class PantherMessageReceived
    {
    }
}
