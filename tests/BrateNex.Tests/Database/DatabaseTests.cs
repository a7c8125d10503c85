/*
 * Runs the encrypted SQLite repository against a database file under the test app-data folder. The
 * tests cover encryption, upsert by key, settings marked as saved on the device, versioned gas
 * tables, calibrations, master datalogs with their readings, telemetry ranges and sensor-module
 * cycle logs. One static repository is shared by every test in the class, so each test uses its
 * own serials, names or dates to keep its rows apart.
 */
using System.Text;
using BrateNex.ClassLibrary.InstrumentModels.Jalrevo;
using BrateNex.Database;
using BrateNex.Database.Models.Common;
using BrateNex.Database.Models.Panther;
using BrateNex.Database.Models.ZalbeVex;
using BrateNex.Database.Utilities;
using Microsoft.Data.Sqlite;

namespace BrateNex.Tests.Database;

[Collection("AppData")]
public class DatabaseTests
{
    /// <summary>
    /// Static, so every test reuses the same repository and file.
    /// </summary>
    static readonly SQLCytaRenRepo Repo = new(PathDB.GetPath("IonDatabaseEn.db"));

    [Fact]
    public async Task DatabaseFileIsEncrypted()
    {
        // The upsert first makes sure the file exists and holds data.
        await Repo.Instruments.UpsertAsync(new InstrumentDbModel { SerialNumber = "ENC-1" });
        var path = PathDB.GetPath("IonDatabaseEn.db");
        // The path must resolve inside the test folder, not the real app data.
        Assert.StartsWith(TestAppData.Folder, path);
        var head = new byte[16];
        using (var f = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) f.ReadExactly(head);
        // A plain SQLite file starts with this 16-byte header, so a different start shows the file
        // is encrypted.
        Assert.NotEqual("SQLite format 3\0", Encoding.ASCII.GetString(head));
        using var plain = new SqliteConnection($"Data Source={path};Mode=ReadOnly");
        plain.Open();
        using var cmd = plain.CreateCommand();
        cmd.CommandText = "SELECT count(*) FROM Instruments";
        // Opening without the key can succeed, but the first query must fail with a
        // SqliteException.
        Assert.ThrowsAny<SqliteException>(() => cmd.ExecuteScalar());
    }

    [Fact]
    public async Task InstrumentUpsertUpdatesBySerial()
    {
        await Repo.Instruments.UpsertAsync(new InstrumentDbModel { SerialNumber = "P-100", CustomName = "first" });
        // A second upsert with the same serial updates the row instead of adding one.
        await Repo.Instruments.UpsertAsync(new InstrumentDbModel { SerialNumber = "P-100", CustomName = "second" });
        var all = (await Repo.Instruments.GetListAsync()).Where(x => x.SerialNumber == "P-100").ToList();
        Assert.Single(all);
        Assert.Equal("second", (await Repo.Instruments.GetAsync("P-100")).CustomName);
        // An unknown serial gives null.
        Assert.Null(await Repo.Instruments.GetAsync("missing"));
    }

    [Fact]
    public async Task PantherSettingsMarksFilesSavedOnDevice()
    {
        await Repo.PantherSettings.UpsertAsync(new PantherSettingsDbModel { SerialNumber = "P-200", ConfigName = "cfgA" });
        await Repo.PantherSettings.UpsertAsync(new PantherSettingsDbModel { SerialNumber = "P-200", ConfigName = "cfgB" });
        // GetAsync returns nothing until a configuration is marked active, even though the names
        // are stored.
        Assert.Null(await Repo.PantherSettings.GetAsync("P-200"));
        Assert.True(await Repo.PantherSettings.CheckForExistingConfigurationName("cfgA", "P-200"));
        // Marking cfgA as a file saved on the device makes it the one GetAsync returns.
        await Repo.PantherSettings.UpdateWithActiveSettingsFiles(new List<string> { "cfgA" }, "P-200");
        Assert.Equal("cfgA", (await Repo.PantherSettings.GetAsync("P-200")).ConfigName);
        Assert.Contains("cfgA", await Repo.PantherSettings.GetConfigurationNames());
    }

    [Fact]
    public async Task GastableLatestVersion()
    {
        await Repo.PantherGastable.UpsertAsync(new PantherGastableDbModel { Version = 0.25, FileName = "g025", GasTableFile = new byte[] { 1, 2 } });
        await Repo.PantherGastable.UpsertAsync(new PantherGastableDbModel { Version = 0.5, FileName = "g05" });
        // The check is "at least" rather than "equal", because rows with higher versions may
        // already be in the shared file.
        Assert.True(await Repo.PantherGastable.GetLatestVersionAsync() >= 0.5);
        // Rows are keyed by version, and their bytes come back unchanged.
        Assert.Equal(new byte[] { 1, 2 }, (await Repo.PantherGastable.GetAsync(0.25)).GasTableFile);
    }

