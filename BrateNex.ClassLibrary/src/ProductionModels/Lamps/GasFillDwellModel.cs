/*
 * Carries a layout and three dwell values, all held as strings rather than numbers.
 */
namespace BrateNex.ClassLibrary.ProductionModels.Lamps;
public  class GasFillDwellModel
{
    public string Layout { get; set; }
    public string FirstDwell { get; set; }
    public string SecondDwell { get; set; }
    public string ThirdDwell { get; set; }
}
