/*
 * Declares the active Panther instrument, a method to change it, and an InstrumentChanged event
 * for change notifications.
 */
using System;
using BrateNex.ClassLibrary.InstrumentModels.Panther;

namespace BrateNex.Library.Services;

public interface IInstrumentSelectionService
{
    PantherEnums.Instrument ActiveInstrument { get; }
    event Action InstrumentChanged;
    void SetActiveInstrument(PantherEnums.Instrument instrument);
}
