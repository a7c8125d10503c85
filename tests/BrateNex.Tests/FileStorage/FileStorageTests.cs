/*
 * Checks that the file storage helpers save, list, load and delete data in the test app-data
 * folder, and how they handle missing, broken or unknown input. Every test reaches the helpers
 * through one FileService, so files left by one test stay on disk for the next.
 */
using BrateNex.ClassLibrary.AppModels;
using BrateNex.ClassLibrary.InstrumentModels.ConnectION;
using BrateNex.ClassLibrary.InstrumentModels.Panther;
using BrateNex.FileStorage;

namespace BrateNex.Tests.FileStorage;

/// <summary>
/// Tests in one xUnit collection run one after another, so they do not clash over the shared
/// app-data folder.
/// </summary>
[Collection("AppData")]
public class FileStorageTests
{
    readonly FileService files = new();

    [Fact]
    public async Task AppSettingsSaveLoadAndDefaultsWhenMissingOrBroken()
    {
        var helper = new AppSettingsStorageHelper();
        var path = Path.Combine(TestAppData.Folder, "AppSettings", "AppSettings.txt");
        File.Delete(path);
        var defaults = await helper.LoadAppSettings();
        Assert.Equal("en-GB", defaults.LanguageCode);
        Assert.Equal("false", defaults.TestMode);
        Assert.True(File.Exists(path));

        defaults.LanguageCode = "de-DE";
        Assert.True(await helper.SaveAppSettings(defaults));
        // A fresh helper has no state in memory, so this value must come from the file.
        Assert.Equal("de-DE", (await new AppSettingsStorageHelper().LoadAppSettings()).LanguageCode);
        Assert.Equal("de-DE", helper.CurrentCulture.Name);

        // The file no longer parses as JSON; the next load is expected to fall back to the
        // defaults and rewrite the file with them.
        await File.WriteAllTextAsync(path, "{ not json");
        Assert.Equal("en-GB", (await helper.LoadAppSettings()).LanguageCode);
        Assert.Contains("en-GB", await File.ReadAllTextAsync(path));
    }

    [Fact]
    public async Task ConnectIONPresetsSaveListLoadDelete()
    {
        var ion = files.ConnectIONStorageHelper;
        Assert.True(await ion.SaveConnectIONSettings(new ConnectIONSettingsSaveModel { BaudRate = 19200, AlarmThreshold = 2.5f }, "preset1"));
        Assert.Contains("preset1", ion.GetConnetIONSettingsNames());
        Assert.Equal(19200, (await ion.LoadConnectIONSettings("preset1")).BaudRate);

        Assert.True(await ion.SaveConnectIONCalibration(new ConnectIONCalibrationModel { Span1 = 100 }, "cal1"));
        Assert.Contains("cal1", ion.GetConnetIONCalibrationNames());
        Assert.Equal(100, (await ion.LoadConnectIONCalibration("cal1")).Span1);
        // The delete must also make a later load return null rather than stale data.
        Assert.True(ion.DeleteConnectIONFile("cal1"));
        Assert.DoesNotContain("cal1", ion.GetConnetIONCalibrationNames());
        Assert.Null(await ion.LoadConnectIONCalibration("cal1"));
    }

    [Fact]
    public async Task FirmwareVersionsAreListedAndReadAsWords()
    {
        var ion = files.ConnectIONStorageHelper;
        // Bytes are read back as 4-byte words: ten bytes give {1, 2}, and the trailing two bytes
        // do not form a word.
        Assert.True(await ion.SaveFirmwareFile(new byte[] { 1, 0, 0, 0, 2, 0, 0, 0, 9, 9 }, "1.20"));
        Assert.True(await ion.SaveFirmwareFile(new byte[] { 1, 0, 0, 0 }, "1.05"));
        // "1.20" is the newest version because 1.20 is greater than 1.05.
        Assert.Equal("1.20", ion.GetLatestFirmwareVersion());
        Assert.Contains(1.2f, ion.GetFirmwareVersions());
        // The file was saved as "1.20", so asking for "1.2" finds it only if versions are matched
        // as numbers.
        Assert.Equal(new uint[] { 1, 2 }, await ion.ReadFirmwareFile("1.2"));
        Assert.Empty(await ion.ReadFirmwareFile("9.99"));

        var panther = files.PantherStorageHelper;
        Assert.True(await panther.SaveFirmwareFile(new byte[] { 5, 0, 0, 0 }, "2.5"));
        Assert.Contains("2.5", panther.GetFirmwareVersions());
        // In ordinal string order "2.5" sorts after "10.0", so "10.0" counts as latest only if
        // versions are compared as numbers.
        Assert.True(await panther.SaveFirmwareFile(new byte[] { 5, 0, 0, 0 }, "10.0"));
        Assert.Equal("10.0", panther.GetLatestFirmwareVersion());
        // The 10.0 file is removed so other tests do not see it as the latest version.
        File.Delete(Path.Combine(TestAppData.Folder, "PantherFirmware", "10.0.txt"));
        Assert.Equal(new uint[] { 5 }, await panther.ReadFirmwareFile("2.5"));
    }

    [Fact]
    public async Task PantherConfigsMetaDataOperatorsAndZones()
    {
        var panther = files.PantherStorageHelper;
        Assert.True(await panther.SavePantherConfig(new PantherSettings { Units = "ppm", Sensitivity = 2 }, "cfg1"));
        Assert.Contains("cfg1", panther.GetPantherConfigNames());
        Assert.Equal("ppm", (await panther.LoadPantherConfig("cfg1")).Units);
        Assert.True(panther.DeletePantherConfigFile("cfg1"));
        Assert.DoesNotContain("cfg1", panther.GetPantherConfigNames());

        Assert.True(await panther.SavePantherMetaData(new PantherMetaData { SerialNumber = "PA-1", FirmwareVersion = "1.2" }));
        Assert.Equal("1.2", (await panther.LoadPantherMetaData("PA-1")).FirmwareVersion);
        Assert.Null(await panther.LoadPantherMetaData("none"));

        await panther.SavePantherOperators(new List<string> { "Ann", "Bob" }, "PA-1");
        await panther.SavePantherWorkObjs(new List<string> { "Zone A" }, "PA-1");
        Assert.Equal(new[] { "Ann", "Bob" }, await panther.LoadPantherOperators("PA-1"));
        Assert.Equal(new[] { "Zone A" }, await panther.LoadPantherWorkObjs("PA-1"));
    }

    [Fact]
    public async Task MasterDatalogsAreListedForTheirOwnSerialOnly()
    {
        var panther = files.PantherStorageHelper;
        await panther.SavePantherMasterDatalog(new PantherMasterDatalogModel { StartTime = "01/12/2026 09:00:00" }, "SN1");
        await panther.SavePantherMasterDatalog(new PantherMasterDatalogModel { StartTime = "02/12/2026 09:00:00" }, "SN10");
        // Both datalogs exist, but only the SN1 one may be returned, so a plain prefix match on
        // the serial would fail here.
        Assert.Equal("01/12/2026 09:00:00", Assert.Single(await panther.GetMasterDatalogs("SN1")).StartTime);
    }

    [Fact]
    public async Task PantherExporterSavesThroughFileSaver()
    {
        var output = new StringWriter();
        // Console output is captured because the test expects the saved file's path to be printed
        // there.
        Console.SetOut(output);
        await files.PantherExporter.SaveFile(CancellationToken.None);
        var saved = Path.Combine(TestAppData.Exports, "test.txt");
        Assert.Equal("Hello from the Community Toolkit!", await File.ReadAllTextAsync(saved));
        Assert.Contains(saved, output.ToString());
    }
}
