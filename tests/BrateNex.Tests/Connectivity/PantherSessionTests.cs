/*
 * Drives whole Panther sessions against the simulated instrument through the application's
 * services and Blazor pages rendered with bUnit. A shared helper discovers the Panther, connects
 * and waits for the connection manager's sync event. The tests then download and delete datalogs,
 * use the datalogs, settings and firmware pages, and check the navigation menu. Files written
 * during sync are read back through the file service, and each test ends by disconnecting through
 * the concrete ConnectionManager.
 */
using BrateNex.ClassLibrary.InstrumentModels.Panther;
using BrateNex.Connectivity.Models.Panther;
using BrateNex.Connectivity.Services;
using BrateNex.FileStorage;
using BrateNex.Library.Shared;
using BrateNex.Library.Services;
using AppContext = BrateNex.Tests.Library.AppContext;
using Bunit;
using Microsoft.Extensions.DependencyInjection;

namespace BrateNex.Tests.Connectivity;

[Collection("Instruments")]
public class PantherSessionTests
{
    /// <summary>
    /// Builds a fresh application context, finds and connects the Panther, and returns only after
    /// the manager reports the sync done. The caller owns the returned context and must dispose it.
    /// </summary>
    static async Task<(AppContext ctx, IConnectionManager manager)> ConnectAndSync()
    {
        var ctx = new AppContext();
        var manager = ctx.Services.GetRequiredService<IConnectionManager>();
        var sps = manager.SerialPortManager.PantherSPS;
        var found = new TaskCompletionSource<Tuple<string, string>>();
        // Both handlers go on before discovery starts, since discovery and sync fire during the
        // awaited calls or soon after.
        sps.PantherDiscoveredEvent += (_, port) => found.TrySetResult(port);
        var synced = new TaskCompletionSource<PantherConnectionData>();
        manager.PantherSyncedEvent += (_, panther) => synced.TrySetResult(panther);
        await sps.FindPantherCOMPort();
        var (serial, port) = await found.Task.WaitAsync(TimeSpan.FromSeconds(10));
        await sps.ConnectToPanther(port, serial);
        // Syncing takes longer than connecting, so this wait is three times as long.
        await synced.Task.WaitAsync(TimeSpan.FromSeconds(30));
        return (ctx, manager);
    }

    [Fact]
    public async Task ConnectSyncsAndDownloadsADatalog()
    {
        var (ctx, manager) = await ConnectAndSync();
        await using var _ = ctx;
        var panther = manager.ConnectedPanther;
        Assert.Equal("PA100234", panther.SerialNo);
        var files = ctx.Services.GetRequiredService<IFileService>().PantherStorageHelper;
        // Sync has already stored the settings, operators and work objects under the serial
        // number.
        Assert.Equal("Default", (await files.LoadPantherSettings("PA100234")).ConfigName);
        Assert.Contains("Operator 1", await files.LoadPantherOperators("PA100234"));
        Assert.Contains("Zone A", await files.LoadPantherWorkObjs("PA100234"));

        var first = panther.AvailableDatalogs.First(d => d.StartTime == "01/12/2026 09:00:00");
        var downloaded = new TaskCompletionSource();
        manager.PantherDatalogDownloader.PantherDatalogsDownloadedEvent += (_, _) => downloaded.TrySetResult();
        // Only StartTime is set on the request model, and that is enough to select the log.
        await manager.PantherDatalogDownloader.DownloadPantherDatalogs([new PantherAvailableDatalogGridModel { StartTime = first.StartTime }], false);
        await downloaded.Task.WaitAsync(TimeSpan.FromSeconds(30));
        var readings = await files.LoadPantherDatalog("PA100234", first.StartTime);
        // The downloaded log holds 120 readings.
        Assert.Equal(120, readings.Count);
        // The second reading is stamped ten seconds after the start.
        Assert.Equal("01/12/2026 09:00:10", readings[1].TimeStamp);
        // A downloaded log drops out of the list of logs still on the device.
        Assert.DoesNotContain(panther.AvailableDatalogs, d => d.StartTime == first.StartTime);

        var deleted = new List<string>();
        var bothDeleted = new TaskCompletionSource();
        // The delete event fires once per log, and the source completes when the second one
        // arrives.
        manager.PantherDatalogDownloader.PantherDatalogDeletedEvent += (_, log) => { deleted.Add(log.StartTime); if (deleted.Count == 2) bothDeleted.TrySetResult(); };
        await manager.PantherDatalogDownloader.DeletePantherDatalogs([new() { StartTime = first.StartTime }, new() { StartTime = "02/12/2026 14:30:00" }]);
        await bothDeleted.Task.WaitAsync(TimeSpan.FromSeconds(10));
        // Logs are deleted in the order they were requested.
        Assert.Equal([first.StartTime, "02/12/2026 14:30:00"], deleted);
        // The disconnect method isn't on the interface, so the manager is cast to
        // ConnectionManager.
        await ((ConnectionManager)manager).DisconnectFromActivePantherAsync();
    }

