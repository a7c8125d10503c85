/*
 * Holds the instrument the user picked and raises InstrumentChanged after each SetActiveInstrument
 * call, even when the same instrument is set again. Subscribers then read ActiveInstrument from
 * here.
 */
using BrateNex.ClassLibrary.InstrumentModels.Panther;
using BrateNex.Connectivity.Helpers;

namespace BrateNex.Library.Services
{
    public class InstrumentSelectionService : IInstrumentSelectionService
    {
        public PantherEnums.Instrument ActiveInstrument { get; private set; }

        public event Action InstrumentChanged;

        public void SetActiveInstrument(PantherEnums.Instrument instrument)
        {
            ActiveInstrument = instrument;
            NotifyInstrumentChanged();
        }

        private void NotifyInstrumentChanged()
        {
            InstrumentChanged?.Invoke();
        }
    }
}
