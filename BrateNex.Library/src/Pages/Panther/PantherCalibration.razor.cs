/*
 * Shows a page that lists the instrument calibrations for the connected Panther, shows details of
 * the selected one, creates new calibrations and deletes them. On load, the factory calibration
 * read from file storage becomes the first grid row, followed by the database calibrations for the
 * same serial number. Picking a row rebuilds CalibrationInfo, which feeds the two detail panels. A
 * new calibration is serialised into _deviceSendBuffer and sent in a handshake: OnPantherResponse
 * answers each device reply by sending the next chunk, then stores the calibration once the device
 * reports completion. Deletion also waits for a device reply before the database row and grid row
 * are removed.
 */
using BrateNex.ClassLibrary.InstrumentModels.Panther;
using static BrateNex.ClassLibrary.InstrumentModels.Panther.PantherEnums;
using BrateNex.Connectivity.Helpers;
using static BrateNex.Connectivity.Helpers.PacketTypes;
using BrateNex.Connectivity.Services;
using BrateNex.Database;
using BrateNex.Database.Models.Panther;
using BrateNex.Database.Utilities;
using BrateNex.FileStorage;
using BrateNex.Library.Dialogs.Panther;
using BrateNex.Library.Helpers;
using BrateNex.Library.Models.Panther;
using BrateNex.Library.Models.Panther.UI;
using BrateNex.Library.Resources.Languages;
using BrateNex.Library.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using MudBlazor;
using System.Globalization;

namespace BrateNex.Library.Pages.Panther;

[Route("/panthercalibration")]
public partial class PantherCalibration : ComponentBase, IDisposable
{
    #region UI

    /// <summary>
    /// Shows short success messages when a calibration transfer finishes and when a deletion is
    /// confirmed by both the device and the database.
    /// </summary>
    [Inject] ISnackbar Snackbar { get; set; }
    /// <summary>
    /// Localised strings for labels and for the row Status text. The same lookups for "Valid",
    /// "Pending", "Expired" and "Factory" are compared again in RowStyleFunc, so a status written
    /// with one key must be matched with that same key.
    /// </summary>
    [Inject] private IStringLocalizer<Strings> GetLocalised { get; set; }
    [Inject] PageNavigationService pageNavService { get; set; }
    /// <summary>
    /// Calibration repository. Every lookup, removal and listing here uses the calibration name
    /// together with the connected instrument's serial number.
    /// </summary>
    [Inject] private ISQLCytaRenRepo dbContext { get; set; }
    [Inject] private IDialogService DialogService { get; set; }
    /// <summary>
    /// Supplies the factory calibration for a serial number. LoadCalibrations reads it when the
    /// page loads, and SelectedItemChanged reads it again each time the factory row is selected.
    /// </summary>
    [Inject] private IFileService fileStorage { get; set; }
    /// <summary>
    /// Link to the instrument. ConnectedPanther.SerialNo keys every storage lookup, commands go out
    /// through WriteDataToPanther or WriteResponseToPanther, and replies come back through
    /// PantherResponseReceivedEvent.
    /// </summary>
    [Inject] private IConnectionManager connectionManager { get; set; }

    /// <summary>
    /// Table instance captured during rendering. It stays null until the first render has assigned
    /// it, and it is used to read and set the selected row.
    /// </summary>
    MudTable<PantherCalibrationInfoGridModel> CalibrationTable;
    /// <summary>
    /// Fixed en-GB culture used for every "d" parse and format of stored calibration dates. The
    /// stored text therefore keeps the dd/MM/yyyy short-date pattern whatever the user's culture
    /// is; only the display strings use the current culture.
    /// </summary>
    private CultureInfo ionCulture = new CultureInfo("en-GB");
    private CultureInfo localCulture = CultureInfo.CurrentCulture;
    /// <summary>
    /// Rows bound to the table. The factory row is placed first, then the database rows. Rows for
    /// calibrations sent during this visit are appended, and confirmed deletions remove rows in
    /// place, so the table updates only after StateHasChanged.
    /// </summary>
    private List<PantherCalibrationInfoGridModel> PantherCalibrations = new List<PantherCalibrationInfoGridModel>();
    /// <summary>
    /// Details of the selected calibration, read by both detail panels and replaced as a whole on
    /// each selection. It starts as an empty model, so the panels show blank values until a row is
    /// chosen. Its CalName is also the key used for deletion.
    /// </summary>
    private PantherCalibrationInfoModel CalibrationInfo = new PantherCalibrationInfoModel();
    private IDialogReference pantherNewCalibrationDialog;
    /// <summary>
    /// The calibration currently being transferred. SendCalibrationFileSize sets it, and
    /// SendCalibrationComplete reads it after the device finishes, to build the database record and
    /// the new grid row.
    /// </summary>
    private PantherCalibrationModel PantherCalibrationModel;
    /// <summary>
    /// Row that RowStyleFunc outlines. RowClickEvent sets it, and LoadCalibrations sets it to the
    /// factory row.
    /// </summary>
    private PantherCalibrationInfoGridModel selectedCalibration;
    /// <summary>
    /// Text of the calibration being streamed to the device. Together with the pointer below, it is
    /// the only transfer state, and each device reply advances it.
    /// </summary>
    private string _deviceSendBuffer;
    /// <summary>
    /// Index of the first character of _deviceSendBuffer not yet sent. Once it equals the buffer
    /// length, the transfer is finished.
    /// </summary>
    private int _deviceSendBufPointer;

