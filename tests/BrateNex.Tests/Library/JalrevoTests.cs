using BrateNex.ClassLibrary.InstrumentModels.Jalrevo;
using BrateNex.Connectivity.Services.Jalrevo;
using BrateNex.Library.Pages.Jalrevo;
using BrateNex.Tests.Connectivity;
using Bunit;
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
    }

    [Fact]
    public async Task DatalogsChartTheGeneratedPeaks()
    {
        await using var ctx = new AppContext();
        var page = ctx.Render<JalrevoDatalogs>();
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
        await using var ctx = new AppContext();
        var frames = new List<JalrevoDataPacket>();
        ctx.Services.GetRequiredService<IJalrevoConnectionManager>().SensorModuleRxDataEvent += (_, packet) => { lock (frames) frames.Add(packet); };
        var page = ctx.Render<JalrevoDebug>();
        _ = page.FindAll("button").First(b => b.TextContent.Trim() == "Connect").ClickAsync(new());
        page.WaitForAssertion(() => Assert.Contains("BSME-0042", page.Markup), TimeSpan.FromSeconds(10));

        // The module damages every fourth readings frame; those are refused, so every Pressure 1 is sane.
        page.WaitForAssertion(() => Assert.True(frames.Count(f => f.Command == JALREVO_CMD.FIRMWARE_DATA) >= 5), TimeSpan.FromSeconds(20));
        lock (frames)
            Assert.All(frames.Where(f => f.Command == JALREVO_CMD.FIRMWARE_DATA), f => Assert.InRange(BitConverter.ToSingle(f.Data, 0), 1000, 1030));
        page.WaitForAssertion(() => Assert.Contains("mV (on)", page.Markup));
        Assert.Contains(frames, f => f.Command == JALREVO_CMD.ACK_DATA_PACKET);
        await page.FindAll("button").First(b => b.TextContent.Trim() == "Disconnect").ClickAsync(new());
    }
}
