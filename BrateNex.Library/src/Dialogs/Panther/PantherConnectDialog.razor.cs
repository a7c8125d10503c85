/*
 * Runs a modal dialog that lists instruments found through Bluetooth advertisements and USB serial
 * ports, and lets the user pick one row. When the connection manager reports a sync or a
 * bootloader connection, the dialog closes with the chosen row. OnInitialized starts a BLE scan,
 * subscribes four handlers to connection-manager events and searches for COM ports. The discovery
 * handlers append rows to PantherSelectionCollection, which BuildRenderTree binds to a MudTable. A
 * row click enables Connect, and ConnectToPanther starts a BLE or USB connection for the selected
 * row. Cancel, PantherSynced, PantherConnectedBootloader and NavigateToDatalogs each detach the
 * same four handlers before closing the dialog.
 */
using System.Collections.ObjectModel;
using BrateNex.Connectivity.Models.Panther;
using BrateNex.Connectivity.Services;
using BrateNex.Library.Models.Panther.UI;
using BrateNex.ClassLibrary.InstrumentModels.Jalrevo.UI;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using MudBlazor;
using Plugin.BLE.Abstractions.Contracts;
using BrateNex.ClassLibrary.InstrumentModels.Panther;
using BrateNex.Library.Models.Jalrevo;
using ConnectionType = BrateNex.Connectivity.Models.Panther.ConnectionType;

namespace BrateNex.Library.Dialogs.Panther
{
    /// <summary>
    /// All of the markup is built in code through BuildRenderTree, so each render reflects the
    /// current fields. Field changes appear only after StateHasChanged, which the handlers call
    /// through InvokeAsync.
    /// </summary>
    public class PantherConnectDialog : ComponentBase
    {
        /// <summary>
        /// Emitted as raw markup at the top of every render. It defines the "selected" class that
        /// SelectedRowClassFunc returns, which colors the chosen row, its cells and its inputs, and
        /// it also styles the table header and the button text.
        /// </summary>
        private const string DialogStyle =
            "<style>\r\n" +
            "    .selected {\r\n" +
            "        background-color: #1E88E5 !important;\r\n" +
            "    }\r\n\r\n" +
            "        .selected > td {\r\n" +
            "            color: white !important;\r\n" +
            "        }\r\n\r\n" +
            "            .selected > td .mud-input {\r\n" +
            "                color: white !important;\r\n" +
            "            }\r\n\r\n" +
            "    .mud-table-sticky-header * .mud-table-root .mud-table-head .mud-table-cell {\r\n" +
            "        background-color: #18233E;\r\n" +
            "    }\r\n\r\n" +
            "    .mud-table-header .mud-table-cell {\r\n" +
            "        color: white !important;\r\n" +
            "        font-size: 1rem;\r\n" +
            "        text-align: center;\r\n" +
            "    }\r\n\r\n" +
            "    .mud-btn-text {\r\n" +
            "        font-family: var(--mud-typography-button-family);\r\n" +
            "        font-size: var(--mud-typography-button-size);\r\n" +
            "        font-weight: var(--mud-typography-button-weight);\r\n" +
            "        line-height: var(--mud-typography-button-lineheight);\r\n" +
            "        letter-spacing: var(--mud-typography-button-letterspacing);\r\n" +
            "        text-transform: var(--mud-typography-button-text-transform);\r\n" +
            "    }\r\n" +
            "</style>\r\n\r\n\r\n";

        /// <summary>
        /// SVG path markup passed as icon parameters. Each table row shows BluetoothIcon or UsbIcon
        /// according to its connection type, and two of the action buttons use DatalogsIcon and
        /// RefreshIcon as start icons.
        /// </summary>
        private const string BluetoothIcon =
            "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17.71 7.71L12 2h-1v7.59L6.41 5 5 6.41 10.59 12 5 17.59 6.41 19 11 14.41V22h1l5.71-5.71-4.3-4.29 4.3-4.29zM13 5.83l1.88 1.88L13 9.59V5.83zm1.88 10.46L13 18.17v-3.76l1.88 1.88z\"/>";

