/*
 * Builds a MudBlazor dialog entirely in C# for choosing how to connect to a Jalrevo unit, with
 * USB, BLE, WIFI and Offline tabs, and closes it with a result or a cancel. BuildRenderTree wraps
 * a content fragment and an actions fragment in a MudDialog. Each tab fragment reads component
 * fields (device lists, selections, the scanning flag), and event handlers change those fields and
 * trigger re-renders. OnInitialized fills the USB list with generated entries, starts the MQTT
 * broker, subscribes to connection-manager and BLE events, and starts a BLE scan. Dispose stops
 * the scan and removes the same subscriptions, so the two must stay paired. The active tab index
 * decides what the Connect action does, and switching to WIFI lists networks.
 */
using BrateNex.ClassLibrary.Common.UI_Helpers;
using BrateNex.ClassLibrary.InstrumentModels.Jalrevo;
using BrateNex.ClassLibrary.InstrumentModels.Jalrevo.UI;
using BrateNex.Connectivity.Bluetooth;
using BrateNex.Connectivity.Services.Jalrevo;
using BrateNex.Connectivity.Wifi;
using BrateNex.Library.Models.Jalrevo;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BrateNex.Library.Dialogs.Jalrevo;

/// <summary>
/// Renders only through BuildRenderTree and its helper fragments. It implements IDisposable so that
/// Blazor calls Dispose when the dialog is removed, which releases the BLE and connection event
/// handlers attached in OnInitialized.
/// </summary>
public class JalrevoConnectDialog : ComponentBase, IDisposable
{
    #region Services

    /// <summary>
    /// The broker is started once in OnInitialized. Nothing else in this component uses it.
    /// </summary>
    [Inject] private MQTTBroker mqttBroker { get; set; } = null!;
    [Inject] private NavigationManager NavigationManager { get; set; } = null!;
    /// <summary>
    /// Supplies the BLEManager used for scanning and connecting, the WifiManager used to list
    /// networks, and the connected and disconnected events.
    /// </summary>
    [Inject] private IJalrevoConnectionManager connectionManager { get; set; } = null!;

    #endregion

    #region Fields

    private JalrevoConnectionDetails selectedConnectionDetails = new();
    /// <summary>
    /// Rows bound to the Offline tab's table through its Items parameter.
    /// </summary>
    private List<OfflineTableViewModel> OfflineTableViewModels = [];
    /// <summary>
    /// USB rows, filled once by GenerateDummyDevices. A row is highlighted only when it is the same
    /// object as selectedUSBItem.
    /// </summary>
    private List<InstrumentUSBSelectItem> AvailableUSBDevices = [];
    /// <summary>
    /// BLE rows. ScanForBleDevices clears this list at every scan start, and OnBLEDeviceDiscovered
    /// appends one row per new advertised name.
    /// </summary>
    private List<InstrumentBLEModel> AvailableBLEDevices = [];
    /// <summary>
    /// Wi-Fi rows, cleared and rebuilt each time the WIFI tab becomes active.
    /// </summary>
    private List<SignalNameItem> AvailableSignalNames = [];
    /// <summary>
    /// Row number last marked by SelectedAvailableWifiNetworkFunc. -1 means no row is marked.
    /// </summary>
    private int selectedAvailableNetworkRowNumber = -1;

    /// <summary>
    /// Bound to the Disabled parameter of the Connect action button.
    /// </summary>
    private bool disableConnectBtn;
    /// <summary>
    /// Two-way bound with the Offline table's SelectedItem. The table writes it back through
    /// SelectedItemChanged.
    /// </summary>
    private OfflineTableViewModel? selectedOfflineJalrevo;

    // Network Interfaces
    private MudTable<SignalNameItem> availableNetworksMudtable;
    /// <summary>
    /// Set by row clicks in the Wi-Fi table. It is separate from the table's own SelectedItem.
    /// </summary>
    private SignalNameItem selectedAvailableNetwork;

    // USB Interface
    private InstrumentUSBSelectItem? selectedUSBItem;

    // BLE Interface
    private InstrumentBLEModel? selectedBLEItem;
    /// <summary>
    /// True while a BLE scan runs. It disables the Scan button and is set both by ScanForBleDevices
    /// and by the scan status event.
    /// </summary>
    private bool bleScanning;


    #endregion

    #region Layout

    /// <summary>
    /// Raw style markup emitted before the dialog. It defines the header colors and the selected,
    /// selected-device, selected-device-text and ion-mud-tabs classes that the builders below
    /// assign.
    /// </summary>
    private const string DialogStyles = "<style>\r\n    .mud-table-sticky-header * .mud-table-root .mud-table-head .mud-table-cell {\r\n        background-color: #18233E;\r\n    }\r\n\r\n    .mud-table-header .mud-table-cell {\r\n        color: white !important;\r\n        font-size: 1rem;\r\n        text-align: center;\r\n    }\r\n\r\n    .selected {\r\n        background-color: var(--primary-color) !important;\r\n    }\r\n\r\n        .selected > td {\r\n            color: white !important;\r\n        }\r\n\r\n            .selected > td .mud-input {\r\n                color: white !important;\r\n            }\r\n\r\n    .selected-device {\r\n        background-color: var(--primary-color) !important;\r\n    }\r\n\r\n    .selected-device-text {\r\n        color: white !important;\r\n    }\r\n\r\n\r\n    .ion-mud-tabs {\r\n        background-color: var(--secondary-color) !important;\r\n        color: white;\r\n    }\r\n\r\n    .mud-divider {\r\n        width: 100%;\r\n    }\r\n\r\n</style>\r\n\r\n";

