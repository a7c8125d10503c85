/*
 * Drives a Panther firmware update page: it lists locally stored firmware versions, preselects the
 * highest, and pushes the chosen file to a USB-connected instrument. An instrument outside
 * bootloader mode is first sent a reboot. A 10-second timer then polls for its COM port, and the
 * connection manager's bootloader event starts the transfer. The transfer is a start packet, then
 * data packets of up to 64 words, each sent when a FirmwareUpdate response arrives, then a
 * completion response. Busy flags lock navigation and controls meanwhile.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BrateNex.ClassLibrary.InstrumentModels.Panther;
using BrateNex.Connectivity.Models.Panther;
using BrateNex.Connectivity.Services;
using BrateNex.Database.Models.Panther;
using BrateNex.FileStorage;
using BrateNex.Library.Services;
using BrateNex.Library.Services.Panther;
using BrateNex.Library.Services.Panther.WebServices;
using BrateNex.Library.Resources.Languages;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using static BrateNex.Connectivity.Helpers.PacketTypes;
using Timer = System.Timers.Timer;
using InstrumentCommand = BrateNex.ClassLibrary.InstrumentModels.Panther.PantherEnums.InstrumentCommand;
using ResponseFormat = BrateNex.ClassLibrary.InstrumentModels.Panther.PantherEnums.ResponseFormat;

namespace BrateNex.Library.Pages.Panther
{
    /// <summary>
    /// The component subscribes to connection manager events in OnInitialized and removes them in
    /// Dispose, so the two must stay paired.
    /// </summary>
    [Route("/pantherfirmware")]
    public class PantherFirmware : ComponentBase, IDisposable
    {
        [Inject] private IPantherWebService pantherWebService { get; set; }
        [Inject] private NavigationManager NavigationManager { get; set; }
        [Inject] private ISnackbar Snackbar { get; set; }
        [Inject] private IStringLocalizer<Strings> GetLocalised { get; set; }
        [Inject] private IFileService fileStorage { get; set; }
        [Inject] private PageNavigationService pageNavService { get; set; }
        [Inject] private IConnectionManager connectionManager { get; set; }
        [Inject] private IDialogService DialogService {  get; set; }

        /// <summary>
        /// Each entry must parse as a decimal under the invariant culture, or the sorting in the
        /// render and the MaxBy in OnInitialized throw.
        /// </summary>
        private List<string> FirmwareVersions { get; set; } = new List<string>();
        /// <summary>
        /// Read by OnBeforeInternalNavigation. It is false from the start of WriteFirmware until
        /// completion, a failed file load, or the boot wait giving up.
        /// </summary>
        private bool CanNavigate;
        private string SelectedFirmwareVersion;
        /// <summary>
        /// The firmware file as 32-bit words. Each word is sent as exactly eight uppercase hex
        /// digits, so one word is 8 characters of packet data.
        /// </summary>
        private List<uint> FirmwareBytesList = new List<uint>();

        private bool ShowProgressBar;
        private int FirmwareProgress;
        /// <summary>
        /// Index of the next word to send. It equals the list's Count once every word has gone out.
        /// </summary>
        private int _firmwareListCounter;
        /// <summary>
        /// Set when the send loop reaches the end of the list. The next FirmwareUpdate response
        /// then sends the completion response instead of more data.
        /// </summary>
        private bool _firmwareComplete;
        /// <summary>
        /// Disables both buttons and the version select together while an update runs.
        /// </summary>
        private bool ButtonsDisabled;

        /// <summary>
        /// Counts boot timer ticks since the last WriteFirmware, which resets it to zero.
        /// </summary>
        private byte _bootTimeouts;
        /// <summary>
        /// Its interval and handler are set in SetupTimers. It is started only after a reboot
        /// command is sent.
        /// </summary>
        private Timer _bootConnectTimer = new Timer();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-inline-flex ma-2 mb-2");
            builder.AddAttribute(2, "style", "width: 30vw");

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "button-item px-3");
            builder.OpenElement(5, "button");
            builder.AddAttribute(6, "style", "cursor:pointer");
            // Starts the update with whatever version is currently selected in the dropdown below.
            builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, WriteFirmware));
            builder.AddAttribute(8, "disabled", ButtonsDisabled);
            builder.AddMarkupContent(9, "<span class=\"mingcute--transfer-fill\" aria-hidden=\"true\"></span>");
            builder.AddContent(10, GetLocalised["WriteFirmware"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(11, "\r\n\r\n    ");

            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "button-item px-3");
            builder.OpenElement(14, "button");
            builder.AddAttribute(15, "style", "cursor:pointer");
            builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GotoReleaseNotes));
            builder.AddAttribute(17, "disabled", ButtonsDisabled);
            builder.AddMarkupContent(18, "<span class=\"ic--baseline-new-releases\" aria-hidden=\"true\"></span>");
            builder.AddContent(19, GetLocalised["ReleaseNotes"].Value);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.AddMarkupContent(20, "\r\n\r\n");

            builder.OpenComponent<MudStack>(21);
            builder.AddComponentParameter(22, "Class", "ma-2");
            builder.AddComponentParameter(23, "Style", "background-color:white; padding: 6px; mt-2");
            builder.AddComponentParameter(24, "Spacing", 3);
            builder.AddComponentParameter(25, "sm", "6");
            builder.AddAttribute(26, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenElement(27, "div");
                stack.OpenElement(28, "span");
                stack.AddAttribute(29, "class", "ion-blue-text");
                stack.AddContent(30, GetLocalised["SelectFirmwareVersion"].Value);
                stack.CloseElement();
                stack.CloseElement();
                stack.AddMarkupContent(31, "\r\n    ");

                // Value plus ValueChanged bind the select to SelectedFirmwareVersion by hand; the
                // lambda stores the user's choice for WriteFirmware to use.
                stack.OpenComponent<MudSelect<string>>(32);
                stack.AddComponentParameter(33, "Label", "");
                stack.AddComponentParameter(34, "Variant", Variant.Outlined);
                stack.AddComponentParameter(35, "Disabled", ButtonsDisabled);
                stack.AddComponentParameter(36, "AdornmentIcon", "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M9.4 16.6L4.8 12l4.6-4.6L8 6l-6 6 6 6 1.4-1.4zm5.2 0l4.6-4.6-4.6-4.6L16 6l6 6-6 6-1.4-1.4z\"/>");
                stack.AddComponentParameter(37, "AdornmentColor", Color.Primary);
                stack.AddComponentParameter(38, "Adornment", Adornment.Start);
                stack.AddComponentParameter(39, "Value", SelectedFirmwareVersion);
                stack.AddComponentParameter(40, "ValueChanged", EventCallback.Factory.Create<string>(this, value => SelectedFirmwareVersion = value));
                stack.AddAttribute(41, "ChildContent", (RenderFragment)(items =>
                {
                    // Versions are ordered as numbers, so "10.0" sorts above "9.1".
                    foreach (var version in FirmwareVersions.OrderByDescending(x => decimal.Parse(x, CultureInfo.InvariantCulture)))
                    {
                        items.OpenComponent<MudSelectItem<string>>(42);
                        items.AddComponentParameter(43, "Value", version);
                        items.CloseComponent();
                    }
                }));
                stack.CloseComponent();

                // Shown once the start packet has been sent.
                if (ShowProgressBar)
                {
                    stack.OpenElement(44, "div");
                    stack.OpenElement(45, "span");
                    stack.AddAttribute(46, "class", "ion-blue-text");
                    stack.AddContent(47, GetLocalised["Progress"].Value);
                    stack.CloseElement();
                    stack.CloseElement();

                    stack.OpenComponent<MudProgressLinear>(48);
                    stack.AddComponentParameter(49, "Color", Color.Primary);
                    stack.AddComponentParameter(50, "Size", Size.Large);
                    // Percentage from 0 to 100, computed in SendNextFirmwarePacket.
                    stack.AddComponentParameter(51, "Value", (double)FirmwareProgress);
                    stack.AddAttribute(52, "ChildContent", (RenderFragment)(progress =>
                    {
                        progress.OpenComponent<MudText>(53);
                        progress.AddComponentParameter(54, "Color", Color.Secondary);
                        progress.AddAttribute(55, "ChildContent", (RenderFragment)(text =>
                        {
                            text.OpenElement(56, "b");
                            text.AddContent(57, FirmwareProgress.ToString());
                            text.AddContent(58, "%");
                            text.CloseElement();
                        }));
                        progress.CloseComponent();
                    }));
                    stack.CloseComponent();
                }
            }));
            builder.CloseComponent();
            // NavigationLock lets OnBeforeInternalNavigation cancel in-app navigation while an
            // update is running.
            builder.OpenComponent<NavigationLock>(59);
            builder.AddComponentParameter(60, "OnBeforeInternalNavigation", EventCallback.Factory.Create<LocationChangingContext>(this, OnBeforeInternalNavigation));
            builder.CloseComponent();
        }

        /// <summary>
        /// Events are subscribed before the first await so responses are never missed. The web
        /// check runs before reading the local list, so a version fetched by GetLatestWebFirmware
        /// already appears in the list. Choosing the maximum as a decimal means "1.9" beats "1.10",
        /// because 1.10 parses to 1.1.
        /// </summary>
        protected override async void OnInitialized()
        {
            base.OnInitialized();
            CanNavigate = true;
            pageNavService.PageTitle = "Panther " + GetLocalised["Firmware"];
            connectionManager.PantherResponseReceivedEvent += OnPantherResponse;
            connectionManager.PantherBootloaderFirmwareEvent += OnPantherBootloaderConnected;
            if (await pantherWebService.FirmwareWebService.GetLatestWebFirmware())
            {
                Snackbar.Add(GetLocalised["NewFirmwareAvailable"], Severity.Success);
            }

            FirmwareVersions = fileStorage.PantherStorageHelper.GetFirmwareVersions();
            if(FirmwareVersions.Any())
                SelectedFirmwareVersion = FirmwareVersions.MaxBy(x => decimal.Parse(x, CultureInfo.InvariantCulture));
            SetupTimers();
            // After the awaits the method may continue off the render context, so the re-render is
            // dispatched through InvokeAsync.
            await InvokeAsync(StateHasChanged);

        }

        private void SetupTimers()
        {
            // Ten-second interval, which paces the COM port checks in OnBootTimerElapsed.
            _bootConnectTimer.Interval = 10000;
            // Attached once per page instance and detached in Dispose.
            _bootConnectTimer.Elapsed += OnBootTimerElapsed;
        }

        private async void WriteFirmware()
        {
            // Updates are refused on any connection type other than USB, before any state is
            // changed.
            if (connectionManager.ConnectedPanther.ConnectionType != ConnectionType.USB)
            {
                Snackbar.Add(GetLocalised["FirmwareUSBOnly"], Severity.Error);
                return;
            }

            _bootTimeouts = 0;
            ButtonsDisabled = true;
            CanNavigate = false;
            // This flag is shared with the connection manager. Every path that ends an update
            // clears it again: a failed file load, completion, or boot timeout.
            connectionManager.PantherFirmwareUpdateBusy = true;
            // An instrument already in bootloader mode gets the transfer at once. Otherwise it is
            // rebooted, and the transfer waits for the bootloader event handled in
            // OnPantherBootloaderConnected.
            if (Convert.ToBoolean(connectionManager.ConnectedPanther.PantherMetaData.InBootloaderMode) ==
                false)
            {
                await connectionManager.WriteCommandToPanther(new CommandPacketFormat()
                { Command = InstrumentCommand.Reboot });
                _bootConnectTimer.Start();
            }
            else
            {
                await WriteInitialFirmwarePacket();
            }

            await InvokeAsync(StateHasChanged);
        }

        private async Task WriteInitialFirmwarePacket()
        {
            // An empty result aborts the update and restores the controls and navigation before
            // anything is sent.
            FirmwareBytesList = await fileStorage.PantherStorageHelper.ReadFirmwareFile(SelectedFirmwareVersion);
            if (!FirmwareBytesList.Any())
            {
                Snackbar.Add(GetLocalised["ErrorLoadingFirmware"], Severity.Error);
                connectionManager.PantherFirmwareUpdateBusy = false;
                CanNavigate = true;
                ButtonsDisabled = false;
                await InvokeAsync(StateHasChanged);
                return;
            }

            // Both are reset before the start packet, so the first FirmwareUpdate response begins
            // at word zero.
            _firmwareListCounter = 0;
            _firmwareComplete = false;
            // The start packet carries the version string. No data is sent here, because the
            // transfer only advances when OnPantherResponse sees a FirmwareUpdate response.
            await connectionManager.WriteDataToPanther(new DataPacketFormat()
                { Command = InstrumentCommand.FirmwareUpdateStart, Data = SelectedFirmwareVersion });
            ShowProgressBar = true;
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Each call sends up to 64 words, which is 512 hex characters. Relies on a non-empty list,
        /// which WriteInitialFirmwarePacket ensures, since the progress division uses Count.
        /// Example with 150 words: calls send 64, 64, then 22 words and set _firmwareComplete, and
        /// the next response triggers completion. With exactly 128 words, the end is only detected
        /// on the third call, which sends an empty data packet before completion.
        /// </summary>
        private async Task SendNextFirmwarePacket()
        {
            if (_firmwareComplete)
            {
                // Final step after the last data packet: sends a completion response and unlocks
                // the page.
                await connectionManager.WriteResponseToPanther(new ResponsePacketFormat()
                    { Command = InstrumentCommand.FirmwareUpdateComplete, Response = ResponseFormat.None });
                connectionManager.PantherFirmwareUpdateBusy = false;
                CanNavigate = true;
                ButtonsDisabled = false;
                await InvokeAsync(StateHasChanged);
                return;
            }

            var builderHexString = new StringBuilder();

            for (int i = 0; i < 64; i++)
            {
                if (_firmwareListCounter == FirmwareBytesList.Count)
                {
                    _firmwareComplete = true;
                    break;
                }

                builderHexString.Append(FirmwareBytesList[_firmwareListCounter].ToString("X8"));
                _firmwareListCounter++;
            }

            // Example: 64 of 150 words sent gives 0.4267, so 42.67 rounds to 43 percent; the last
            // packet always yields 100.
            decimal calculation = (decimal)_firmwareListCounter / (decimal)FirmwareBytesList.Count;
            FirmwareProgress =
                (int)Math.Round(calculation * 100, MidpointRounding.AwayFromZero);
            await connectionManager.WriteDataToPanther(new DataPacketFormat()
                { Command = InstrumentCommand.FirmwareUpdate, Data = builderHexString.ToString() });
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Navigates to an external release-notes page. Any exception from NavigateTo is swallowed.
        /// </summary>
        private async void GotoReleaseNotes()
        {
            try
            {
                NavigationManager.NavigateTo("https://www.instrument-vendor.example/en/panther-firmware-release-note/");
            }
            catch
            {

            }
        }

        private async void CancelFirmwareUpdate()
        {
        }

        /// <summary>
        /// Timer callbacks run off the render thread, hence InvokeAsync. Ticks with a count of 0 to
        /// 5 each check the COM port, giving six checks, about 60 seconds. On a hit the timer stops
        /// and the page reconnects to the same port and serial number. The seventh tick, count 6,
        /// gives up and unlocks the page. The counter still increments after either branch.
        /// </summary>
        private async void OnBootTimerElapsed(Object sender, ElapsedEventArgs e)
        {
            if (_bootTimeouts <= 5)
            {
                if (await connectionManager.SerialPortManager.PantherSPS.CheckCOMPort())
                {
                    _bootConnectTimer.Stop();
                    //Connect to previous port and serial no
                    await connectionManager.SerialPortManager.PantherSPS.ConnectToPanther(
                        connectionManager.SerialPortManager.PantherSPS.ActiveCOMPort,
                        connectionManager.ConnectedPanther.SerialNo);
                }
            }
            else
            {
                _bootConnectTimer.Stop();
                connectionManager.PantherFirmwareUpdateBusy = false;
                CanNavigate = true;
                ButtonsDisabled = false;
                await InvokeAsync(StateHasChanged);
            }

            _bootTimeouts++;
        }

        /// <summary>
        /// Navigation is cancelled only while CanNavigate is false. The re-render before the check
        /// refreshes the page state.
        /// </summary>
        private async Task OnBeforeInternalNavigation(LocationChangingContext locationChangingContext)
        {
            await InvokeAsync(StateHasChanged);
            if (!CanNavigate)
            {
                locationChangingContext.PreventNavigation();
            }
        }

        /// <summary>
        /// Enum.TryParse accepts enum names or numeric strings. Responses that do not parse, or
        /// that name any other command, are ignored.
        /// </summary>
        private async void OnPantherResponse(object sender, ResponsePacket e)
        {
            if (Enum.TryParse<InstrumentCommand>(e.Cmd, out var responseCommand))
            {
                switch (responseCommand)
                {
                    case InstrumentCommand.FirmwareUpdate:
                        await SendNextFirmwarePacket();
                        break;
                }
            }
        }

        /// <summary>
        /// Stops the boot polling, since the bootloader connection has arrived, and begins the
        /// transfer with the selected version.
        /// </summary>
        private async void OnPantherBootloaderConnected(object sender, EventArgs e)
        {
            _bootConnectTimer.Stop();
            await WriteInitialFirmwarePacket();
        }

        /// <summary>
        /// Detaches the timer handler and both connection manager events, so callbacks no longer
        /// reach this page after disposal.
        /// </summary>
        void IDisposable.Dispose()
        {
            _bootConnectTimer.Elapsed -= OnBootTimerElapsed;
            connectionManager.PantherResponseReceivedEvent -= OnPantherResponse;
            connectionManager.PantherBootloaderFirmwareEvent -= OnPantherBootloaderConnected;
        }
    }

}
