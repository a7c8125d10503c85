using BrateNex.ClassLibrary.InstrumentModels.Jalrevo;
using BrateNex.Database.Models.Common;
using BrateNex.Database.Models.Panther;
using BrateNex.Database.Models.ZalbeVex;
using Microsoft.EntityFrameworkCore;

namespace BrateNex.Database.Contexts;

/// <summary>
/// EF Core context with one DbSet per top-level table. BenzeneCycleDatalog and
/// PantherDatalogDbModel have no DbSet here and exist as child tables behind foreign keys.
/// </summary>
public class IonDatabaseContext : DbContext
{
    public IonDatabaseContext(DbContextOptions<IonDatabaseContext> options) : base(options)
    {
    }

    public DbSet<InstrumentDbModel> Instruments { get; set; }
    public DbSet<PantherSettingsDbModel> PantherSettings { get; set; }
    public DbSet<PantherGastableDbModel> PantherGastable { get; set; }
    public DbSet<PantherCalibrationDbModel> PantherCalibrations { get; set; }
    public DbSet<PantherMasterDatalogDbModel> PantherMasterDatalogs { get; set; }
    public DbSet<IONConnectTelemetry> IONConnectTelemetry { get; set; }
    public DbSet<BenzeneCycleHeader> BenzeneCycleHeaders { get; set; }
}