        private const string UsbIcon =
            "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M15 7v4h1v2h-3V5h2l-3-4-3 4h2v8H8v-2.07c.7-.37 1.2-1.08 1.2-1.93 0-1.21-.99-2.2-2.2-2.2-1.21 0-2.2.99-2.2 2.2 0 .85.5 1.56 1.2 1.93V13c0 1.11.89 2 2 2h3v3.05c-.71.37-1.2 1.1-1.2 1.95 0 1.22.99 2.2 2.2 2.2 1.21 0 2.2-.98 2.2-2.2 0-.85-.49-1.58-1.2-1.95V15h3c1.11 0 2-.89 2-2v-2h1V7h-4z\"/>";

        private const string DatalogsIcon =
            "<rect fill=\"none\" height=\"24\" width=\"24\"/><path d=\"M2,19.99l7.5-7.51l4,4l7.09-7.97L22,9.92l-8.5,9.56l-4-4l-6,6.01L2,19.99z M3.5,15.49l6-6.01l4,4L22,3.92l-1.41-1.41 l-7.09,7.97l-4-4L2,13.99L3.5,15.49z\"/>";

        private const string RefreshIcon =
            "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17.65 6.35C16.2 4.9 14.21 4 12 4c-4.42 0-7.99 3.58-7.99 8s3.57 8 7.99 8c3.73 0 6.84-2.55 7.73-6h-2.08c-.82 2.33-3.04 4-5.65 4-3.31 0-6-2.69-6-6s2.69-6 6-6c1.66 0 3.14.69 4.22 1.78L13 11h7V4l-2.35 2.35z\"/>";

