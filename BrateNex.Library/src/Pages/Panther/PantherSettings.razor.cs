/*
 * A Blazor page for viewing and changing the settings of the connected Panther instrument, built
 * by hand in BuildRenderTree rather than from markup. On start it loads the gas table that matches
 * the instrument's gastable version, the settings stored locally for its serial number, and its
 * stored operator and work-area lists, then subscribes to the connection manager's response event.
 * Every change that reaches the device follows the same two-step pattern: a command packet is
 * written, and the matching reply in OnPantherResponse does the follow-up work, such as sending
 * the next settings chunk or updating and saving a list. A full settings update serialises the
 * settings to JSON and streams it in chunks of at most 100 characters, one chunk per
 * acknowledgement. Saved and loaded named configurations, the stored settings file and the
 * instrument all use "mg/m3" for the unit that the page shows as "mg/m³".
 */
using BrateNex.ClassLibrary.Common.UI_Helpers;
using BrateNex.ClassLibrary.InstrumentModels.Panther;
using BrateNex.Connectivity.Helpers;
using static BrateNex.Connectivity.Helpers.PacketTypes;
using BrateNex.Connectivity.Models.Panther;
using BrateNex.Connectivity.Services;
using BrateNex.Database;
using BrateNex.FileStorage;
using BrateNex.Library.Dialogs.Panther;
using BrateNex.Library.Helpers;
using BrateNex.Library.Helpers.Panther;
using BrateNex.Library.Resources.Languages;
using BrateNex.Library.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using PantherDeviceSettings = BrateNex.ClassLibrary.InstrumentModels.Panther.PantherSettings;

namespace BrateNex.Library.Pages.Panther
{
    /// <summary>
    /// Routable page component. It implements IDisposable so that its handler on the connection
    /// manager's response event is removed when the page goes away.
    /// </summary>
    [Route("/panthersettings")]
    public class PantherSettings : ComponentBase, IDisposable
    {
        #region Members

        [Inject] private ISnackbar Snackbar { get; set; }
        [Inject] private IStringLocalizer<Strings> GetLocalised { get; set; }
        [Inject] private IFileService fileStorage { get; set; }
        [Inject] private PageNavigationService pageNavService { get; set; }
        /// <summary>
        /// The database repository is used only to build the GastableHelper in OnInitialized.
        /// </summary>
        [Inject] private ISQLCytaRenRepo dbContext { get; set; }
        /// <summary>
        /// Supplies the connected Panther (serial number, metadata, model), the write calls for
        /// data and response packets, and the response event that drives every device round trip on
        /// this page.
        /// </summary>
        [Inject] private IConnectionManager connectionManager { get; set; }
        [Inject] private IDialogService DialogService { get; set; }

        /// <summary>
        /// Created in OnInitialized from the injected repository. It is used to check database
        /// initialisation and to load the gas table.
        /// </summary>
        private GastableHelper GastableHelper;

        /// <summary>
        /// Bound to the "Add Operator" field. It is read again when the device acknowledges
        /// AddNewOperator, so the name added to the list is whatever the field holds when that
        /// reply arrives.
        /// </summary>
        private string AddOperatorName;
        /// <summary>
        /// Holds the operator name sent with DeleteOperator until the device acknowledges it.
        /// OperatorDeleted then removes the entry by this name.
        /// </summary>
        private string RemoveOperatorName;

        /// <summary>
        /// Bound to the "Add Work Area" field. WorkObjSent reads it when the device acknowledges
        /// AddWorkObject.
        /// </summary>
        private string AddWorkAreaName;
        /// <summary>
        /// Holds the work-area name sent with DeleteWorkObject until the device acknowledges it,
        /// for WorkObjDeleted.
        /// </summary>
        private string RemoveWorkAreaName;

        /// <summary>
        /// JSON text of the settings currently being streamed to the device. It is set in
        /// SendDeviceSettingsFileSize and sliced in SendNextSettingsPacketToDevice.
        /// </summary>
        private string _deviceSendBuffer;
        /// <summary>
        /// Index of the next character of _deviceSendBuffer to send. It starts at 0, and reaching
        /// the buffer length means every chunk has gone out.
        /// </summary>
        private int _deviceSendBufPointer;

        /// <summary>
        /// Row selected in the operators table. It is passed to the table and updated through its
        /// SelectedItemChanged callback.
        /// </summary>
        private SelectableItem SelectedOperator;
        private SelectableItem SelectedWorkObj;

        /// <summary>
        /// The settings object last streamed to the device. It is written to local storage only
        /// after the device reports CompleteSettingsDownload.
        /// </summary>
        private PantherDeviceSettings settingsToSave;

        /// <summary>
        /// Work areas shown in the right-hand table. It is filled in sorted order on load, but
        /// later additions are appended at the end.
        /// </summary>
        ObservableCollection<SelectableItem> WorkObjsCollection =
    new ObservableCollection<SelectableItem>();

        ObservableCollection<SelectableItem> OperatorsCollection =
            new ObservableCollection<SelectableItem>();

        /// <summary>
        /// Holds every value the settings form binds to, plus the option lists for the selects. It
        /// must exist before the first render, because BuildRenderTree reads it directly.
        /// </summary>
        private PantherSettingsModel SettingsModel { get; set; }
        public string TestMessage { get; private set; }

        #endregion

        #region Properties

        /// <summary>
        /// Gas table for the connected instrument's gastable version. It is used to list gas names
        /// and to look up response factor and molecular weight; it may be null, in which case those
        /// lookups are skipped.
        /// </summary>
        private DataTable ActiveGastable;

        /// <summary>
        /// Editable device name. It starts as the metadata name and is sent with
        /// SetCustomInstrumentName.
        /// </summary>
        private string DeviceName { get; set; }

        #endregion

        #region Layout

