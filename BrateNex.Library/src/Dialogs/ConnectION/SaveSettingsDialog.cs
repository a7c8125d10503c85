/*
 * Shows a modal that asks the user for a name for saved settings and returns what was typed. The
 * text field keeps SettingsFileName current on every edit. The Save button's handler, named
 * SaveCalibration, closes the dialog with that string as the OK result, and Cancel dismisses it
 * without data. Both actions rely on the dialog instance that MudBlazor cascades in when the
 * dialog is opened.
 */
using BrateNex.Library.Resources.Languages;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace BrateNex.Library.Dialogs.ConnectION
{
    public class SaveSettingsDialog : ComponentBase
    {
        /// <summary>
        /// Resolves display strings by key. Because .Value is read inside the render fragments,
        /// each render picks up the current culture.
        /// </summary>
        [Inject] IStringLocalizer<Strings> GetLocalised { get; set; } = default!;

        /// <summary>
        /// This is null unless the component is hosted by MudBlazor's dialog provider, and both
        /// button handlers assume it is present.
        /// </summary>
        [CascadingParameter] MudBlazor.IMudDialogInstance? MudDialog { get; set; }
        /// <summary>
        /// Starts as null. If the user saves without typing, the OK result carries null.
        /// </summary>
        public string SettingsFileName { get; set; }

        /// <summary>
        /// Sequence numbers continue into the nested fragments and stay tied to code position,
        /// which lets Blazor's diff line up frames from one render to the next.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudDialog>(0);
            builder.AddAttribute(1, "TitleContent", (RenderFragment)(title =>
            {
                title.OpenComponent<MudText>(2);
                title.AddComponentParameter(3, "Typo", Typo.h6);
                title.AddComponentParameter(4, "Color", Color.Primary);
                title.AddAttribute(5, "ChildContent", (RenderFragment)(text =>
                {
                    text.OpenComponent<MudIcon>(6);
                    text.AddComponentParameter(7, "Icon", Icons.Material.Filled.Save);
                    text.AddComponentParameter(8, "Class", "mr-3 mb-n1");
                    text.AddComponentParameter(9, "Color", Color.Primary);
                    text.CloseComponent();
                    text.AddMarkupContent(10, "\r\n            ");
                    text.AddContent(11, GetLocalised["SaveSettings"].Value);
                }));
                title.CloseComponent();
            }));
            builder.AddAttribute(12, "DialogContent", (RenderFragment)(content =>
            {
                content.OpenComponent<MudTextField<string>>(13);
                content.AddComponentParameter(14, "Label", GetLocalised["EnterSettingsName"].Value);
                content.AddComponentParameter(15, "Variant", Variant.Text);
                content.AddComponentParameter(16, "AutoFocus", true);
                content.AddComponentParameter(17, "Value", SettingsFileName);
                // Storing the edited text here is enough to keep the field in sync. The callback's
                // receiver is this component, so Blazor re-renders it after each change.
                content.AddComponentParameter(18, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) =>
                {
                    SettingsFileName = value;
                }));
                content.CloseComponent();
            }));
            builder.AddAttribute(19, "DialogActions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<MudButton>(20);
                actions.AddComponentParameter(21, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                actions.AddAttribute(22, "ChildContent", (RenderFragment)(label =>
                {
                    label.AddContent(23, GetLocalised["Cancel"].Value);
                }));
                actions.CloseComponent();
                actions.AddMarkupContent(24, "\r\n        ");
                actions.OpenComponent<MudButton>(25);
                actions.AddComponentParameter(26, "Color", Color.Success);
                // Clicking this button runs SaveCalibration, which returns SettingsFileName rather
                // than a calibration name.
                actions.AddComponentParameter(27, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveCalibration));
                actions.AddComponentParameter(28, "Variant", Variant.Filled);
                actions.AddAttribute(29, "ChildContent", (RenderFragment)(label =>
                {
                    label.AddContent(30, GetLocalised["Save"].Value);
                }));
                actions.CloseComponent();
            }));
            builder.CloseComponent();
        }

        void Cancel()
        {
            MudDialog!.Cancel();
        }

        void SaveCalibration()
        {
            // The caller awaiting the dialog gets SettingsFileName as the result data with
            // Canceled false. Cancel gives a result with Canceled true instead.
            MudDialog!.Close(DialogResult.Ok(SettingsFileName));
        }
    }
}
