/*
 * Gathers the gas table, firmware and instrument registration web services behind one interface of
 * read-only properties.
 */
using BrateNex.Library.Services.ION_Connect;

namespace BrateNex.Library.Services.Panther.WebServices;

public interface IPantherWebService
{
    GastableWebService GastableWebService { get; }
    FirmwareWebService FirmwareWebService { get; }
    InstrumentRegistrationWebService InstrumentRegistrationWebService { get; }
}
