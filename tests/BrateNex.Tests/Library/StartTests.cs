/*
 * Renders Main with the providers turned off, because its layout brings its own. The tests check
 * the start page, the codes dialog that a typed F11 opens, and the pages offered with no
 * instrument. The F11 test first stores TestMode as false and feeds F11 through standard input. It
 * then saves a code and waits until the auth provider reports test mode before opening the tiles
 * page.
 */
using BrateNex.FileStorage;
using BrateNex.Library;
using BrateNex.Library.Auth;
using BrateNex.Library.Pages;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;

namespace BrateNex.Tests.Library;

[Collection("AppData")]
public class StartTests
{
    [Fact]
    public async Task StartPageShowsVersionAndLanguages()
    {
        await using var ctx = new AppContext(providers: false);
        var page = ctx.Render<Main>();
        page.WaitForAssertion(() => Assert.Contains("ION PC - v", page.Markup));
        // The language select opens on mouse down of its input control, and only then does its
        // list show the language names.
        page.Find(".mud-select .mud-input-control").MouseDown();
        page.WaitForAssertion(() => Assert.Contains("German (Germany)", page.Markup));
    }

    [Fact]
    public async Task F11CodesDialogSavingTestCodeShowsPantherTile()
    {
        var settings = new AppSettingsStorageHelper();
        var saved = await settings.LoadAppSettings();
        // This is saved before the context is built, so Main starts outside test mode.
        saved.TestMode = "false";
        await settings.SaveAppSettings(saved);
        // The app reads key chords from standard input, so this makes it see F11, which opens the
        // codes dialog.
        Console.SetIn(new StringReader("F11\n"));

        await using var ctx = new AppContext(providers: false);
        var main = ctx.Render<Main>();
        main.WaitForAssertion(() => Assert.NotEmpty(main.FindAll(".mud-dialog input")), TimeSpan.FromSeconds(10));
        // The dialog's second input takes the test code.
        await main.FindAll(".mud-dialog input")[1].ChangeAsync(new ChangeEventArgs { Value = "<TEST_MODE_CODE>" });
        await main.FindAll(".mud-dialog button").Single(b => b.TextContent.Trim() == "Save").ClickAsync(new());
        // The page signs in again with the saved codes; a page opened before that ends keeps the old state.
        var auth = ctx.Services.GetRequiredService<ICustomAuthStateProvider>();
        // Main signs in again only after Save, so the check waits for test mode instead of reading
        // it at once.
        main.WaitForAssertion(() => Assert.True(auth.IsTestMode()), TimeSpan.FromSeconds(10));

        var tiles = ctx.Render<InstrumentSelection>();
        tiles.WaitForAssertion(() =>
        {
            Assert.Contains("Panther", tiles.Markup);
            Assert.Contains("Sensor Module", tiles.Markup);
        }, TimeSpan.FromSeconds(10));
        // The code typed in is the value now held in the stored settings.
        Assert.Equal("<TEST_MODE_CODE>", (await settings.LoadAppSettings()).TestMode);
    }

    [Fact]
    public async Task PagesOfferedWithNoInstrumentRender()
    {
        await using var ctx = new AppContext(providers: false);
        var menu = ctx.Render<Main>();
        Assert.Contains("/instrumentselection", menu.Markup);
        var tiles = ctx.Render<InstrumentSelection>();
        Assert.Contains("ION Connect", tiles.Markup);
    }
}
