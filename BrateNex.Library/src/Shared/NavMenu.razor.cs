/*
 * Code-behind for the navigation menu, which tracks which instrument is connected and drives the
 * connect dialogs. When the instrument selection service reports a change,
 * SelectedInstrumentChanged clears every connection flag, opens the dialog for the new instrument
 * and records the outcome in fields used for rendering. Disconnect events from the connection
 * manager send the user back to instrument selection and clear the matching flags. Authentication
 * changes simply re-render. Handlers reach the renderer through InvokeAsync so they can run from
 * any thread.
 */
using BrateNex.ClassLibrary.InstrumentModels.ConnectION;
using BrateNex.ClassLibrary.InstrumentModels.Jalrevo;
using BrateNex.ClassLibrary.InstrumentModels.Panther;
using BrateNex.Connectivity.Services;
using BrateNex.Library.Auth;
using BrateNex.Library.Dialogs.ConnectION;
using BrateNex.Library.Dialogs.Jalrevo;
using BrateNex.Library.Dialogs.Panther;
using BrateNex.Library.Models.Panther.UI;
using BrateNex.Library.Resources.Languages;
using BrateNex.Library.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace BrateNex.Library.Shared
{
    public partial class NavMenu
    {
        /// <summary>
        /// While this is true, NavMenuCssClass yields "collapse" and the menu stays collapsed;
        /// ToggleNavMenu flips it so the class becomes null and the menu expands.
        /// </summary>
        private bool collapseNavMenu = true;
        private bool ServiceModeEnabled = true ;
        private IDialogReference pantherConnectDialog;
        /// <summary>
        /// Set false after a confirmed Panther dialog, whether the unit is connected, in bootloader
        /// or opened in view mode. It becomes true again when a Panther disconnects.
        /// </summary>
        private bool ShowInstrumentSelection = true;
        private bool PantherInBootloader = false;
        private bool PantherViewMode = false;
        private bool ConnectIONConnected = false;


        private bool JalrevoConnected = false;
        private bool JalrevoSensorModuleConnected = false;
        private bool JalrevoOfflineMode = false;

        private Color IONTheme = Color.Primary;

        private string pantherSerial = "";
        [Inject]
        private PageNavigationService pageNavService { get; set; }

        [Inject]
        private IInstrumentSelectionService InstrumentSelectorService { get; set; }

        [Inject]
        private IStringLocalizer<Strings> GetLocalised { get; set; }

        [Inject]
        private IConnectionManager connectionManager { get; set; }

        [Inject]
        private IDialogService DialogService { get; set; }

        [Inject]
        private NavigationManager NavigationManager { get; set; }

        [Inject]
        private AuthenticationStateProvider AuthStateProvider { get; set; }

        public bool PantherConnected { get; set; } = false;

        private string NavMenuCssClass => collapseNavMenu ? "collapse" : null;

        protected override void OnInitialized()
        {
            base.OnInitialized();
            InstrumentSelectorService.InstrumentChanged += SelectedInstrumentChanged;
            connectionManager.PantherDisconnectedEvent += OnPantherDisconnectedEvent;
            connectionManager.ConnectIONDisconnectedEvent += OnConnectIONDisconnectedEvent;

            // Authentication changes may arrive outside the render context, so the re-render goes
            // through InvokeAsync.
            AuthStateProvider.AuthenticationStateChanged += async task =>
            {
                await InvokeAsync(StateHasChanged);
            };
        }
        private void ToggleNavMenu()
        {
            collapseNavMenu = !collapseNavMenu;
        }

        private async Task Login()
        {
            var customAuthProvider = (ICustomAuthStateProvider)AuthStateProvider;
            // LogInAsync runs only when the user is not already logged in, so calling Login while
            // logged in does nothing.
            if (!customAuthProvider.LoggedIn)
            {
                await customAuthProvider.LogInAsync();
            }
        }

        private void Logout()
        {
            var customAuthProvider = (ICustomAuthStateProvider)AuthStateProvider;
            customAuthProvider.Logout();
        }

        private async Task ShowJalrevoConnectModal()
        {
            DialogOptions options = new DialogOptions { CloseOnEscapeKey = true, BackgroundClass = "connect-dialog" };

            var dialog = await DialogService.ShowAsync<JalrevoConnectDialog>("Jalrevo Connect", options);
            var status = await dialog.Result;
            if (!status.Canceled)
            {
                // Only the mock-unit flag is taken from the dialog result. A cancelled dialog
                // leaves JalrevoOfflineMode false, as reset by SelectedInstrumentChanged.
                JalrevoConnectionDetails model = await dialog.GetReturnValueAsync<JalrevoConnectionDetails>();

                JalrevoOfflineMode = model.IsMockUnit;


                await InvokeAsync(StateHasChanged);
            }
            
          
        }

        private async Task ShowPantherConnectModal()
        {
            DialogOptions options = new DialogOptions { CloseOnEscapeKey = true, BackgroundClass = "connect-dialog" };

            var dialog = await DialogService.ShowAsync<PantherConnectDialog>("Panther Connect", options);
            var status = await dialog.Result ;
            if (!status.Canceled)
            {
                PantherSelectDialogModel model = await dialog.GetReturnValueAsync<PantherSelectDialogModel>();
                
                // A serial of all zeros opens the Panther data logs in view mode without marking a
                // Panther connected. The method re-renders before navigating and returns early,
                // skipping the steps below.
                if (model.SerialNo == "00000000")
                {
                    IONTheme = Color.Primary;
                    ShowInstrumentSelection = false;
                    PantherViewMode = true;
                    await InvokeAsync(StateHasChanged);
                    NavigationManager.NavigateTo("/pantherdatalogs", false, false);
                    return;
                }
                else
                {
                    PantherViewMode = false;
                }

                // The bootloader state comes from the unit held by connectionManager, not from the
                // dialog result, and Convert.ToBoolean turns the metadata value into a bool. A
                // unit in bootloader sets PantherInBootloader instead of PantherConnected, so only
                // one of the two becomes true here.
                if (Convert.ToBoolean(connectionManager.ConnectedPanther.PantherMetaData.InBootloaderMode))
                {
                    PantherInBootloader = true;
                }
                else
                {
                    PantherConnected = true;
                }
               
                ShowInstrumentSelection = false;
                pantherSerial = $"Panther - {model.SerialNo}";
                IONTheme = Color.Primary;
            }

            // Re-renders on cancel as well, so the flags cleared by SelectedInstrumentChanged are
            // shown.
            await InvokeAsync(StateHasChanged);
        }

        private async Task ShowConnectionConnectModal()
        {
            DialogOptions options = new DialogOptions { CloseOnEscapeKey = true, BackgroundClass = "connect-dialog" };

            var dialog = await DialogService.ShowAsync<ConnectionConnectDialog>("ConnectION", options);
            var status = await dialog.Result;
            if (!status.Canceled)
            {
                ConnectIONMetaData model = await dialog.GetReturnValueAsync<ConnectIONMetaData>();

                // A null result, even from a confirmed dialog, leaves connectionManager and
                // ConnectIONConnected untouched.
                if (model != null)
                {
                    connectionManager.ConnectedConnectION = model;
                    ConnectIONConnected = true;
                    IONTheme = Color.Primary;
                }
            }
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Runs for every SetActiveInstrument call, including a repeat of the same instrument, so
        /// choosing that instrument again reopens its dialog.
        /// </summary>
        public async void SelectedInstrumentChanged()
        {
            // Always reset the view
            PantherConnected = false;
            ConnectIONConnected = false;
            JalrevoConnected = false;
            PantherViewMode = false;
            PantherInBootloader = false;
            JalrevoOfflineMode = false;
            JalrevoSensorModuleConnected = false;

            // Each instrument that has a dialog awaits it here. The sensor module has no dialog
            // and is marked connected at once, and any other value only gets the reset and the
            // re-render.
            switch (InstrumentSelectorService.ActiveInstrument)
            {
                case PantherEnums.Instrument.PANTHER:
                    await ShowPantherConnectModal();
                    break;

                case PantherEnums.Instrument.JALREVO:
                    await ShowJalrevoConnectModal();
                    break;

                case PantherEnums.Instrument.CONNECTION:
                    await ShowConnectionConnectModal();
                    break;

                case PantherEnums.Instrument.JALREVO_SENSORMODULE:
                    
                    JalrevoSensorModuleConnected = true;
                    break;

                default:
                    break;
            }

            await InvokeAsync(StateHasChanged);
        }

        private async void OnPantherDisconnectedEvent(object sender, string serialNo)
        {
            if (connectionManager.PantherFirmwareUpdateBusy == false)
            {  // Only update UI if we'ren not busy updating firmware...
                // Navigation runs through InvokeAsync so it executes on the component's
                // dispatcher, whatever thread raised the disconnect. The flags are cleared after
                // it, and the second InvokeAsync renders them.
                await InvokeAsync(() => { NavigationManager.NavigateTo("/instrumentselection", false, false); });
           
                PantherConnected = false;
                PantherInBootloader = false;
                ShowInstrumentSelection = true;
                await InvokeAsync(() => { StateHasChanged(); });
            }
         
        }

        private async void OnConnectIONDisconnectedEvent(object sender, string serialNo)
        {
            // Unlike the Panther handler, this one always navigates back to instrument selection,
            // with no firmware-update check.
            await InvokeAsync(() => { NavigationManager.NavigateTo("/instrumentselection", false, false); });
            ConnectIONConnected = false;
            await InvokeAsync(() => { StateHasChanged(); });
        }

        private void NavigateToPage(string page)
        {
            // The page name is appended after a leading slash. forceLoad false keeps navigation
            // client-side, and replace false adds a history entry.
            NavigationManager.NavigateTo($"/{page}", false, false);
        }
    }
}
