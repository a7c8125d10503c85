/*
 * Builds one database context from a path and exposes a set of repositories that all wrap that
 * same context, so their tracked entities and SaveChanges calls are shared. The constructor wires
 * up the repositories first and then applies pending migrations, swallowing any failure so the
 * object is still returned.
 */
using BrateNex.Database.Contexts;
using BrateNex.Database.Interfaces;
using BrateNex.Database.Interfaces.Jalrevo;
using BrateNex.Database.Interfaces.IONConnect;
using BrateNex.Database.Repos;
using Microsoft.EntityFrameworkCore;

namespace BrateNex.Database
{
    public class SQLCytaRenRepo : ISQLCytaRenRepo
    {
        private IonDatabaseContext _context;

        public SQLCytaRenRepo(string path)
        {
            // The path is passed as the single element of the args array the factory receives.
            _context = new IonDatabaseContextFactory().CreateDbContext(new[] { path });

            //assing the interfaces to the repos
            Instruments = new InstrumentRepo(_context);
            PantherSettings = new PantherSettingsRepo(_context);
            PantherGastable = new PantherGastableRepo(_context);
            PantherCalibration = new PantherCalibrationRepo(_context);
			PantherMasterDatalogs = new PantherMasterDatalogsRepo(_context);
			IONConnectTelemetry = new IONConnectRepo(_context);
            SensorModuleDatalogs = new SensorModuleRepo(_context);

            // Because exceptions here are caught and discarded, a failed migration is not reported
            // to the caller.
            try
            {
                //ensure migration script is applied to database
                _context.Database.Migrate();
            }
            catch
            {

            }
        }

        /// <summary>
        /// Each repository property is set only in the constructor.
        /// </summary>
        public IInstrumentRepo Instruments { get; private set; }

        public IPantherSettingsRepo PantherSettings { get; private set; }

        public IPantherGastableRepo PantherGastable { get; private set; }

        public IPantherCalibrationRepo PantherCalibration { get; private set; }
        public IPantherMasterDatalogRepo PantherMasterDatalogs { get; private set; }

        public IIONConnectRepo IONConnectTelemetry
        {
            get;
            private set;
        }

        public  ISensorModuleRepo SensorModuleDatalogs { get; private set; }
    }
}