    /// <summary>
    /// Inline SVG path markup, passed as Icon strings to tab panels, status icons and buttons.
    /// </summary>
    private const string UsbIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M15 7v4h1v2h-3V5h2l-3-4-3 4h2v8H8v-2.07c.7-.37 1.2-1.08 1.2-1.93 0-1.21-.99-2.2-2.2-2.2-1.21 0-2.2.99-2.2 2.2 0 .85.5 1.56 1.2 1.93V13c0 1.11.89 2 2 2h3v3.05c-.71.37-1.2 1.1-1.2 1.95 0 1.22.99 2.2 2.2 2.2 1.21 0 2.2-.98 2.2-2.2 0-.85-.49-1.58-1.2-1.95V15h3c1.11 0 2-.89 2-2v-2h1V7h-4z\"/>";
    /// <summary>
    /// Used as the icon for a USB device whose status is Connected.
    /// </summary>
    private const string SyncDisabledIcon = "<path d=\"M0 0h24v24H0zm0 0h24v24H0z\" fill=\"none\"/><path d=\"M10 6.35V4.26c-.8.21-1.55.54-2.23.96l1.46 1.46c.25-.12.5-.24.77-.33zm-7.14-.94l2.36 2.36C4.45 8.99 4 10.44 4 12c0 2.21.91 4.2 2.36 5.64L4 20h6v-6l-2.24 2.24C6.68 15.15 6 13.66 6 12c0-1 .25-1.94.68-2.77l8.08 8.08c-.25.13-.5.25-.77.34v2.09c.8-.21 1.55-.54 2.23-.96l2.36 2.36 1.27-1.27L4.14 4.14 2.86 5.41zM20 4h-6v6l2.24-2.24C17.32 8.85 18 10.34 18 12c0 1-.25 1.94-.68 2.77l1.46 1.46C19.55 15.01 20 13.56 20 12c0-2.21-.91-4.2-2.36-5.64L20 4z\"/>";
    private const string BluetoothIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17.71 7.71L12 2h-1v7.59L6.41 5 5 6.41 10.59 12 5 17.59 6.41 19 11 14.41V22h1l5.71-5.71-4.3-4.29 4.3-4.29zM13 5.83l1.88 1.88L13 9.59V5.83zm1.88 10.46L13 18.17v-3.76l1.88 1.88z\"/>";
    /// <summary>
    /// Used as the icon for a BLE device whose status is Connected.
    /// </summary>
    private const string BluetoothConnectedIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M7 12l-2-2-2 2 2 2 2-2zm10.71-4.29L12 2h-1v7.59L6.41 5 5 6.41 10.59 12 5 17.59 6.41 19 11 14.41V22h1l5.71-5.71-4.3-4.29 4.3-4.29zM13 5.83l1.88 1.88L13 9.59V5.83zm1.88 10.46L13 18.17v-3.76l1.88 1.88zM19 10l-2 2 2 2 2-2-2-2z\"/>";
    private const string WifiIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M1 9l2 2c4.97-4.97 13.03-4.97 18 0l2-2C16.93 2.93 7.08 2.93 1 9zm8 8l3 3 3-3c-1.65-1.66-4.34-1.66-6 0zm-4-4l2 2c2.76-2.76 7.24-2.76 10 0l2-2C15.14 9.14 8.87 9.14 5 13z\"/>";
    private const string OfflineIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2.02c-5.51 0-9.98 4.47-9.98 9.98s4.47 9.98 9.98 9.98 9.98-4.47 9.98-9.98S17.51 2.02 12 2.02zM11.48 20v-6.26H8L13 4v6.26h3.35L11.48 20z\"/>";
    private const string MockUnitIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17 1H7c-1.1 0-2 .9-2 2v18c0 1.1.9 2 2 2h10c1.1 0 2-.9 2-2V3c0-1.1-.9-2-2-2zm0 18H7V5h10v14zM8 6h8v2H8z\"/>";

