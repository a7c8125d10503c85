/*
 * Extends a BLE selection item with the Plugin.BLE device it stands for.
 */
using BrateNex.ClassLibrary.InstrumentModels.Jalrevo.UI;
using Plugin.BLE.Abstractions.Contracts;

namespace BrateNex.Library.Models.Jalrevo
{
    public class InstrumentBLEModel : BLESelectItem
    {
        public IDevice Device { get; set; }
    }
}
