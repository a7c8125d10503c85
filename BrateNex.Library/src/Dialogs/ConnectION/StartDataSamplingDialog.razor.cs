/*
 * Builds a MudBlazor dialog that collects a sampling interval, a chart update interval and up to
 * four Modbus slave addresses, then asks each chosen address for its serial number before closing
 * with the settings. The render tree binds every input to a private field through a Value and
 * ValueChanged pair, so the fields hold the user's latest choices when Start is pressed. Start
 * runs CheckDevices, which validates the fields, copies them into one shared
 * ConnectIONDataCaptureCollectionModel, probes slots one to four in order through
 * CheckSlaveExists, and returns the model as the dialog result. Cancel closes the dialog with no
 * result.
 */
using BrateNex.ClassLibrary.InstrumentModels.ConnectION;
using BrateNex.Connectivity.Modbus;
using BrateNex.Library.Resources.Languages;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace BrateNex.Library.Dialogs.ConnectION
{
    /// <summary>
    /// Writes its markup directly in BuildRenderTree, so the sequence number on each builder call
    /// must stay unique within its fragment and unchanged between renders; Blazor's diffing matches
    /// elements across renders by these numbers.
    /// </summary>
    public class StartDataSamplingDialog : ComponentBase
    {
        /// <summary>
        /// Supplies every label, button caption and error message by resource key; casting a
        /// LocalizedString to string yields its Value.
        /// </summary>
        [Inject]
        private IStringLocalizer<Strings> GetLocalised { get; set; }

        /// <summary>
        /// Cascaded from the surrounding dialog; Cancel and CheckDevices both end the dialog
        /// through it.
        /// </summary>
        [CascadingParameter] IMudDialogInstance MudDialog { get; set; }

        /// <summary>
        /// Asked for a serial number once for each nonzero address when Start is pressed.
        /// </summary>
        [Inject]
        private ConnectIONModbusService modbusService { get; set; }

        /// <summary>
        /// Replaced in OnInitialized with the addresses 1 to 249; every address select enumerates
        /// it to build its items, so it must be non-null before the first render.
        /// </summary>
        public List<byte> ModbusAddressCollection { get; set; }

        /// <summary>
        /// Sampling interval in seconds, as the label beside its field shows; ValidateFields
        /// rejects values below 1.
        /// </summary>
        private int Interval = 1;
        /// <summary>
        /// Chart refresh interval in seconds, checked against the same lower bound of 1 as
        /// Interval.
        /// </summary>
        private int ChartUpdateInterval = 1;
        /// <summary>
        /// Zero, the default, marks a slot as unused: ValidateFields leaves it out of the duplicate
        /// check and CheckSlaveExists sends no query for it. Zero is not among the select items, so
        /// a slot is zero only until the user picks an address.
        /// </summary>
        byte Device1ModbusAddress;
        byte Device2ModbusAddress;
        byte Device3ModbusAddress;
        byte Device4ModbusAddress;
        /// <summary>
        /// Written by CheckSlaveExists for the matching slot; an empty string means the slot is
        /// unused or no serial number came back, and CheckDevices turns that into null in the
        /// model.
        /// </summary>
        string Device1SerialNo;
        string Device2SerialNo;
        string Device3SerialNo;
        string Device4SerialNo;
        /// <summary>
        /// Message shown in the error span under the address selects; set by ValidateFields when a
        /// check fails.
        /// </summary>
        string ErrorText;

        /// <summary>
        /// One model per dialog instance; CheckDevices fills it and hands this same object back as
        /// the dialog result.
        /// </summary>
        ConnectIONDataCaptureCollectionModel collectionModel = new ConnectIONDataCaptureCollectionModel();

        /// <summary>
        /// Passes three RenderFragments to MudDialog: the title with icon and caption, the content
        /// with the two interval fields and four address selects, and the Cancel and Start buttons.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Style rule used by the two interval text fields through the inline-field class; the
            // negative top margin lifts each field up onto the line of its label.
            builder.AddMarkupContent(0, "<style b-5g1qt5zrbo>\r\n    .inline-field {\r\n    display: inline-flex;\r\n    vertical-align: baseline;\r\n    margin-top: -32px;\r\n    margin-left: 4px\r\n    }\r\n</style>\r\n\r\n");
            builder.OpenComponent<MudDialog>(1);
            // The title fragment nests a MudIcon and the localised caption inside a MudText, so
            // both share the h6 size and primary colour.
            builder.AddAttribute(2, "TitleContent", (RenderFragment)(title =>
            {
                title.OpenComponent<MudText>(3);
                title.AddComponentParameter(4, "Typo", Typo.h6);
                title.AddComponentParameter(5, "Color", Color.Primary);
                title.AddAttribute(6, "ChildContent", (RenderFragment)(text =>
                {
                    text.OpenComponent<MudIcon>(7);
                    // MudIcon accepts raw SVG inner markup as its Icon string.
                    text.AddComponentParameter(8, "Icon", "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M19,3H5C3.9,3,3,3.9,3,5v14c0,1.1,0.9,2,2,2h14c1.1,0,2-0.9,2-2V5C21,3.9,20.1,3,19,3z M10.67,8.17l2,2l3.67-3.67 l1.41,1.41L12.67,13l-2-2l-3,3l-1.41-1.41L10.67,8.17z M5,16h1.72L5,17.72V16z M5.84,19l3-3h1.83l-3,3H5.84z M9.8,19l3-3h1.62l-3,3 H9.8z M13.53,19l3-3h1.62l-3,3H13.53z M19,19h-1.73L19,17.27V19z\"/></g>");
                    text.AddComponentParameter(9, "Color", Color.Primary);
                    text.CloseComponent();
                    text.AddMarkupContent(10, "\r\n            ");
                    text.AddContent(11, (string)GetLocalised["SelectDevices"]);
                }));
                title.CloseComponent();
            }));
            builder.AddAttribute(12, "DialogContent", (RenderFragment)(content =>
            {
                content.OpenElement(13, "div");
                content.AddAttribute(14, "b-5g1qt5zrbo");
                content.OpenElement(15, "span");
                content.AddAttribute(16, "class", "ion-blue-text");
                content.AddAttribute(17, "b-5g1qt5zrbo");
                content.AddContent(18, (string)GetLocalised["SamplingInterval"]);
                content.AddContent(19, ": ");
                content.CloseElement();
                content.AddMarkupContent(20, "\r\n            ");
                // Integer field for the sampling interval, kept narrow so it sits inline between
                // its label and the seconds text.
                content.OpenComponent<MudTextField<int>>(21);
                content.AddComponentParameter(22, "FullWidth", false);
                content.AddComponentParameter(23, "Class", "inline-field");
                content.AddComponentParameter(24, "Style", "max-width:80px");
                content.AddComponentParameter(25, "Value", Interval);
                // With Value, this callback gives two-way binding: each edit writes Interval, and
                // because the callback is created with this component as receiver, the component
                // re-renders after the write.
                content.AddComponentParameter(26, "ValueChanged", EventCallback.Factory.Create<int>(this, value => Interval = value));
                content.CloseComponent();
                content.AddMarkupContent(27, "\r\n            ");
                content.OpenElement(28, "span");
                content.AddAttribute(29, "class", "ion-blue-text");
                content.AddAttribute(30, "b-5g1qt5zrbo");
                content.AddContent(31, (string)GetLocalised["Seconds"]);
                content.CloseElement();
                content.CloseElement();
                content.AddMarkupContent(32, "\r\n\r\n        ");
                content.OpenElement(33, "div");
                content.AddAttribute(34, "b-5g1qt5zrbo");
                content.OpenElement(35, "span");
                content.AddAttribute(36, "class", "ion-blue-text");
                content.AddAttribute(37, "b-5g1qt5zrbo");
                content.AddContent(38, (string)GetLocalised["ChartUpdateInterval"]);
                content.AddContent(39, ": ");
                content.CloseElement();
                content.AddMarkupContent(40, "\r\n            ");
                // Same inline integer field and binding pattern as above, writing
                // ChartUpdateInterval instead.
                content.OpenComponent<MudTextField<int>>(41);
                content.AddComponentParameter(42, "FullWidth", false);
                content.AddComponentParameter(43, "Class", "inline-field");
                content.AddComponentParameter(44, "Style", "max-width:80px");
                content.AddComponentParameter(45, "Value", ChartUpdateInterval);
                content.AddComponentParameter(46, "ValueChanged", EventCallback.Factory.Create<int>(this, value => ChartUpdateInterval = value));
                content.CloseComponent();
                content.AddMarkupContent(47, "\r\n            ");
                content.OpenElement(48, "span");
                content.AddAttribute(49, "class", "ion-blue-text");
                content.AddAttribute(50, "b-5g1qt5zrbo");
                content.AddContent(51, (string)GetLocalised["Seconds"]);
                content.CloseElement();
                content.CloseElement();
                content.AddMarkupContent(52, "\r\n\r\n        ");
                // Holds the four address rows and the error span; each row repeats the same markup
                // with its own sequence numbers and its own field, so a change to one row must be
                // copied to the others by hand.
                content.OpenComponent<MudStack>(53);
                content.AddComponentParameter(54, "Class", "rounded-lg");
                content.AddComponentParameter(55, "Style", "background-color:white; width: 40%; padding-left: 4px; margin-top:20px");
                content.AddComponentParameter(56, "Spacing", 1);
                content.AddComponentParameter(57, "sm", "6");
                content.AddAttribute(58, "ChildContent", (RenderFragment)(stack =>
                {
                    stack.OpenElement(59, "div");
                    stack.AddAttribute(60, "class", "textbox-inline-field");
                    stack.AddAttribute(61, "b-5g1qt5zrbo");
                    stack.OpenElement(62, "span");
                    stack.AddAttribute(63, "class", "device-1-text");
                    stack.AddAttribute(64, "b-5g1qt5zrbo");
                    stack.AddContent(65, (string)GetLocalised["DeviceAddress"]);
                    stack.AddContent(66, " #1: ");
                    stack.CloseElement();
                    stack.AddMarkupContent(67, "\r\n                ");
                    // Byte select for slot 1; ValueChanged writes Device1ModbusAddress and
                    // re-renders this component.
                    stack.OpenComponent<MudSelect<byte>>(68);
                    stack.AddComponentParameter(69, "FullWidth", false);
                    stack.AddComponentParameter(70, "Style", "max-width:120px;margin-bottom:10px;margin-left:8px");
                    stack.AddComponentParameter(71, "Value", Device1ModbusAddress);
                    stack.AddComponentParameter(72, "ValueChanged", EventCallback.Factory.Create<byte>(this, value => Device1ModbusAddress = value));
                    stack.AddAttribute(73, "ChildContent", (RenderFragment)(items =>
                    {
                        // Adds one MudSelectItem per address, 249 in all; reusing sequence numbers
                        // 74 and 75 inside the loop is allowed because repeated items are matched
                        // in order.
                        foreach (byte c in ModbusAddressCollection)
                        {
                            items.OpenComponent<MudSelectItem<byte>>(74);
                            items.AddComponentParameter(75, "Value", c);
                            items.CloseComponent();
                        }
                    }));
                    stack.CloseComponent();
                    stack.CloseElement();
                    stack.AddMarkupContent(76, "\r\n\r\n            ");
                    stack.OpenElement(77, "div");
                    stack.AddAttribute(78, "class", "textbox-inline-field");
                    stack.AddAttribute(79, "b-5g1qt5zrbo");
                    stack.OpenElement(80, "span");
                    stack.AddAttribute(81, "class", "device-2-text");
                    stack.AddAttribute(82, "b-5g1qt5zrbo");
                    stack.AddContent(83, (string)GetLocalised["DeviceAddress"]);
                    stack.AddContent(84, " #2: ");
                    stack.CloseElement();
                    stack.AddMarkupContent(85, "\r\n                ");
                    stack.OpenComponent<MudSelect<byte>>(86);
                    stack.AddComponentParameter(87, "FullWidth", false);
                    stack.AddComponentParameter(88, "Style", "max-width:120px;margin-bottom:10px;margin-left:8px");
                    stack.AddComponentParameter(89, "Value", Device2ModbusAddress);
                    stack.AddComponentParameter(90, "ValueChanged", EventCallback.Factory.Create<byte>(this, value => Device2ModbusAddress = value));
                    stack.AddAttribute(91, "ChildContent", (RenderFragment)(items =>
                    {
                        foreach (byte c in ModbusAddressCollection)
                        {
                            items.OpenComponent<MudSelectItem<byte>>(92);
                            items.AddComponentParameter(93, "Value", c);
                            items.CloseComponent();
                        }
                    }));
                    stack.CloseComponent();
                    stack.CloseElement();
                    stack.AddMarkupContent(94, "\r\n\r\n            ");
                    stack.OpenElement(95, "div");
                    stack.AddAttribute(96, "class", "textbox-inline-field");
                    stack.AddAttribute(97, "b-5g1qt5zrbo");
                    stack.OpenElement(98, "span");
                    stack.AddAttribute(99, "class", "device-3-text");
                    stack.AddAttribute(100, "b-5g1qt5zrbo");
                    stack.AddContent(101, (string)GetLocalised["DeviceAddress"]);
                    stack.AddContent(102, " #3:");
                    stack.CloseElement();
                    stack.AddMarkupContent(103, "\r\n                ");
                    stack.OpenComponent<MudSelect<byte>>(104);
                    stack.AddComponentParameter(105, "FullWidth", false);
                    stack.AddComponentParameter(106, "Style", "max-width:120px;margin-bottom:10px;margin-left:8px");
                    stack.AddComponentParameter(107, "Value", Device3ModbusAddress);
                    stack.AddComponentParameter(108, "ValueChanged", EventCallback.Factory.Create<byte>(this, value => Device3ModbusAddress = value));
                    stack.AddAttribute(109, "ChildContent", (RenderFragment)(items =>
                    {
                        foreach (byte c in ModbusAddressCollection)
                        {
                            items.OpenComponent<MudSelectItem<byte>>(110);
                            items.AddComponentParameter(111, "Value", c);
                            items.CloseComponent();
                        }
                    }));
                    stack.CloseComponent();
                    stack.CloseElement();
                    stack.AddMarkupContent(112, "\r\n\r\n            ");
                    stack.OpenElement(113, "div");
                    stack.AddAttribute(114, "class", "textbox-inline-field");
                    stack.AddAttribute(115, "b-5g1qt5zrbo");
                    stack.OpenElement(116, "span");
                    stack.AddAttribute(117, "class", "device-4-text");
                    stack.AddAttribute(118, "b-5g1qt5zrbo");
                    stack.AddContent(119, (string)GetLocalised["DeviceAddress"]);
                    stack.AddContent(120, " #4: ");
                    stack.CloseElement();
                    stack.AddMarkupContent(121, "\r\n                ");
                    stack.OpenComponent<MudSelect<byte>>(122);
                    stack.AddComponentParameter(123, "FullWidth", false);
                    stack.AddComponentParameter(124, "Style", "max-width:120px;margin-bottom:10px;margin-left:8px");
                    stack.AddComponentParameter(125, "Value", Device4ModbusAddress);
                    stack.AddComponentParameter(126, "ValueChanged", EventCallback.Factory.Create<byte>(this, value => Device4ModbusAddress = value));
                    stack.AddAttribute(127, "ChildContent", (RenderFragment)(items =>
                    {
                        foreach (byte c in ModbusAddressCollection)
                        {
                            items.OpenComponent<MudSelectItem<byte>>(128);
                            items.AddComponentParameter(129, "Value", c);
                            items.CloseComponent();
                        }
                    }));
                    stack.CloseComponent();
                    stack.CloseElement();
                    stack.AddMarkupContent(130, "\r\n\r\n            ");
                    // Renders ErrorText; while it is null the span is empty.
                    stack.OpenElement(131, "span");
                    stack.AddAttribute(132, "class", "ion-error-text");
                    stack.AddAttribute(133, "b-5g1qt5zrbo");
                    stack.AddContent(134, ErrorText);
                    stack.CloseElement();
                }));
                content.CloseComponent();
            }));
            // Cancel dismisses the dialog; Start, the filled success button, runs validation and
            // the device probes.
            builder.AddAttribute(135, "DialogActions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<MudButton>(136);
                actions.AddComponentParameter(137, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                actions.AddAttribute(138, "ChildContent", (RenderFragment)(text =>
                {
                    text.AddContent(139, (string)GetLocalised["Cancel"]);
                }));
                actions.CloseComponent();
                actions.AddMarkupContent(140, "\r\n        ");
                actions.OpenComponent<MudButton>(141);
                actions.AddComponentParameter(142, "Color", Color.Success);
                // CheckDevices returns void, so this Action overload finishes the click handler
                // once CheckDevices reaches its first await; the probes go on afterwards and close
                // the dialog when they finish.
                actions.AddComponentParameter(143, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CheckDevices));
                actions.AddComponentParameter(144, "Variant", Variant.Filled);
                actions.AddAttribute(145, "ChildContent", (RenderFragment)(text =>
                {
                    text.AddContent(146, (string)GetLocalised["Start"]);
                }));
                actions.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Fills the address list with 1 to 249: the loop adds a while it is below 250, so the last
        /// pass adds 249, a becomes 250 and the loop stops. The byte counter never reaches 255, so
        /// it cannot wrap around.
        /// </summary>
        protected override void OnInitialized()
        {
            ModbusAddressCollection = new List<byte>();
            for (byte a = 1; a < 250; a++)
            {
                ModbusAddressCollection.Add(a);
            }
        }

        /// <summary>
        /// Ends the dialog as cancelled, so the caller gets no model.
        /// </summary>
        void Cancel() => MudDialog.Cancel();

        /// <summary>
        /// Leaves the dialog open with ErrorText shown when validation fails. Otherwise it copies
        /// the settings into the model, probes the four slots one after another, maps empty serial
        /// numbers to null and closes with the model. Example: addresses 5, 0, 7, 0 query 5 and 7,
        /// while slots 2 and 4 get empty serial numbers that become null.
        /// </summary>
        private async void CheckDevices()
        {
            if (!ValidateFields())
            {
                return;
            }

            // The model gets the intervals and all four addresses before any probe, so an address
            // is passed on even when its probe returns no serial number.
            collectionModel.Interval = Interval;
            collectionModel.ChartUpdateInterval = ChartUpdateInterval;
            collectionModel.Slave1 = Device1ModbusAddress;
            collectionModel.Slave2 = Device2ModbusAddress;
            collectionModel.Slave3 = Device3ModbusAddress;
            collectionModel.Slave4 = Device4ModbusAddress;

            // Each probe awaits ReadSerialNo before the next one starts, so this dialog has at
            // most one request in flight and the serial fields are set in slot order.
            await CheckSlaveExists(1, Device1ModbusAddress);
            await CheckSlaveExists(2, Device2ModbusAddress);
            await CheckSlaveExists(3, Device3ModbusAddress);
            await CheckSlaveExists(4, Device4ModbusAddress);

            // Empty strings from CheckSlaveExists become null, so the model holds either a real
            // serial number or null for each slot.
            collectionModel.SerialNo1 = string.IsNullOrEmpty(Device1SerialNo) ? null : Device1SerialNo;
            collectionModel.SerialNo2 = string.IsNullOrEmpty(Device2SerialNo) ? null : Device2SerialNo;
            collectionModel.SerialNo3 = string.IsNullOrEmpty(Device3SerialNo) ? null : Device3SerialNo;
            collectionModel.SerialNo4 = string.IsNullOrEmpty(Device4SerialNo) ? null : Device4SerialNo;

            // Closes with an Ok result whose data is the filled model, for the code that opened
            // the dialog to read.
            MudDialog.Close(DialogResult.Ok(collectionModel));
        }

        /// <summary>
        /// Chooses a serial field by deviceNo, 1 to 4; any other number changes no field. A zero
        /// address stores an empty string without a query, a non-empty reply is stored as is, and a
        /// null or empty reply is stored as an empty string. Example: deviceNo 2 with address 12
        /// replying "A1" sets Device2SerialNo to "A1".
        /// </summary>
        private async Task CheckSlaveExists(byte deviceNo, byte address)
        {
            if (address > 0)
            {
                var serialNo = await modbusService.ReadSerialNo(address);

                if (!string.IsNullOrEmpty(serialNo))
                {
                    switch (deviceNo)
                    {
                        case 1:
                            Device1SerialNo = serialNo;
                            break;
                        case 2:
                            Device2SerialNo = serialNo;
                            break;
                        case 3:
                            Device3SerialNo = serialNo;
                            break;
                        case 4:
                            Device4SerialNo = serialNo;
                            break;
                    }
                }
                else
                {
                    switch (deviceNo)
                    {
                        case 1:
                            Device1SerialNo = string.Empty;
                            break;
                        case 2:
                            Device2SerialNo = string.Empty;
                            break;
                        case 3:
                            Device3SerialNo = string.Empty;
                            break;
                        case 4:
                            Device4SerialNo = string.Empty;
                            break;
                    }
                }
            }
            else
            {
                switch (deviceNo)
                {
                    case 1:
                        Device1SerialNo = string.Empty;
                        break;
                    case 2:
                        Device2SerialNo = string.Empty;
                        break;
                    case 3:
                        Device3SerialNo = string.Empty;
                        break;
                    case 4:
                        Device4SerialNo = string.Empty;
                        break;
                }
            }

            // Requests a re-render after every probe, whatever its outcome.
            StateHasChanged();
        }

        /// <summary>
        /// Runs the duplicate-address check before the interval check, so only the first failure's
        /// message is shown. Slots left at zero are not collected, so four zero addresses pass the
        /// duplicate check. Returns true only when both checks pass.
        /// </summary>
        private bool ValidateFields()
        {
            var deviceAddress = new List<byte>();

            if (Device1ModbusAddress > 0)
            {
                deviceAddress.Add(Device1ModbusAddress);
            }

            if (Device2ModbusAddress > 0)
            {
                deviceAddress.Add(Device2ModbusAddress);
            }

            if (Device3ModbusAddress > 0)
            {
                deviceAddress.Add(Device3ModbusAddress);
            }

            if (Device4ModbusAddress > 0)
            {
                deviceAddress.Add(Device4ModbusAddress);
            }

            // Fails when any nonzero address appears twice. Example: addresses 3, 3, 0, 8 collect
            // [3, 3, 8]; Distinct gives [3, 8], and a count of 2 against 3 fails the check.
            if (deviceAddress.Distinct().Count() != deviceAddress.Count())
            {
                // The LocalizedString converts to string here, and StateHasChanged makes the span
                // show the message while the dialog stays open.
                ErrorText = GetLocalised["ModbusSlaveIDError"];
                StateHasChanged();
                return false;
            }

            // Both intervals must be at least one second; zero or a negative value in either field
            // fails.
            if (Interval <= 0 || ChartUpdateInterval <= 0)
            {
                ErrorText = GetLocalised["ModbusIntervalMinError"];
                StateHasChanged();
                return false;
            }

            return true;
        }
    }
}
