/*
 * Pairs a name with a flag that records whether it is selected.
 */
namespace BrateNex.ClassLibrary.Common.UI_Helpers
{
    public class SelectableItem
    {
        public string Name { get; set; }
        public bool IsSelected { get; set; }
    }
}