        //Mud Blazor Parameters
        [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = default!;

        //Services
        [Inject]
        private IConnectionManager connectionManager { get; set; }

        /// <summary>
        /// Rows bound to the table's Items. Each serial appears at most once, because every add
        /// path checks SerialNo before adding. RefreshConnections clears it.
        /// </summary>
        public ObservableCollection<PantherSelectDialogModel> PantherSelectionCollection { get; set; } = 
            new ObservableCollection<PantherSelectDialogModel>();
        /// <summary>
        /// Raw advertisements kept so ConnectToPanther can look up the BLEID for a BLE row by its
        /// serial. An entry is added only when its serial produces a new row.
        /// </summary>
        private List<PantherBLEAdvertisementModel> PantherAdvertisementsList = new List<PantherBLEAdvertisementModel>();

        /// <summary>
        /// Filled by the reference capture in BuildRenderTree. SelectedRowClassFunc reads its
        /// SelectedItem to decide which row gets the highlight class.
        /// </summary>
        private MudTable<PantherSelectDialogModel> mudTable;
        /// <summary>
        /// Two-way bound to the table's SelectedItem through SelectedItemChanged. ConnectToPanther
        /// acts on this value, and the dialog returns it as the result after a sync or a bootloader
        /// connection.
        /// </summary>
        private PantherSelectDialogModel _selectedPanther;
        /// <summary>
        /// Stays -1 until a render finds the selected row; SelectedRowClassFunc then stores that
        /// row's index here.
        /// </summary>
        private int selectedRowNumber = -1;
        /// <summary>
        /// Starts true, so Connect and Datalogs stay disabled until a row is clicked.
        /// ConnectToPanther sets it back to true while a connection is under way.
        /// </summary>
        private bool disableConnectBtn = true;
        private bool disableRefreshBtn = false;
        /// <summary>
        /// Only in combination with disableConnectBtn does this swap the Connect label for a
        /// spinner and "Connecting...". In the initial state Connect is disabled but still reads
        /// "Connect".
        /// </summary>
        private bool showConnectingBtn = false;

        /// <summary>
        /// Set true when a connection starts and false on Cancel.
        /// </summary>
        private bool ShowSyncProgress = false;

        /// <summary>
        /// Tab index written by OnActiveTabChanged and read by OnConnectClick; starts at 0.
        /// </summary>
        private int _activeTab = 0;
        /// <summary>
        /// USB discovery results kept as select items. PantherDiscoveredUSB appends one item per
        /// report, each with Idle status.
        /// </summary>
        private List<InstrumentUSBSelectItem> AvailableUSBDevices = new List<InstrumentUSBSelectItem>();
        private InstrumentUSBSelectItem selectedUSBItem = null;

        /// <summary>
        /// Cleared by ScanForBleDevices, which also sets bleScanning.
        /// </summary>
        private List<InstrumentBLEModel> AvailableBLEDevices = new List<InstrumentBLEModel>();
        private InstrumentBLEModel selectedBLEItem = null;
        private bool bleScanning = false;
        [Inject]
        private NavigationManager NavigationManager { get; set; }

        /// <summary>
        /// Builds the dialog layout: the instrument table and the action buttons.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Each frame's sequence number must stay the same on every render, because the
            // renderer matches frames across renders by these numbers. Gaps such as the missing 22
            // or 33 are allowed.
            builder.AddMarkupContent(0, DialogStyle);

            // The table goes in DialogContent and the four buttons in DialogActions. Both are
            // passed as RenderFragment lambdas that read the current fields each time they run.
            builder.OpenComponent<MudDialog>(1);
            builder.AddComponentParameter(2, "class", "mud-dialog-custom");
            builder.AddAttribute(3, "DialogContent", (RenderFragment)(content =>
            {
                content.OpenComponent<MudStack>(4);
                content.AddAttribute(5, "ChildContent", (RenderFragment)(stack =>
                {
                    stack.OpenComponent<MudTable<PantherSelectDialogModel>>(6);
                    // Each handler that adds a row follows up with StateHasChanged, so the table
                    // re-renders with the new item.
                    stack.AddComponentParameter(7, "Items", (IEnumerable<PantherSelectDialogModel>)PantherSelectionCollection);
                    stack.AddComponentParameter(8, "Striped", true);
                    stack.AddComponentParameter(9, "Hover", true);
                    stack.AddComponentParameter(10, "Bordered", true);
                    // Called for each row while the table renders; see SelectedRowClassFunc.
                    stack.AddComponentParameter(11, "RowClassFunc", new Func<PantherSelectDialogModel, int, string>(SelectedRowClassFunc));
                    stack.AddComponentParameter(12, "OnRowClick",
                        EventCallback.Factory.Create<TableRowClickEventArgs<PantherSelectDialogModel>>(this, RowClickEvent));
                    stack.AddComponentParameter(13, "HeaderClass", "mud-table-header");
                    stack.AddComponentParameter(14, "FixedHeader", true);
                    // The current selection is passed in here, and SelectedItemChanged writes the
                    // table's new selection back into _selectedPanther, keeping the two in step.
                    stack.AddComponentParameter(15, "SelectedItem", _selectedPanther);
                    stack.AddComponentParameter(16, "SelectedItemChanged",
                        EventCallback.Factory.Create<PantherSelectDialogModel>(this, (PantherSelectDialogModel value) => { _selectedPanther = value; }));
                    stack.AddAttribute(17, "HeaderContent", (RenderFragment)(header =>
                    {
                        header.OpenComponent<MudTh>(18);
                        header.AddComponentParameter(19, "Style", "text-align:center");
                        header.AddAttribute(20, "ChildContent", (RenderFragment)(cell => cell.AddContent(21, "Serial No")));
                        header.CloseComponent();

                        header.OpenComponent<MudTh>(23);
                        header.AddComponentParameter(24, "Style", "text-align:center");
                        header.AddAttribute(25, "ChildContent", (RenderFragment)(cell => cell.AddContent(26, "Connection")));
                        header.CloseComponent();
                    }));
                    // Each row shows its serial and an icon. Rows with ConnectionType.BLE get the
                    // Bluetooth icon, and any other connection type falls through to the USB icon.
                    stack.AddAttribute(27, "RowTemplate", (RenderFragment<PantherSelectDialogModel>)(context => row =>
                    {
                        row.OpenComponent<MudTd>(28);
                        row.AddComponentParameter(29, "DataLabel", "Serial No");
                        row.AddComponentParameter(30, "Style", "text-align:center");
                        row.AddAttribute(31, "ChildContent", (RenderFragment)(cell => cell.AddContent(32, context.SerialNo)));
                        row.CloseComponent();

                        row.OpenComponent<MudTd>(34);
                        row.AddComponentParameter(35, "DataLabel", "Connection");
                        row.AddComponentParameter(36, "Style", "text-align:center");
                        row.AddAttribute(37, "ChildContent", (RenderFragment)(cell =>
                        {
                            if (context.ConnectionType == ConnectionType.BLE)
                            {
                                cell.OpenComponent<MudIcon>(38);
                                cell.AddComponentParameter(39, "Icon", BluetoothIcon);
                                cell.CloseComponent();
                            }
                            else
                            {
                                cell.OpenComponent<MudIcon>(40);
                                cell.AddComponentParameter(41, "Icon", UsbIcon);
                                cell.CloseComponent();
                            }
                        }));
                        row.CloseComponent();
                    }));
                    // Stores the rendered table instance in mudTable so SelectedRowClassFunc can
                    // query its selection.
                    stack.AddComponentReferenceCapture(42, value => mudTable = (MudTable<PantherSelectDialogModel>)value);
                    stack.CloseComponent();
                }));
                content.CloseComponent();
            }));
            // Buttons from left to right: Datalogs (pushed to the left by its auto margin), then
            // Cancel, Refresh and Connect.
            builder.AddAttribute(43, "DialogActions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<MudButton>(44);
                // Datalogs shares the Connect button's disabled flag, so it too becomes clickable
                // only after a row click.
                actions.AddComponentParameter(45, "Disabled", disableConnectBtn);
                actions.AddComponentParameter(46, "StartIcon", DatalogsIcon);
                actions.AddComponentParameter(47, "Variant", Variant.Filled);
                actions.AddComponentParameter(48, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, NavigateToDatalogs));
                actions.AddComponentParameter(49, "Color", Color.Secondary);
                actions.AddComponentParameter(50, "style", "margin-right:auto; margin-left:0");
                actions.AddAttribute(51, "ChildContent", (RenderFragment)(text => text.AddContent(52, "Datalogs")));
                actions.CloseComponent();

                actions.OpenComponent<MudButton>(54);
                actions.AddComponentParameter(55, "Color", Color.Error);
                actions.AddComponentParameter(56, "Variant", Variant.Filled);
                actions.AddComponentParameter(57, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                actions.AddAttribute(58, "ChildContent", (RenderFragment)(text => text.AddContent(59, "Cancel")));
                actions.CloseComponent();

                actions.OpenComponent<MudButton>(61);
                // Disabled by ConnectToPanther and while RefreshConnections runs.
                actions.AddComponentParameter(62, "Disabled", disableRefreshBtn);
                actions.AddComponentParameter(63, "StartIcon", RefreshIcon);
                actions.AddComponentParameter(64, "Variant", Variant.Filled);
                actions.AddComponentParameter(65, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, RefreshConnections));
                actions.AddComponentParameter(66, "Color", Color.Secondary);
                actions.AddAttribute(67, "ChildContent", (RenderFragment)(text => text.AddContent(68, "Refresh")));
                actions.CloseComponent();

                actions.OpenComponent<MudButton>(70);
                actions.AddComponentParameter(71, "Color", Color.Success);
                actions.AddComponentParameter(72, "Disabled", disableConnectBtn);
                actions.AddComponentParameter(73, "Variant", Variant.Filled);
                actions.AddComponentParameter(74, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ConnectToPanther));
                actions.AddAttribute(75, "ChildContent", (RenderFragment)(button =>
                {
                    // The spinner shows only while a connection is under way. In the initial
                    // disabled state, showConnectingBtn is false, so the button still shows the
                    // plain Connect label.
                    if (disableConnectBtn && showConnectingBtn)
                    {
                        button.OpenComponent<MudProgressCircular>(76);
                        button.AddComponentParameter(77, "Class", "ms-n1");
                        button.AddComponentParameter(78, "Size", Size.Small);
                        button.AddComponentParameter(79, "Indeterminate", true);
                        button.CloseComponent();

                        button.OpenComponent<MudText>(81);
                        button.AddComponentParameter(82, "Class", "mud-btn-text ml-2");
                        button.AddAttribute(83, "ChildContent", (RenderFragment)(text => text.AddContent(84, "Connecting...")));
                        button.CloseComponent();
                    }
                    else
                    {
                        button.OpenComponent<MudText>(85);
                        button.AddComponentParameter(86, "Class", "mud-btn-text");
                        button.AddAttribute(87, "ChildContent", (RenderFragment)(text => text.AddContent(88, "Connect")));
                        button.CloseComponent();
                    }
                }));
                actions.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Because this method is async void, the framework goes on to the first render as soon as
        /// the first await yields. The table can therefore start empty and fill in as events
        /// arrive. The BLE scan starts first, then the four handlers are attached, then the serial
        /// search runs.
        /// </summary>
        protected override async void OnInitialized()
        {
            await connectionManager.StartPantherBLEScan();

            connectionManager.PantherBLEAdvertisementEvent += OnPantherBLEAdvertisement;
            connectionManager.SerialPortManager.PantherSPS.PantherDiscoveredEvent += PantherDiscoveredUSB;
            connectionManager.PantherSyncedEvent += PantherSynced;
            connectionManager.PantherBootloaderConnectionEvent += PantherConnectedBootloader;

            // Awaited after the handlers are attached, so any PantherDiscoveredEvent raised during
            // the search reaches PantherDiscoveredUSB.
            await connectionManager.SerialPortManager.PantherSPS.FindPantherCOMPort();
        }

