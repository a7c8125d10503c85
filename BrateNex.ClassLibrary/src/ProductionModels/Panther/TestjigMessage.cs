/*
 * Declares TestjigMessage with no members of its own.
 */
namespace BrateNex.ClassLibrary.ProductionModels.Panther;
public class TestjigMessage
{
}
