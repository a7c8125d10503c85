/*
 * Renders, from code, a dialog where the user picks a serial port and Modbus settings, then either
 * probes a device or closes straight into bootloader mode. OnInitialized fills the option lists
 * and defaults. BuildRenderTree lays out the form through shared AddLabel, AddSelect and AddButton
 * helpers, and each select writes back into a private field. Connect copies those fields onto the
 * injected ConnectIONModbusService before reading a serial number, so the service's port settings
 * change even when no board answers. On success, or on the bootloader choice, the dialog closes
 * with a ConnectIONMetaData result; otherwise an error flag shows a localised message on the next
 * render.
 */
using BrateNex.ClassLibrary.InstrumentModels.ConnectION;
using BrateNex.Connectivity.Modbus;
using BrateNex.Connectivity.Services;
using BrateNex.Library.Resources.Languages;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using System.IO.Ports;

namespace BrateNex.Library.Dialogs.ConnectION;

#nullable disable warnings

public class ConnectionConnectDialog : ComponentBase
{
    #region Properties
    [Inject] private IStringLocalizer<Strings> GetLocalised { get; set; }
    [Inject] IConnectionManager connectionManager { get; set; }
    [Inject] ConnectIONModbusService modbusService { get; set; }

    [CascadingParameter]
    private IMudDialogInstance MudDialog { get; set; }

    /// <summary>
    /// Set by Connect or Bootloader and read during render; each flag keeps its error label visible
    /// until a later click clears it.
    /// </summary>
    private bool _ShowConnectError;
    private bool _ShowCOMPortError;

    public IEnumerable<string> COMPortsCollection { get; set; }
    public IEnumerable<int> BaudRateCollection { get; set; }

    /// <summary>
    /// Null until the user picks a port; Connect and Bootloader do nothing beyond raising the port
    /// error while it is null or empty.
    /// </summary>
    private string _SelectedCOMPort;
    private int _SelectedBaudRate;

    // StopBits: One (1), Two (2)
    public List<byte> StopBitsCollection = new List<byte>()
    {
        1,
        2
    };

    private byte _SelectedStopBits;

    // SlaveID: 1 - 247
    public List<byte> SlaveIDCollection { get; set; }

    private byte _SelectedSlaveID;

    // Parity: None (0), Odd (1), Even (2)
    public List<string> ParityCollection = new List<string>();

    /// <summary>
    /// Holds the localised display text, not a Parity value; Connect maps it back by comparing it
    /// with the ParityCollection entries by position.
    /// </summary>
    private string _SelectedParity;

    BrateNex.ClassLibrary.InstrumentModels.ConnectION.ConnectIONMetaData _selectedConnectION;