    /// <summary>
    /// Builds the page: a toolbar with New and Delete buttons, then a row holding the calibration
    /// table and two detail panels. Each sequence number marks a fixed position in the tree, which
    /// Blazor uses to tell apart what changed between renders. Numbers therefore must not be reused
    /// or reordered when markup is edited.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Page-wide table styles. Body cells inherit their colour so the inline colours from
        // RowStyleFunc show through. The sticky header gets a dark background and white centred
        // text, and a selected row gets an orange border.
        __builder.AddMarkupContent(0, @"<style>
    .mud-table-root .mud-table-body .mud-table-cell {
        color: inherit;
    }

    .mud-table-sticky-header * .mud-table-root .mud-table-head .mud-table-cell {
        background-color: #18233E;
    }

    .mud-table-header .mud-table-cell {
        color: white !important;
        font-size: 0.9rem;
        text-align: center;
    }

    .mud-table-row-selected {
        border: 2px solid orange !important;
    }
</style>

");
        // Toolbar holding the two action buttons side by side.
        __builder.OpenElement(1, "div");
        __builder.AddAttribute(2, "class", "d-inline-flex col-4 ma-2");
        __builder.OpenElement(4, "div");
        __builder.AddAttribute(5, "class", "button-item px-3");
        __builder.OpenElement(7, "button");
        __builder.AddAttribute(8, "style", "cursor:pointer");
        // Opens the new-calibration dialog; a confirmed dialog starts the transfer to the
        // instrument.
        __builder.AddAttribute(9, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OpenNewCalDialogAsync));
        __builder.AddMarkupContent(11, "<span class=\"iconoir--gas\" aria-hidden=\"true\"></span>");
        __builder.AddContent(12, GetLocalised["NewCalibration"]);
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(13, "\r\n\r\n    ");
        __builder.OpenElement(14, "div");
        __builder.AddAttribute(15, "class", "button-item px-3");
        __builder.OpenElement(17, "button");
        __builder.AddAttribute(18, "style", "cursor:pointer");
        // Starts deletion of the shown calibration. DeleteCalibrationAsync returns at once when no
        // calibration is loaded or when the factory calibration is shown.
        __builder.AddAttribute(19, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, DeleteCalibrationAsync));
        __builder.AddMarkupContent(21, "<span class=\"mingcute--folder-delete-fill\" aria-hidden=\"true\"></span>");
        __builder.AddContent(22, GetLocalised["DeleteCalibration"]);
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(23, "\r\n<br>\r\n\r\n");
        // Horizontal stack: the table on the left, then the two detail panels.
        __builder.OpenComponent<global::MudBlazor.MudStack>(24);
        __builder.AddAttribute(25, "Row", true);
        __builder.AddAttribute(26, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            __builder2.OpenElement(27, "div");
            __builder2.AddAttribute(28, "class", "col-6 ma-2");
            __builder2.OpenComponent<global::MudBlazor.MudTable<BrateNex.Library.Models.Panther.UI.PantherCalibrationInfoGridModel>>(30);
            // The table reads PantherCalibrations directly, so any change to the list shows up on
            // the next render.
            __builder2.AddAttribute(31, "Items", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IEnumerable<BrateNex.Library.Models.Panther.UI.PantherCalibrationInfoGridModel>>(PantherCalibrations));
            __builder2.AddAttribute(32, "Hover", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
            // Row colour comes from the row's Status text, with an extra border on the selected
            // row; see RowStyleFunc.
            __builder2.AddAttribute(33, "RowStyleFunc", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Func<BrateNex.Library.Models.Panther.UI.PantherCalibrationInfoGridModel, int, string>>(RowStyleFunc));
            // The table's selected item is set from selectedCalibration. Changes come back through
            // OnRowClick and SelectedItemChanged rather than through a two-way binding.
            __builder2.AddAttribute(34, "SelectedItem", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<BrateNex.Library.Models.Panther.UI.PantherCalibrationInfoGridModel>(selectedCalibration));
            // A click stores the clicked row in selectedCalibration so that RowStyleFunc outlines
            // it on the next render.
            __builder2.AddAttribute(35, "OnRowClick", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::MudBlazor.TableRowClickEventArgs<BrateNex.Library.Models.Panther.UI.PantherCalibrationInfoGridModel>>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::MudBlazor.TableRowClickEventArgs<BrateNex.Library.Models.Panther.UI.PantherCalibrationInfoGridModel>>(this, RowClickEvent)));
            // Raised when the table's selection changes. The handler reads
            // CalibrationTable.SelectedItem itself and loads that calibration's details.
            __builder2.AddAttribute(36, "SelectedItemChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<BrateNex.Library.Models.Panther.UI.PantherCalibrationInfoGridModel>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<BrateNex.Library.Models.Panther.UI.PantherCalibrationInfoGridModel>(this, SelectedItemChanged)));
            __builder2.AddAttribute(37, "Bordered", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
            __builder2.AddAttribute(38, "HeaderClass", "mud-table-header");
            __builder2.AddAttribute(39, "FixedHeader", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
            // Column headers in the order Status, Name, Date, Gas, Active. The cells in
            // RowTemplate follow the same order, so both must change together.
            __builder2.AddAttribute(40, "HeaderContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                __builder3.OpenComponent<global::MudBlazor.MudTh>(41);
                __builder3.AddAttribute(42, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                    __builder4.AddContent(43, GetLocalised["Status"]);
                }
                ));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(44, "\r\n                ");
                __builder3.OpenComponent<global::MudBlazor.MudTh>(45);
                __builder3.AddAttribute(46, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                    __builder4.AddContent(47, GetLocalised["Name"]);
                }
                ));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(48, "\r\n                ");
                __builder3.OpenComponent<global::MudBlazor.MudTh>(49);
                __builder3.AddAttribute(50, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                    __builder4.AddContent(51, GetLocalised["CalibrationDate"]);
                }
                ));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(52, "\r\n                ");
                __builder3.OpenComponent<global::MudBlazor.MudTh>(53);
                __builder3.AddAttribute(54, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                    __builder4.AddContent(55, GetLocalised["CalibrationGas"]);
                }
                ));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(56, "\r\n                ");
                __builder3.OpenComponent<global::MudBlazor.MudTh>(57);
                __builder3.AddAttribute(58, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                    __builder4.AddContent(59, GetLocalised["Active"]);
                }
                ));
                __builder3.CloseComponent();
            }
            ));
            // One row per grid model, with cells matching the header order. DataLabel gives each
            // cell's caption when the table stacks its columns.
            __builder2.AddAttribute(60, "RowTemplate", (global::Microsoft.AspNetCore.Components.RenderFragment<BrateNex.Library.Models.Panther.UI.PantherCalibrationInfoGridModel>)((context) => (__builder3) => {
                __builder3.OpenComponent<global::MudBlazor.MudTd>(61);
                __builder3.AddAttribute(62, "DataLabel", "Status");
                __builder3.AddAttribute(63, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                    __builder4.AddContent(64, context.Status);
                }
                ));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(65, "\r\n                ");
                __builder3.OpenComponent<global::MudBlazor.MudTd>(66);
                __builder3.AddAttribute(67, "DataLabel", "Name");
                __builder3.AddAttribute(68, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                    __builder4.AddContent(69, context.CalName);
                }
                ));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(70, "\r\n                ");
                __builder3.OpenComponent<global::MudBlazor.MudTd>(71);
                __builder3.AddAttribute(72, "DataLabel", "Calibration Date");
                __builder3.AddAttribute(73, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                    __builder4.AddContent(74, context.CalDate);
                }
                ));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(75, "\r\n                ");
                __builder3.OpenComponent<global::MudBlazor.MudTd>(76);
                __builder3.AddAttribute(77, "DataLabel", "Calibration Gas");
                __builder3.AddAttribute(78, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                    __builder4.AddContent(79, context.CalGas);
                }
                ));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(80, "\r\n                ");
                __builder3.OpenComponent<global::MudBlazor.MudTd>(81);
                __builder3.AddAttribute(82, "DataLabel", "Active");
                __builder3.AddAttribute(83, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                    __builder4.AddContent(84, context.Active);
                }
                ));
                __builder3.CloseComponent();
            }
            ));
            // Stores the rendered table in CalibrationTable. LoadCalibrations, SelectedItemChanged
            // and CalibrationDeletedAsync rely on it to read or set the selection.
            __builder2.AddComponentReferenceCapture(85, (__value) => {
                CalibrationTable = (global::MudBlazor.MudTable<BrateNex.Library.Models.Panther.UI.PantherCalibrationInfoGridModel>)__value;
            }
            );
            __builder2.CloseComponent();
            __builder2.CloseElement();
            __builder2.AddMarkupContent(86, "\r\n\r\n    ");
            __builder2.OpenElement(87, "div");
            __builder2.AddAttribute(88, "class", "ma-2");
            __builder2.AddAttribute(89, "style", "width: 17vw");
            // Left detail panel: calibration name and date, then the span or leak input values
            // depending on the calibration type.
            __builder2.OpenComponent<global::MudBlazor.MudPaper>(91);
            __builder2.AddAttribute(92, "Style", "background-color:white; padding-left: 1px; align-items:center");
            __builder2.AddAttribute(93, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                __builder3.OpenComponent<global::MudBlazor.MudList<BrateNex.ClassLibrary.InstrumentModels.Panther.PantherCalibrationInfoModel>>(94);
                __builder3.AddAttribute(95, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                    __builder4.OpenComponent<global::MudBlazor.MudListItem<BrateNex.ClassLibrary.InstrumentModels.Panther.PantherCalibrationInfoModel>>(96);
                    __builder4.AddAttribute(97, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                        __builder5.OpenElement(98, "div");
                        __builder5.OpenElement(100, "span");
                        __builder5.AddAttribute(101, "class", "ion-blue-text");
                        __builder5.AddContent(103, GetLocalised["CalibrationName"]);
                        __builder5.CloseElement();
                        __builder5.CloseElement();
                        __builder5.AddMarkupContent(104, "\r\n                    ");
                        __builder5.OpenElement(105, "div");
                        __builder5.OpenElement(107, "label");
                        __builder5.AddAttribute(108, "class", "ion-orange-text");
                        // Shows the name from CalibrationInfo. For the factory calibration this is
                        // "Factory", as set in SelectedItemChanged, not the grid's row name.
                        __builder5.AddContent(110, CalibrationInfo.CalName);
                        __builder5.CloseElement();
                        __builder5.CloseElement();
                        __builder5.AddMarkupContent(111, "\r\n                    ");
                        __builder5.OpenComponent<global::MudBlazor.MudDivider>(112);
                        __builder5.AddAttribute(113, "DividerType", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.DividerType>(DividerType.FullWidth));
                        __builder5.CloseComponent();
                    }
                    ));
                    __builder4.CloseComponent();
                    __builder4.AddMarkupContent(114, "\r\n\r\n                ");
                    __builder4.OpenComponent<global::MudBlazor.MudListItem<BrateNex.ClassLibrary.InstrumentModels.Panther.PantherCalibrationInfoModel>>(115);
                    __builder4.AddAttribute(116, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                        __builder5.OpenElement(117, "div");
                        __builder5.OpenElement(119, "span");
                        __builder5.AddAttribute(120, "class", "ion-blue-text");
                        __builder5.AddContent(122, GetLocalised["CalibrationDate"]);
                        __builder5.CloseElement();
                        __builder5.CloseElement();
                        __builder5.AddMarkupContent(123, "\r\n                    ");
                        __builder5.OpenElement(124, "div");
                        __builder5.OpenElement(126, "label");
                        __builder5.AddAttribute(127, "class", "ion-orange-text");
                        __builder5.AddContent(129, CalibrationInfo.CalDate);
                        __builder5.CloseElement();
                        __builder5.CloseElement();
                        __builder5.AddMarkupContent(130, "\r\n                    ");
                        __builder5.OpenComponent<global::MudBlazor.MudDivider>(131);
                        __builder5.AddAttribute(132, "DividerType", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.DividerType>(DividerType.FullWidth));
                        __builder5.CloseComponent();
                    }
                    ));
                    __builder4.CloseComponent();
                    // The span items appear for concentration calibrations and for the factory
                    // calibration. Because IsFactory is checked on its own, the factory
                    // calibration shows both the span and the leak groups. A LEAK database
                    // calibration shows only the leak group below.
                    if(CalibrationInfo?.CalType == PantherCalType.CONCENTRATION || CalibrationInfo?.IsFactory == true )
                    {
                        __builder4.OpenComponent<global::MudBlazor.MudListItem<BrateNex.ClassLibrary.InstrumentModels.Panther.PantherCalibrationInfoModel>>(133);
                        __builder4.AddAttribute(134, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                            __builder5.OpenElement(135, "div");
                            __builder5.OpenElement(137, "span");
                            __builder5.AddAttribute(138, "class", "ion-blue-text");
                            __builder5.AddContent(140, GetLocalised["SpanConcentration"]);
                            __builder5.CloseElement();
                            __builder5.CloseElement();
                            __builder5.AddMarkupContent(141, "\r\n                        ");
                            __builder5.OpenElement(142, "div");
                            __builder5.OpenElement(144, "label");
                            __builder5.AddAttribute(145, "class", "ion-orange-text");
                            __builder5.AddContent(147, CalibrationInfo.SpanConcentration);
                            // Each value is followed by its unit: ppm for concentration, mV for
                            // zero, response and reading values, °C for temperatures and mbar for
                            // pressures.
                            __builder5.AddContent(148, " ppm");
                            __builder5.CloseElement();
                            __builder5.CloseElement();
                            __builder5.AddMarkupContent(149, "\r\n                        ");
                            __builder5.OpenComponent<global::MudBlazor.MudDivider>(150);
                            __builder5.AddAttribute(151, "DividerType", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.DividerType>(DividerType.FullWidth));
                            __builder5.CloseComponent();
                        }
                        ));
                        __builder4.CloseComponent();
                        __builder4.OpenComponent<global::MudBlazor.MudListItem<BrateNex.ClassLibrary.InstrumentModels.Panther.PantherCalibrationInfoModel>>(152);
                        __builder4.AddAttribute(153, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                            __builder5.OpenElement(154, "div");
                            __builder5.OpenElement(156, "span");
                            __builder5.AddAttribute(157, "class", "ion-blue-text");
                            __builder5.AddContent(159, GetLocalised["SpanZero"]);
                            __builder5.CloseElement();
                            __builder5.CloseElement();
                            __builder5.AddMarkupContent(160, "\r\n                        ");
                            __builder5.OpenElement(161, "div");
                            __builder5.OpenElement(163, "label");
                            __builder5.AddAttribute(164, "class", "ion-orange-text");
                            __builder5.AddContent(166, CalibrationInfo.SpanZero);
                            __builder5.AddContent(167, " mV");
                            __builder5.CloseElement();
                            __builder5.CloseElement();
                            __builder5.AddMarkupContent(168, "\r\n                        ");
                            __builder5.OpenComponent<global::MudBlazor.MudDivider>(169);
                            __builder5.AddAttribute(170, "DividerType", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.DividerType>(DividerType.FullWidth));
                            __builder5.CloseComponent();
                        }
                        ));
                        __builder4.CloseComponent();
                        __builder4.OpenComponent<global::MudBlazor.MudListItem<BrateNex.ClassLibrary.InstrumentModels.Panther.PantherCalibrationInfoModel>>(171);
                        __builder4.AddAttribute(172, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                            __builder5.OpenElement(173, "div");
                            __builder5.OpenElement(175, "span");
                            __builder5.AddAttribute(176, "class", "ion-blue-text");
                            __builder5.AddContent(178, GetLocalised["SpanTemperature"]);
                            __builder5.CloseElement();
                            __builder5.CloseElement();
                            __builder5.AddMarkupContent(179, "\r\n                        ");
                            __builder5.OpenElement(180, "div");
                            __builder5.OpenElement(182, "label");
                            __builder5.AddAttribute(183, "class", "ion-orange-text");
                            __builder5.AddContent(185, CalibrationInfo.SpanTemp);
                            __builder5.AddMarkupContent(186, " °C");
                            __builder5.CloseElement();
                            __builder5.CloseElement();
                            __builder5.AddMarkupContent(187, "\r\n                        ");
                            __builder5.OpenComponent<global::MudBlazor.MudDivider>(188);
                            __builder5.AddAttribute(189, "DividerType", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.DividerType>(DividerType.FullWidth));
                            __builder5.CloseComponent();
                        }
                        ));
                        __builder4.CloseComponent();
                    }
                    // The leak items appear for LEAK calibrations and for the factory calibration.
                    // A concentration database calibration skips this whole block.
                    if(CalibrationInfo?.CalType == PantherCalType.LEAK || CalibrationInfo?.IsFactory == true )
                    {
                        __builder4.OpenComponent<global::MudBlazor.MudListItem<BrateNex.ClassLibrary.InstrumentModels.Panther.PantherCalibrationInfoModel>>(190);
                        __builder4.AddAttribute(191, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                            __builder5.OpenElement(192, "div");
                            __builder5.OpenElement(194, "span");
                            __builder5.AddAttribute(195, "class", "ion-blue-text");
                            __builder5.AddContent(197, GetLocalised["LeakRate"]);
                            __builder5.CloseElement();
                            __builder5.CloseElement();
                            __builder5.AddMarkupContent(198, "\r\n                        ");
                            __builder5.OpenElement(199, "div");
                            __builder5.OpenElement(201, "label");
                            __builder5.AddAttribute(202, "class", "ion-orange-text");
                            // Leak rate in cc/s, the same unit OpenNewCalDialogAsync assigns to
                            // LEAK calibrations.
                            __builder5.AddContent(204, CalibrationInfo.LeakRate);
                            __builder5.AddContent(205, " cc/s");
                            __builder5.CloseElement();
                            __builder5.CloseElement();
                            __builder5.AddMarkupContent(206, "\r\n                        ");
                            __builder5.OpenComponent<global::MudBlazor.MudDivider>(207);
                            __builder5.AddAttribute(208, "DividerType", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.DividerType>(DividerType.FullWidth));
                            __builder5.CloseComponent();
                        }
                        ));
                        __builder4.CloseComponent();
                        __builder4.OpenComponent<global::MudBlazor.MudListItem<BrateNex.ClassLibrary.InstrumentModels.Panther.PantherCalibrationInfoModel>>(209);
                        __builder4.AddAttribute(210, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                            __builder5.OpenElement(211, "div");
                            __builder5.OpenElement(213, "span");
                            __builder5.AddAttribute(214, "class", "ion-blue-text");
                            __builder5.AddContent(216, GetLocalised["LeakZero"]);
                            __builder5.CloseElement();
                            __builder5.CloseElement();
                            __builder5.AddMarkupContent(217, "\r\n                        ");
                            __builder5.OpenElement(218, "div");
                            __builder5.OpenElement(220, "label");
                            __builder5.AddAttribute(221, "class", "ion-orange-text");
                            __builder5.AddContent(223, CalibrationInfo.LeakZero);
                            __builder5.AddContent(224, " mV");
                            __builder5.CloseElement();
                            __builder5.CloseElement();
                            __builder5.AddMarkupContent(225, "\r\n                        ");
                            __builder5.OpenComponent<global::MudBlazor.MudDivider>(226);
                            __builder5.AddAttribute(227, "DividerType", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.DividerType>(DividerType.FullWidth));
                            __builder5.CloseComponent();
                        }
                        ));
                        __builder4.CloseComponent();
                        __builder4.OpenComponent<global::MudBlazor.MudListItem<BrateNex.ClassLibrary.InstrumentModels.Panther.PantherCalibrationInfoModel>>(228);
                        __builder4.AddAttribute(229, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                            __builder5.OpenElement(230, "div");
                            __builder5.OpenElement(232, "span");
                            __builder5.AddAttribute(233, "class", "ion-blue-text");
                            __builder5.AddContent(235, GetLocalised["LeakTemperature"]);
                            __builder5.CloseElement();
                            __builder5.CloseElement();
                            __builder5.AddMarkupContent(236, "\r\n                        ");
                            __builder5.OpenElement(237, "div");
                            __builder5.OpenElement(239, "label");
                            __builder5.AddAttribute(240, "class", "ion-orange-text");
                            __builder5.AddContent(242, CalibrationInfo.LeakTemp);
                            __builder5.AddMarkupContent(243, " °C");
                            __builder5.CloseElement();
                            __builder5.CloseElement();
                            __builder5.AddMarkupContent(244, "\r\n                        ");
                            __builder5.OpenComponent<global::MudBlazor.MudDivider>(245);
                            __builder5.AddAttribute(246, "DividerType", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.DividerType>(DividerType.FullWidth));
                            __builder5.CloseComponent();
                        }
                        ));
                        __builder4.CloseComponent();
                    }
                }
                ));
                __builder3.CloseComponent();
            }
            ));
            __builder2.CloseComponent();
            __builder2.CloseElement();
            __builder2.AddMarkupContent(247, "\r\n\r\n    ");
            __builder2.OpenElement(248, "div");
            __builder2.AddAttribute(249, "class", "ma-2");
            __builder2.AddAttribute(250, "style", "width: 17vw");
            // Right detail panel: gas and expiry, then the measured responses, readings and
            // pressures, using the same type conditions as the left panel.
            __builder2.OpenComponent<global::MudBlazor.MudPaper>(252);
            __builder2.AddAttribute(253, "Style", "background-color:white; padding-right: 2px; align-items:center");
            __builder2.AddAttribute(254, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                __builder3.OpenComponent<global::MudBlazor.MudList<BrateNex.ClassLibrary.InstrumentModels.Panther.PantherCalibrationInfoModel>>(255);
                __builder3.AddAttribute(256, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                    __builder4.OpenComponent<global::MudBlazor.MudListItem<BrateNex.ClassLibrary.InstrumentModels.Panther.PantherCalibrationInfoModel>>(257);
                    __builder4.AddAttribute(258, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                        __builder5.OpenElement(259, "div");
                        __builder5.OpenElement(261, "span");
                        __builder5.AddAttribute(262, "class", "ion-blue-text");
                        __builder5.AddContent(264, GetLocalised["CalibrationGas"]);
                        __builder5.CloseElement();
                        __builder5.CloseElement();
                        __builder5.AddMarkupContent(265, "\r\n                    ");
                        __builder5.OpenElement(266, "div");
                        __builder5.OpenElement(268, "label");
                        __builder5.AddAttribute(269, "class", "ion-orange-text");
                        __builder5.AddContent(271, CalibrationInfo.CalGas);
                        __builder5.CloseElement();
                        __builder5.CloseElement();
                        __builder5.AddMarkupContent(272, "\r\n                    ");
                        __builder5.OpenComponent<global::MudBlazor.MudDivider>(273);
                        __builder5.AddAttribute(274, "DividerType", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.DividerType>(DividerType.FullWidth));
                        __builder5.CloseComponent();
                    }
                    ));
                    __builder4.CloseComponent();
                    __builder4.AddMarkupContent(275, "\r\n\r\n                ");
                    __builder4.OpenComponent<global::MudBlazor.MudListItem<BrateNex.ClassLibrary.InstrumentModels.Panther.PantherCalibrationInfoModel>>(276);
                    __builder4.AddAttribute(277, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                        __builder5.OpenElement(278, "div");
                        __builder5.OpenElement(280, "span");
                        __builder5.AddAttribute(281, "class", "ion-blue-text");
                        __builder5.AddContent(283, GetLocalised["CalibrationExpiry"]);
                        __builder5.CloseElement();
                        __builder5.CloseElement();
                        __builder5.AddMarkupContent(284, "\r\n                    ");
                        __builder5.OpenElement(285, "div");
                        __builder5.OpenElement(287, "label");
                        __builder5.AddAttribute(288, "class", "ion-orange-text");
                        // For the factory calibration this is one year after its calibration date;
                        // for database calibrations it is the stored remind date.
                        __builder5.AddContent(290, CalibrationInfo.CalExpiryDate);
                        __builder5.CloseElement();
                        __builder5.CloseElement();
                        __builder5.AddMarkupContent(291, "\r\n                    ");
                        __builder5.OpenComponent<global::MudBlazor.MudDivider>(292);
                        __builder5.AddAttribute(293, "DividerType", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.DividerType>(DividerType.FullWidth));
                        __builder5.CloseComponent();
                    }
                    ));
                    __builder4.CloseComponent();
                    // Same condition as the left panel, so span inputs and span results always
                    // appear together.
                    if(CalibrationInfo?.CalType == PantherCalType.CONCENTRATION || CalibrationInfo?.IsFactory == true )
                    {
                        __builder4.OpenComponent<global::MudBlazor.MudListItem<BrateNex.ClassLibrary.InstrumentModels.Panther.PantherCalibrationInfoModel>>(294);
                        __builder4.AddAttribute(295, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                            __builder5.OpenElement(296, "div");
                            __builder5.OpenElement(298, "span");
                            __builder5.AddAttribute(299, "class", "ion-blue-text");
                            __builder5.AddContent(301, GetLocalised["Span Response"]);
                            __builder5.CloseElement();
                            __builder5.CloseElement();
                            __builder5.AddMarkupContent(302, "\r\n                        ");
                            __builder5.OpenElement(303, "div");
                            __builder5.OpenElement(305, "label");
                            __builder5.AddAttribute(306, "class", "ion-orange-text");
                            __builder5.AddContent(308, CalibrationInfo.SpanResponse);
                            __builder5.AddContent(309, " mV");
                            __builder5.CloseElement();
                            __builder5.CloseElement();
                            __builder5.AddMarkupContent(310, "\r\n                        ");
                            __builder5.OpenComponent<global::MudBlazor.MudDivider>(311);
                            __builder5.AddAttribute(312, "DividerType", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.DividerType>(DividerType.FullWidth));
                            __builder5.CloseComponent();
                        }
                        ));
                        __builder4.CloseComponent();
                        __builder4.OpenComponent<global::MudBlazor.MudListItem<BrateNex.ClassLibrary.InstrumentModels.Panther.PantherCalibrationInfoModel>>(313);
                        __builder4.AddAttribute(314, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                            __builder5.OpenElement(315, "div");
                            __builder5.OpenElement(317, "span");
                            __builder5.AddAttribute(318, "class", "ion-blue-text");
                            __builder5.AddContent(320, GetLocalised["Span Reading"]);
                            __builder5.CloseElement();
                            __builder5.CloseElement();
                            __builder5.AddMarkupContent(321, "\r\n                        ");
                            __builder5.OpenElement(322, "div");
                            __builder5.OpenElement(324, "label");
                            __builder5.AddAttribute(325, "class", "ion-orange-text");
                            __builder5.AddContent(327, CalibrationInfo.SpanReading);
                            __builder5.AddContent(328, " mV");
                            __builder5.CloseElement();
                            __builder5.CloseElement();
                            __builder5.AddMarkupContent(329, "\r\n                        ");
                            __builder5.OpenComponent<global::MudBlazor.MudDivider>(330);
                            __builder5.AddAttribute(331, "DividerType", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.DividerType>(DividerType.FullWidth));
                            __builder5.CloseComponent();
                        }
                        ));
                        __builder4.CloseComponent();
                        __builder4.OpenComponent<global::MudBlazor.MudListItem<BrateNex.ClassLibrary.InstrumentModels.Panther.PantherCalibrationInfoModel>>(332);
                        __builder4.AddAttribute(333, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                            __builder5.OpenElement(334, "div");
                            __builder5.OpenElement(336, "span");
                            __builder5.AddAttribute(337, "class", "ion-blue-text");
                            __builder5.AddContent(339, GetLocalised["SpanPressure"]);
                            __builder5.CloseElement();
                            __builder5.CloseElement();
                            __builder5.AddMarkupContent(340, "\r\n                        ");
                            __builder5.OpenElement(341, "div");
                            __builder5.OpenElement(343, "label");
                            __builder5.AddAttribute(344, "class", "ion-orange-text");
                            __builder5.AddContent(346, CalibrationInfo.SpanPressure);
                            __builder5.AddContent(347, " mbar");
                            __builder5.CloseElement();
                            __builder5.CloseElement();
                            __builder5.AddMarkupContent(348, "\r\n                        ");
                            __builder5.OpenComponent<global::MudBlazor.MudDivider>(349);
                            __builder5.AddAttribute(350, "DividerType", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.DividerType>(DividerType.FullWidth));
                            __builder5.CloseComponent();
                        }
                        ));
                        __builder4.CloseComponent();
                    }
                    // Leak results shown under the same rule as the leak inputs in the left panel.
                    if(CalibrationInfo?.CalType == PantherCalType.LEAK || CalibrationInfo?.IsFactory == true )
                    {
                        __builder4.OpenComponent<global::MudBlazor.MudListItem<BrateNex.ClassLibrary.InstrumentModels.Panther.PantherCalibrationInfoModel>>(351);
                        __builder4.AddAttribute(352, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                            __builder5.OpenElement(353, "div");
                            __builder5.OpenElement(355, "span");
                            __builder5.AddAttribute(356, "class", "ion-blue-text");
                            __builder5.AddContent(358, GetLocalised["LeakResponse"]);
                            __builder5.CloseElement();
                            __builder5.CloseElement();
                            __builder5.AddMarkupContent(359, "\r\n                        ");
                            __builder5.OpenElement(360, "div");
                            __builder5.OpenElement(362, "label");
                            __builder5.AddAttribute(363, "class", "ion-orange-text");
                            __builder5.AddContent(365, CalibrationInfo.LeakResponse);
                            __builder5.AddContent(366, " mV");
                            __builder5.CloseElement();
                            __builder5.CloseElement();
                            __builder5.AddMarkupContent(367, "\r\n                        ");
                            __builder5.OpenComponent<global::MudBlazor.MudDivider>(368);
                            __builder5.AddAttribute(369, "DividerType", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.DividerType>(DividerType.FullWidth));
                            __builder5.CloseComponent();
                        }
                        ));
                        __builder4.CloseComponent();
                        __builder4.OpenComponent<global::MudBlazor.MudListItem<BrateNex.ClassLibrary.InstrumentModels.Panther.PantherCalibrationInfoModel>>(370);
                        __builder4.AddAttribute(371, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                            __builder5.OpenElement(372, "div");
                            __builder5.OpenElement(374, "span");
                            __builder5.AddAttribute(375, "class", "ion-blue-text");
                            __builder5.AddContent(377, GetLocalised["LeakReading"]);
                            __builder5.CloseElement();
                            __builder5.CloseElement();
                            __builder5.AddMarkupContent(378, "\r\n                        ");
                            __builder5.OpenElement(379, "div");
                            __builder5.OpenElement(381, "label");
                            __builder5.AddAttribute(382, "class", "ion-orange-text");
                            __builder5.AddContent(384, CalibrationInfo.LeakReading);
                            __builder5.AddContent(385, " mV");
                            __builder5.CloseElement();
                            __builder5.CloseElement();
                            __builder5.AddMarkupContent(386, "\r\n                        ");
                            __builder5.OpenComponent<global::MudBlazor.MudDivider>(387);
                            __builder5.AddAttribute(388, "DividerType", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.DividerType>(DividerType.FullWidth));
                            __builder5.CloseComponent();
                        }
                        ));
                        __builder4.CloseComponent();
                        __builder4.OpenComponent<global::MudBlazor.MudListItem<BrateNex.ClassLibrary.InstrumentModels.Panther.PantherCalibrationInfoModel>>(389);
                        __builder4.AddAttribute(390, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                            __builder5.OpenElement(391, "div");
                            __builder5.OpenElement(393, "span");
                            __builder5.AddAttribute(394, "class", "ion-blue-text");
                            __builder5.AddContent(396, GetLocalised["LeakPressure"]);
                            __builder5.CloseElement();
                            __builder5.CloseElement();
                            __builder5.AddMarkupContent(397, "\r\n                        ");
                            __builder5.OpenElement(398, "div");
                            __builder5.OpenElement(400, "label");
                            __builder5.AddAttribute(401, "class", "ion-orange-text");
                            __builder5.AddContent(403, CalibrationInfo.LeakPressure);
                            __builder5.AddContent(404, " mbar");
                            __builder5.CloseElement();
                            __builder5.CloseElement();
                            __builder5.AddMarkupContent(405, "\r\n                        ");
                            __builder5.OpenComponent<global::MudBlazor.MudDivider>(406);
                            __builder5.AddAttribute(407, "DividerType", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.DividerType>(DividerType.FullWidth));
                            __builder5.CloseComponent();
                        }
                        ));
                        __builder4.CloseComponent();
                    }
                }
                ));
                __builder3.CloseComponent();
            }
            ));
            __builder2.CloseComponent();
            __builder2.CloseElement();
        }
        ));
        __builder.CloseComponent();
    }

    #endregion

    /// <summary>
    /// Sets the page title, builds the grid, then subscribes to device replies. Replies that arrive
    /// while the grid is still loading are not handled by this page. The subscription is removed
    /// again in Dispose.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        pageNavService.PageTitle = "Panther Calibration";
        await LoadCalibrations();
        connectionManager.PantherResponseReceivedEvent += OnPantherResponse;
        // Re-renders through InvokeAsync so the loaded rows appear once loading has finished.
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Builds the grid rows. The factory calibration is read from file storage first. The database
    /// calibrations are added only inside the non-null branch, so without a factory calibration the
    /// grid stays empty.
    /// </summary>
    private async Task LoadCalibrations()
    {
        var calibration = await fileStorage.PantherStorageHelper.LoadPantherFactoryCalibration(connectionManager.ConnectedPanther.SerialNo);
        if(calibration != null)
        {
            // Parses the stored date exactly with the en-GB short-date pattern. A string in any
            // other form throws FormatException, which escapes to OnInitializedAsync. The grid
            // shows the date in the user's culture through ToShortDateString.
            DateTime date = DateTime.ParseExact(calibration.CalibrationDate, "d", ionCulture);
            // The factory row is flagged FactoryCal, which SelectedItemChanged uses to load from
            // file storage instead of the database. It is the only row marked Active at load, and
            // its Status is the localised "Factory" text that RowStyleFunc colours.
            PantherCalibrations.Add(new PantherCalibrationInfoGridModel()
            {
                FactoryCal = true,
                CalName = "Factory Calibration",
                Status = GetLocalised["Factory"],
                CalDate = date.ToShortDateString(),
                CalGas = "Helium",
                Active = true,
            });

            // Makes the factory row at index 0 the default selection, both for the outline in
            // RowStyleFunc and in the table itself.
            selectedCalibration = PantherCalibrations[0];
            CalibrationTable.SelectedItem = PantherCalibrations[0];
            // Adds every stored calibration for this serial number after the factory row. Each
            // starts inactive, with its status worked out by DetermineStatus.
            var calibrations = await dbContext.PantherCalibration.GetAllGascheckCalibrations(connectionManager.ConnectedPanther.SerialNo);
            foreach (var entry in calibrations)
            {
                PantherCalibrations.Add(new PantherCalibrationInfoGridModel()
                {
                    FactoryCal = false,
                    CalName = entry.CalibrationName,
                    Status = DetermineStatus(entry),
                    CalDate = entry.CalibrationDate.ToShortDateString(),
                    CalGas = entry.CalGas,
                    Active = false,
                });
            }
        }
    }

    /// <summary>
    /// Pending takes priority over expiry: a pending calibration whose remind date has already
    /// passed is still shown as "Pending". Otherwise the remind date is compared in ticks with the
    /// local current time. A remind date earlier than now gives "Expired"; a remind date equal to
    /// or later than now gives "Valid".
    /// </summary>
    private string DetermineStatus(PantherCalibrationDbModel model)
    {
        if (model.IsPending)
            return GetLocalised["Pending"];
        if (model.CalibrationRemindDate.Ticks < DateTime.Now.Ticks)
            return GetLocalised["Expired"];
        else
            return GetLocalised["Valid"];
    }

    /// <summary>
    /// Opens the new-calibration dialog. If it is confirmed and returns a value, builds the model
    /// to send and starts the transfer; cancelling or an empty result does nothing.
    /// </summary>
    private async Task OpenNewCalDialogAsync()
    {
        var options = new DialogOptions()
        {
            CloseOnEscapeKey = true,
        };
        // Escape closes the dialog, which then reports a cancelled result.
        var dialog = await DialogService.ShowAsync<PantherNewCalibrationDialog>("New Calibration",options);

        var result = await dialog.Result;
        if (!result.Canceled)
        {
            var selectedVal = await dialog.GetReturnValueAsync<PantherNewCalibrationModel>();
            if(selectedVal != null)
            {
                // Builds the model from the dialog. LEAK calibrations get "cc/s" units, and every
                // other type gets "ppm". The dialog's SpanConcentration goes into Span1 for
                // CONCENTRATION or into LeakRate for LEAK, and the other field is set to 0. For
                // example, a LEAK entry of 5 gives LeakRate 5 and Span1 0. For either of those
                // types, a null SpanConcentration makes .Value throw.
                var calibration = new PantherCalibrationModel()
                {
                    CalGas = selectedVal.GastableEntry,
                    CalibrationName = selectedVal.CalName,
                    Operator = selectedVal.Operator,
                    Units = selectedVal.PantherCalType == PantherCalType.LEAK ? "cc/s" : "ppm",
                    CalType = selectedVal.PantherCalType.ToString(),
                    PendingCal = true,
                    CalibrationDate = DateTime.Now.ToString("d", ionCulture),
                    CalibrationRemindDate = DateTime.Now.ToString("d", ionCulture),
                    Span1 = selectedVal.PantherCalType == PantherCalType.CONCENTRATION ? selectedVal.SpanConcentration.Value : 0,
                    LeakRate = selectedVal.PantherCalType == PantherCalType.LEAK ? selectedVal.SpanConcentration.Value : 0,
                };

                // Only the first step of the transfer happens here; OnPantherResponse drives each
                // later step.
                await SendCalibrationFileSize(calibration);
            }
        }
    }

    /// <summary>
    /// Starts a transfer. It stores the model for SendCalibrationComplete, serialises it into the
    /// send buffer and resets the pointer. It then tells the device the buffer length, formatted
    /// with the invariant culture so the digits carry no culture-specific formatting. A null model
    /// is ignored.
    /// </summary>
    private async Task SendCalibrationFileSize(PantherCalibrationModel calibration)
    {
        if (calibration == null)
            return;

        PantherCalibrationModel = calibration;

         // Buffer and pointer are set before the size packet is written, so the device's reply
         // finds the state ready for the first chunk.
         _deviceSendBuffer = await calibration.StringifyAsync();
        _deviceSendBufPointer = 0;
        await connectionManager.WriteDataToPanther(new DataPacketFormat()
        {
            Command = InstrumentCommand.SEND_CAL_FILE_SIZE,
            Data = _deviceSendBuffer.Length.ToString(CultureInfo.InvariantCulture)
        });
    }

    /// <summary>
    /// Sends the next slice of the serialised calibration, at most 100 characters per packet. For a
    /// 250-character buffer the device receives chunks of 100, 100 and 50. On the following reply
    /// the pointer equals the length, and a SEND_CAL_FILE_COMPLETE acknowledgement goes out
    /// instead. It depends on SendCalibrationFileSize having filled the buffer first.
    /// </summary>
    private async Task SendNextCalibrationPacketToDevice()
    {
        if( _deviceSendBuffer.Length ==  _deviceSendBufPointer)
        {
            await connectionManager.WriteResponseToPanther(new ResponsePacketFormat()
            {
             Command = InstrumentCommand.SEND_CAL_FILE_COMPLETE,
             Response = ResponseFormat.ACK,
            });
        }
        else
        {
            // Chunk size is whatever is left, capped at 100: with 50 left it is 50, with 180 left
            // it is 100. The pointer therefore never goes past the buffer length.
            var remaining = ((_deviceSendBuffer.Length - _deviceSendBufPointer) < 100) ? 
                (_deviceSendBuffer.Length - _deviceSendBufPointer) : 100;

            var newCalBuf = _deviceSendBuffer.Substring(_deviceSendBufPointer, remaining);

            // The pointer moves forward before the write, so the reply to this packet continues
            // with the following chunk.
            _deviceSendBufPointer += remaining;
            await connectionManager.WriteDataToPanther(new DataPacketFormat()
            {
                Command = InstrumentCommand.SEND_CAL_FILE_DATA,
                Data = newCalBuf,
            });
        } 
    }

    /// <summary>
    /// Finishes a transfer once the device reports completion. It shows a success message and
    /// stores the sent model in the database for the connected serial number. It then appends a
    /// Pending row and re-renders. The database write is an upsert, but the grid row is always
    /// appended, even when a row with the same name is already shown.
    /// </summary>
    private async Task SendCalibrationComplete()
    {
        Snackbar.Add(GetLocalised["CalibrationSent"], Severity.Success);
        var calModel = PantherSQLConversionHelper.ConvertPantherCalibrationToDbFormat(PantherCalibrationModel,
            connectionManager.ConnectedPanther.SerialNo,false);
       await dbContext.PantherCalibration.UpsertAsync(calModel);

        PantherCalibrations.Add(new PantherCalibrationInfoGridModel()
        {
            Status = GetLocalised["Pending"],
            CalDate = DateTime.ParseExact(PantherCalibrationModel.CalibrationDate, "d", ionCulture).ToShortDateString(),
            CalName = PantherCalibrationModel.CalibrationName,
            CalGas = PantherCalibrationModel.CalGas.GasName,
            FactoryCal = false,
        });

        // This runs from a device reply, so the re-render goes through InvokeAsync to reach the
        // component's rendering context.
        await InvokeAsync(() => 
        {
            StateHasChanged();
        });
    }

    /// <summary>
    /// Asks to delete the shown calibration. It returns when nothing is loaded or when the factory
    /// calibration is shown. After the user confirms, it sends the delete command with the
    /// calibration name. The database and grid change only when the device replies, in
    /// CalibrationDeletedAsync.
    /// </summary>
    private async Task DeleteCalibrationAsync()
    {
        if (string.IsNullOrEmpty(CalibrationInfo.CalName))
            return;

        if (CalibrationInfo.IsFactory)
            return;

        var deletenotification = await DialogService.ShowMessageBoxAsync(
               GetLocalised["DeleteCalibration"],
               GetLocalised["DeletePermanently"],
               yesText: GetLocalised["Yes"],
               cancelText: GetLocalised["Cancel"]);

        // The message box result is null when the box is dismissed; GetValueOrDefault treats that
        // as "no", so only an explicit Yes sends the command.
        if (deletenotification.GetValueOrDefault())
        {
            await connectionManager.WriteDataToPanther(new DataPacketFormat()
            {
                Command = InstrumentCommand.SEND_DELETE_AIR_CAL_COMMAND,
                Data = CalibrationInfo.CalName
            });
        }
    }

    /// <summary>
    /// Runs when the device confirms a deletion. It removes the calibration from the database by
    /// name and serial number. If the removal reports false, the grid is left unchanged. Otherwise
    /// it shows a message, moves the selection to the first table row and removes the matching grid
    /// row.
    /// </summary>
    private async Task CalibrationDeletedAsync()
    {
        bool result = await dbContext.PantherCalibration.RemoveAsync(CalibrationInfo.CalName,connectionManager.ConnectedPanther.SerialNo);
        if (result == false)
            return;

        await InvokeAsync(() =>
        {
            Snackbar.Add(GetLocalised["CalDeleted"], Severity.Success);

            // Finds the first row whose name matches the shown calibration. If no row matches,
            // only the selection change and re-render take place.
            var calibrationToBeRemoved = PantherCalibrations.FirstOrDefault(x => x.CalName == CalibrationInfo.CalName);
            // Selection moves to the table's first item before the row is removed, so the
            // selection never points at a row that is no longer listed. When the grid was loaded
            // normally, that first item is the factory row.
            CalibrationTable.SetSelectedItem(CalibrationTable.Items.First());
            if (calibrationToBeRemoved != null)
                this.PantherCalibrations.Remove(calibrationToBeRemoved);

            StateHasChanged();
        });
    }

    /// <summary>
    /// Turns a row's Status into an inline style. Each of the four known localised statuses gets
    /// its own background colour with white centred text. Any other status gets a plain white
    /// background and loses the selection border. The selected row, matched by reference, gets an
    /// orange border in front of its colour. For example, a selected Valid row gives "border: 2px
    /// solid orange;background-color:green; color:#FFFFFF; text-align:center;".
    /// </summary>
    private string RowStyleFunc(PantherCalibrationInfoGridModel arg1, int index)
    {
        var status = arg1.Status;

        string style = string.Empty;
        if (selectedCalibration != null && selectedCalibration == arg1)
        {
            style = "border: 2px solid orange;";
        }

        if (GetLocalised["Valid"] == status)
            return $"{style}background-color:green; color:#FFFFFF; text-align:center;";
        else if (GetLocalised["Pending"] == status)
            return $"{style}background-color:#bf40bf; color:#FFFFFF; text-align:center;";
        else if (GetLocalised["Expired"] == status)
            return $"{style}background-color:#cc3333; color:#FFFFFF; text-align:center;";
        else if (GetLocalised["Factory"] == status)
            return $"{style}background-color:#008B8B; color:#FFFFFF; text-align:center;";
        else
            return "background-color:white; text-align:center;";
    }

    /// <summary>
    /// Records the clicked row so RowStyleFunc outlines it. A click that carries no item leaves the
    /// previous choice in place.
    /// </summary>
    private async void RowClickEvent(TableRowClickEventArgs<PantherCalibrationInfoGridModel> args)
    {
        if (args.Item != null)
        {
            selectedCalibration = args.Item;
        }
    }

    /// <summary>
    /// Loads the details of the table's selected row into CalibrationInfo and re-renders. The
    /// factory row is read again from file storage; other rows are fetched from the database by
    /// name and serial number. If the lookup returns null, the previous details stay on screen.
    /// Measured values are rounded to two decimals, so 3.14159 shows as 3.14.
    /// </summary>
    private async void SelectedItemChanged()
    {
        if (CalibrationTable.SelectedItem != null)
        {
            PantherCalibrationInfoGridModel calibration = CalibrationTable.SelectedItem;
            if (calibration.FactoryCal == true)
            {
                var factoryCal = await fileStorage.PantherStorageHelper.LoadPantherFactoryCalibration(connectionManager.ConnectedPanther.SerialNo);
                if (factoryCal != null)
                {
                    // Same en-GB parse as LoadCalibrations. The expiry shown is this date plus one
                    // year, because the factory record is used without a stored remind date.
                    DateTime date = DateTime.ParseExact(factoryCal.CalibrationDate, "d", ionCulture);
                    // The factory model fills both the span and the leak fields, with separate
                    // leak pressure and temperature values. IsFactory makes both groups visible in
                    // the panels.
                    CalibrationInfo = new PantherCalibrationInfoModel()
                    {
                        IsFactory = true,
                        CalName = "Factory",
                        CalDate = date.ToShortDateString(),
                        SpanConcentration = factoryCal.Span1,
                        SpanZero = Math.Round(factoryCal.SpanZero, 2),
                        SpanResponse = Math.Round(factoryCal.Span1_Resp, 2),
                        SpanReading = Math.Round(factoryCal.Span1Val, 2),
                        SpanTemp = Math.Round(factoryCal.Temperature, 2),
                        SpanPressure = Math.Round(factoryCal.Pressure, 2),
                        CalExpiryDate = date.AddYears(1).ToShortDateString(),
                        CalGas = factoryCal.CalGas.GasName,
                        LeakRate = factoryCal.LeakRate,
                        LeakReading = Math.Round(factoryCal.LeakVal, 2),
                        LeakResponse = Math.Round(factoryCal.Leak_Resp, 2),
                        LeakZero = Math.Round(factoryCal.LeakZero, 2),
                        LeakPressure = Math.Round(factoryCal.LeakPressure, 2),
                        LeakTemp = Math.Round(factoryCal.LeakTemperature, 2),
                    };
                }
            }
            else
            {
                // Looks up the stored calibration by the row's display name, so two stored
                // calibrations with the same name under one serial number cannot be told apart
                // here.
                var dbCal = await dbContext.PantherCalibration.GetAsync(calibration.CalName, connectionManager.ConnectedPanther.SerialNo);
                if (dbCal != null)
                {
                    CalibrationInfo = new PantherCalibrationInfoModel()
                    {
                        IsFactory = false,
                        CalName = dbCal.CalibrationName,
                        CalDate = dbCal.CalibrationDate.ToShortDateString(),
                        CalGas = dbCal.CalGas,
                        CalExpiryDate = dbCal.CalibrationRemindDate.ToShortDateString(),
                    };

                    // Only the exact text "LEAK" selects the leak fields; any other stored type,
                    // including an empty one, is shown as a concentration calibration.
                    if (dbCal.CalType == "LEAK")
                    {
                        CalibrationInfo.CalType = PantherCalType.LEAK;
                        // A stored calibration keeps one set of pressure, temperature, zero,
                        // response and reading values. The same columns fill either the leak or
                        // the span fields, depending on the type.
                        CalibrationInfo.LeakPressure = Math.Round(dbCal.Pressure, 2);
                        CalibrationInfo.LeakRate = dbCal.LeakRate;
                        CalibrationInfo.LeakResponse = Math.Round(dbCal.Span1Resp, 2);
                        CalibrationInfo.LeakZero = Math.Round(dbCal.ZeroReading, 2);
                        CalibrationInfo.LeakTemp = Math.Round(dbCal.Temperature, 2);
                        CalibrationInfo.LeakReading = Math.Round(dbCal.Span1Val, 2);
                    }
                    else
                    {
                        CalibrationInfo.CalType = PantherCalType.CONCENTRATION;
                        CalibrationInfo.SpanConcentration = dbCal.Span1;
                        CalibrationInfo.SpanResponse = Math.Round(dbCal.Span1Resp, 2);
                        CalibrationInfo.SpanReading = Math.Round(dbCal.Span1Val, 2);
                        CalibrationInfo.SpanZero = Math.Round(dbCal.ZeroReading, 2);
                        CalibrationInfo.SpanTemp = Math.Round(dbCal.Temperature, 2);
                        CalibrationInfo.SpanPressure = Math.Round(dbCal.Pressure, 2);
                    }
                }
            }

            // Re-renders even when no details were found, so the panels always match the current
            // CalibrationInfo.
            StateHasChanged();
        }
    }
    /// <summary>
    /// Sends each device reply to the next step. The reply's command text must parse to an
    /// InstrumentCommand; text that does not parse and commands not listed here are ignored. Size
    /// and data replies both pull the next chunk, so the device paces the transfer by acknowledging
    /// each packet. The completion reply stores the calibration, and the delete reply finishes a
    /// deletion.
    /// </summary>
    private async void OnPantherResponse(object sender, ResponsePacket e)
    {
        if (Enum.TryParse<InstrumentCommand>(e.Cmd, out var responseCmd))
        {
            switch (responseCmd)
            {
                case InstrumentCommand.SEND_CAL_FILE_SIZE:
                case InstrumentCommand.SEND_CAL_FILE_DATA:

                    await SendNextCalibrationPacketToDevice();
                    break;

                case InstrumentCommand.SEND_CAL_FILE_COMPLETE:

                    await SendCalibrationComplete();
                    break;

                case InstrumentCommand.SEND_DELETE_AIR_CAL_COMMAND:
                    await CalibrationDeletedAsync();
                    break;
            }
        }
    }

    /// <summary>
    /// Detaches from device replies so the connection manager stops calling into this page once it
    /// has been removed.
    /// </summary>
    void IDisposable.Dispose()
    {
        connectionManager.PantherResponseReceivedEvent -= OnPantherResponse;
    }
}
