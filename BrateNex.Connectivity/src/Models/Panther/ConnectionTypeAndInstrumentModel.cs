/*
 * Enumerates how a Panther instrument is linked (USB, BLE or not connected) and which Panther
 * model it is.
 */
using BrateNex.ClassLibrary.InstrumentModels.Panther;
using BrateNex.ClassLibrary.InstrumentModels;
using Newtonsoft.Json;

namespace BrateNex.Connectivity.Models.Panther
{
    public enum ConnectionType
    {
        USB,
        BLE,
        NOT_CONNECTED
    }
    public enum InstrumentModel
    {
        Panther_M,
        Panther_Pro,
        PantherBLE,
        Unknown
    }
}
