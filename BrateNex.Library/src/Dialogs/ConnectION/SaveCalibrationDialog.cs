/*
 * Shows a modal that asks for a calibration name and hands that name back to whatever opened it.
 * Each edit in the text field is written into CalibrationName through its ValueChanged callback.
 * Save closes the dialog with that value as the OK result, and Cancel closes it with a cancelled
 * result. Both buttons go through the cascaded dialog instance, so the component only works when
 * it is opened through MudBlazor's dialog service.
 */
using BrateNex.Library.Resources.Languages;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace BrateNex.Library.Dialogs.ConnectION
{
    public class SaveCalibrationDialog : ComponentBase
    {
        /// <summary>
        /// Label text is looked up by resource key and read through .Value during each render, so
        /// the labels follow the UI culture in effect at that render.
        /// </summary>
        [Inject] IStringLocalizer<Strings> GetLocalised { get; set; } = default!;

        /// <summary>
        /// MudBlazor supplies this when the component is shown as a dialog. It is null if the
        /// component is rendered any other way, and the null-forgiving uses in Cancel and
        /// SaveCalibration would then throw on a click.
        /// </summary>
        [CascadingParameter] MudBlazor.IMudDialogInstance? MudDialog { get; set; }
        /// <summary>
        /// Holds the name typed so far. It starts as null, so clicking Save without typing anything
        /// returns null as the result data.
        /// </summary>
        public string CalibrationName { get; set; }

        /// <summary>
        /// Each sequence number is fixed to its position in the code so Blazor's diff can match
        /// frames between renders. Renumbering or reusing one can make the diff rebuild or misalign
        /// parts of the tree.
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
                    // This whitespace keeps a gap between the save icon and the title text.
                    text.AddMarkupContent(10, "\r\n            ");
                    text.AddContent(11, GetLocalised["SaveCalibration"].Value);
                }));
                title.CloseComponent();
            }));
            builder.AddAttribute(12, "DialogContent", (RenderFragment)(content =>
            {
                content.OpenComponent<MudTextField<string>>(13);
                content.AddComponentParameter(14, "Label", GetLocalised["EnterCalName"].Value);
                content.AddComponentParameter(15, "Variant", Variant.Text);
                content.AddComponentParameter(16, "AutoFocus", true);
                // Value and ValueChanged together act as a two-way binding. Because the callback
                // is created with this as receiver, the dialog re-renders after each edit and
                // Value stays in step with CalibrationName.
                content.AddComponentParameter(17, "Value", CalibrationName);
                content.AddComponentParameter(18, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) =>
                {
                    CalibrationName = value;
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
            // Ok wraps the current name as the result data, so the awaiting caller reads it from
            // the result with Canceled false. Cancel above produces a result with Canceled true
            // and no data.
            MudDialog!.Close(DialogResult.Ok(CalibrationName));
        }
    }
}
