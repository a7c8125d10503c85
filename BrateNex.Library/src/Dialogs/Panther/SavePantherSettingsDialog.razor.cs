/*
 * Renders a MudBlazor dialog that asks for a name for saved settings and passes it back to the
 * code that opened it. BuildRenderTree builds the whole dialog by hand: a title with an icon and
 * localised text, a text field two-way bound to SettingsFileName, and Cancel and Save buttons. The
 * field's change callback keeps SettingsFileName current, so Save closes the dialog with an Ok
 * result holding the last typed name, while Cancel closes it as cancelled. The dialog host must
 * cascade MudDialog in before either button is used.
 */
using BrateNex.Library.Resources.Languages;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace BrateNex.Library.Dialogs.Panther;

public class SavePantherSettingsDialog : ComponentBase
{
    /// <summary>
    /// Inline SVG path markup, passed straight to MudIcon as its Icon string.
    /// </summary>
    private const string SaveIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17 3H5c-1.11 0-2 .9-2 2v14c0 1.1.89 2 2 2h14c1.1 0 2-.9 2-2V7l-4-4zm-5 16c-1.66 0-3-1.34-3-3s1.34-3 3-3 3 1.34 3 3-1.34 3-3 3zm3-10H5V5h10v4z\"/>";

    [CascadingParameter]
    IMudDialogInstance MudDialog { get; set; }
    public string SettingsFileName { get; set; }

    [Inject]
    IStringLocalizer<Strings> GetLocalised { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed literals, each unique within this method, so the renderer's
        // diff can match frames between renders; reusing or computing them would break that
        // matching.
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddAttribute(1, "TitleContent", (RenderFragment)(title =>
        {
            title.OpenComponent<MudText>(2);
            title.AddAttribute(3, "Typo", Typo.h6);
            title.AddAttribute(4, "Color", Color.Primary);
            title.AddAttribute(5, "ChildContent", (RenderFragment)(text =>
            {
                text.OpenComponent<MudIcon>(6);
                text.AddAttribute(7, "Icon", SaveIcon);
                text.AddAttribute(8, "Class", "mr-3 mb-n1");
                text.AddAttribute(9, "Color", Color.Primary);
                text.CloseComponent();
                text.AddContent(10, GetLocalised["SaveSettings"].Value);
            }));
            title.CloseComponent();
        }));
        builder.AddAttribute(11, "DialogContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudTextField<string>>(12);
            content.AddAttribute(13, "Label", GetLocalised["EnterSettingsName"].Value);
            content.AddAttribute(14, "Variant", Variant.Text);
            content.AddAttribute(15, "AutoFocus", true);
            content.AddAttribute(16, "Value", SettingsFileName);
            // The callback is created with this component as receiver, so the dialog re-renders
            // after each change and the field shows the stored value.
            content.AddAttribute(17, "ValueChanged", EventCallback.Factory.Create<string>(this, value => SettingsFileName = value));
            content.CloseComponent();
        }));
        builder.AddAttribute(18, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(19);
            actions.AddAttribute(20, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            actions.AddAttribute(21, "ChildContent", (RenderFragment)(text => text.AddContent(22, GetLocalised["Cancel"].Value)));
            actions.CloseComponent();

            actions.OpenComponent<MudButton>(23);
            actions.AddAttribute(24, "Color", Color.Success);
            actions.AddAttribute(25, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveCalibration));
            actions.AddAttribute(26, "Variant", Variant.Filled);
            actions.AddAttribute(27, "ChildContent", (RenderFragment)(text => text.AddContent(28, GetLocalised["Save"].Value)));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    }

    void Cancel()
    {
        MudDialog.Cancel();
    }

    /// <summary>
    /// The name is not checked: the result carries SettingsFileName as it stands, which is null if
    /// nothing set it.
    /// </summary>
    void SaveCalibration() => MudDialog.Close(DialogResult.Ok(SettingsFileName));
}
