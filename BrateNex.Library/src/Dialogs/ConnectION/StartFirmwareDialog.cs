/*
 * Shows an instruction dialog with an animated image and three localized steps, then reports
 * whether the user confirmed. The component keeps no state of its own. The OK button closes the
 * dialog with true as the result data, and the Cancel button closes it as cancelled, so the caller
 * only learns which button was pressed. Both handlers go through the dialog instance that
 * MudBlazor cascades in, so the component must be opened through MudBlazor's dialog service.
 */
using BrateNex.Library.Resources.Languages;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace BrateNex.Library.Dialogs.ConnectION
{
    public class StartFirmwareDialog : ComponentBase
    {
        /// <summary>
        /// Supplies the title, the step texts and the button captions by resource key, so all
        /// visible text can be translated.
        /// </summary>
        [Inject] IStringLocalizer<Strings> GetLocalised { get; set; } = default!;

        /// <summary>
        /// This is set only when MudBlazor hosts the component as a dialog. Cancel and OK
        /// dereference it without a null check.
        /// </summary>
        [CascadingParameter] MudBlazor.IMudDialogInstance? MudDialog { get; set; }

        /// <summary>
        /// Sequence numbers are constants tied to each call site. Keeping them unchanged and
        /// increasing lets Blazor's diff reuse frames across renders instead of rebuilding the
        /// tree.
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
                    text.AddContent(6, GetLocalised["SetBootloaderTitle"].Value);
                }));
                title.CloseComponent();
            }));
            builder.AddAttribute(7, "DialogContent", (RenderFragment)(content =>
            {
                // The _content/BrateNex.Library prefix is how Blazor serves static files from a
                // Razor class library's wwwroot, so renaming the assembly breaks this path. The
                // 30vw width keeps the image at a fixed share of the window width.
                content.AddMarkupContent(8, "<img style=\"width: 30vw\" src=\"_content/BrateNex.Library/images/bootloader_active.gif\">\r\n        ");
                // The three steps are separate MudText blocks with the same h6 typography and
                // primary colour. They show in order: SetBootloaderContentStep1, then Step2, then
                // Step3.
                content.OpenComponent<MudText>(9);
                content.AddComponentParameter(10, "Typo", Typo.h6);
                content.AddComponentParameter(11, "Color", Color.Primary);
                content.AddAttribute(12, "ChildContent", (RenderFragment)(text =>
                {
                    text.AddContent(13, GetLocalised["SetBootloaderContentStep1"].Value);
                }));
                content.CloseComponent();
                // Markup whitespace between the text blocks keeps them apart in the rendered HTML,
                // in the same way the whitespace after the image does.
                content.AddMarkupContent(14, "\r\n        ");
                content.OpenComponent<MudText>(15);
                content.AddComponentParameter(16, "Typo", Typo.h6);
                content.AddComponentParameter(17, "Color", Color.Primary);
                content.AddAttribute(18, "ChildContent", (RenderFragment)(text =>
                {
                    text.AddContent(19, GetLocalised["SetBootloaderContentStep2"].Value);
                }));
                content.CloseComponent();
                content.AddMarkupContent(20, "\r\n        ");
                content.OpenComponent<MudText>(21);
                content.AddComponentParameter(22, "Typo", Typo.h6);
                content.AddComponentParameter(23, "Color", Color.Primary);
                content.AddAttribute(24, "ChildContent", (RenderFragment)(text =>
                {
                    text.AddContent(25, GetLocalised["SetBootloaderContentStep3"].Value);
                }));
                content.CloseComponent();
            }));
            builder.AddAttribute(26, "DialogActions", (RenderFragment)(actions =>
            {
                // Cancel is a filled button in the Error colour, which sets it apart from the
                // green OK button on the right.
                actions.OpenComponent<MudButton>(27);
                actions.AddComponentParameter(28, "Variant", Variant.Filled);
                actions.AddComponentParameter(29, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                actions.AddComponentParameter(30, "Color", Color.Error);
                // In the dialog's action row, margin-right:auto together with a zero left margin
                // pushes this button to the far left, while the OK button stays at the right edge.
                actions.AddComponentParameter(31, "style", "margin-right:auto; margin-left:0");
                actions.AddAttribute(32, "ChildContent", (RenderFragment)(label =>
                {
                    label.AddContent(33, GetLocalised["Cancel"].Value);
                }));
                actions.CloseComponent();
                actions.AddMarkupContent(34, "\r\n        ");
                actions.OpenComponent<MudButton>(35);
                actions.AddComponentParameter(36, "Color", Color.Success);
                // Clicking this button runs OK, which closes the dialog with a positive result.
                actions.AddComponentParameter(37, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OK));
                actions.AddComponentParameter(38, "Variant", Variant.Filled);
                actions.AddAttribute(39, "ChildContent", (RenderFragment)(label =>
                {
                    label.AddContent(40, GetLocalised["OK"].Value);
                }));
                actions.CloseComponent();
            }));
            builder.CloseComponent();
        }

        void Cancel()
        {
            MudDialog!.Cancel();
        }

        void OK()
        {
            // The result carries true as data with Canceled false. A caller can therefore check
            // either Canceled or the data to tell confirmation apart from Cancel, which closes
            // with Canceled true.
            MudDialog!.Close(DialogResult.Ok(true));
        }
    }
}
