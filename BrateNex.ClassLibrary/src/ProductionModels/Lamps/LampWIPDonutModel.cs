/*
 * Pairs a process name with a quantity.
 */
namespace BrateNex.ClassLibrary.ProductionModels.Lamps;
public class LampWIPDonutModel
{
    public string Process { get; set; }
    public int Quantity { get; set; }
}
