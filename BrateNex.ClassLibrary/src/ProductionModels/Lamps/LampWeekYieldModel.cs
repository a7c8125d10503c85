/*
 * Pairs a week number with a quantity for that week.
 */
namespace BrateNex.ClassLibrary.ProductionModels.Lamps;
public class LampWeekYieldModel
{
    public int WeekNo { get; set; }
    public int Quantity { get; set; }
}
