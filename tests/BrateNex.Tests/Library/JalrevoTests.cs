/*
 * Renders the Jalrevo pages against the services AppContext registers and checks the values they
 * show from the mock unit. JalrevoTests only reads markup. JalrevoDebugTests connects to the
 * sensor module, gathers the packets raised on SensorModuleRxDataEvent, and waits for a measuring
 * cycle to be stored in the repository. The two classes sit in different collections, so the debug
 * test never runs at the same time as other tests in the Instruments collection.
 */
using BrateNex.ClassLibrary.InstrumentModels.Jalrevo;
using BrateNex.Connectivity.Services.Jalrevo;
using BrateNex.Database;
using BrateNex.Library.Pages.Jalrevo;
using BrateNex.Tests.Connectivity;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;

namespace BrateNex.Tests.Library;

[Collection("AppData")]
public class JalrevoTests
{
    [Fact]
    public async Task SummaryShowsTheMockUnit()
    {
        await using var ctx = new AppContext();
        var page = ctx.Render<JalrevoSummary>();
        Assert.Contains("1234567890", page.Markup);
        Assert.Contains("Test Gas Table", page.Markup);
    }

    [Fact]
    public async Task SettingsShowTheMockChoices()
    {
        await using var ctx = new AppContext();
        var page = ctx.Render<JalrevoSettings>();
        Assert.Contains("Analysis (single)", page.Markup);
        Assert.Contains("Isobutylene", page.Markup);
    }

    [Fact]
    public async Task GastableListsTheGeneratedGases()
    {
        await using var ctx = new AppContext();
        var page = ctx.Render<JalrevoGastable>();
        Assert.Contains("Hydrogen", page.Markup);
        Assert.Contains("Argon", page.Markup);
    }

    [Fact]
    public async Task ServiceListsTheFleet()
    {
        await using var ctx = new AppContext();
        var page = ctx.Render<JalrevoService>();
        Assert.Contains("SN-100001", page.Markup);
        Assert.Contains("Unit 7", page.Markup);

        // The first input filters by serial regardless of case: the lowercase sn-100007 still
        // keeps SN-100007 and drops SN-100001.
        await page.FindAll("input")[0].InputAsync(new ChangeEventArgs { Value = "sn-100007" });
        Assert.Contains("SN-100007", page.Markup);
        Assert.DoesNotContain("SN-100001", page.Markup);
        await page.FindAll("input")[0].InputAsync(new ChangeEventArgs { Value = "" });
        // With the serial filter cleared, the second input filters by name: Unit 12 keeps
        // SN-100012 and drops SN-100007.
        await page.FindAll("input")[1].InputAsync(new ChangeEventArgs { Value = "Unit 12" });
        Assert.Contains("SN-100012", page.Markup);
        Assert.DoesNotContain("SN-100007", page.Markup);
    }

    [Fact]
    public async Task DatalogsChartTheGeneratedPeaks()
    {
        await using var ctx = new AppContext();
        var page = ctx.Render<JalrevoDatalogs>();
        // The chart appears only after its data loads, so the check retries until series markup is
        // present; the circle elements are its plotted points.
        page.WaitForAssertion(() => Assert.Contains("data-series=", page.Markup));
        Assert.Contains("<circle", page.Markup);
    }
}

[Collection("Instruments")]
public class JalrevoDebugTests
{
    [Fact]
    public async Task DebugPageConnectsToTheSensorModuleAndShowsItsReadings()
    {
        // This is taken before the context starts, so the saved cycle can be told from older
        // records by its start time.
        var since = DateTime.Now;
        await using var ctx = new AppContext();
        var frames = new List<JalrevoDataPacket>();
        // Packets arrive off the test thread, so the list is locked both here and where it is
        // read.
        ctx.Services.GetRequiredService<IJalrevoConnectionManager>().SensorModuleRxDataEvent += (_, packet) => { lock (frames) frames.Add(packet); };
        var page = ctx.Render<JalrevoDebug>();
        // The click is not awaited; the test waits for the module's serial in the markup instead,
        // for up to ten seconds.
        _ = page.FindAll("button").First(b => b.TextContent.Trim() == "Connect").ClickAsync(new());
        page.WaitForAssertion(() => Assert.Contains("BSME-0042", page.Markup), TimeSpan.FromSeconds(10));

        // The module damages every fourth readings frame; those are refused, so every Pressure 1 is sane.
        page.WaitForAssertion(() => Assert.True(frames.Count(f => f.Command == JALREVO_CMD.FIRMWARE_DATA) >= 5), TimeSpan.FromSeconds(20));
        lock (frames)
            Assert.All(frames.Where(f => f.Command == JALREVO_CMD.FIRMWARE_DATA), f => Assert.InRange(BitConverter.ToSingle(f.Data, 0), 1000, 1030));
        page.WaitForAssertion(() => Assert.Contains("mV (on)", page.Markup));
        Assert.Contains(frames, f => f.Command == JALREVO_CMD.ACK_DATA_PACKET);

        // The module's cycle status is shown, and a whole cycle is saved at DONE under its serial.
        page.WaitForAssertion(() => Assert.Contains("Running", page.Markup), TimeSpan.FromSeconds(20));
        var cycles = ctx.Services.GetRequiredService<ISQLCytaRenRepo>().SensorModuleDatalogs;
        BenzeneCycleHeader saved = null;
        // Polls every half second for at most 60 tries, about thirty seconds, for a record that
        // started between since and now.
        for (int i = 0; i < 60 && (saved = (await cycles.GetAllRecords()).FirstOrDefault(c => c.StartTime >= since && c.StartTime <= DateTime.Now)) == null; i++)
            await Task.Delay(500);
        // If the poll runs out, saved stays null, and the null-conditional turns that into a
        // failed comparison rather than an exception.
        Assert.Equal("BSME-0042", saved?.SerialNo);
        await page.FindAll("button").First(b => b.TextContent.Trim() == "Disconnect").ClickAsync(new());
    }
}