    /// <summary>
    /// SVG path markup passed as the MudBlazor adornment icon for the COM port select.
    /// </summary>
    private const string PortIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M15 7v4h1v2h-3V5h2l-3-4-3 4h2v8H8v-2.07c.7-.37 1.2-1.08 1.2-1.93 0-1.21-.99-2.2-2.2-2.2-1.21 0-2.2.99-2.2 2.2 0 .85.5 1.56 1.2 1.93V13c0 1.11.89 2 2 2h3v3.05c-.71.37-1.2 1.1-1.2 1.95 0 1.22.99 2.2 2.2 2.2 1.21 0 2.2-.98 2.2-2.2 0-.85-.49-1.58-1.2-1.95V15h3c1.11 0 2-.89 2-2v-2h1V7h-4z\"/>";
    #endregion

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        // Content and actions are passed as render fragments, so MudDialog places them in its own
        // body and action areas.
        builder.AddComponentParameter(1, "DialogContent", (RenderFragment)BuildDialogContent);
        builder.AddComponentParameter(2, "DialogActions", (RenderFragment)BuildDialogActions);
        builder.CloseComponent();
    }

    private void BuildDialogContent(RenderTreeBuilder builder)
    {
        // Each helper opens a region, so this sequence number only orders the block among its
        // siblings, and the helper restarts its own numbering at 0. The conditional labels keep
        // fixed numbers 2 and 11, so the diff can match them whether or not they are shown.
        AddLabel(builder, 0, "COMPort", "ion-blue-text");
        // AddSelect wraps the setter lambda in an EventCallback bound to this component, so
        // choosing an item updates the field and rerenders the dialog.
        AddSelect(builder, 1, _SelectedCOMPort, value => _SelectedCOMPort = value, COMPortsCollection, true);

        if (_ShowCOMPortError)
        {
            AddLabel(builder, 2, "COMPortSelectionError", "ion-error-text");
        }

        AddLabel(builder, 3, "BaudRate", "ion-blue-text");
        AddSelect(builder, 4, _SelectedBaudRate, value => _SelectedBaudRate = value, BaudRateCollection, false);

        AddLabel(builder, 5, "Parity", "ion-blue-text");
        AddSelect(builder, 6, _SelectedParity, value => _SelectedParity = value, ParityCollection, false);

        AddLabel(builder, 7, "StopBits", "ion-blue-text");
        AddSelect(builder, 8, _SelectedStopBits, value => _SelectedStopBits = value, StopBitsCollection, false);

        AddLabel(builder, 9, "DeviceAddress", "ion-blue-text");
        AddSelect(builder, 10, _SelectedSlaveID, value => _SelectedSlaveID = value, SlaveIDCollection, false);

        if (_ShowConnectError)
        {
            AddLabel(builder, 11, "NoBoardFoundError", "ion-error-text");
        }
    }

    private void BuildDialogActions(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex justify-space-between w-100");

        // The outer flex row uses justify-space-between, which pushes Bootloader to the left and
        // Cancel and Connect to the right.
        builder.OpenElement(2, "div");
        AddButton(builder, 3, Color.Warning, EventCallback.Factory.Create<MouseEventArgs>(this, Bootloader), "Bootloader");
        builder.CloseElement();

        builder.OpenElement(4, "div");
        AddButton(builder, 5, Color.Error, EventCallback.Factory.Create<MouseEventArgs>(this, Cancel), "Cancel");
        builder.AddMarkupContent(6, " ");
        AddButton(builder, 7, Color.Success, EventCallback.Factory.Create<MouseEventArgs>(this, Connect), "Connect");
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Looks up textKey through the localiser on every render, so the label follows the current
    /// culture.
    /// </summary>
    private void AddLabel(RenderTreeBuilder builder, int sequence, string textKey, string cssClass)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.OpenElement(1, "span");
        builder.AddAttribute(2, "class", cssClass);
        builder.AddContent(3, GetLocalised[textKey].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Generic over the item type, so one helper serves string ports, int baud rates and byte stop
    /// bits and IDs; T must match the bound field's type.
    /// </summary>
    private void AddSelect<T>(RenderTreeBuilder builder, int sequence, T value, Action<T> setValue, IEnumerable<T> items, bool showPortIcon)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.OpenComponent<MudSelect<T>>(1);

        // When the icon is off, sequence numbers 2 to 4 are skipped. Because they are constant
        // literals, the renderer still diffs the remaining parameters correctly.
        if (showPortIcon)
        {
            builder.AddComponentParameter(2, "AdornmentIcon", PortIcon);
            builder.AddComponentParameter(3, "Adornment", Adornment.Start);
            builder.AddComponentParameter(4, "AdornmentColor", Color.Primary);
        }

        builder.AddComponentParameter(5, "Value", value);
        builder.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<T>(this, setValue));
        builder.AddComponentParameter(7, "ChildContent", (RenderFragment)(itemBuilder =>
        {
            foreach (T item in items)
            {
                itemBuilder.OpenComponent<MudSelectItem<T>>(0);
                itemBuilder.AddComponentParameter(1, "Value", item);
                itemBuilder.CloseComponent();
            }
        }));

        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void AddButton(RenderTreeBuilder builder, int sequence, Color color, EventCallback<MouseEventArgs> onClick, string textKey)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "Color", color);
        builder.AddComponentParameter(2, "Variant", Variant.Filled);
        builder.AddComponentParameter(3, "OnClick", onClick);
        builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(0, GetLocalised[textKey].Value)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    // Override OnInitialized method of ComponentBase.
    protected override void OnInitialized()
    {
        // call OnInitialized method defined in ComponentBase.
        base.OnInitialized();

        // Port names are read once per dialog instance, so a port plugged in later appears only
        // when the dialog is opened again.
        COMPortsCollection = connectionManager.SerialPortManager.GetAllCOMPortNames();

        // BaudRate: 9600, 19200, 38400, 115200
        BaudRateCollection = new List<int>()
        {
            9600,
            19200,
            38400,
            115200
        };

        SlaveIDCollection = new List<byte>();

        // Yields 247 entries, 1 to 247. The bound stays below 255, so incrementing the byte past
        // the last value never wraps and the loop ends.
        for (byte i = 1; i <= 247; i++)
        {
            SlaveIDCollection.Add(i);
        }

        _SelectedBaudRate = 9600;

        ParityCollection = new List<string>()
        {
            GetLocalised["None"],
            GetLocalised["Even"],
            GetLocalised["Odd"]
        };

        // Index 1 is the localised Even entry, so Even parity is the default.
        _SelectedParity = ParityCollection[1];
        _SelectedStopBits = StopBitsCollection[0];
        _SelectedSlaveID = 1;
    }

    private void Cancel()
    {
        MudDialog.Cancel();
    }

    private async Task Connect()
    {
        // A missing port stops here and only raises the COM port error; the connect error flag
        // keeps whatever value it had.
        if (!string.IsNullOrEmpty(_SelectedCOMPort))
        {
            _ShowCOMPortError = false;
            
            modbusService.PortCOMName = _SelectedCOMPort;
            modbusService.PortBaudRate = _SelectedBaudRate;

            // Maps the byte choice to System.IO.Ports.StopBits, and any value other than 1 or 2
            // falls back to One.
            switch (_SelectedStopBits)
            {
                case 1:
                    modbusService.PortStopBits = StopBits.One;
                    break;
                case 2:
                    modbusService.PortStopBits = StopBits.Two;
                    break;
                default:
                    modbusService.PortStopBits = StopBits.One;
                    break;
            }

            // Matches by position in ParityCollection, whose order from OnInitialized is None,
            // Even, Odd. If no entry matches, PortParity keeps its earlier value.
            if (_SelectedParity.Equals(ParityCollection[0]))
            {
                modbusService.PortParity = Parity.None;
            }
            else if (_SelectedParity.Equals(ParityCollection[1]))
            {
                modbusService.PortParity = Parity.Even;
            }
            else if (_SelectedParity.Equals(ParityCollection[2]))
            {
                modbusService.PortParity = Parity.Odd;
            }

            // The service must already hold the port settings above when this read runs. A null or
            // empty serial number is treated as no board at the chosen address.
            string ConnectionSerialNo = await modbusService.ReadSerialNo(_SelectedSlaveID);

            if (!string.IsNullOrEmpty(ConnectionSerialNo))
            {
                _ShowConnectError = false;

                _selectedConnectION = new BrateNex.ClassLibrary.InstrumentModels.ConnectION.ConnectIONMetaData()
                {
                    SerialNo = ConnectionSerialNo,
                    SlaveID = _SelectedSlaveID,
                    COMPortName = _SelectedCOMPort,
                };

                // The result carries only the serial number, slave ID and port name; baud rate,
                // parity and stop bits remain on the service.
                MudDialog.Close(DialogResult.Ok(_selectedConnectION));
            }
            else
            {
                // After this async handler finishes, the EventCallback rerenders the dialog, so
                // the NoBoardFoundError label appears.
                _ShowConnectError = true;
            }
        }
        else
        {
            _ShowCOMPortError = true;
        }
    }

    /// <summary>
    /// Unlike Connect, this reads nothing from the device and closes at once with a result flagged
    /// InBootloader. Stop bits are forced to One, and parity is left as the service already has it.
    /// </summary>
    private async Task Bootloader()
    {
        if (!string.IsNullOrEmpty(_SelectedCOMPort))
        {
            _ShowCOMPortError = false;

            modbusService.PortCOMName = _SelectedCOMPort;
            modbusService.PortBaudRate = _SelectedBaudRate;
            modbusService.PortStopBits = StopBits.One;

            _ShowConnectError = false;

            // SerialNo is fixed text and SlaveID is 1 whatever was selected, because no serial
            // number is read on this path.
            _selectedConnectION = new BrateNex.ClassLibrary.InstrumentModels.ConnectION.ConnectIONMetaData()
            {
                SerialNo = "xxxxx-xxxxx",
                SlaveID = 1,
                COMPortName = _SelectedCOMPort,
                InBootloader = true
            };

            MudDialog.Close(DialogResult.Ok(_selectedConnectION));
        }
        else
        {
            _ShowCOMPortError = true;
        }
    }
}
