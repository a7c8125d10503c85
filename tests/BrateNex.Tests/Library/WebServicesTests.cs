/*
 * Starts the web services host on a free local port over a copy of the stub data folder, and
 * points services built as the program builds them at that host. It checks the firmware, gas
 * table, notice and package update checks. The firmware and gas table checks return true when they
 * store something new and false when asked again. A second test shows every check reporting
 * nothing when no server answers at the address.
 */
using BrateNex.App;
using BrateNex.Database;
using BrateNex.Library.Services.ION_Connect;
using BrateNex.Library.Services.Panther.WebServices;
using BrateNex.Library.Services.WebAPIs;
using BrateNex.PackageManager;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace BrateNex.Tests.Library;

[Collection("AppData")]
public class WebServicesTests
{
    /// <summary>
    /// Builds the program's services from configuration held in memory with the given base address,
    /// and returns a scope so scoped services resolve; the caller disposes it.
    /// </summary>
    static IServiceScope Program(string baseAddress)
    {
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
        {
            ["WebServices:Hosts:0"] = "service.example",
            ["WebServices:Hosts:1"] = "updates.example",
            ["WebServices:BaseAddress"] = baseAddress,
        }).Build();
        return new ServiceCollection().AddLogging().AddBrateNexServices(configuration).BuildServiceProvider().CreateScope();
    }

    [Fact]
    public async Task ChecksStoreWhatTheServerHoldsOnceThenReportNothingNew()
    {
        var data = Directory.CreateTempSubdirectory("webdata-").FullName;
        // The path is relative to the working directory. Copying the data keeps the files written
        // below out of the stubs themselves.
        foreach (var file in Directory.GetFiles("../../../../../stubs/WebServices/data", "*", SearchOption.AllDirectories))
        {
            var target = Path.Combine(data, Path.GetRelativePath("../../../../../stubs/WebServices/data", file));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(file, target);
        }
        // A test release above any version the test host can have.
        var installer = Path.Combine(data, "web", "QUADERENInstaller");
        File.WriteAllText(Path.Combine(installer, "TestVersion.txt"), "99.0.0.0");
        // Gives the announced version an installer file to download.
        File.Copy(Path.Combine(installer, "QUADEREN_1.1.0.0.msix"), Path.Combine(installer, "QUADEREN_99.0.0.0.msix"));
        // Port 0 lets the system pick a free port, and server.Urls then gives the address that was
        // bound.
        await using var server = WebServicesHost.Create(["--urls", "http://127.0.0.1:0", "--DataFolder", data]);
        await server.StartAsync();
        using var scope = Program(server.Urls.Single());
        var services = scope.ServiceProvider;
        var ion = services.GetRequiredService<IIONConnectWebService>().FirmwareWebService;
        var panther = services.GetRequiredService<IPantherWebService>();

        Assert.True(await ion.GetLatestWebFirmware());
        Assert.True(File.Exists(Path.Combine(TestAppData.Folder, "ConnectIONFirmware", "1.50.bin")));
        // The second call finds nothing newer than the 1.50.bin stored just before, so it returns
        // false.
        Assert.False(await ion.GetLatestWebFirmware());

        Assert.True(await panther.FirmwareWebService.GetLatestWebFirmware());
        Assert.True(File.Exists(Path.Combine(TestAppData.Folder, "PantherFirmware", "3.0.txt")));
        Assert.False(await panther.FirmwareWebService.GetLatestWebFirmware());

        Assert.True(await panther.GastableWebService.GetLatestWebGastable());
        // The stored gas table is looked up by version 1.1.
        Assert.NotNull(await services.GetRequiredService<ISQLCytaRenRepo>().PantherGastable.GetAsync(1.1));
        Assert.False(await panther.GastableWebService.GetLatestWebGastable());

        var notices = await services.GetRequiredService<SoftwareUpdateNotificationAPIService>().CheckSoftwareUpdates();
        // Order makes the check independent of the order in which the server sends the notices.
        Assert.Equal(["ION PC 1.1 released", "Panther firmware 3.0"], notices.Select(n => n.Title).Order());
        Assert.All(notices, n => Assert.NotEmpty(n.Image));

        var updater = services.GetRequiredService<IPackageUpdater>();
        var installed = Path.Combine(Path.GetTempPath(), "QUADEREN_99.0.0.0.msix");
        // Deleting the file first means it can exist afterwards only if UpdatePackage put it
        // there.
        File.Delete(installed);
        Assert.True(await updater.CheckPackageUpdate(true));
        await updater.UpdatePackage(SoftwarePlatform.WebApp);
        Assert.True(File.Exists(installed));
    }

    [Fact]
    public async Task ChecksReportNothingWhenTheServerIsDown()
    {
        // Port 9 on this machine has no server, and each check reports false or an empty list
        // instead of throwing.
        using var scope = Program("http://127.0.0.1:9");
        var services = scope.ServiceProvider;
        Assert.False(await services.GetRequiredService<IIONConnectWebService>().FirmwareWebService.GetLatestWebFirmware());
        Assert.False(await services.GetRequiredService<IPantherWebService>().GastableWebService.GetLatestWebGastable());
        Assert.Empty(await services.GetRequiredService<SoftwareUpdateNotificationAPIService>().CheckSoftwareUpdates());
    }
}
