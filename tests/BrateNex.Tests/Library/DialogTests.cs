/*
 * Drives the shared dialogs through the dialog service that AppContext registers, and reads what
 * each dialog returns: the cancel flag of the confirmation, the edited codes of the passwords
 * dialog, and which stored file the load dialog deletes. Each test opens its dialog through
 * ctx.Dialogs.InvokeAsync so that ShowAsync runs on the renderer's dispatcher. It then clicks
 * buttons found by their trimmed text and awaits the dialog's Result. A last test checks the
 * localiser texts the code compares against.
 */
using BrateNex.ClassLibrary.Common.Dialogs;
using BrateNex.ClassLibrary.InstrumentModels.ConnectION;
using BrateNex.FileStorage;
using BrateNex.Library.Dialogs.Common;
using BrateNex.Library.Dialogs.ConnectION;
using BrateNex.Library.Resources.Languages;
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace BrateNex.Tests.Library;

/// <summary>
/// Tests in one xUnit collection never run in parallel, so these tests do not overlap with the
/// others that share the app data folder.
/// </summary>
[Collection("AppData")]
public class DialogTests
{
    [Fact]
    public async Task AreYouSureDialogReturnsTheChoice()
    {
        await using var ctx = new AppContext();
        var dialogs = ctx.Services.GetRequiredService<IDialogService>();
        // The Content text is what the markup check below looks for.
        var parameters = new DialogParameters<AreYouSureDialog> { { x => x.DialogTitleContent, new DialogTitleContent { Title = "Delete", Content = "Sure?" } } };

        // ShowAsync returns as soon as the dialog is shown, and Result completes only when a
        // button closes it, so Result is awaited after the click.
        var yes = await ctx.Dialogs.InvokeAsync(() => dialogs.ShowAsync<AreYouSureDialog>("AYS", parameters));
        Assert.Contains("Sure?", ctx.Dialogs.Markup);
        ctx.Dialogs.FindAll("button").Single(b => b.TextContent.Trim() == "Yes").Click();
        // Yes closes with a result that is not cancelled, while No, below, cancels.
        Assert.False((await yes.Result).Canceled);

        var no = await ctx.Dialogs.InvokeAsync(() => dialogs.ShowAsync<AreYouSureDialog>("AYS", parameters));
        ctx.Dialogs.FindAll("button").Single(b => b.TextContent.Trim() == "No").Click();
        Assert.True((await no.Result).Canceled);
    }

    [Fact]
    public async Task PasswordsDialogReturnsTheEditedCodes()
    {
        await using var ctx = new AppContext();
        var dialogs = ctx.Services.GetRequiredService<IDialogService>();
        // Only the admin code is given, so the test can see that Save keeps it unchanged while it
        // adds the code typed in.
        var parameters = new DialogParameters<IONPasswordsDialog> { { x => x.DialogPasswords, new IONPasswordDialogContent { AdminPassword = "a" } } };

        var dialog = await ctx.Dialogs.InvokeAsync(() => dialogs.ShowAsync<IONPasswordsDialog>("STBE", parameters));
        // The second input is the one whose value comes back as TestPassword; Change raises the
        // change event, as leaving the field would.
        ctx.Dialogs.FindAll("input")[1].Change("test-code");
        ctx.Dialogs.FindAll("button").Single(b => b.TextContent.Trim() == "Save").Click();
        // Data carries the edited IONPasswordDialogContent, and the cast throws if Save closes
        // with anything else.
        var result = (IONPasswordDialogContent)(await dialog.Result).Data;
        Assert.Equal("a", result.AdminPassword);
        Assert.Equal("test-code", result.TestPassword);
    }

    [Fact]
    public async Task LoadSettingsDialogDeletesThePresetNotACalibrationOfTheSameName()
    {
        await using var ctx = new AppContext();
        var ion = ctx.Services.GetRequiredService<IFileService>().ConnectIONStorageHelper;
        // A preset and a calibration share one name, so a delete that picked the file by name
        // alone would remove both.
        await ion.SaveConnectIONSettings(new ConnectIONSettingsSaveModel(), "same");
        await ion.SaveConnectIONCalibration(new ConnectIONCalibrationModel(), "same");
        var dialogs = ctx.Services.GetRequiredService<IDialogService>();
        var parameters = new DialogParameters<LoadSettingsDialog> { { x => x.Settings, ["same"] } };

        await ctx.Dialogs.InvokeAsync(() => dialogs.ShowAsync<LoadSettingsDialog>("Load Settings", parameters));
        var select = ctx.Dialogs.FindComponent<MudSelect<string>>();
        // Calling ValueChanged directly picks the entry without opening the select's popover.
        await select.InvokeAsync(() => select.Instance.ValueChanged.InvokeAsync("same"));
        await ctx.Dialogs.FindAll("button").Single(b => b.TextContent.Trim() == "Delete").ClickAsync(new());
        // Delete asks first, and Yes is on the confirmation dialog opened on top.
        await ctx.Dialogs.FindAll("button").Single(b => b.TextContent.Trim() == "Yes").ClickAsync(new());

        // The deletion can finish after the click returns, so the check retries until the preset
        // name is gone.
        ctx.Dialogs.WaitForAssertion(() => Assert.DoesNotContain("same", ion.GetConnetIONSettingsNames()));
        Assert.Contains("same", ion.GetConnetIONCalibrationNames());
        ion.DeleteConnectIONFile("same");
    }

    [Fact]
    public async Task LocaliserGivesTheTextsTheCodeComparesWith()
    {
        await using var ctx = new AppContext();
        var texts = ctx.Services.GetRequiredService<IStringLocalizer<Strings>>();
        // Each key must give this exact English text, because code compares against these strings.
        Assert.Equal("Negative", texts["ShowNegatives"]);
        Assert.Equal("Absolute", texts["AbsoluteValues"]);
        Assert.Equal("Even", texts["Even"]);
        Assert.Equal("Pulse", texts["Pulse"]);
        Assert.Equal("Pending", texts["Pending"]);
        // For Span1 only the presence of the resource is checked, not its text.
        Assert.False(texts["Span1"].ResourceNotFound);
    }
}