    /// <summary>
    /// The dialog's two slots are method groups cast to RenderFragment. They run again on every
    /// render, so each render reads the current field values.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The style block is a sibling placed before MudDialog, not part of the dialog's content.
        builder.AddMarkupContent(0, DialogStyles);
        builder.OpenComponent<MudBlazor.MudDialog>(1);
        builder.AddComponentParameter(2, "DialogContent", (RenderFragment)BuildDialogContent);
        builder.AddComponentParameter(3, "DialogActions", (RenderFragment)BuildDialogActions);
        builder.CloseComponent();
    }

    private void BuildDialogContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudItem>(0);
        builder.AddComponentParameter(1, "style", "height: 50%");
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(itemBuilder =>
        {
            itemBuilder.OpenComponent<MudTabs>(3);
            // Tab switches go to OnActiveTabChanged. The panel order below sets the indices that
            // it and OnConnectClick compare against JALREVO_CONNECTION_TYPE values. Reordering the
            // panels changes which tab they treat as BLE or WIFI.
            itemBuilder.AddComponentParameter(4, "ActivePanelIndexChanged", EventCallback.Factory.Create<int>(this, OnActiveTabChanged));
            itemBuilder.AddComponentParameter(5, "ChildContent", (RenderFragment)(tabsBuilder =>
            {
                // Each panel uses its own sequence number, 6 to 9, and AddTabPanel wraps the panel
                // in a region, so the numbers inside the helper do not collide.
                AddTabPanel(tabsBuilder, 6, "USB", UsbIcon, BuildUsbTab);
                AddTabPanel(tabsBuilder, 7, "BLE", BluetoothIcon, BuildBleTab);
                AddTabPanel(tabsBuilder, 8, "WIFI", WifiIcon, BuildWifiTab);
                AddTabPanel(tabsBuilder, 9, "Offline", OfflineIcon, BuildOfflineTab);
            }));
            itemBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Opening a region at the caller's sequence number lets this helper restart its own numbering
    /// at 0. That keeps the sequence numbers stable for Blazor's diffing no matter where or how
    /// often the helper is called.
    /// </summary>
    private static void AddTabPanel(RenderTreeBuilder builder, int sequence, string text, string icon, RenderFragment content)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudTabPanel>(0);
        builder.AddComponentParameter(1, "Text", text);
        builder.AddComponentParameter(2, "Icon", icon);
        builder.AddComponentParameter(3, "Class", "ion-mud-tabs");
        builder.AddComponentParameter(4, "ChildContent", content);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Renders one centered MudTh header cell. It uses the same region scheme as AddTabPanel.
    /// </summary>
    private static void AddCenteredHeader(RenderTreeBuilder builder, int sequence, string text)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudTh>(0);
        builder.AddComponentParameter(1, "Style", "text-align:center");
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(headerBuilder => headerBuilder.AddContent(3, text)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Renders one centered MudTd cell. The content is passed as an object to AddContent, so a
    /// value such as a date is rendered with its string form.
    /// </summary>
    private static void AddCenteredCell(RenderTreeBuilder builder, int sequence, object? content)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudTd>(0);
        builder.AddComponentParameter(1, "Style", "text-align:center");
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(cellBuilder => cellBuilder.AddContent(3, content)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Thin MudDivider that separates list items, in its own region.
    /// </summary>
    private static void AddDivider(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudDivider>(0);
        builder.AddComponentParameter(1, "style", "height: 0.075rem;");
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private void BuildUsbTab(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudPaper>(0);
        builder.AddComponentParameter(1, "Class", "pa-2");
        builder.AddComponentParameter(2, "Style", "height:30%; overflow-y:auto;");
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(paperBuilder =>
        {
            paperBuilder.OpenComponent<MudList<InstrumentUSBSelectItem>>(4);
            paperBuilder.AddComponentParameter(5, "Dense", true);
            paperBuilder.AddComponentParameter(6, "ChildContent", (RenderFragment)(listBuilder =>
            {
                // Every item reuses sequence 7 and has no key, so Blazor matches items by
                // position. Each iteration's device is a separate loop variable, so each click
                // lambda captures its own row.
                foreach (var device in AvailableUSBDevices)
                {
                    listBuilder.OpenComponent<MudListItem<InstrumentUSBSelectItem>>(7);
                    listBuilder.AddComponentParameter(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectUSBDevice(device)));
                    // Highlighting uses reference equality, so an equal but different object would
                    // not be marked as selected.
                    listBuilder.AddComponentParameter(9, "Class", ReferenceEquals(selectedUSBItem, device) ? "selected-device" : "");
                    listBuilder.AddComponentParameter(10, "ChildContent", (RenderFragment)(itemBuilder => BuildUsbDeviceItem(itemBuilder, device)));
                    listBuilder.CloseComponent();
                }
            }));
            paperBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildUsbDeviceItem(RenderTreeBuilder builder, InstrumentUSBSelectItem device)
    {
        // A selected row switches its text classes to selected-device-text, which the style block
        // colors white.
        bool isSelected = ReferenceEquals(selectedUSBItem, device);

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex");
        builder.OpenElement(2, "MudListItemIcon");
        builder.AddAttribute(3, "class", "mr-2");
        // Only the three listed statuses draw an icon. Any other value leaves the icon container
        // empty.
        switch (device.Status)
        {
            case USBConnectionStatus.Disconnected:
                builder.OpenComponent<MudIcon>(4);
                builder.AddComponentParameter(5, "Color", Color.Secondary);
                builder.AddComponentParameter(6, "Icon", UsbIcon);
                builder.CloseComponent();
                break;
            case USBConnectionStatus.Connected:
                builder.OpenComponent<MudIcon>(7);
                builder.AddComponentParameter(8, "Color", Color.Success);
                builder.AddComponentParameter(9, "Icon", SyncDisabledIcon);
                builder.CloseComponent();
                break;
            case USBConnectionStatus.Connecting:
                builder.OpenComponent<MudProgressCircular>(10);
                builder.AddComponentParameter(11, "Size", Size.Small);
                builder.AddComponentParameter(12, "Indeterminate", true);
                builder.AddComponentParameter(13, "Color", Color.Info);
                builder.CloseComponent();
                break;
        }
        builder.CloseElement();

        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", isSelected ? "selected-device-text" : "mud-typography-body1");
        builder.OpenElement(16, "strong");
        builder.AddContent(17, device.CustomName);
        builder.CloseElement();
        builder.CloseElement();

        // Chip color: Disconnected gives Secondary, Connected gives Success, and every other
        // status, including Connecting, gives Info.
        Color chipColor = device.Status == USBConnectionStatus.Disconnected
            ? Color.Secondary
            : device.Status == USBConnectionStatus.Connected ? Color.Success : Color.Info;

        builder.OpenElement(18, "MudListItemMeta");
        builder.OpenComponent<MudChip<InstrumentUSBSelectItem>>(19);
        builder.AddComponentParameter(20, "Color", chipColor);
        builder.AddComponentParameter(21, "Size", Size.Small);
        // The chip shows the status enum value as text.
        builder.AddComponentParameter(22, "ChildContent", (RenderFragment)(chipBuilder => chipBuilder.AddContent(23, device.Status)));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(24, "div");
        // The caption reads "Serial Number: <SerialNo> • <COMPort>" and uses the white text class
        // when the row is selected.
        builder.AddAttribute(25, "class", isSelected ? "selected-device-text" : "mud-typography-caption text-secondary");
        builder.AddContent(26, "Serial Number: ");
        builder.AddContent(27, device.SerialNo);
        builder.AddContent(28, " • ");
        builder.AddContent(29, device.COMPort);
        builder.CloseElement();

        // Every device item ends with a divider, including the last one.
        AddDivider(builder, 30);
    }

    private void BuildBleTab(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(0);
        // Disabled while scanning, so the list cannot be cleared and the scan restarted until the
        // scan status reports it has stopped.
        builder.AddComponentParameter(1, "Disabled", bleScanning);
        builder.AddComponentParameter(2, "Color", Color.Secondary);
        builder.AddComponentParameter(3, "Variant", Variant.Filled);
        // ScanForBleDevices returns a Task, which the EventCallback awaits before the component
        // re-renders.
        builder.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ScanForBleDevices));
        builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(buttonBuilder => buttonBuilder.AddContent(6, "Scan for devices...")));
        builder.CloseComponent();

        builder.OpenComponent<MudPaper>(7);
        builder.AddComponentParameter(8, "Class", "pa-2");
        builder.AddComponentParameter(9, "Style", "overflow-y:auto;");
        builder.AddComponentParameter(10, "ChildContent", (RenderFragment)(paperBuilder =>
        {
            paperBuilder.OpenComponent<MudList<BLESelectItem>>(11);
            paperBuilder.AddComponentParameter(12, "Dense", true);
            paperBuilder.AddComponentParameter(13, "style", "overflow-y: auto");
            paperBuilder.AddComponentParameter(14, "ChildContent", (RenderFragment)(listBuilder =>
            {
                // Items are matched by position, as in the USB list. Each click lambda captures
                // its own device.
                foreach (var device in AvailableBLEDevices)
                {
                    listBuilder.OpenComponent<MudListItem<BLESelectItem>>(15);
                    listBuilder.AddComponentParameter(16, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectBluetoothDevice(device)));
                    // Highlighting by reference, as in the USB tab.
                    listBuilder.AddComponentParameter(17, "Class", ReferenceEquals(selectedBLEItem, device) ? "selected-device" : "");
                    listBuilder.AddComponentParameter(18, "ChildContent", (RenderFragment)(itemBuilder => BuildBleDeviceItem(itemBuilder, device)));
                    listBuilder.CloseComponent();
                }
            }));
            paperBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildBleDeviceItem(RenderTreeBuilder builder, InstrumentBLEModel device)
    {
        bool isSelected = ReferenceEquals(selectedBLEItem, device);

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex");
        builder.OpenElement(2, "MudListItemIcon");
        builder.AddAttribute(3, "class", "mr-2");
        // Only the three listed statuses draw an icon. Any other value leaves the container empty.
        switch (device.Status)
        {
            case BTConnectionStatus.Disconnect:
                builder.OpenComponent<MudIcon>(4);
                builder.AddComponentParameter(5, "Color", Color.Secondary);
                builder.AddComponentParameter(6, "Icon", BluetoothIcon);
                builder.CloseComponent();
                break;
            case BTConnectionStatus.Connecting:
                builder.OpenComponent<MudProgressCircular>(7);
                builder.AddComponentParameter(8, "Size", Size.Small);
                builder.AddComponentParameter(9, "Indeterminate", true);
                builder.AddComponentParameter(10, "Color", Color.Info);
                builder.CloseComponent();
                break;
            case BTConnectionStatus.Connected:
                builder.OpenComponent<MudIcon>(11);
                builder.AddComponentParameter(12, "Color", Color.Success);
                builder.AddComponentParameter(13, "Icon", BluetoothConnectedIcon);
                builder.CloseComponent();
                break;
        }
        builder.CloseElement();

        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", isSelected ? "selected-device-text" : "mud-typography-body1");
        builder.OpenElement(16, "strong");
        // BLE rows are titled by SerialNo, which OnBLEDeviceDiscovered fills from the advertised
        // device name.
        builder.AddContent(17, device.SerialNo);
        builder.CloseElement();
        builder.CloseElement();

        // Chip color: Disconnect gives Secondary, Connected gives Success, Connecting gives Info,
        // and any other status gives Warning.
        Color chipColor = device.Status == BTConnectionStatus.Disconnect
            ? Color.Secondary
            : device.Status == BTConnectionStatus.Connected
                ? Color.Success
                : device.Status == BTConnectionStatus.Connecting ? Color.Info : Color.Warning;

        builder.OpenElement(18, "MudListItemMeta");
        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "d-flex align-center");
        builder.OpenComponent<MudIcon>(21);
        // The color and the icon use different RSSI bands. For example, -65 dBm gets the weakest
        // icon from GetBLESignalIcon but Warning from GetBLESignalColor.
        builder.AddComponentParameter(22, "Color", GetBLESignalColor(device.RSSI));
        builder.AddComponentParameter(23, "Icon", GetBLESignalIcon(device.RSSI));
        builder.AddComponentParameter(24, "Class", "mr-2");
        builder.CloseComponent();
        builder.OpenComponent<MudChip<BLESelectItem>>(25);
        builder.AddComponentParameter(26, "Color", chipColor);
        builder.AddComponentParameter(27, "Size", Size.Small);
        builder.AddComponentParameter(28, "ChildContent", (RenderFragment)(chipBuilder => chipBuilder.AddContent(29, device.Status)));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(30, "div");
        builder.AddAttribute(31, "class", isSelected ? "selected-device-text" : "mud-typography-caption text-secondary");
        // The caption shows the RSSI recorded at first discovery, such as "RSSI: -62 dBm".
        builder.AddContent(32, "RSSI: ");
        builder.AddContent(33, device.RSSI);
        builder.AddContent(34, " dBm");
        builder.CloseElement();

        AddDivider(builder, 35);
    }

    private void BuildWifiTab(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudStack>(0);
        builder.AddComponentParameter(1, "Row", true);
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(rowBuilder =>
        {
            rowBuilder.OpenComponent<MudStack>(3);
            rowBuilder.AddComponentParameter(4, "style", "width: 33%");
            rowBuilder.AddComponentParameter(5, "ChildContent", (RenderFragment)(stackBuilder =>
            {
                stackBuilder.OpenComponent<MudTable<SignalNameItem>>(6);
                stackBuilder.AddComponentParameter(7, "Class", "overflow-y-auto mt-2");
                stackBuilder.AddComponentParameter(8, "Height", "40vh");
                // Items is the list object itself, so refilling AvailableSignalNames and
                // re-rendering shows the new rows.
                stackBuilder.AddComponentParameter(9, "Items", AvailableSignalNames);
                stackBuilder.AddComponentParameter(10, "Striped", true);
                stackBuilder.AddComponentParameter(11, "Bordered", true);
                stackBuilder.AddComponentParameter(12, "FixedHeader", true);
                stackBuilder.AddComponentParameter(13, "HeaderClass", "mud-table-header");
                stackBuilder.AddComponentParameter(14, "RowClass", "cursor-pointer");
                stackBuilder.AddComponentParameter(15, "Hover", true);
                // Decides each row's CSS class, marking the selected network with "selected".
                stackBuilder.AddComponentParameter(16, "RowClassFunc", new Func<SignalNameItem, int, string>(SelectedAvailableWifiNetworkFunc));
                // A row click stores the clicked item in selectedAvailableNetwork.
                stackBuilder.AddComponentParameter(17, "OnRowClick", EventCallback.Factory.Create<TableRowClickEventArgs<SignalNameItem>>(this, AvailableWifiNetworkRowClickEvent));
                stackBuilder.AddComponentParameter(18, "HeaderContent", (RenderFragment)(headerBuilder =>
                {
                    AddCenteredHeader(headerBuilder, 19, "SSID");
                    AddCenteredHeader(headerBuilder, 20, "Signal Strength");
                }));
                stackBuilder.AddComponentParameter(21, "RowTemplate", (RenderFragment<SignalNameItem>)(context => cellsBuilder =>
                {
                    AddCenteredCell(cellsBuilder, 22, context.SignalName);
                    cellsBuilder.OpenComponent<MudTd>(23);
                    cellsBuilder.AddComponentParameter(24, "Style", "text-align:center");
                    cellsBuilder.AddComponentParameter(25, "ChildContent", (RenderFragment)(cellBuilder =>
                    {
                        cellBuilder.OpenComponent<MudIcon>(26);
                        // Icon and color come from the same thresholds on SignalStrength: above
                        // 70, 41 to 70, and 40 or below.
                        cellBuilder.AddComponentParameter(27, "Icon", ConvertSignalStrengthToIcon(context.SignalStrength));
                        cellBuilder.AddComponentParameter(28, "Color", ConvertSignalStrengthToColour(context.SignalStrength));
                        cellBuilder.CloseComponent();
                    }));
                    cellsBuilder.CloseComponent();
                }));
                // Keeps a reference to the rendered table so that SelectedAvailableWifiNetworkFunc
                // can read its SelectedItem.
                stackBuilder.AddComponentReferenceCapture(29, value => availableNetworksMudtable = (MudTable<SignalNameItem>)value);
                stackBuilder.CloseComponent();

                stackBuilder.OpenComponent<MudButton>(30);
                stackBuilder.AddComponentParameter(31, "Color", Color.Secondary);
                stackBuilder.AddComponentParameter(32, "Variant", Variant.Filled);
                // This Connect button calls ConnectToWifiNetwork. The dialog's own Connect action
                // goes to OnConnectClick.
                stackBuilder.AddComponentParameter(33, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ConnectToWifiNetwork));
                stackBuilder.AddComponentParameter(34, "ChildContent", (RenderFragment)(buttonBuilder => buttonBuilder.AddContent(35, "Connect")));
                stackBuilder.CloseComponent();
            }));
            rowBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildOfflineTab(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudStack>(0);
        builder.AddComponentParameter(1, "Class", "mt-2");
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(stackBuilder =>
        {
            stackBuilder.OpenComponent<MudTable<OfflineTableViewModel>>(3);
            stackBuilder.AddComponentParameter(4, "Items", OfflineTableViewModels);
            stackBuilder.AddComponentParameter(5, "Striped", true);
            stackBuilder.AddComponentParameter(6, "Bordered", true);
            stackBuilder.AddComponentParameter(7, "FixedHeader", true);
            stackBuilder.AddComponentParameter(8, "HeaderClass", "mud-table-header");
            stackBuilder.AddComponentParameter(9, "SelectedItem", selectedOfflineJalrevo);
            // Writes the table's new selection back into the field, which completes the two-way
            // binding.
            stackBuilder.AddComponentParameter(10, "SelectedItemChanged", EventCallback.Factory.Create<OfflineTableViewModel>(this, (OfflineTableViewModel value) => { selectedOfflineJalrevo = value; }));
            stackBuilder.AddComponentParameter(11, "HeaderContent", (RenderFragment)(headerBuilder =>
            {
                AddCenteredHeader(headerBuilder, 12, "Serial No");
                AddCenteredHeader(headerBuilder, 13, "Custom Name");
                AddCenteredHeader(headerBuilder, 14, "Last Connected");
            }));
            stackBuilder.AddComponentParameter(15, "RowTemplate", (RenderFragment<OfflineTableViewModel>)(context => cellsBuilder =>
            {
                AddCenteredCell(cellsBuilder, 16, context.SerialNo);
                AddCenteredCell(cellsBuilder, 17, context.CustomName);
                // LastConnected is rendered by AddCenteredCell through its string form.
                AddCenteredCell(cellsBuilder, 18, context.LastConnected);
            }));
            stackBuilder.CloseComponent();

            stackBuilder.OpenComponent<MudButton>(19);
            stackBuilder.AddComponentParameter(20, "StartIcon", MockUnitIcon);
            stackBuilder.AddComponentParameter(21, "Variant", Variant.Filled);
            // Loading the mock unit closes the dialog at once with an Ok result. See
            // OnLoadDummyUnitClick.
            stackBuilder.AddComponentParameter(22, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnLoadDummyUnitClick));
            stackBuilder.AddComponentParameter(23, "Color", Color.Secondary);
            stackBuilder.AddComponentParameter(24, "ChildContent", (RenderFragment)(buttonBuilder => buttonBuilder.AddContent(25, "Load Mock Unit")));
            stackBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// The action buttons are wrapped in a div with an automatic left margin, which pushes them to
    /// the right edge.
    /// </summary>
    private void BuildDialogActions(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "style", "margin-left:auto; margin-right:0");

        builder.OpenComponent<MudButton>(2);
        builder.AddComponentParameter(3, "Color", Color.Error);
        builder.AddComponentParameter(4, "Variant", Variant.Filled);
        builder.AddComponentParameter(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancelClick));
        builder.AddComponentParameter(6, "ChildContent", (RenderFragment)(buttonBuilder => buttonBuilder.AddContent(7, "Cancel")));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(8);
        // The disabled state is taken from disableConnectBtn on every render.
        builder.AddComponentParameter(9, "Disabled", disableConnectBtn);
        builder.AddComponentParameter(10, "Variant", Variant.Filled);
        builder.AddComponentParameter(11, "Color", Color.Success);
        // What this button does depends on the active tab. See OnConnectClick.
        builder.AddComponentParameter(12, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnConnectClick));
        builder.AddComponentParameter(13, "ChildContent", (RenderFragment)(buttonBuilder => buttonBuilder.AddContent(14, "Connect")));
        builder.CloseComponent();

        builder.CloseElement();
    }

    #endregion

    #region Cascading Parameters

    /// <summary>
    /// Supplied by the MudBlazor dialog host. Cancel and Close on it end the dialog.
    /// </summary>
    [CascadingParameter] IMudDialogInstance MudDialog { get; set; } = null!;
    #endregion

    #region Lifecycle Methods
    /// <summary>
    /// Because this method is async void, the framework does not wait for it. The first render can
    /// show the generated USB list before the broker has started. The event handlers are attached
    /// only after StartAsync completes.
    /// </summary>
    protected override async void OnInitialized()
    {
        // Appends 20 generated entries. Since this runs once per component instance, the list does
        // not grow on re-render.
        GenerateDummyDevices();

        await mqttBroker.StartAsync();

        connectionManager.JalrevoConnectedEvent += OnJalrevoConnected;
        connectionManager.JalrevoDisconnectedEvent += OnJalrevoDisconnected;

        // BLE Subscription
        connectionManager.BLEManager.DeviceDiscovered += OnBLEDeviceDiscovered;
        connectionManager.BLEManager.ScanStatusChanged += OnBLEScanStatusChanged;

        // The initial scan clears the BLE list and marks scanning as active before any device
        // arrives.
        await ScanForBleDevices();
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Fills the USB list with 20 entries: serials 1055 to 1074, names JALREVO1055 to JALREVO1074,
    /// ports "COM Port0" to "COM Port19". count++ runs after SerialNo has read count, so each
    /// entry's serial and name share the same number.
    /// </summary>
    private void GenerateDummyDevices()
    {
        int count = 1055;

        Random rnd = new Random();

        for (int i = 0; i < 20; i++)
        {
            // rnd.Next(0, 3) yields 0, 1 or 2, which is cast to USBConnectionStatus. The generated
            // status therefore differs between dialog openings.
            AvailableUSBDevices.Add(
                new InstrumentUSBSelectItem
                {
                    SerialNo = count.ToString(),
                    CustomName = $"JALREVO{count++}",
                    COMPort = $"COM Port{i}",
                    Status = (USBConnectionStatus)rnd.Next(0, 3),
                });
        }
    }

    /// <summary>
    /// Strict greater-than thresholds: 71 and above returns the first icon, 41 to 70 the second,
    /// and 40 or below, including negative values, the third.
    /// </summary>
    private string ConvertSignalStrengthToIcon(int signalStrength)
    {
        if (signalStrength > 70)
        {
            return "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17 4h3v16h-3zM5 14h3v6H5zm6-5h3v11h-3z\"/>";
        }
        else if(signalStrength > 40)
        {
            return "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><path d=\"M5,14h3v6H5V14z M11,9h3v11h-3V9z\"/></g></g>";
        }
        else
        {
            return "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M5,14h3v6H5V14z\"/></g>";
        }
    }

    /// <summary>
    /// Same bands as the icon: 71 or more is Success, 41 to 70 is Warning, and 40 or below is
    /// Error.
    /// </summary>
    private Color ConvertSignalStrengthToColour(int signalStrength)
    {
        if (signalStrength > 70)
        {
            return Color.Success;
        }
        else if(signalStrength > 40)
        {
            return Color.Warning;
        }
        else
        {
            return Color.Error;
        }
    }

    /// <summary>
    /// RSSI is in dBm, where values closer to zero are stronger. -49 and above gets the first icon,
    /// -59 to -50 the second, and -60 or below the third.
    /// </summary>
    private string GetBLESignalIcon(int rssi)
    {
        if (rssi > -50)
        {
            return "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17 4h3v16h-3zM5 14h3v6H5zm6-5h3v11h-3z\"/>";
        }
        else if (rssi > -60)
        {
            return "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><path d=\"M5,14h3v6H5V14z M11,9h3v11h-3V9z\"/></g></g>";
        }
        else
        {
            return "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M5,14h3v6H5V14z\"/></g>";
        }
    }

    /// <summary>
    /// Four bands: -49 and above is Success, -59 to -50 is Info, -69 to -60 is Warning, and -70 or
    /// below is Error.
    /// </summary>
    private Color GetBLESignalColor(int rssi)
    {
        if (rssi > -50)
        {
            return Color.Success;
        }
        else if (rssi > -60)
        {
            return Color.Info;
        }
        else if (rssi > -70)
        {
            return Color.Warning;
        }
        else
        {
            return Color.Error;
        }
    }

    private void SelectUSBDevice(InstrumentUSBSelectItem device)
    {
        // No explicit re-render is needed, because the EventCallback created with this component
        // re-renders it after the handler returns.
        selectedUSBItem = device;
    }

    private void SelectBluetoothDevice(InstrumentBLEModel device)
    {
        // Stores the clicked row. OnConnectClick later connects its Device while the BLE tab is
        // active.
        selectedBLEItem = device;
    }

    private async void OnCancelClick()
    {
        // Closes the dialog with a canceled result. No connection details are returned.
        MudDialog.Cancel();
    }

    private async void OnConnectClick()
    {
        // Dispatches on the tab index recorded by OnActiveTabChanged. Only the BLE case does
        // anything, and only when a BLE row has been selected.
        switch (_activeTab)
        {
            case (int)JALREVO_CONNECTION_TYPE.BLE:
                if (selectedBLEItem != null)
                {
                    // Connects using the device object stored when the row was discovered, not the
                    // name shown in the list.
                    await connectionManager.BLEManager.ConnectAsync(selectedBLEItem.Device);
                }
                break;
            default:
                break;
        }
    }

    private async void OnLoadDummyUnitClick()
    {
        // Closes through InvokeAsync with an Ok result that carries a JalrevoConnectionDetails
        // flagged IsMockUnit. The caller reads it from the dialog result.
        await InvokeAsync(() => { MudDialog.Close(DialogResult.Ok(new JalrevoConnectionDetails() { SerialNo = "MOCK12345", CustomName = "Mock Jalrevo Unit", IsMockUnit = true })); });
    }

    /// <summary>
    /// Starts at 0, the index of the first tab panel. It is updated on every tab switch.
    /// </summary>
    private int _activeTab;
    private async void OnActiveTabChanged(int index)
    {
        _activeTab = index;

        switch (index)
        {
            case (int)JALREVO_CONNECTION_TYPE.WIFI:

                // Clearing first keeps repeated visits to the WIFI tab from duplicating rows.
                AvailableSignalNames.Clear();

                // Each tuple is an SSID and a signal strength. Entries with an empty SSID are
                // dropped before the rows are built.
                var names = connectionManager.WifiManager.EnumerateNetworkSsidsAndSignalQualities().Where(x => x.Item1 != string.Empty);

                foreach (var name in names)
                {
                    AvailableSignalNames.Add(new SignalNameItem() { SignalName = name.Item1, SignalStrength = name.Item2 });
                }

                break;
            default:
                break;
        }

        // Re-renders through InvokeAsync so that the rebuilt Wi-Fi list appears in the table.
        await InvokeAsync(StateHasChanged);
    }

    private string SelectedAvailableWifiNetworkFunc(SignalNameItem item, int rowNumber)
    {
        // A row whose number equals the recorded one resets the record to -1 and gets no class.
        if (selectedAvailableNetworkRowNumber == rowNumber)
        {
            selectedAvailableNetworkRowNumber = -1;
            return string.Empty;
        }
        else if (availableNetworksMudtable.SelectedItem != null && availableNetworksMudtable.SelectedItem.Equals(item))
        {
            selectedAvailableNetworkRowNumber = rowNumber;
            return "selected";
        }
        else
        {
            return string.Empty;
        }
    }

    private void AvailableWifiNetworkRowClickEvent(TableRowClickEventArgs<SignalNameItem> tableRowClickEventArgs)
    {
        // Stores the clicked network for ConnectToWifiNetwork. The table's highlight comes from
        // its own SelectedItem.
        selectedAvailableNetwork = tableRowClickEventArgs.Item;
    }

    private async void ConnectToWifiNetwork()
    {
        
    }

    private void UnsubscribeFromEvents()
    {
    }

    #region EventHandlers

    /// <summary>
    /// Attached in OnInitialized and removed in Dispose, together with OnJalrevoDisconnected.
    /// </summary>
    private void OnJalrevoConnected(object? sender, string e)
    {
    }

    private void OnJalrevoDisconnected(object? sender, string e)
    {
    }

    // BLE
    private async void OnBLEDeviceDiscovered(object sender, BleDeviceDiscoveredEventArgs e)
    {
        // Devices are de-duplicated by advertised name, stored as SerialNo. A later event for a
        // name already in the list is ignored, so its RSSI and Device stay as first seen. Two
        // units advertising the same name show as one row.
        // Discovery events can arrive off the renderer's synchronization context, and
        // StateHasChanged and list changes must run on it.
        await InvokeAsync(() =>
        {
            if (!AvailableBLEDevices.Any(x => x.SerialNo == e.Device.Name))
            {
                // New rows start with status Disconnect and keep the RSSI and Device from this
                // first event.
                AvailableBLEDevices.Add(new InstrumentBLEModel
                {
                    Device = e.Device,
                    SerialNo = e.Device.Name,
                    RSSI = e.Device.Rssi,
                    Status = BTConnectionStatus.Disconnect
                });

                // Re-renders only when a row was added. Repeated advertisements from a known name
                // cause no render.
                StateHasChanged();
            }
        });

    }

    /// <summary>
    /// Mirrors the scan state reported by the BLE manager into bleScanning, which re-enables the
    /// Scan button when scanning stops.
    /// </summary>
    private async void OnBLEScanStatusChanged(object sender, BleScanStatusEventArgs e)
    {
        if (e.IsScanning)
        {
            bleScanning = true;

        }
        else
        {
            bleScanning = false;
        }

        // The event can arrive off the renderer's context, so the re-render goes through
        // InvokeAsync.
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Clears the list, stops any running scan, then starts a new one, so devices found by an
    /// earlier scan are discovered again.
    /// </summary>
    private async Task ScanForBleDevices()
    {
        AvailableBLEDevices.Clear();

        if (connectionManager.BLEManager.IsScanning)
        {
            await connectionManager.BLEManager.StopScanAsync();
        }

        await connectionManager.BLEManager.StartScanAsync();

        // Set directly rather than waiting for ScanStatusChanged, so the Scan button is disabled
        // on the next render.
        bleScanning = true;
        await InvokeAsync(StateHasChanged);
    }

    #endregion

    #endregion

    /// <summary>
    /// Explicit interface implementation that Blazor calls when the dialog is removed. The handlers
    /// are detached only after StopScanAsync completes, so events raised while the scan is stopping
    /// still reach this component.
    /// </summary>
    async void IDisposable.Dispose()
    {
        await connectionManager.BLEManager.StopScanAsync();

        // Detaches exactly the four handlers attached in OnInitialized, which keeps the connection
        // manager from holding this component.
        connectionManager.JalrevoConnectedEvent -= OnJalrevoConnected;
        connectionManager.JalrevoDisconnectedEvent -= OnJalrevoDisconnected;

        // BLE
        connectionManager.BLEManager.DeviceDiscovered -= OnBLEDeviceDiscovered;
        connectionManager.BLEManager.ScanStatusChanged -= OnBLEScanStatusChanged;
    }
}