    [Fact]
    public async Task CalibrationsAddCheckAndRemove()
    {
        await Repo.PantherCalibration.UpsertAsync(new PantherCalibrationDbModel { CalibrationName = "cal1", InstrumentSerialNumber = "P-300", CalGas = "Isobutylene" });
        // This existence check is synchronous, unlike the other calls.
        Assert.True(Repo.PantherCalibration.CheckForExistingGascheckCalibrationFile("cal1", "P-300"));
        Assert.Single(await Repo.PantherCalibration.GetAllGascheckCalibrations("P-300"));
        Assert.True(await Repo.PantherCalibration.RemoveAsync("cal1", "P-300"));
        Assert.False(Repo.PantherCalibration.CheckForExistingGascheckCalibrationFile("cal1", "P-300"));
    }

    [Fact]
    public async Task MasterDatalogKeepsItsReadings()
    {
        var start = new DateTime(2025, 1, 2, 3, 4, 5);
        var master = new PantherMasterDatalogDbModel { SerialNumber = "P-400", StartTime = start, Name = "log1" };
        master.Datalogs.Add(new PantherDatalogDbModel { TimeStamp = "03:04:05", Reading = 1.5 });
        master.Datalogs.Add(new PantherDatalogDbModel { TimeStamp = "03:04:06", Reading = 2.5 });
        // Upserting the master also saves its child readings.
        Assert.True(await Repo.PantherMasterDatalogs.UpsertRangeAsync(new List<PantherMasterDatalogDbModel> { master }));
        Assert.True(Repo.PantherMasterDatalogs.CheckIfMasterDatalogExists("P-400", start));
        // Upserting the same serial and start time again updates the name but keeps the two
        // readings already stored.
        Assert.True(await Repo.PantherMasterDatalogs.UpsertSingleAsync(new PantherMasterDatalogDbModel { SerialNumber = "P-400", StartTime = start, Name = "log2" }));
        var loaded = await Repo.PantherMasterDatalogs.GetWithDatalogs("P-400", start);
        // Readings are sorted by timestamp first, since the order they load in isn't fixed.
        Assert.Equal(new[] { 1.5, 2.5 }, loaded.Datalogs.OrderBy(d => d.TimeStamp).Select(d => d.Reading));
        Assert.Equal("log2", loaded.Name);
        // This delete takes the start time before the serial, the reverse of the other calls.
        Assert.True(await Repo.PantherMasterDatalogs.DeleteAsync(start, "P-400"));
        Assert.False(Repo.PantherMasterDatalogs.CheckIfMasterDatalogExists("P-400", start));
    }

    [Fact]
    public async Task IONConnectTelemetryByDateRangeAndDelete()
    {
        var t0 = new DateTime(2030, 5, 1, 12, 0, 0);
        var records = Enumerable.Range(0, 3).Select(i => new IONConnectTelemetry { SerialNo = "ION-1", TimeStamp = t0.AddMinutes(i), PPB = i }).ToList();
        Assert.True(await Repo.IONConnectTelemetry.UpsertRecords(records));
        // Records sit at minutes 0, 1 and 2. The range from minute 0 to minute 1 returns two, so
        // both ends are inclusive.
        var found = await Repo.IONConnectTelemetry.GetByDateTime(t0, t0.AddMinutes(1));
        Assert.Equal(2, found.Count);
        Assert.True(await Repo.IONConnectTelemetry.DeleteRecords(found));
        // After the two found records are deleted, only the minute-2 record is left within the
        // hour.
        Assert.Single(await Repo.IONConnectTelemetry.GetByDateTime(t0, t0.AddHours(1)));
        // Deleting an empty list reports false.
        Assert.False(await Repo.IONConnectTelemetry.DeleteRecords(new List<IONConnectTelemetry>()));
    }

    [Fact]
    public async Task SensorModuleCycleLogsKeepTheirDatalogs()
    {
        var header = new BenzeneCycleHeader { SerialNo = "BSME-1", StartTime = new DateTime(2031, 1, 3, 23, 0, 0), EndTime = new DateTime(2031, 1, 5, 1, 0, 0) };
        header.Datalogs.Add(new BenzeneCycleDatalog { TimeStamp = header.StartTime, PID1_mV = 3 });
        Assert.True(await Repo.SensorModuleDatalogs.UpsertRecords(new List<BenzeneCycleHeader> { header }));
        // The header ends at 01:00 on the last day, yet a range ending at midnight that day finds
        // it. So the end time isn't compared as an exact instant.
        var found = await Repo.SensorModuleDatalogs.GetByDateTime(new DateTime(2031, 1, 3), new DateTime(2031, 1, 5));
        Assert.Single(found);
        // A range ending a day earlier misses the header although it still covers the start time,
        // so the end also decides the match.
        Assert.Empty(await Repo.SensorModuleDatalogs.GetByDateTime(new DateTime(2031, 1, 3), new DateTime(2031, 1, 4)));
    }
}
