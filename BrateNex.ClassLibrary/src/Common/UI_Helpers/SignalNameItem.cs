/*
 * Pairs a signal name with an integer strength value.
 */
namespace BrateNex.ClassLibrary.Common.UI_Helpers
{
    public class SignalNameItem
    {
        public int SignalStrength { get; set; }
        public string SignalName { get; set; }
	}
}
