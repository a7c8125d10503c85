using BrateNex.ClassLibrary.InstrumentModels.ConnectION;
using BrateNex.Connectivity.Services;
using BrateNex.FileStorage;
using BrateNex.Library.Pages.ConnectION;
using BrateNex.Library.Shared;
using BrateNex.Tests.Connectivity;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;

namespace BrateNex.Tests.Library;

[Collection("Instruments")]
public class IonConnectPageTests
{
    [Fact]
    public async Task FirmwareUpdateRunsThroughTheBootloaderToTheEnd()
    {
        await using var ctx = new AppContext();
        var words = Enumerable.Range(0, 130).SelectMany(i => BitConverter.GetBytes(0x20000000u + (uint)i)).ToArray();
        await ctx.Services.GetRequiredService<IFileService>().ConnectIONStorageHelper.SaveFirmwareFile(words, "1.10");
        // With no board connected the page still opens.
        Assert.Contains("Update firmware", ctx.Render<ConnectIONSettings>().Markup);
        ctx.Services.GetRequiredService<IConnectionManager>().ConnectedConnectION =
            new ConnectIONMetaData { SerialNo = "xxxxx-xxxxx", SlaveID = 1, COMPortName = InstrumentCollection.IonConnectPort, InBootloader = true };

        var menu = ctx.Render<NavMenu>();
        var page = ctx.Render<ConnectIONSettings>();
        // The click waits on the dialogs the page opens, so it is not awaited here.
        _ = page.FindAll("button").Single(b => b.TextContent.Trim() == "Update firmware").ClickAsync(new());
        ctx.Dialogs.WaitForAssertion(() => Assert.Contains("Cancel", ctx.Dialogs.Markup));
        await ctx.Dialogs.FindAll("button").Single(b => b.TextContent.Trim() == "OK").ClickAsync(new());

        // The end dialog has OK alone: it opens only after every block was acknowledged.
        ctx.Dialogs.WaitForAssertion(() =>
        {
            Assert.DoesNotContain("Cancel", ctx.Dialogs.Markup);
            Assert.Contains("OK", ctx.Dialogs.Markup);
        }, TimeSpan.FromSeconds(20));
        // Closing it drops the board, and the menu goes back to the instrument selection.
        await ctx.Dialogs.FindAll("button").Single(b => b.TextContent.Trim() == "OK").ClickAsync(new());
        menu.WaitForAssertion(() => Assert.EndsWith("/instrumentselection", ctx.Services.GetRequiredService<NavigationManager>().Uri));
    }
}