        /// <summary>
        /// Connect to Panther
        /// </summary>
        private async Task ConnectToPanther()
        {
            // The button state flips first, so the spinner and disabled buttons appear before the
            // connect call is awaited. Nothing here resets them. The dialog instead closes from
            // PantherSynced or PantherConnectedBootloader, or when the user cancels.
            await InvokeAsync(() =>
            {
                ShowSyncProgress = true;
                disableConnectBtn = true;
                showConnectingBtn = true;
                disableRefreshBtn = true;

                StateHasChanged();
            });


            // Requires a selected row, and Connect is enabled only after RowClickEvent. For a BLE
            // row, the serial is looked up in PantherAdvertisementsList to get the BLEID. Rows
            // added by OnPantherBLEAdvertisement always have a matching entry, because their model
            // is stored in the same step.
            if (_selectedPanther.ConnectionType == ConnectionType.BLE)
            {
                var panther = PantherAdvertisementsList.FirstOrDefault(x => x.SerialNo == _selectedPanther.SerialNo);

                await connectionManager.ConnectToPantherBLE(panther.SerialNo, panther.BLEID);
            }

            // USB rows carry the COM port set by PantherDiscoveredUSB, which is passed with the
            // serial to the serial-port manager.
            if (_selectedPanther.ConnectionType == ConnectionType.USB)
            {
                await connectionManager.SerialPortManager.PantherSPS.ConnectToPanther(_selectedPanther.COMPort, _selectedPanther.SerialNo);
            }
        }


