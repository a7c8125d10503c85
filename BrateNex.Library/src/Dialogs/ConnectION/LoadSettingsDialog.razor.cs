/*
 * Code-behind for a MudBlazor dialog that lists saved settings files and returns the chosen one or
 * deletes it. Load closes the dialog with the selected name as an Ok result. Delete asks for
 * confirmation in a nested dialog, then removes the settings through the injected file service.
 * Only after the file service reports success is the name taken out of the shown list and the
 * selection cleared.
 */
namespace BrateNex.Library.Dialogs.ConnectION;

using System;

using System.Collections.Generic;
using BrateNex.FileStorage;

using BrateNex.Library.Services;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Configuration;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

using BrateNex.Connectivity;
using MudBlazor;
using BrateNex.Library.Dialogs.Common;
using BrateNex.ClassLibrary.Common.Dialogs;

public partial class LoadSettingsDialog
{
    #region Properties

    /// <summary>
    /// Supplied by the MudBlazor dialog host, and used to close or cancel this dialog.
    /// </summary>
    [CascadingParameter] private IMudDialogInstance? MudDialog { get; set; }

    private string? SelectedSettingsFile { get; set; }

    [Inject]
    private IStringLocalizer<Resources.Languages.Strings> GetLocalised
    {
        get;
        set;
    }

    [Inject]
    private IFileService fileStorage { get; set; }

    [Inject]
    private IDialogService DialogService { get; set; } = null!;

    /// <summary>
    /// Deleted names are removed from this same instance, so the caller's list reflects them.
    /// </summary>
    [Parameter]
    public List<string> Settings { get; set; } = new List<string>();

    #endregion

    #region Methods

    private void Cancel()
    {
        MudDialog.Cancel();
    }

    private void LoadSettings()
    {
        // The result carries the selected name, which may be null or empty if nothing was chosen.
        MudDialog.Close(DialogResult.Ok(SelectedSettingsFile));
    }

    private async void DeleteSettings()
    {
        if (!string.IsNullOrEmpty(SelectedSettingsFile))
        {
            // The first await gets the dialog reference, and the second waits for the user's
            // answer.
            var result = await (await DialogService.ShowAsync<AreYouSureDialog>("AYS",
                            new DialogParameters<AreYouSureDialog>()
                            {

                                    {
                                        x => x.DialogTitleContent , new BrateNex.ClassLibrary.Common.Dialogs.DialogTitleContent(){
                                                Content = GetLocalised["AYSDeleteFile"],
                                                Title = GetLocalised["AYSDeleteFileTitle"]
                                            }
                                    }
                            })).Result;

            if (!result.Canceled)
            {

                // On a false return nothing else changes, so the entry stays listed and selected.
                if(fileStorage.ConnectIONStorageHelper.DeleteConnectIONSettings(SelectedSettingsFile))
                {
                    Settings.Remove(SelectedSettingsFile);

                    SelectedSettingsFile = string.Empty;

                    // This is an async void handler, so the list must be redrawn explicitly after
                    // the awaited work.
                    StateHasChanged();

                }
            }
        }
    }
    #endregion
}
