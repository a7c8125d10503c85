/*
 * Pairs a lamp serial number with the fail reason chosen for it.
 */
namespace BrateNex.ClassLibrary.ProductionModels.Lamps;
public class LampProcessResultModel
{
    public int SerialNumber { get; set; }
    public string SelectedFailReason { get; set; }
}