        /// <summary>
        /// Closes with a cancel result after three steps: disposing any device sync the manager
        /// holds, detaching the handlers, and stopping the scan. The close itself is dispatched
        /// through InvokeAsync so it runs on the component's renderer context.
        /// </summary>
        private async void Cancel()
        {
            ShowSyncProgress = false;

            // Disposed only when the manager holds one; a null value skips this step.
            if (connectionManager.PantherDeviceSync != null)
            {
                connectionManager.PantherDeviceSync.Dispose();
            }

            // The injected connection manager keeps these delegates. Without removing them, later
            // discoveries or sync events would still call into this closed dialog.
            connectionManager.PantherBLEAdvertisementEvent -= OnPantherBLEAdvertisement;
            connectionManager.SerialPortManager.PantherSPS.PantherDiscoveredEvent -= PantherDiscoveredUSB;
            connectionManager.PantherSyncedEvent -= PantherSynced;
            connectionManager.PantherBootloaderConnectionEvent -= PantherConnectedBootloader;

            //Stop Scan
            await connectionManager.StopPantherBLEScan();

            await InvokeAsync(() => { MudDialog.Close(DialogResult.Cancel()); });
        }

        /// <summary>
        /// PantherDiscoveredBLE
        /// </summary>
        private async void PantherDiscoveredBLE(object sender, IDevice device)
        {

            // Runs the whole update through InvokeAsync, so the collection change and
            // StateHasChanged happen on the component's dispatcher even if the event is raised on
            // another thread.
            await InvokeAsync(() =>
            {
                // ex. Panther:#WIN:00000001
                string[] splitStr = device.Name.Split(":");

                if (device.AdvertisementRecords.Any())
                {
                    try
                    {
                        string parsedStr = BitConverter.ToString(device.AdvertisementRecords.First().Data);
                    }
                    catch
                    {
                    }
                }


                // Uses the fourth colon-separated part of the device name as the serial. A BLE row
                // is added only if that serial is not already listed.
                if (!PantherSelectionCollection.Any(x => x.SerialNo == splitStr[3]))
                    PantherSelectionCollection.Add(new PantherSelectDialogModel(ConnectionType.BLE, splitStr[3]));

                StateHasChanged();
                
            });
        }