        /// <summary>
        /// SVG inner markup strings. They are passed to MudBlazor buttons and selects as StartIcon
        /// and AdornmentIcon values.
        /// </summary>
        private const string EditIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17.25V21h3.75L17.81 9.94l-3.75-3.75L3 17.25zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>";
        private const string SensitivityIcon = "<rect fill=\"none\" height=\"24\" width=\"24\"/><path d=\"M7.76,16.24C6.67,15.16,6,13.66,6,12s0.67-3.16,1.76-4.24l1.42,1.42C8.45,9.9,8,10.9,8,12c0,1.1,0.45,2.1,1.17,2.83 L7.76,16.24z M16.24,16.24C17.33,15.16,18,13.66,18,12s-0.67-3.16-1.76-4.24l-1.42,1.42C15.55,9.9,16,10.9,16,12 c0,1.1-0.45,2.1-1.17,2.83L16.24,16.24z M12,10c-1.1,0-2,0.9-2,2s0.9,2,2,2s2-0.9,2-2S13.1,10,12,10z M20,12 c0,2.21-0.9,4.21-2.35,5.65l1.42,1.42C20.88,17.26,22,14.76,22,12s-1.12-5.26-2.930-7.07l-1.42,1.42C19.1,7.79,20,9.79,20,12z M6.35,6.35L4.93,4.93C3.12,6.74,2,9.24,2,12s1.12,5.26,2.93,7.07l1.42-1.42C4.9,16.21,4,14.21,4,12S4.9,7.79,6.35,6.35z\"/>";
        private const string TargetGasIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2C6.49 2 2 6.49 2 12s4.49 10 10 10 10-4.49 10-10S17.51 2 12 2zm0 18c-4.41 0-8-3.59-8-8s3.59-8 8-8 8 3.59 8 8-3.59 8-8 8zm3-8c0 1.66-1.34 3-3 3s-3-1.34-3-3 1.34-3 3-3 3 1.34 3 3z\"/>";
        private const string UnitsIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17 1H7c-1.1 0-2 .9-2 2v18c0 1.1.9 2 2 2h10c1.1 0 2-.9 2-2V3c0-1.1-.9-2-2-2zm0 18H7V5h10v14zM8 6h8v2H8z\"/>";
        private const string DeleteIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>";

        /// <summary>
        /// The layout is a toolbar with three buttons above a row that has the settings panel on
        /// the left and the operator and work-area lists on the right. Each nested RenderFragment
        /// restarts its sequence numbers at 0, because numbering is local to each builder frame.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-inline-flex ma-2");
            builder.AddAttribute(2, "style", "width:48.70%");
            // These buttons bind to async void methods wrapped as Actions, so the event callback
            // finishes at their first await. Any later UI change inside them needs its own
            // re-render.
            RenderToolbarButton(builder, 3, "mingcute--transfer-fill", "Update Panther", UpdatePanther);
            RenderToolbarButton(builder, 4, "icon-park-solid--folder-download", "Save", SavePantherConfig);
            RenderToolbarButton(builder, 5, "icon-park-solid--folder-upload", "Load", LoadPantherConfigs);
            builder.CloseElement();

            // Row stack holding two 50% wide columns: the settings panel, and a stack containing
            // both name lists.
            builder.OpenComponent<MudStack>(6);
            builder.AddAttribute(7, "Row", true);
            builder.AddAttribute(8, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<MudItem>(0);
                content.AddAttribute(1, "Class", "ma-2");
                content.AddAttribute(2, "Style", "width:50%");
                content.AddAttribute(3, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudPaper>(0);
                    item.AddAttribute(1, "ChildContent", (RenderFragment)RenderSettingsPanel);
                    item.CloseComponent();
                }));
                content.CloseComponent();

