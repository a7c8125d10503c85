/*
 * Shows a bootloader instruction dialog: a title, an animated image and three localised step
 * texts, with a single OK button. All text goes through AddText, which wraps each localisation key
 * in a primary-coloured h6 MudText inside its own region. OK closes the dialog with true as the
 * result data.
 */
using BrateNex.ClassLibrary.InstrumentModels.ConnectION;
using BrateNex.Connectivity.Modbus;
using BrateNex.Connectivity.Services;
using BrateNex.Library.Resources.Languages;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using System.IO.Ports;

namespace BrateNex.Library.Dialogs.ConnectION;

#nullable disable warnings

public class EndFirmwareDialog : ComponentBase
{
    #region Properties
    [Inject] private IStringLocalizer<Strings> GetLocalised { get; set; }

    [CascadingParameter]
    private IMudDialogInstance MudDialog { get; set; }
    #endregion

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        // The title is built with AddText too, so it gets the same h6 primary styling as the
        // steps.
        builder.AddComponentParameter(1, "TitleContent", (RenderFragment)(titleBuilder => AddText(titleBuilder, 0, "SetBootloaderTitle")));
        builder.AddComponentParameter(2, "DialogContent", (RenderFragment)BuildDialogContent);
        builder.AddComponentParameter(3, "DialogActions", (RenderFragment)BuildDialogActions);
        builder.CloseComponent();
    }

    private void BuildDialogContent(RenderTreeBuilder builder)
    {
        // The _content/BrateNex.Library/ prefix is the path where a Razor class library serves its
        // static web assets.
        builder.AddMarkupContent(0, "<img style=\"width: 30vw\" src=\"_content/BrateNex.Library/images/bootloader_inactive.gif\">");
        // The step keys render below the image in the order of their sequence numbers, 1 to 3.
        AddText(builder, 1, "SetBootloaderContentStep1");
        AddText(builder, 2, "SetBootloaderContentStep2");
        AddText(builder, 3, "SetBootloaderContentStep3");
    }

    private void BuildDialogActions(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "Color", Color.Success);
        builder.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OK));
        builder.AddComponentParameter(3, "Variant", Variant.Filled);
        builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(0, GetLocalised["OK"].Value)));
        builder.CloseComponent();
    }

    /// <summary>
    /// Opening a region lets each call restart its numbering at 0, while the caller's sequence
    /// number orders the calls.
    /// </summary>
    private void AddText(RenderTreeBuilder builder, int sequence, string textKey)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudText>(0);
        builder.AddComponentParameter(1, "Typo", Typo.h6);
        builder.AddComponentParameter(2, "Color", Color.Primary);
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(0, GetLocalised[textKey].Value)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private void OK()
    {
        // Callers read true from the result data to learn that the user confirmed the
        // instructions.
        MudDialog.Close(DialogResult.Ok(true));
    }
}