        /// <summary>
        /// PantherDiscoveredUSB
        /// </summary>
        private async void PantherDiscoveredUSB(object sender, Tuple<string, string> data)
        {

            await InvokeAsync(() =>
            {
                // Every report is appended here, including a repeated serial, unlike the table
                // rows below.
                AvailableUSBDevices.Add(new InstrumentUSBSelectItem()
                {
                    SerialNo = data.Item1,
                    COMPort = data.Item2,
                    Status = USBConnectionStatus.Idle
                });


                // Duplicate serials are ignored, as for BLE. Item1 is the serial and Item2 the COM
                // port.
                if (!PantherSelectionCollection.Any(x => x.SerialNo == data.Item1))
                    PantherSelectionCollection.Add(new PantherSelectDialogModel(ConnectionType.USB, data.Item1) {COMPort = data.Item2 });

                StateHasChanged();
            });

        }

        /// <summary>
        /// Only enables Connect and Datalogs; the selected row itself arrives through
        /// SelectedItemChanged.
        /// </summary>
        private void RowClickEvent(TableRowClickEventArgs<PantherSelectDialogModel> tableRowClickEventArgs)
        {
            disableConnectBtn = false;
        }

        /// <summary>
        /// Returns "selected" for the row equal to the table's SelectedItem and an empty string for
        /// every other row, and records the matching row's index. For example, a row passed with
        /// rowNumber 3 that equals SelectedItem yields "selected" and sets selectedRowNumber to 3.
        /// This depends on mudTable having been captured in BuildRenderTree.
        /// </summary>
        private string SelectedRowClassFunc(PantherSelectDialogModel element, int rowNumber)
        {
            if (mudTable.SelectedItem != null && mudTable.SelectedItem.Equals(element))
            {
                selectedRowNumber = rowNumber;
                return "selected";
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Panther Synced Event
        /// </summary>
        private async void PantherSynced(object sender, PantherConnectionData e)
        {
            // A successful sync ends the dialog. The handlers are detached first so no further
            // discovery touches the collection, then the scan stops, and the dialog closes with
            // the selected row as its result.
            connectionManager.PantherBLEAdvertisementEvent -= OnPantherBLEAdvertisement;
            connectionManager.SerialPortManager.PantherSPS.PantherDiscoveredEvent -= PantherDiscoveredUSB;
            connectionManager.PantherSyncedEvent -= PantherSynced;
            connectionManager.PantherBootloaderConnectionEvent -= PantherConnectedBootloader;

            //Stop Scan
            await connectionManager.StopPantherBLEScan();

            await InvokeAsync(() => { MudDialog.Close(DialogResult.Ok(_selectedPanther)); });
        }

        /// <summary>
        /// Gives the same result as a sync, returning the selected row once the manager reports a
        /// bootloader connection. The four handlers are detached before the close.
        /// </summary>
        private async void PantherConnectedBootloader(object sender, EventArgs e)
        {
            connectionManager.PantherBLEAdvertisementEvent -= OnPantherBLEAdvertisement;
            connectionManager.SerialPortManager.PantherSPS.PantherDiscoveredEvent -= PantherDiscoveredUSB;
            connectionManager.PantherSyncedEvent -= PantherSynced;
            connectionManager.PantherBootloaderConnectionEvent -= PantherConnectedBootloader;

            await InvokeAsync(() => { MudDialog.Close(DialogResult.Ok(_selectedPanther)); });
        }

        /// <summary>
        /// Adds a BLE row for an advertisement whose parsed serial is new, and stores the model for
        /// ConnectToPanther. Null, empty and malformed strings return before any UI work.
        /// </summary>
        private async void OnPantherBLEAdvertisement(object? sender, PantherBLEAdvertisementModel model)
        {
            if (string.IsNullOrEmpty(model.AdvertisementString)) return;

            // parse advertisement string
            // example for Left Panther " FE FF 06 E9 63 FC 00 FF 00000007 FF 026DF38E FF 00FFCB4B FF 00000000 FF 00000000"
            string[] splitStr = model.AdvertisementString.Split("FF");
            // The advertisement string is split on every "FF" substring, and it must give at least
            // six parts. Split with a string is an ordinal substring match, so an "FF" inside a
            // data field also counts as a separator and adds parts. For example,
            // "12345678FFaFFbFFcFFdFFe" gives six parts with serial "12345678".
            if (splitStr.Length < 6) return;

            // The first part must be exactly eight characters. For example, "1234567FF..." gives a
            // seven-character part and is dropped, while "12345678FF..." passes.
            if (string.IsNullOrEmpty(splitStr[0])) return;
            if (splitStr[0].Length != 8) return;

            // The duplicate check and the add both run inside InvokeAsync on the dispatcher. As a
            // result, two advertisements with the same serial produce one row and one stored
            // model.
            await InvokeAsync(() =>
            {
                if (!PantherSelectionCollection.Any(x => x.SerialNo == splitStr[0]))
                {
                    PantherAdvertisementsList.Add(model);
                    PantherSelectionCollection.Add(new PantherSelectDialogModel(ConnectionType.BLE, splitStr[0]));
                    StateHasChanged();
                }
            });
        }

        /// <summary>
        /// Clears the rows, restarts the BLE scan with a 250 ms pause between stop and start, and
        /// starts a new COM port search. The Refresh button stays disabled until the scan has
        /// restarted.
        /// </summary>
        private async void RefreshConnections()
        {
            disableRefreshBtn = true;
            PantherSelectionCollection.Clear();

            await connectionManager.StopPantherBLEScan();
            await Task.Delay(250);
            await connectionManager.StartPantherBLEScan();

            connectionManager.SerialPortManager.PantherSPS.FindPantherCOMPort();

            disableRefreshBtn = false;
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// After detaching the handlers and stopping the scan, closes with an Ok result. The result
        /// is a new USB-type model with a fixed serial string rather than a row from the table.
        /// </summary>
        private async void NavigateToDatalogs()
        {
            connectionManager.PantherBLEAdvertisementEvent -= OnPantherBLEAdvertisement;
            connectionManager.SerialPortManager.PantherSPS.PantherDiscoveredEvent -= PantherDiscoveredUSB;
            connectionManager.PantherSyncedEvent -= PantherSynced;
            connectionManager.PantherBootloaderConnectionEvent -= PantherConnectedBootloader;

            //Stop Scan
            await connectionManager.StopPantherBLEScan();

            await InvokeAsync(() => { MudDialog.Close(
                DialogResult.Ok(new PantherSelectDialogModel(ConnectionType.USB, "00000000") ));
            });
        }
        #region New Panther connection dialog code

        /// <summary>
        /// Event that handles the tab change.
        /// </summary>
        private async void OnActiveTabChanged(int index)
        {
            // Stores the index for OnConnectClick and requests a render.
            _activeTab = index;

            switch (index)
            {
                case 0: // USB
                    break;
                case 1: // Bluetooth
                    break;
            }


            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Select the USB device.
        /// </summary>
        private void SelectUSBDevice(InstrumentUSBSelectItem device)
        {
            // Stores the choice without rendering or connecting.
            selectedUSBItem = device;
        }

        /// <summary>
        /// Event that handles the cancel button click
        /// </summary>
        private async void OnCancelClick()
        {
            // Closes the dialog directly through the cascading dialog instance.
            MudDialog.Cancel();
        }

        /// <summary>
        /// Event that handles the connect button click
        /// </summary>
        private async void OnConnectClick()
        {
            // Branches on the tab index set by OnActiveTabChanged. Indexes outside 0 to 3 match no
            // case.
            switch (_activeTab)
            {
                case 0: // USB
                    {
                        break;
                    }
                case 1: // Bluetooth
                    {
                        break;
                    }
                case 2: // Network Connection
                    break;
                case 3:
                    break;
            }
        }

        /// <summary>
        /// Returns the signal icon for the RSSI.
        /// </summary>
        private string GetBLESignalIcon(int rssi)
        {
            // Parse the RSSI and return the signal icon
            if (rssi > -50)
            {
                // Thresholds are checked from strongest down and each comparison is strict. For
                // example, -45 returns this markup, -50 or -55 returns the next one, and -60 or
                // anything weaker returns the last.
                return "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17 4h3v16h-3zM5 14h3v6H5zm6-5h3v11h-3z\"/>";
            }

            if (rssi > -60)
            {
                return
                    "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><path d=\"M5,14h3v6H5V14z M11,9h3v11h-3V9z\"/></g></g>";
            }

            return
                "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M5,14h3v6H5V14z\"/></g>";
        }

        private Color GetBLESignalColor(int rssi)
        {
            // Parse the RSSI and return the signal color
            if (rssi > -50)
            {
                // Uses the same strict steps with one more band. For example, -45 gives Success,
                // -55 gives Info, -65 gives Warning, and -70 or weaker gives Error.
                return Color.Success;
            }

            if (rssi > -60)
            {
                return Color.Info;
            }

            if (rssi > -70)
            {
                return Color.Warning;
            }

            return Color.Error;
        }

        /// <summary>
        /// Scan for Bluetooth.
        /// </summary>
        private async Task ScanForBleDevices()
        {
            // Empties the BLE list and sets bleScanning so the next render can reflect a scan in
            // progress; it does not start a scan itself.
            AvailableBLEDevices.Clear();
            bleScanning = true;
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Select the Bluetooth device.
        /// </summary>
        private void SelectBluetoothDevice(InstrumentBLEModel device)
        {
            // Stores the choice without rendering or connecting.
            selectedBLEItem = device;
        }

        #endregion
    }
}