                content.OpenComponent<MudStack>(4);
                content.AddAttribute(5, "Class", "ma-2");
                content.AddAttribute(6, "Style", "width:50%");
                content.AddAttribute(7, "ChildContent", (RenderFragment)(lists =>
                {
                    // Both lists share one renderer. Each call passes its own collection,
                    // selection getter and setter, delete handler, add-field value and setter, and
                    // send handler.
                    RenderNameList(lists, 0, "Operators", OperatorsCollection, SelectedOperator, value => SelectedOperator = value,
                        DeleteOperator, "Add Operator", AddOperatorName, value => AddOperatorName = value, SendOperatorName);
                    RenderNameList(lists, 1, "Work Areas", WorkObjsCollection, SelectedWorkObj, value => SelectedWorkObj = value,
                        DeleteWorkArea, "Add Work Area", AddWorkAreaName, value => AddWorkAreaName = value, SendWorkAreaName);
                }));
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Renders a plain HTML button with an icon-font span followed by the text. The caller's
        /// sequence number opens a region, so the inner numbers 0 to 5 can be reused by every
        /// button.
        /// </summary>
        private void RenderToolbarButton(RenderTreeBuilder builder, int sequence, string iconClass, string text, Action onClick)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "button-item px-3");
            builder.OpenElement(2, "button");
            builder.AddAttribute(3, "style", "cursor:pointer");
            // EventCallback.Factory with this as the receiver makes the component re-render after
            // onClick returns.
            builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            // The text is inserted into raw markup. Callers pass only literal strings here.
            builder.AddMarkupContent(5, $"<span class=\"{iconClass}\" aria-hidden=\"true\"></span>{text}");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Black title bar followed by a white stack that holds all the settings fields.
        /// </summary>
        private void RenderSettingsPanel(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<div class=\"bg-ion-black pl-3\" style=\"color:white;\">Settings</div>");
            builder.OpenComponent<MudStack>(1);
            builder.AddAttribute(2, "Class", "pl-3");
            builder.AddAttribute(3, "Style", "background-color:white;");
            builder.AddAttribute(4, "Spacing", 1);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)RenderSettingsFields);
            builder.CloseComponent();
        }

        /// <summary>
        /// One MudItem per setting, each given its own region sequence (0 to 9) so that helpers
        /// called inside can start their numbering at 0.
        /// </summary>
        private void RenderSettingsFields(RenderTreeBuilder builder)
        {
            RenderGridItem(builder, 0, field =>
                RenderTextField(field, 0, "Configuration Name", SettingsModel.ConfigName, value => SettingsModel.ConfigName = value));

            RenderGridItem(builder, 1, field =>
            {
                // Device name input is limited to 34 characters. The button next to it sends the
                // name to the instrument, and the stored metadata is updated only when the device
                // replies.
                RenderTextField(field, 0, "Device Name", DeviceName, value => DeviceName = value, 34);
                field.OpenComponent<MudButton>(1);
                field.AddAttribute(2, "Class", "my-3 mx-2");
                field.AddAttribute(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SendCustomInstrumentName));
                field.AddAttribute(4, "Color", Color.Secondary);
                field.AddAttribute(5, "Variant", Variant.Filled);
                field.AddAttribute(6, "StartIcon", EditIcon);
                field.AddAttribute(7, "ChildContent", (RenderFragment)(text => text.AddContent(0, "Edit Name")));
                field.CloseComponent();
            }, cssClass: "d-flex", style: "height:3vh");

            // Sensitivity options are the localised Low/Medium/High strings, so the selected value
            // is a localised string. The Convert…Sensitivity helpers turn it into 0, 1 or 2.
            RenderGridItem(builder, 2, field =>
                RenderSelect(field, 0, "Sensitivity", SensitivityIcon, SettingsModel.SelectedSensitivity,
                    value => SettingsModel.SelectedSensitivity = value, SettingsModel.SensitivityList));

            RenderGridItem(builder, 3, field =>
                RenderSelect(field, 0, "Target Gas", TargetGasIcon, SettingsModel.TargetGas,
                    value => SettingsModel.TargetGas = value, SettingsModel.GasList));

            RenderGridItem(builder, 4, field =>
                RenderSelect(field, 0, "Units", UnitsIcon, SettingsModel.SelectedUnits,
                    value => SettingsModel.SelectedUnits = value, SettingsModel.Units));

            // Slider ranges: brightness 1 to 100, screen timeout 0 to 5, sounder level 0 to 100.
            // These are the only bounds placed on those values on this page.
            RenderGridItem(builder, 5, field =>
                RenderSlider(field, 0, 1, 100, SettingsModel.DisplayBrightness,
                    value => SettingsModel.DisplayBrightness = value, "Display Brightness: "));

            RenderGridItem(builder, 6, field =>
                RenderSlider(field, 0, 0, 5, SettingsModel.ScreenTimeout,
                    value => SettingsModel.ScreenTimeout = value, "Screen Timeout: "));

            RenderGridItem(builder, 7, field =>
                RenderSlider(field, 0, 0, 100, SettingsModel.SounderLevel,
                    value => SettingsModel.SounderLevel = value, "Sounder Level: "));

            // Vibration and scientific-notation switches sit on one flex row. This item and the
            // next pass xs 15 and sm 12 instead of the default 12 and 7.
            RenderGridItem(builder, 8, toggles =>
            {
                toggles.OpenElement(0, "div");
                toggles.AddAttribute(1, "class", "d-flex align-center");
                toggles.AddAttribute(2, "style", "display:flex; align-items:center;");
                toggles.AddMarkupContent(3, "<span class=\"ion-blue-text\">Vibration: </span>");
                RenderSwitch(toggles, 4, SettingsModel.VibrationActive, value => SettingsModel.VibrationActive = value);
                toggles.AddMarkupContent(5, "<span class=\"ion-orange-text mx-2\"> | </span>");
                toggles.AddMarkupContent(6, "<span class=\"ion-blue-text ml-3\">Scientific Notation: </span>");
                RenderSwitch(toggles, 7, SettingsModel.ScientificNotation, value => SettingsModel.ScientificNotation = value);
                toggles.CloseElement();
            }, 15, 12, "align-center");

            RenderGridItem(builder, 9, RenderPeakHoldRow, 15, 12, "align-center");
        }

        /// <summary>
        /// The Peak Hold switch is always shown. The Bluetooth switch is added only when the
        /// connected instrument reports the BLE model.
        /// </summary>
        private void RenderPeakHoldRow(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex align-center");
            builder.AddAttribute(2, "style", "display:flex; align-items:center;");
            builder.AddMarkupContent(3, "<span class=\"ion-blue-text\">Peak Hold: </span>");
            RenderSwitch(builder, 4, SettingsModel.PeakHold, value => SettingsModel.PeakHold = value);

            // The null-conditional means no connected Panther compares as not PantherBLE, so the
            // Bluetooth switch is hidden rather than throwing.
            if (connectionManager.ConnectedPanther?.InstrumentModel == InstrumentModel.PantherBLE)
            {
                builder.AddMarkupContent(5, "<span class=\"ion-orange-text mx-2\"> | </span>");
                builder.AddMarkupContent(6, "<span class=\"ion-blue-text ml-3\">Bluetooth: </span>");
                RenderSwitch(builder, 7, SettingsModel.BluetoothLE, value => SettingsModel.BluetoothLE = value);
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Wraps content in a MudItem inside a region. Class and Style attributes are added only
        /// when given, and their fixed sequence numbers 1 and 2 stay reserved even when skipped, so
        /// diffing stays stable.
        /// </summary>
        private static void RenderGridItem(RenderTreeBuilder builder, int sequence, RenderFragment content, int xs = 12, int sm = 7, string cssClass = null, string style = null)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudItem>(0);
            // Attributes must all be added right after OpenComponent and before ChildContent
            // closes it, which is why the optional ones are emitted first.
            if (cssClass != null)
            {
                builder.AddAttribute(1, "Class", cssClass);
            }
            if (style != null)
            {
                builder.AddAttribute(2, "Style", style);
            }
            builder.AddAttribute(3, "xs", xs);
            builder.AddAttribute(4, "sm", sm);
            builder.AddAttribute(5, "ChildContent", content);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Outlined text field bound through a value and a setter callback. The maxLength value 34
        /// is used for the device name and for both add-name fields.
        /// </summary>
        private void RenderTextField(RenderTreeBuilder builder, int sequence, string label, string value, Action<string> setValue, int? maxLength = null, string cssClass = null)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudTextField<string>>(0);
            // FullWidth is turned off only when a CSS class is supplied. That happens only for the
            // add-name fields inside the lists.
            if (cssClass != null)
            {
                builder.AddAttribute(1, "Class", cssClass);
                builder.AddAttribute(2, "FullWidth", false);
            }
            if (maxLength.HasValue)
            {
                builder.AddAttribute(3, "MaxLength", maxLength.Value);
            }
            builder.AddAttribute(4, "Label", label);
            builder.AddAttribute(5, "Variant", Variant.Outlined);
            builder.AddAttribute(6, "Value", value);
            builder.AddAttribute(7, "ValueChanged", EventCallback.Factory.Create(this, setValue));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Outlined select with a start icon. Its options are produced by enumerating items at
        /// render time, so replacing SettingsModel.GasList changes the options on the next render.
        /// </summary>
        private void RenderSelect(RenderTreeBuilder builder, int sequence, string label, string icon, string value, Action<string> setValue, IEnumerable<string> items)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudSelect<string>>(0);
            builder.AddAttribute(1, "Label", label);
            builder.AddAttribute(2, "Variant", Variant.Outlined);
            builder.AddAttribute(3, "AdornmentIcon", icon);
            builder.AddAttribute(4, "AdornmentColor", Color.Primary);
            builder.AddAttribute(5, "Adornment", Adornment.Start);
            builder.AddAttribute(6, "Value", value);
            builder.AddAttribute(7, "ValueChanged", EventCallback.Factory.Create(this, setValue));
            // Each item string is both the option's value and, with no child content, its
            // displayed text.
            builder.AddAttribute(8, "ChildContent", (RenderFragment)(options =>
            {
                foreach (string item in items)
                {
                    options.OpenComponent<MudSelectItem<string>>(0);
                    options.AddAttribute(1, "Value", item);
                    options.CloseComponent();
                }
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Integer slider whose child content shows the caption followed by the value captured at
        /// render time, for example "Screen Timeout: 3".
        /// </summary>
        private void RenderSlider(RenderTreeBuilder builder, int sequence, int min, int max, int value, Action<int> setValue, string caption)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudSlider<int>>(0);
            builder.AddAttribute(1, "Min", min);
            builder.AddAttribute(2, "Max", max);
            builder.AddAttribute(3, "Variant", Variant.Filled);
            builder.AddAttribute(4, "Value", value);
            builder.AddAttribute(5, "ValueChanged", EventCallback.Factory.Create(this, setValue));
            // value is the captured render-time value. The caption refreshes only because
            // ValueChanged triggers a re-render of this component.
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(text =>
            {
                text.AddContent(0, caption);
                text.AddContent(1, value.ToString());
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Switch whose label reads "On" or "Off" from the value passed in at render time.
        /// </summary>
        private void RenderSwitch(RenderTreeBuilder builder, int sequence, bool value, Action<bool> setValue)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudSwitch<bool>>(0);
            builder.AddAttribute(1, "Class", "ml-1");
            builder.AddAttribute(2, "Label", value ? "On" : "Off");
            builder.AddAttribute(3, "Color", Color.Primary);
            builder.AddAttribute(4, "Value", value);
            builder.AddAttribute(5, "ValueChanged", EventCallback.Factory.Create(this, setValue));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Renders a titled list: a table of names with a Delete button on each row, and below it a
        /// text field and an Add button. Delete passes the row's Name to deleteItem, and Add calls
        /// addItem, which reads the bound add-field value from its own field.
        /// </summary>
        private void RenderNameList(RenderTreeBuilder builder, int sequence, string title, IEnumerable<SelectableItem> items,
            SelectableItem selectedItem, Action<SelectableItem> setSelectedItem, Func<string, Task> deleteItem,
            string addLabel, string addValue, Action<string> setAddValue, Func<Task> addItem)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudStack>(0);
            builder.AddAttribute(1, "Style", "background-color:white; max-height: 40vh");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(list =>
            {
                list.AddMarkupContent(0, $"<div class=\"bg-ion-black pl-3\" style=\"color:white\">{title}</div>");

                list.OpenComponent<MudTable<SelectableItem>>(1);
                list.AddAttribute(2, "Height", "26vh");
                // The ObservableCollection is passed as Items. New or removed entries appear once
                // the component re-renders, which the add and delete handlers request explicitly.
                list.AddAttribute(3, "Items", items);
                list.AddAttribute(4, "Striped", true);
                list.AddAttribute(5, "Bordered", true);
                list.AddAttribute(6, "SelectedItem", selectedItem);
                list.AddAttribute(7, "SelectedItemChanged", EventCallback.Factory.Create(this, setSelectedItem));
                // RenderFragment<SelectableItem> builds one row per item. context is the row's
                // item, and row is the builder for that row.
                list.AddAttribute(8, "RowTemplate", (RenderFragment<SelectableItem>)(context => row =>
                {
                    row.OpenComponent<MudTd>(0);
                    row.AddAttribute(1, "Style", "text-align: center; background-color: var(--secondary-color); color: white");
                    row.AddAttribute(2, "ChildContent", (RenderFragment)(cell => cell.AddContent(0, context.Name)));
                    row.CloseComponent();

                    row.OpenComponent<MudTd>(3);
                    row.AddAttribute(4, "Style", "display:flex; align-items:center; justify-content: center");
                    row.AddAttribute(5, "ChildContent", (RenderFragment)(cell =>
                    {
                        cell.OpenComponent<MudButton>(0);
                        cell.AddAttribute(1, "Variant", Variant.Filled);
                        cell.AddAttribute(2, "Color", Color.Error);
                        // The lambda captures context, so each button deletes its own row's name.
                        // Nothing is removed locally until the device acknowledges the delete.
                        cell.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => deleteItem(context.Name)));
                        cell.AddAttribute(4, "StartIcon", DeleteIcon);
                        cell.AddAttribute(5, "ChildContent", (RenderFragment)(text => text.AddContent(0, "Delete")));
                        cell.CloseComponent();
                    }));
                    row.CloseComponent();
                }));
                list.CloseComponent();

                // Add row: the name field is limited to 34 characters, followed by a fixed-width
                // Add button.
                list.OpenElement(9, "div");
                list.AddAttribute(10, "class", "d-flex flex-row justify-content-evenly");
                RenderTextField(list, 11, addLabel, addValue, setAddValue, 34, "ma-1");
                list.OpenComponent<MudButton>(12);
                list.AddAttribute(13, "Class", "ma-1");
                list.AddAttribute(14, "FullWidth", false);
                list.AddAttribute(15, "Variant", Variant.Filled);
                list.AddAttribute(16, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, addItem));
                list.AddAttribute(17, "Style", "width: 7.5vw; color: white");
                list.AddAttribute(18, "Color", Color.Primary);
                list.AddAttribute(19, "ChildContent", (RenderFragment)(text => text.AddContent(0, "Add")));
                list.CloseComponent();
                list.CloseElement();
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Runs as async void, so Blazor renders as soon as the first await yields and does not
        /// re-render when the method finishes. That is why the model is built before any await, and
        /// why the method ends with an explicit re-render.
        /// </summary>
        protected override async void OnInitialized()
        {
            GastableHelper = new GastableHelper(dbContext);

            // GasList is an empty list until the gas table loads, so the Target Gas select can
            // render with no options instead of failing on null.
            SettingsModel = new PantherSettingsModel();
            SettingsModel.GasList = new List<string>();

            // Literal reading-display names. The default is "Standard".
            SettingsModel.ReadingDisplayList = new List<string> { "Standard" , "Negative", "Absolute" };
            SettingsModel.SelectedReadingDisplay = "Standard";

            SettingsModel.Units = new List<string> { "cc/s", "ml/s", "g/yr", "%/vol", "ppm", "mg/m³" };
            SettingsModel.SelectedUnits = "cc/s";

            // The defaults are "cc/s" and the localised "High". A stored settings file, if one
            // exists, overrides them in LoadPantherSettingsAsync.
            SettingsModel.SensitivityList = new List<string> { GetLocalised["Low"], GetLocalised["Medium"], GetLocalised["High"] };
            SettingsModel.SelectedSensitivity = GetLocalised["High"];

            // The gas table is loaded before the stored settings, so the gas list is populated by
            // the time TargetGas is restored.
            await InitialiseGastable();

            pageNavService.PageTitle = "Panther Settings";

            // Fills the form, device name and both name lists from local storage for this serial
            // number.
            await LoadPantherSettingsAsync();

            // Subscribes only after loading, so device replies are handled from here on. The
            // handler is removed in Dispose.
            connectionManager.PantherResponseReceivedEvent += OnPantherResponse;

            // InvokeAsync runs StateHasChanged through the component's dispatcher, so the call is
            // valid after the awaits above have resumed.
            await InvokeAsync(StateHasChanged);
        }

        #endregion

        #region Event Handling

        private void PantherConnected(object sender, PantherMetaData metaData)
        {

        }

        /// <summary>
        /// Makes sure the gas database is initialised, loads the table for the instrument's
        /// gastable version, and then rebuilds the Target Gas option list from it.
        /// </summary>
        private async Task InitialiseGastable()
        {

            await GastableHelper.CheckDatabaseInit();

            // GastableVersion is converted with the invariant culture, so a value such as "2.5"
            // reads as 2.5 whatever the machine's locale. This requires a connected Panther with
            // metadata.
            ActiveGastable = await GastableHelper.LoadGastableFromDatabaseAsync(Convert.ToDouble(connectionManager.ConnectedPanther.PantherMetaData.GastableVersion, CultureInfo.InvariantCulture));

            PopulateDetectionGases();
        }

        /// <summary>
        /// Copies stored per-device settings into the form, then loads the device name from
        /// metadata, and work areas and operators from storage, each sorted alphabetically.
        /// </summary>
        private async Task LoadPantherSettingsAsync()
        {
            PantherDeviceSettings pantherSettings = await fileStorage.PantherStorageHelper.LoadPantherSettings(connectionManager.ConnectedPanther.SerialNo);
            // With no stored settings file, the defaults set in OnInitialized stay in place.
            if (pantherSettings != null)
            {
                SettingsModel.ConfigName = pantherSettings.ConfigName;
                SettingsModel.TargetGas = pantherSettings.DetectGas.GasName;
                SettingsModel.DisplayBrightness = pantherSettings.DisplayBrightness;
                SettingsModel.BluetoothLE = pantherSettings.BLEActive;

                SettingsModel.SelectedUnits = pantherSettings.Units;
                // Numeric sensitivity and display type are mapped to localised strings. Unknown
                // numbers fall back to the first option, Low or Standard.
                SettingsModel.SelectedSensitivity = ConvertIntToSensitivityString(pantherSettings.Sensitivity);
                SettingsModel.VibrationActive = pantherSettings.VibrationActive;
                SettingsModel.PeakHold = pantherSettings.PeakHold;
                SettingsModel.ScientificNotation = pantherSettings.DoubleFormat;
                SettingsModel.SounderLevel = pantherSettings.SounderLevel;
                SettingsModel.ScreenTimeout = pantherSettings.DisplayTimeout;
                SettingsModel.SelectedReadingDisplay = ConvertIntToDisplayTypeString(pantherSettings.DisplayType);
                // Stored files use "mg/m3", while the Units list offers "mg/m³", so the stored
                // value is mapped to the list spelling. Every other unit is copied unchanged.
                if (pantherSettings.Units == "mg/m3")
                {
                    SettingsModel.SelectedUnits = "mg/m³";
                }
                else
                {
                    SettingsModel.SelectedUnits = pantherSettings.Units;
                }

            }

            // DeviceName is always reset from metadata, even when no settings file exists.
            DeviceName = connectionManager.ConnectedPanther.PantherMetaData.MetaName;

            // Both lists are added in sorted order, for example stored ["Zone B", "Attic"] shows
            // as Attic, Zone B.
            List<string> opList = await fileStorage.PantherStorageHelper.LoadPantherWorkObjs(connectionManager.ConnectedPanther.SerialNo);

            foreach (var workObj in opList.OrderBy(x => x))
            {

                WorkObjsCollection.Add(new SelectableItem() { Name = workObj });
            }
            List<string> opList2 = await fileStorage.PantherStorageHelper.LoadPantherOperators(connectionManager.ConnectedPanther.SerialNo);

            foreach (var op in opList2.OrderBy(x => x))
            {

                OperatorsCollection.Add(new SelectableItem() { Name = op });
            }
        }

        /// <summary>
        /// Lets the user pick one of the saved named configurations and loads it into the form
        /// without sending it to the device. If no configurations exist, nothing happens.
        /// </summary>
        private async void LoadPantherConfigs()
        {
            IEnumerable<string> files = fileStorage.PantherStorageHelper.GetPantherConfigNames();

            // No dialog is shown when there are no saved configuration names.
            if (files.Any())
            {
                // The dialog gets the full list of names through its Settings parameter.
                var parameters = new DialogParameters<LoadPantherSettingsDialog>
                {
                    { x => x.Settings, files.ToList() }
                };

                IDialogReference dialog = await DialogService.ShowAsync<LoadPantherSettingsDialog>("Load Config", parameters);
                DialogResult result = await dialog.Result;
                // The dialog's Data is treated as the chosen configuration name. A cancel, a null
                // or an empty string ends the method.
                if (!result.Canceled && !String.IsNullOrEmpty(result.Data?.ToString()))
                {

                    var settings = await fileStorage.PantherStorageHelper.LoadPantherConfig(result.Data.ToString());

                    // A configuration that fails to load (null) leaves the form unchanged.
                    if (settings != null)
                    {
                        SettingsModel.ConfigName = settings.ConfigName;
                        SettingsModel.TargetGas = settings.DetectGas.GasName;
                        SettingsModel.DisplayBrightness = settings.DisplayBrightness;
                        SettingsModel.BluetoothLE = settings.BLEActive;

                        SettingsModel.SelectedUnits = settings.Units;
                        SettingsModel.SelectedSensitivity = ConvertIntToSensitivityString(settings.Sensitivity);
                        SettingsModel.VibrationActive = settings.VibrationActive;
                        SettingsModel.PeakHold = settings.PeakHold;
                        SettingsModel.ScientificNotation = settings.DoubleFormat;
                        SettingsModel.SounderLevel = settings.SounderLevel;
                        SettingsModel.ScreenTimeout = settings.DisplayTimeout;
                        SettingsModel.SelectedReadingDisplay = ConvertIntToDisplayTypeString(settings.DisplayType);

                        if (settings.Units == "mg/m3")
                        {
                            SettingsModel.SelectedUnits = "mg/m³";
                        }
                        else
                        {
                            SettingsModel.SelectedUnits = settings.Units;
                        }

                        // Explicit re-render, because the button's callback completed at the first
                        // await, long before this point.
                        StateHasChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Asks for a file name and saves the current form as a named configuration. It does not
        /// touch the instrument or the per-device settings file.
        /// </summary>
        private async void SavePantherConfig()
        {
            IDialogReference dialog = await DialogService.ShowAsync<SavePantherSettingsDialog>("Save Settings");
            DialogResult result = await dialog.Result;
            // Only a non-cancelled dialog with a non-empty result goes on to save.
            if (!result.Canceled && !String.IsNullOrEmpty(result.Data?.ToString()))
            {
                string filename = result.Data.ToString();

                // Builds the settings object field by field. DetectGas carries the target gas name
                // with its response factor and molecular weight from the gas table, and each
                // becomes 0.0 when the gas or column is not found.
                PantherDeviceSettings data = new() { ConfigName = SettingsModel.ConfigName, DisplayBrightness = SettingsModel.DisplayBrightness, PeakHold = SettingsModel.PeakHold, SounderLevel = SettingsModel.SounderLevel, DisplayTimeout = SettingsModel.ScreenTimeout,
                    Sensitivity = ConvertStringToSensitivityInt(SettingsModel.SelectedSensitivity), DoubleFormat = SettingsModel.ScientificNotation, BLEActive = SettingsModel.BluetoothLE,VibrationActive = SettingsModel.VibrationActive,  DisplayType = ConvertStringToDisplayTypeInt(SettingsModel.SelectedReadingDisplay), 
                    DetectGas = new PantherGastableEntry(SettingsModel.TargetGas, GetRFMWGasInfo(SettingsModel.TargetGas, true), GetRFMWGasInfo(SettingsModel.TargetGas, false)) };
               // The display spelling "mg/m³" is written as "mg/m3". Any other unit passes through
               // unchanged.
               if(SettingsModel.SelectedUnits == "mg/m³")
                {
                    data.Units= "mg/m3";
                }
                else
                {
                    data.Units = SettingsModel.SelectedUnits;
                }

                // The success message appears only when the storage helper reports true. A false
                // result is not reported to the user.
                if (await fileStorage.PantherStorageHelper.SavePantherConfig(data, filename))
                {
                    Snackbar.Add("Settings Saved", Severity.Success, x => x.SnackbarVariant = Variant.Outlined);
                }
            }
        }

        /// <summary>
        /// Builds the same settings object as SavePantherConfig from the current form and starts
        /// the chunked upload to the device.
        /// </summary>
        private async void UpdatePanther()
        {
            PantherDeviceSettings data = new() { ConfigName = SettingsModel.ConfigName, DisplayBrightness = SettingsModel.DisplayBrightness, PeakHold = SettingsModel.PeakHold, SounderLevel = SettingsModel.SounderLevel, DisplayTimeout = SettingsModel.ScreenTimeout,
                Sensitivity = ConvertStringToSensitivityInt(SettingsModel.SelectedSensitivity), DoubleFormat = SettingsModel.ScientificNotation, BLEActive = SettingsModel.BluetoothLE, VibrationActive = SettingsModel.VibrationActive, DisplayType = ConvertStringToDisplayTypeInt(SettingsModel.SelectedReadingDisplay),
                DetectGas = new PantherGastableEntry(SettingsModel.TargetGas, GetRFMWGasInfo(SettingsModel.TargetGas, true), GetRFMWGasInfo(SettingsModel.TargetGas, false)) };
            if (SettingsModel.SelectedUnits == "mg/m³")
            {
                data.Units = "mg/m3";
            }
            else
            {
                data.Units = SettingsModel.SelectedUnits;
            }

            // Only the first packet is sent here. The rest of the upload advances from
            // OnPantherResponse as the device acknowledges each packet.
            await SendDeviceSettingsFileSize(data);
        }

        /// <summary>
        /// Starts an upload by serialising the settings to JSON, resetting the send position, and
        /// telling the device how many characters are coming.
        /// </summary>
        private async Task SendDeviceSettingsFileSize(PantherDeviceSettings settings)
        {
            //Convert the settings to json
            _deviceSendBuffer = await JsonExtension.StringifyAsync(settings);
            _deviceSendBufPointer = 0;
            settingsToSave = settings; //to prevent NPE, save the settings for when the update is complete
            // The data field is the JSON length as invariant-culture text, for example "250" for a
            // 250-character payload.
            var packet = new DataPacketFormat()
            {
                Command = PantherEnums.InstrumentCommand.SavePantherSettings,
                Data = _deviceSendBuffer.Length.ToString(CultureInfo.InvariantCulture)
            };
            await connectionManager.WriteDataToPanther(packet);
        }

        /// <summary>
        /// Sends the next slice of the JSON, or finishes the upload when none is left. Each call is
        /// triggered by a SavePantherSettings or SendPantherSettings reply. For a 250-character
        /// payload the slices are 0–99, 100–199 and 200–249, and the fourth reply triggers the
        /// completion response.
        /// </summary>
        private async Task SendNextSettingsPacketToDevice()
        {
            // The pointer equals the length only after the last slice has been sent, because it
            // advances by exactly the slice size each time.
            if (_deviceSendBuffer.Length == _deviceSendBufPointer)
            {
                //complete,  send empty response with a download complete command, device will then process
                var response = new ResponsePacketFormat()
                {
                    Command = PantherEnums.InstrumentCommand.CompleteSettingsDownload,
                    Response = PantherEnums.ResponseFormat.Acknowledge
                };
                await connectionManager.WriteResponseToPanther(response);
                return;
            }
            else
            {
                int packetSize;
                // The slice is 100 characters, or whatever remains when fewer are left, so
                // Substring never runs past the end of the buffer.
                if (_deviceSendBuffer.Length - _deviceSendBufPointer < 100)
                {
                    packetSize = _deviceSendBuffer.Length - _deviceSendBufPointer;
                }
                else
                {
                    packetSize = 100;
                }

                var packet = new DataPacketFormat()
                {
                    Command = PantherEnums.InstrumentCommand.SendPantherSettings,
                    Data = _deviceSendBuffer.Substring(_deviceSendBufPointer, packetSize)
                };
                // The pointer is advanced before the write, so a reply arriving during the write
                // already sees the new position.
                _deviceSendBufPointer += packetSize;
                await connectionManager.WriteDataToPanther(packet);
            }

        }

        /// <summary>
        /// Runs when the device reports CompleteSettingsDownload. It confirms to the user and only
        /// then stores the uploaded settings as this device's settings, keyed by serial number.
        /// </summary>
        private async Task SendDeviceSettingsComplete()
        {
            Snackbar.Add(GetLocalised["ConfigSent"], Severity.Success);

            //finally save the settings file
            await fileStorage.PantherStorageHelper.SavePantherSettings(settingsToSave, connectionManager.ConnectedPanther.SerialNo);
        }

        /// <summary>
        /// Asks the device to add the operator name typed in the field. The local list and stored
        /// file change only after the device acknowledges.
        /// </summary>
        private async Task SendOperatorName()
        {
            // Empty names and names already in the list are ignored without a message. The
            // duplicate check ignores case, so "smith" matches "Smith".
            if (!string.IsNullOrEmpty(AddOperatorName) && !OperatorsCollection.Any(x => x.Name.Equals(AddOperatorName, StringComparison.InvariantCultureIgnoreCase)))
            {
                // A true result from the helper lets the name be sent. A false result shows the
                // localised alphanumeric warning instead.
                if (RegExHelper.CheckStringForNonAlphaNumerics(AddOperatorName))
                {
                    await connectionManager.WriteDataToPanther(new DataPacketFormat()
                    {
                        Command = PantherEnums.InstrumentCommand.AddNewOperator,
                        Data = AddOperatorName
                    });
                }
                else
                {
                    Snackbar.Add(GetLocalised["CharsAlphaNumeric"], Severity.Warning);
                }
            }
        }

        /// <summary>
        /// Handles the AddNewOperator acknowledgement by adding the current field value to the
        /// list, then saving the whole list for this serial number.
        /// </summary>
        private async Task OperatorSent()
        {
            OperatorsCollection.Add(new SelectableItem()
            {
                Name = AddOperatorName,
                IsSelected = true

            });

            // The full list is rewritten in its current order, so this addition is stored after
            // the previously sorted names.
            await fileStorage.PantherStorageHelper.SavePantherOperators(OperatorsCollection.Select(x => x.Name).ToList(), connectionManager.ConnectedPanther.SerialNo);

            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Sends a delete request for one operator and remembers the name until the device replies.
        /// Empty names are ignored.
        /// </summary>
        private async Task DeleteOperator(string operatorName)
        {
            if (!string.IsNullOrEmpty(operatorName))
            {
                // Only one pending delete is remembered. A second delete before the first reply
                // replaces the name that OperatorDeleted will remove.
                RemoveOperatorName = operatorName;
                await connectionManager.WriteDataToPanther(new DataPacketFormat()
                {
                    Command = PantherEnums.InstrumentCommand.DeleteOperator,
                    Data = operatorName
                });
            }
        }

        /// <summary>
        /// Handles the DeleteOperator acknowledgement by removing the first case-insensitive match
        /// of the remembered name, then saving the list.
        /// </summary>
        private async Task OperatorDeleted()
        {
            SelectableItem itemToRemove = OperatorsCollection.FirstOrDefault(x => x.Name.Equals(RemoveOperatorName, StringComparison.InvariantCultureIgnoreCase));

            // If no entry matches, the list is still saved unchanged and the page re-renders.
            if (itemToRemove != null)
            {
                OperatorsCollection.Remove(itemToRemove);
            }

            await fileStorage.PantherStorageHelper.SavePantherOperators(OperatorsCollection.Select(x => x.Name).ToList(), connectionManager.ConnectedPanther.SerialNo);

            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Work-area counterpart of SendOperatorName: the same empty-name, duplicate and character
        /// checks, sent with AddWorkObject.
        /// </summary>
        private async Task SendWorkAreaName()
        {
            if (!string.IsNullOrEmpty(AddWorkAreaName) && !WorkObjsCollection.Any(x => x.Name.Equals(AddWorkAreaName, StringComparison.InvariantCultureIgnoreCase)))
            {
                if (RegExHelper.CheckStringForNonAlphaNumerics(AddWorkAreaName))
                {
                    await connectionManager.WriteDataToPanther(new DataPacketFormat()
                    {
                        Command = PantherEnums.InstrumentCommand.AddWorkObject,
                        Data = AddWorkAreaName
                    });
                }
                else
                {
                    Snackbar.Add(GetLocalised["CharsAlphaNumeric"], Severity.Warning);
                }
            }
        }


        /// <summary>
        /// Handles the AddWorkObject acknowledgement by appending the current work-area field value
        /// and saving the whole work-area list.
        /// </summary>
        private async Task WorkObjSent()
        {
            WorkObjsCollection.Add(new SelectableItem()
            {
                Name = AddWorkAreaName,
                IsSelected = true

            });

            await fileStorage.PantherStorageHelper.SavePantherWorkObjs(WorkObjsCollection.Select(x => x.Name).ToList(), connectionManager.ConnectedPanther.SerialNo);

            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Sends a work-area delete request and keeps the name in RemoveWorkAreaName until the
        /// device replies. Empty names are ignored.
        /// </summary>
        private async Task DeleteWorkArea(string workAreaName)
        {
            if (!string.IsNullOrEmpty(workAreaName))
            {
                RemoveWorkAreaName = workAreaName;
                await connectionManager.WriteDataToPanther(new DataPacketFormat()
                {
                    Command = PantherEnums.InstrumentCommand.DeleteWorkObject,
                    Data = workAreaName
                });
            }
        }

        /// <summary>
        /// Handles the DeleteWorkObject acknowledgement by removing the first case-insensitive
        /// match and saving the remaining work areas.
        /// </summary>
        private async Task WorkObjDeleted()
        {
            SelectableItem itemToRemove = WorkObjsCollection.FirstOrDefault(x => x.Name.Equals(RemoveWorkAreaName, StringComparison.InvariantCultureIgnoreCase));

            if (itemToRemove != null)
            {
                WorkObjsCollection.Remove(itemToRemove);
            }

            await fileStorage.PantherStorageHelper.SavePantherWorkObjs(WorkObjsCollection.Select(x => x.Name).ToList(), connectionManager.ConnectedPanther.SerialNo);

            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Sends the edited device name if it is non-empty and passes the character check. The
        /// stored metadata is updated only when the device replies.
        /// </summary>
        private async Task SendCustomInstrumentName()
        {
            if (!string.IsNullOrEmpty(DeviceName))
            {
                if (RegExHelper.CheckStringForNonAlphaNumerics(DeviceName))
                {
                    await connectionManager.WriteDataToPanther(new DataPacketFormat()
                    {
                        Command = PantherEnums.InstrumentCommand.SetCustomInstrumentName,
                        Data = DeviceName
                    });
                }
                else
                {
                    Snackbar.Add(GetLocalised["CharsAlphaNumeric"], Severity.Warning);
                }
            }

        }
        #endregion

        #region Event Handling

        /// <summary>
        /// Central dispatcher for device replies. It maps each acknowledged command to its
        /// follow-up step and ignores replies it cannot parse or does not handle.
        /// </summary>
        private async void OnPantherResponse(object? sender, ResponsePacket e)
        {
            // e.Cmd must parse as an InstrumentCommand. Anything else is dropped without effect.
            if (Enum.TryParse(e.Cmd, out PantherEnums.InstrumentCommand result))
            {
                switch (result)
                {
                    // Both the size announcement and each data chunk are acknowledged the same
                    // way, and each reply sends the next chunk or the completion response.
                    case PantherEnums.InstrumentCommand.SavePantherSettings:
                    case PantherEnums.InstrumentCommand.SendPantherSettings:
                        await SendNextSettingsPacketToDevice();
                        break;
                    case PantherEnums.InstrumentCommand.CompleteSettingsDownload:
                        await SendDeviceSettingsComplete();
                        break;
                    case PantherEnums.InstrumentCommand.AddNewOperator:
                        await OperatorSent();
                        break;
                    case PantherEnums.InstrumentCommand.AddWorkObject:
                        await WorkObjSent();
                        break;
                    case PantherEnums.InstrumentCommand.DeleteOperator:
                        await OperatorDeleted();
                        break;
                    case PantherEnums.InstrumentCommand.DeleteWorkObject:
                        await WorkObjDeleted();
                        break;
                    // The new name is written into the live metadata and saved. It is whatever
                    // DeviceName holds when the reply arrives.
                    case PantherEnums.InstrumentCommand.SetCustomInstrumentName:
                        connectionManager.ConnectedPanther.PantherMetaData.MetaName = DeviceName;
                        await fileStorage.PantherStorageHelper.SavePantherMetaData(connectionManager.ConnectedPanther.PantherMetaData);
                        Snackbar.Add("Device Name Updated!", Severity.Success);
                        break;

                }
            }
        }

        /// <summary>
        /// Maps 0, 1 and 2 to localised Low, Medium and High. Any other number gives Low.
        /// </summary>
        private string ConvertIntToSensitivityString(int sensitivity)
        {
            if (sensitivity == 0)
            {
                return GetLocalised["Low"];
            }
            else if (sensitivity == 1)
            {
                return GetLocalised["Medium"];
            }
            else if (sensitivity == 2)
            {
                return GetLocalised["High"];
            }

            return GetLocalised["Low"];
        }

        /// <summary>
        /// Inverse of the mapping above, comparing against the localised strings. An unmatched
        /// string gives 0, so the stored value falls back to Low.
        /// </summary>
        private int ConvertStringToSensitivityInt(string sensitivity)
        {
            if (GetLocalised["Low"] == sensitivity)
            {
                return 0;
            }
            else if (GetLocalised["Medium"] == sensitivity)
            {
                return 1;
            }
            else if (GetLocalised["High"] == sensitivity)
            {
                return 2;
            }

            return 0;
        }

        /// <summary>
        /// Maps 0, 1 and 2 to the localised Standard, ShowNegatives and AbsoluteValues strings. Any
        /// other number gives Standard.
        /// </summary>
        private string ConvertIntToDisplayTypeString(int displayType)
        {
            if (displayType == 0)
            {
                return GetLocalised["Standard"];
            }
            else if (displayType == 1)
            {
                return GetLocalised["ShowNegatives"];
            }
            else if (displayType == 2)
            {
                return GetLocalised["AbsoluteValues"];
            }

            return GetLocalised["Standard"];
        }

        /// <summary>
        /// Compares against the same localised strings and returns 0 for anything unmatched, so a
        /// value outside them is sent as 0.
        /// </summary>
        private int ConvertStringToDisplayTypeInt(string displayType)
        {
            if (GetLocalised["Standard"] == displayType)
            {
                return 0;
            }
            else if (GetLocalised["ShowNegatives"] == displayType)
            {
                return 1;
            }
            else if (GetLocalised["AbsoluteValues"] == displayType)
            {
                return 2;
            }

            return 0;
        }

        /// <summary>
        /// Looks up the response factor (RF true) or molecular weight (RF false) for a gas. It
        /// returns 0.0 when there is no table, no cell matches the name, or the matched row has no
        /// such column.
        /// </summary>
        private double GetRFMWGasInfo(string gasName, bool RF)
        {
            if (ActiveGastable != null)
            {
                int rowCounter = 0;
                // Every cell of every row is compared with the gas name, ignoring case, and the
                // first matching row wins, whichever column matched. rowCounter tracks that row's
                // index.
                foreach (DataRow row in ActiveGastable.Rows)
                {
                    foreach (var val in row.ItemArray)
                    {
                        if (string.Equals(gasName, val.ToString(), StringComparison.OrdinalIgnoreCase))
                        {
                            if (RF)
                            {
                                foreach (DataColumn col in ActiveGastable.Columns)
                                {
                                    // Takes the first column whose name contains the phrase, reads
                                    // its cell as a string, and parses it. For example, a cell of
                                    // "1,2" becomes 1.2.
                                    if (col.ColumnName.Contains("Response Factor"))
                                    {
                                        string cellResult = ActiveGastable.Rows[rowCounter].Field<string>(col);
                                        return StringToDoubleInvariant(cellResult);
                                    }
                                }
                            }
                            else
                            {
                                foreach (DataColumn col in ActiveGastable.Columns)
                                {
                                    if (col.ColumnName.Contains("Molecular Weight"))
                                    {
                                        string cellResult = ActiveGastable.Rows[rowCounter].Field<string>(col);
                                        return StringToDoubleInvariant(cellResult);
                                    }
                                }
                            }

                        }
                    }

                    rowCounter++;
                }
            }

            // Reached when the table is null or nothing matched.
            return 0.0;
        }

        /// <summary>
        /// Rebuilds the Target Gas options from the gas table's "English Gas Name" column, sorted.
        /// If the table is null, GasList is left as it was.
        /// </summary>
        private void PopulateDetectionGases()
        {
            if (ActiveGastable != null)
            {
                SettingsModel.GasList.Clear();

                List<string> gasNames = new List<string>();

                foreach (DataRow dtRow in ActiveGastable.Rows)
                {
                    // Every row contributes its name, so a gas that appears in two rows is listed
                    // twice.
                    gasNames.Add(dtRow["English Gas Name"].ToString());
                }

                // The sorted copy replaces the list that was just cleared, and the next render
                // picks up the new instance.
                SettingsModel.GasList = gasNames.Order().ToList();
            }
        }

        private double StringToDoubleInvariant(string _doubleTxt)
        {
            _doubleTxt = _doubleTxt.Replace(',', '.'); //Comma is not a valid seperator for non integers
            // Any number style is accepted in the invariant culture, so "1,25" becomes "1.25" and
            // parses to 1.25. "1,234.5" becomes "1.234.5", fails to parse, and gives 0.0.
            if (double.TryParse(_doubleTxt, System.Globalization.NumberStyles.Any,
                System.Globalization.CultureInfo.InvariantCulture, out var parsedVal))
                return parsedVal;

            return 0.0;
        }

        /// <summary>
        /// Detaches the response handler, so the connection manager stops calling into this page
        /// once it is disposed.
        /// </summary>
        void IDisposable.Dispose()
        {
            connectionManager.PantherResponseReceivedEvent -= OnPantherResponse;
        }

        #endregion
    }
}