    [Fact]
    public async Task NavMenuShowsPantherPagesAfterConnectingAndInstrumentSelectionAfterDisconnect()
    {
        await using var ctx = new AppContext();
        var menu = ctx.Render<NavMenu>();
        // Selecting the Panther opens a dialog that lists discovered instruments by serial number.
        // The call runs on the renderer's dispatcher.
        await menu.InvokeAsync(() => ctx.Services.GetRequiredService<IInstrumentSelectionService>().SetActiveInstrument(PantherEnums.Instrument.PANTHER));
        ctx.Dialogs.WaitForAssertion(() => Assert.Contains("PA100234", ctx.Dialogs.Markup), TimeSpan.FromSeconds(15));
        await ctx.Dialogs.FindAll("td").First(td => td.TextContent.Contains("PA100234")).ClickAsync(new());
        // The Connect click's task is discarded, and the menu is polled for the result instead.
        _ = ctx.Dialogs.FindAll("button").Single(b => b.TextContent.Trim() == "Connect").ClickAsync(new());
        // The settings link appears once connection and sync finish, which is allowed up to 30 s.
        menu.WaitForAssertion(() => Assert.Contains("/panthersettings", menu.Markup), TimeSpan.FromSeconds(30));
        Assert.Contains("Panther - PA100234", menu.Markup);

        var manager = (ConnectionManager)ctx.Services.GetRequiredService<IConnectionManager>();
        await manager.DisconnectFromActivePantherAsync();
        menu.WaitForAssertion(() => Assert.DoesNotContain("/panthersettings", menu.Markup), TimeSpan.FromSeconds(10));
        // After disconnecting, the menu shows the instrument selection link again and the
        // navigation address moves there.
        Assert.Contains("href=\"/instrumentselection\"", menu.Markup);
        Assert.EndsWith("/instrumentselection", ctx.Services.GetRequiredService<Microsoft.AspNetCore.Components.NavigationManager>().Uri);
    }

    [Fact]
    public async Task DatalogsPageListsADownloadedLogAtOnceAndDeletesTheTickedOne()
    {
        var (ctx, manager) = await ConnectAndSync();
        await using var session = ctx;
        const string start = "03/12/2026 08:15:00";
        var page = ctx.Render<BrateNex.Library.Pages.Panther.PantherDatalogs>();
        // Ticking the instrument's row is what enables Download.
        await page.Find("tr:has(td:contains('PA100234')) input[type=checkbox]").ChangeAsync(new() { Value = true });

        // The click opens a dialog listing the logs on the Panther. Its task is discarded while
        // the dialog is polled.
        _ = page.FindAll("button").Single(b => b.TextContent.Trim() == "Download").ClickAsync(new());
        ctx.Dialogs.WaitForAssertion(() => Assert.Contains(start, ctx.Dialogs.Markup), TimeSpan.FromSeconds(10));
        await ctx.Dialogs.Find($"tr:has(td:contains('{start}')) input[type=checkbox]").ChangeAsync(new() { Value = true });
        var downloaded = new TaskCompletionSource();
        manager.PantherDatalogDownloader.PantherDatalogsDownloadedEvent += (_, _) => downloaded.TrySetResult();
        await ctx.Dialogs.FindAll("button").Single(b => b.TextContent.Trim() == "Download").ClickAsync(new());
        await downloaded.Task.WaitAsync(TimeSpan.FromSeconds(30));
        await ctx.Dialogs.Find(".mud-dialog .mud-button-close").ClickAsync(new());
        // Once the dialog is closed after the download event, the page must list the new log
        // without a reload.
        page.WaitForAssertion(() => Assert.Contains(start, page.Markup), TimeSpan.FromSeconds(10));

        await page.Find($"tr:has(td:contains('{start}')) input[type=checkbox]").ChangeAsync(new() { Value = true });
        // Ticking a downloaded log draws its chart, seen as the data-series attribute.
        page.WaitForAssertion(() => Assert.Contains("data-series=", page.Markup));
        await page.FindAll("button").Single(b => b.TextContent.Trim() == "Delete").ClickAsync(new());
        // Delete removes the row and the chart, and the stored log can no longer be loaded.
        page.WaitForAssertion(() => Assert.DoesNotContain(start, page.Markup));
        Assert.DoesNotContain("data-series=", page.Markup);
        Assert.Null(await ctx.Services.GetRequiredService<IFileService>().PantherStorageHelper.LoadPantherMasterDatalog("PA100234", start));
        await ((ConnectionManager)manager).DisconnectFromActivePantherAsync();
    }

