/*
 * Code-behind for a one-field text dialog: Submit closes the cascaded dialog with TextEntry as an
 * Ok result, and Cancel cancels it.
 */
using BrateNex.ClassLibrary.Common.Dialogs;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace BrateNex.Library.Dialogs.Common
{
    public partial class SingleTextBoxEntryDialog : ComponentBase
    {
        [CascadingParameter]
        private IMudDialogInstance MudDialog { get; set; }

        [Parameter]
        public DialogTitleContent DialogTitleContent { get; set; }

        private string TextEntry;
        private void Cancel() => MudDialog.Cancel();

        private void Submit() => MudDialog.Close(DialogResult.Ok(TextEntry));
    }
}
