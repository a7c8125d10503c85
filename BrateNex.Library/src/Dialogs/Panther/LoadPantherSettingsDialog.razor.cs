/*
 * Shows a MudBlazor dialog where the user picks one Panther settings file name from the Settings
 * list, then loads it, deletes it or cancels. The markup is built directly in BuildRenderTree: a
 * title with an icon, a select bound two-way to SelectedSettingsFile, and three action buttons.
 * Load closes the dialog and returns the selected name as its result. Cancel cancels the dialog.
 * Delete first asks for confirmation in a second dialog, deletes the file through the file
 * service, then drops the name from the list, so this dialog stays open with a refreshed select.
 */
namespace BrateNex.Library.Dialogs.Panther
{
    using BrateNex.ClassLibrary.Common.Dialogs;
    using BrateNex.FileStorage;
    using BrateNex.Library.Dialogs.Common;
    using BrateNex.Library.Resources.Languages;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Web;
    using Microsoft.Extensions.Localization;
    using MudBlazor;
    using System.Collections.Generic;
    public class LoadPantherSettingsDialog : ComponentBase
    {
        /// <summary>
        /// Raw SVG path markup, passed as the Icon of the MudIcon in the title.
        /// </summary>
        private const string LoadFileIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M14 2H6c-1.1 0-1.99.9-1.99 2L4 20c0 1.1.89 2 1.99 2H18c1.1 0 2-.9 2-2V8l-6-6zm4 18H6V4h7v5h5v11zM8 15.01l1.41 1.41L11 14.84V19h2v-4.16l1.59 1.59L16 15.01 12.01 11z\"/>";

        /// <summary>
        /// SVG markup used as the StartIcon of the Delete button.
        /// </summary>
        private const string DeleteIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>";

        [CascadingParameter]
        private IMudDialogInstance MudDialog { get; set; }

        [Inject]
        private IStringLocalizer<Strings> GetLocalised { get; set; }

        [Inject]
        private IFileService fileStorage { get; set; }

        [Inject]
        private IDialogService DialogService { get; set; }

        /// <summary>
        /// Holds the choice made in the select. It starts null and is reset to empty after a
        /// delete, so Load can return null or empty when nothing is chosen.
        /// </summary>
        private string SelectedSettingsFile { get; set; }

        /// <summary>
        /// Names offered in the select. An entry is removed from this list once its file has been
        /// deleted.
        /// </summary>
        [Parameter]
        public List<string> Settings { get; set; } = new List<string>();

        /// <summary>
        /// Sequence numbers are fixed literals so the renderer's diff can match frames between
        /// renders. Inside the loop, every item reuses numbers 18 to 21.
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
                    text.AddComponentParameter(7, "Icon", LoadFileIcon);
                    text.AddComponentParameter(8, "Class", "mr-3 mb-n1");
                    text.AddComponentParameter(9, "Color", Color.Primary);
                    text.CloseComponent();
                    text.AddMarkupContent(10, " ");
                    text.AddContent(11, GetLocalised["LoadSettings"]);
                }));
                title.CloseComponent();
            }));
            builder.AddAttribute(12, "DialogContent", (RenderFragment)(content =>
            {
                content.OpenComponent<MudSelect<string>>(13);
                content.AddComponentParameter(14, "Label", (string)GetLocalised["SelectSettingsFile"]);
                content.AddComponentParameter(15, "Value", SelectedSettingsFile);
                // Without this callback the select would show the choice, but SelectedSettingsFile
                // would never change, so Load and Delete would see no selection.
                content.AddComponentParameter(16, "ValueChanged", EventCallback.Factory.Create<string>(this, value => SelectedSettingsFile = value));
                content.AddAttribute(17, "ChildContent", (RenderFragment)(items =>
                {
                    // Each name serves as both the item's value and its visible text.
                    foreach (string cal in Settings)
                    {
                        items.OpenComponent<MudSelectItem<string>>(18);
                        items.AddComponentParameter(19, "Value", cal);
                        items.AddAttribute(20, "ChildContent", (RenderFragment)(item => item.AddContent(21, cal)));
                        items.CloseComponent();
                    }
                }));
                content.CloseComponent();
            }));
            builder.AddAttribute(22, "DialogActions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<MudButton>(23);
                actions.AddComponentParameter(24, "StartIcon", DeleteIcon);
                actions.AddComponentParameter(25, "Variant", Variant.Filled);
                // Delete is the only action that leaves the dialog open; it is pushed to the left
                // edge by the auto right margin.
                actions.AddComponentParameter(26, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, DeleteSettings));
                actions.AddComponentParameter(27, "Color", Color.Error);
                actions.AddComponentParameter(28, "style", "margin-right:auto; margin-left:0");
                actions.AddAttribute(29, "ChildContent", (RenderFragment)(label => label.AddContent(30, GetLocalised["Delete"])));
                actions.CloseComponent();
                actions.AddMarkupContent(31, " ");
                actions.OpenComponent<MudButton>(32);
                actions.AddComponentParameter(33, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                actions.AddAttribute(34, "ChildContent", (RenderFragment)(label => label.AddContent(35, GetLocalised["Cancel"])));
                actions.CloseComponent();
                actions.AddMarkupContent(36, " ");
                actions.OpenComponent<MudButton>(37);
                actions.AddComponentParameter(38, "Color", Color.Success);
                actions.AddComponentParameter(39, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadSettings));
                actions.AddComponentParameter(40, "Variant", Variant.Filled);
                actions.AddAttribute(41, "ChildContent", (RenderFragment)(label => label.AddContent(42, GetLocalised["Load"])));
                actions.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void Cancel()
        {
            MudDialog.Cancel();
        }

        private void LoadSettings()
        {
            // The result data is the selected name as it stands, which is null if nothing was ever
            // picked.
            MudDialog.Close(DialogResult.Ok(SelectedSettingsFile));
        }

        private async void DeleteSettings()
        {
            // With no selection this method does nothing, so no confirmation dialog appears.
            if (!string.IsNullOrEmpty(SelectedSettingsFile))
            {
                DialogParameters<AreYouSureDialog> parameters = new DialogParameters<AreYouSureDialog>
                {
                    { x => x.DialogTitleContent, new DialogTitleContent { Content = GetLocalised["AYSDeleteFile"], Title = GetLocalised["AYSDeleteFileTitle"]} }
                };
                // The inner await opens the confirmation dialog, and the outer await waits until
                // the user closes it.
                var result = await (await DialogService.ShowAsync<AreYouSureDialog>("AYS", parameters)).Result;
                if (!result.Canceled)
                {
                    // The list and the selection change only when the service reports that the
                    // delete succeeded. A false return leaves the dialog as it was.
                    if (fileStorage.PantherStorageHelper.DeletePantherConfigFile(SelectedSettingsFile))
                    {
                        Settings.Remove(SelectedSettingsFile);
                        SelectedSettingsFile = string.Empty;
                        // The event callback re-renders when the handler reaches its first await,
                        // which is before the deletion, so this explicit re-render is needed to
                        // remove the name from the select.
                        StateHasChanged();
                    }
                }
            }
        }
    }
}