    [Fact]
    public async Task SettingsPageSendsTheSettingsInChunksToTheEnd()
    {
        var (ctx, manager) = await ConnectAndSync();
        await using var _ = ctx;
        var snackbars = ctx.Render<MudBlazor.MudSnackbarProvider>();
        var page = ctx.Render<BrateNex.Library.Pages.Panther.PantherSettings>();
        page.WaitForAssertion(() => Assert.Contains("Update Panther", page.Markup), TimeSpan.FromSeconds(10));
        // Last picks the innermost element with this text, since the selector also matches the
        // elements that wrap it.
        await page.FindAll("button, div, span").Last(e => e.TextContent.Trim() == "Update Panther").ClickAsync(new());
        // Success shows as a snackbar, so a provider is rendered next to the page.
        snackbars.WaitForAssertion(() => Assert.Contains("Config sent", snackbars.Markup), TimeSpan.FromSeconds(20));
        await ((ConnectionManager)manager).DisconnectFromActivePantherAsync();
    }

    [Fact]
    public async Task FirmwarePageRebootsIntoTheBootloaderAndSendsTheFirmware()
    {
        var (ctx, manager) = await ConnectAndSync();
        await using var _ = ctx;
        // Builds 150 four-byte words, each 0x08001000 plus its index, in machine byte order. In
        // 64-word packets that makes three transfers of 64, 64 and 22 words.
        var words = Enumerable.Range(0, 150).SelectMany(i => BitConverter.GetBytes(0x08001000u + (uint)i)).ToArray();
        await ctx.Services.GetRequiredService<IFileService>().PantherStorageHelper.SaveFirmwareFile(words, "2.9");
        var page = ctx.Render<BrateNex.Library.Pages.Panther.PantherFirmware>();
        // The highest stored version is what the Panther should report after the update.
        var version = ctx.Services.GetRequiredService<IFileService>().PantherStorageHelper.GetFirmwareVersions().Max();
        await page.FindAll("div, button, span").Last(e => e.TextContent.Trim() == "Write firmware").ClickAsync(new());
        // A transfer under way holds the user on the page.
        var nav = ctx.Services.GetRequiredService<Microsoft.AspNetCore.Components.NavigationManager>();
        var at = nav.Uri;
        await page.InvokeAsync(() => nav.NavigateTo("/instrumentselection"));
        // Navigation attempted during the transfer leaves the address unchanged.
        Assert.Equal(at, nav.Uri);

        // The page polls for the rebooted Panther every 10 s, then sends the firmware in 64-word packets.
        page.WaitForAssertion(() =>
        {
            Assert.Contains("100%", page.Markup);
            // The update is done when the page shows 100% and the manager no longer reports it as
            // busy, allowed up to 60 s.
            Assert.False(manager.PantherFirmwareUpdateBusy);
        }, TimeSpan.FromSeconds(60));

        var sps = manager.SerialPortManager.PantherSPS;
        var identity = new TaskCompletionSource<PantherMetaData>();
        sps.PantherConnectedUSBEvent += (_, meta) => identity.TrySetResult(meta);
        // After the update the Panther restarts out of its bootloader.
        var back = false;
        // Polls the port up to ten times at half-second steps, about 5 s in all, for the restarted
        // Panther.
        for (int i = 0; i < 10 && !back; i++)
        {
            await Task.Delay(500);
            back = await sps.CheckCOMPort();
        }
        Assert.True(back);
        // The reconnect uses the port that CheckCOMPort found.
        await sps.ConnectToPanther(sps.ActiveCOMPort, "PA100234");
        var meta = await identity.Task.WaitAsync(TimeSpan.FromSeconds(10));
        // The reported firmware version must equal the one just written.
        Assert.Equal(version, meta.FirmwareVersion);
        Assert.Equal("false", meta.InBootloaderMode);
        await ((ConnectionManager)manager).DisconnectFromActivePantherAsync();
    }
}
