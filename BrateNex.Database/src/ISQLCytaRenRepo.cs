/*
 * Groups the per-area repositories behind one interface, so a caller can reach each store from a
 * single injected object; every property is get-only.
 */
using BrateNex.Database.Interfaces;
using BrateNex.Database.Interfaces.Jalrevo;
using BrateNex.Database.Interfaces.IONConnect;

namespace BrateNex.Database
{
    public interface ISQLCytaRenRepo
    {
        IInstrumentRepo Instruments { get; }
        IPantherSettingsRepo PantherSettings { get; }

        IPantherGastableRepo PantherGastable { get; }

        IPantherCalibrationRepo PantherCalibration { get; }

        IPantherMasterDatalogRepo PantherMasterDatalogs { get; }

        IIONConnectRepo IONConnectTelemetry { get; }

        ISensorModuleRepo SensorModuleDatalogs { get; }
    }
}
