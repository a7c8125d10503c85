/*
 * Builds a Blazor page that lists instruments, shows the stored datalogs of one chosen instrument
 * and plots the ticked logs as line series on a chart that can be exported to Excel or CSV.
 * Checking an instrument loads its logs into the datalog table and empties the chart. Ticking a
 * log loads its master record and samples from storage and appends a series to ChartModelMasters,
 * which the chart, the table ticks and both exports read. The first plotted log fixes
 * _currentUnits, and later logs must match them. Storage calls for adding, removing and deleting
 * use selectedPantherSerialNo, the instrument whose logs fill the table.
 */
using BrateNex.FileStorage;
using BrateNex.Connectivity.Services;
using BrateNex.ClassLibrary.InstrumentModels.Panther;
using BrateNex.Library.Dialogs.Panther;
using BrateNex.Library.Helpers.Panther;
using BrateNex.Library.Models.Panther;
using BrateNex.Library.Models.Panther.UI;
using BrateNex.Library.Resources.Languages;
using BrateNex.Library.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using DevExpress.Blazor;
using System.Linq.Expressions;
using BrateNex.ClassLibrary.Common.Utility;

namespace BrateNex.Library.Pages.Panther
{
    /// <summary>
    /// Routable page with no component parameters, so all its state comes from the injected
    /// services and from file storage.
    /// </summary>
    [Route("/pantherdatalogs")]

    public class PantherDatalogs : ComponentBase, IDisposable
    {
        /// <summary>
        /// Every datalog, metadata and serial number read, and every delete, goes through this
        /// service's PantherStorageHelper.
        /// </summary>
        [Inject] private IFileService fileStorage { get; set; } = null!;
        /// <summary>
        /// Supplies the connected instrument, if any; its AvailableDatalogs decide whether its row
        /// shows the Download button.
        /// </summary>
        [Inject] private IConnectionManager connectionManager { get; set; } = null!;
        [Inject] private IDialogService DialogService { get; set; } = null!;
        [Inject] private PageNavigationService pageNavService { get; set; } = null!;
        [Inject] private IStringLocalizer<Strings> GetLocalised { get; set; } = null!;
        [Inject] private ISnackbar Snackbar { get; set; } = null!;
        /// <summary>
        /// The plotted series, one per accepted log. The chart, the ticks rebuilt in
        /// LoadDatalogDetails, the units reset and both exports all read this list, so adding to or
        /// removing from it is what changes the chart.
        /// </summary>
        private List<PantherChartModelMaster> ChartModelMasters { get; set; } = new();

        private int selectedPantherSerialRowNumber = -1;
        /// <summary>
        /// Rows of the instrument table, passed by reference to the table's Items, so rows are
        /// added in place. When an instrument is connected its row is added first, and the download
        /// handler updates the first row through First().
        /// </summary>
        private List<DatalogSerialNoSelection> SerialNosList = new List<DatalogSerialNoSelection>();
        /// <summary>
        /// Rows of the datalog table for the instrument last loaded. The table holds this same
        /// instance, so LoadDatalogDetails clears and refills it instead of assigning a new list.
        /// </summary>
        private List<DatalogDetailsTableModel> DatalogDetailsList = new List<DatalogDetailsTableModel>();
        private HashSet<DatalogDetailsTableModel> selectedDatalogs = new HashSet<DatalogDetailsTableModel>();
        /// <summary>
        /// Component references filled by the reference captures during render; they stay null
        /// until the first render has completed.
        /// </summary>
        private DxChart<PantherChartModelMaster>? DatalogsChart;
        private MudTable<DatalogSerialNoSelection>? pantherSerialNoTable;

        private MudTable<DatalogDetailsTableModel>? PantherDatalogsTable;
        /// <summary>
        /// Serial of the instrument whose logs are in the table, set only after they finish
        /// loading. Chart adds, removals and deletes pass it to storage, and PantherSelectedEvent
        /// compares against it to skip reloading the same instrument.
        /// </summary>
        private string? selectedPantherSerialNo;
        private DateRange? _dateRange;
        private DatalogSerialNoSelection selectedPanther;
        /// <summary>
        /// Units shared by all plotted series and shown in the value axis title. Empty means the
        /// next accepted log sets them. They are held as mg/m³ when logs store mg/m3.
        /// </summary>
        private string? _currentUnits = string.Empty;

        /// <summary>
        /// Fixed culture used when parsing sample timestamps and start times, which are stored en-GB.
        /// </summary>
        private CultureInfo ionCulture = new CultureInfo("en-GB");
        /// <summary>
        /// Setting a different row object raises PantherSelectedEvent. Assigning the object already
        /// held does nothing, so rechecking or unticking the selected row causes no reload.
        /// </summary>
        private DatalogSerialNoSelection? SelectedPanther
        {
            get { return selectedPanther; }
            set
            {
                if (selectedPanther != value)
                {
                    selectedPanther = value;
                    PantherSelectedEvent(selectedPanther);
                }
            }
        }

        /// <summary>
        /// Hand-written render tree. Blazor's diffing matches frames by these literal sequence
        /// numbers, so each call site keeps its own fixed number. The layout is a row holding the
        /// instrument table (40%) and the datalog table (60%), then the export buttons, then the
        /// chart.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Page-level style block: dark sticky header cells with white, centred text for both
            // tables, plus a .selected highlight class.
            builder.AddMarkupContent(0, "<style>\r\n    .selected {\r\n    background-color: #E04D39;\r\n    color: white !important;\r\n    }\r\n\r\n    .mud-table-sticky-header * .mud-table-root .mud-table-head .mud-table-cell {\r\n    background-color: #18233E;\r\n    }\r\n\r\n    .mud-table-header .mud-table-cell {\r\n    color: white !important;\r\n    font-size: 0.9rem;\r\n    text-align:center;\r\n    }\r\n</style>\r\n\r\n\r\n");
            builder.OpenComponent<MudStack>(1);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(page =>
            {
                page.OpenComponent<MudStack>(3);
                page.AddComponentParameter(4, "Row", true);
                page.AddAttribute(5, "ChildContent", (RenderFragment)(row =>
                {
                    row.OpenComponent<MudStack>(6);
                    row.AddComponentParameter(7, "Class", "ma-1");
                    row.AddComponentParameter(8, "Style", "background-color:white; width: 40%; height:34vh");
                    row.AddComponentParameter(9, "Spacing", 1);
                    row.AddAttribute(10, "ChildContent", (RenderFragment)(panel =>
                    {
                        panel.AddMarkupContent(11, "<div class=\"bg-ion-black ion-white-title-text\" style=\"color:white; padding-left:0.5rem\"><p style=\"margin:0.2rem; align-content:center;\">Panther(s)</p></div>");
                        panel.OpenComponent<MudTable<DatalogSerialNoSelection>>(12);
                        panel.AddComponentParameter(13, "HeaderClass", "mud-table-header");
                        // Passes the list instance itself, so rows added in place appear on the
                        // next render without the parameter being reassigned.
                        panel.AddComponentParameter(14, "Items", (IEnumerable<DatalogSerialNoSelection>)SerialNosList);
                        panel.AddComponentParameter(15, "Hover", true);
                        panel.AddComponentParameter(16, "Height", "30vh");
                        panel.AddComponentParameter(17, "Bordered", true);
                        panel.AddComponentParameter(18, "FixedHeader", true);
                        panel.AddComponentParameter(19, "Dense", true);
                        panel.AddComponentParameter(20, "SortLabel", "Sort By");
                        panel.AddAttribute(21, "HeaderContent", (RenderFragment)(header =>
                        {
                            header.OpenComponent<MudTh>(22);
                            header.AddAttribute(23, "ChildContent", (RenderFragment)(th => th.AddContent(24, "Select")));
                            header.CloseComponent();

                            header.OpenComponent<MudTh>(26);
                            header.AddAttribute(27, "ChildContent", (RenderFragment)(th =>
                            {
                                th.OpenComponent<MudTableSortLabel<DatalogSerialNoSelection>>(28);
                                // Sort keys are lambdas over the row object. The New Datalogs
                                // column sorts by the boolean flag.
                                th.AddComponentParameter(29, "SortBy", new Func<DatalogSerialNoSelection, object>(x => x.SerialNo));
                                th.AddAttribute(30, "ChildContent", (RenderFragment)(label => label.AddContent(31, "Serial No")));
                                th.CloseComponent();
                            }));
                            header.CloseComponent();

                            header.OpenComponent<MudTh>(33);
                            header.AddAttribute(34, "ChildContent", (RenderFragment)(th =>
                            {
                                th.OpenComponent<MudTableSortLabel<DatalogSerialNoSelection>>(35);
                                th.AddComponentParameter(36, "SortBy", new Func<DatalogSerialNoSelection, object>(x => x.CustomName));
                                th.AddAttribute(37, "ChildContent", (RenderFragment)(label => label.AddContent(38, "Custom Name")));
                                th.CloseComponent();
                            }));
                            header.CloseComponent();

                            header.OpenComponent<MudTh>(40);
                            header.AddAttribute(41, "ChildContent", (RenderFragment)(th =>
                            {
                                th.OpenComponent<MudTableSortLabel<DatalogSerialNoSelection>>(42);
                                th.AddComponentParameter(43, "SortBy", new Func<DatalogSerialNoSelection, object>(x => x.HasAvailableDatalogs));
                                th.AddAttribute(44, "ChildContent", (RenderFragment)(label => label.AddContent(45, "New Datalogs")));
                                th.CloseComponent();
                            }));
                            header.CloseComponent();
                        }));
                        // One row per instrument: a checkbox, the serial, the custom name, and a
                        // Download button shown only when that row's HasAvailableDatalogs is true.
                        panel.AddAttribute(46, "RowTemplate", (RenderFragment<DatalogSerialNoSelection>)(context => tableRow =>
                        {
                            tableRow.OpenComponent<MudTd>(47);
                            tableRow.AddComponentParameter(48, "DataLabel", "Enabled");
                            tableRow.AddAttribute(49, "ChildContent", (RenderFragment)(td =>
                            {
                                td.OpenComponent<MudCheckBox<bool>>(50);
                                td.AddComponentParameter(51, "Value", context.Selected);
                                td.AddComponentParameter(52, "style", "justify-content: center; align-items: center; margin: auto");
                                // The checkbox is controlled. Its value comes from
                                // context.Selected, and a change goes through
                                // OnSelectedPantherChanged, which enforces single selection before
                                // the re-render shows it.
                                td.AddComponentParameter(53, "ValueChanged", EventCallback.Factory.Create<bool>(this, (bool a) => OnSelectedPantherChanged(context, a)));
                                td.AddComponentParameter(54, "Color", MudBlazor.Color.Primary);
                                td.CloseComponent();
                            }));
                            tableRow.CloseComponent();

                            tableRow.OpenComponent<MudTd>(56);
                            tableRow.AddComponentParameter(57, "DataLabel", "Serial No");
                            tableRow.AddComponentParameter(58, "Style", "text-align:center");
                            tableRow.AddAttribute(59, "ChildContent", (RenderFragment)(td => td.AddContent(60, context.SerialNo)));
                            tableRow.CloseComponent();

                            tableRow.OpenComponent<MudTd>(62);
                            tableRow.AddComponentParameter(63, "DataLabel", "Custom Name");
                            tableRow.AddComponentParameter(64, "Style", "text-align:center");
                            tableRow.AddAttribute(65, "ChildContent", (RenderFragment)(td => td.AddContent(66, context.CustomName)));
                            tableRow.CloseComponent();

                            tableRow.OpenComponent<MudTd>(68);
                            tableRow.AddComponentParameter(69, "DataLabel", "AvailableDatalogs");
                            tableRow.AddAttribute(70, "ChildContent", (RenderFragment)(td =>
                            {
                                // Rows added from storage start with the flag false, and only the
                                // first row's flag is refreshed after a download. So within this
                                // page only the connected instrument's row, added first, can show
                                // the button. The button passes nothing about its row, and the
                                // dialog opens the same way from any row.
                                if (context.HasAvailableDatalogs)
                                {
                                    td.OpenElement(71, "div");
                                    td.AddAttribute(72, "style", "display:flex; justify-content: center; align-items: center; margin: auto");
                                    td.OpenComponent<MudButton>(74);
                                    td.AddComponentParameter(75, "Color", MudBlazor.Color.Secondary);
                                    td.AddComponentParameter(76, "Variant", MudBlazor.Variant.Filled);
                                    td.AddComponentParameter(77, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowDownloadDatalogsDialogAsync));
                                    td.AddAttribute(78, "ChildContent", (RenderFragment)(button => button.AddContent(79, "Download")));
                                    td.CloseComponent();
                                    td.CloseElement();
                                }
                            }));
                            tableRow.CloseComponent();
                        }));
                        // Keeps the table instance after render. Nothing in the flow below depends
                        // on it.
                        panel.AddComponentReferenceCapture(80, value => pantherSerialNoTable = (MudTable<DatalogSerialNoSelection>)value);
                        panel.CloseComponent();
                    }));
                    row.CloseComponent();

                    row.OpenComponent<MudStack>(82);
                    row.AddComponentParameter(83, "Class", "ma-1");
                    row.AddComponentParameter(84, "Style", "background-color:white; width: 60%; height:34vh");
                    row.AddComponentParameter(85, "Spacing", 1);
                    row.AddAttribute(86, "ChildContent", (RenderFragment)(panel =>
                    {
                        panel.OpenElement(87, "div");
                        panel.AddAttribute(88, "class", "bg-ion-black ion-white-title-text d-inline-flex-dark");
                        panel.AddAttribute(89, "style", "color:white; padding-left:0.5rem;");
                        panel.AddMarkupContent(91, "<p style=\"margin:0.2rem; align-content:center;\">Datalogs</p>\r\n\r\n                ");

                        panel.OpenElement(92, "div");
                        panel.AddAttribute(93, "class", "button-item-dark px-3");
                        panel.OpenElement(95, "button");
                        panel.AddAttribute(96, "style", "cursor:pointer");
                        // Clear Selected unticks every row and empties the chart. Storage is not
                        // touched.
                        panel.AddAttribute<MouseEventArgs>(97, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearAllSelectedDatalogs));
                        panel.AddMarkupContent(99, "<span class=\"icon-park-outline--clear\" aria-hidden=\"true\"></span>Clear Selected\r\n                    ");
                        panel.CloseElement();
                        panel.CloseElement();

                        panel.OpenElement(101, "div");
                        panel.AddAttribute(102, "class", "button-item-dark px-3");
                        panel.OpenElement(104, "button");
                        panel.AddAttribute(105, "style", "cursor:pointer");
                        // Delete removes the ticked logs of the loaded instrument from storage,
                        // not only from the chart or the table.
                        panel.AddAttribute<MouseEventArgs>(106, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DeleteSelectedDatalogs));
                        panel.AddMarkupContent(108, "<span class=\"mingcute--folder-delete-fill\" aria-hidden=\"true\"></span>Delete\r\n                    ");
                        panel.CloseElement();
                        panel.CloseElement();
                        panel.CloseElement();

                        panel.OpenComponent<MudTable<DatalogDetailsTableModel>>(110);
                        panel.AddComponentParameter(111, "Height", "30vh");
                        // Bound to the same list that LoadDatalogDetails clears and refills.
                        panel.AddComponentParameter(112, "Items", (IEnumerable<DatalogDetailsTableModel>)DatalogDetailsList);
                        panel.AddComponentParameter(113, "Bordered", true);
                        panel.AddComponentParameter(114, "HeaderClass", "mud-table-header");
                        panel.AddComponentParameter(115, "FixedHeader", true);
                        panel.AddComponentParameter(116, "Hover", true);
                        panel.AddComponentParameter(117, "Dense", true);
                        panel.AddAttribute(118, "HeaderContent", (RenderFragment)(header =>
                        {
                            header.OpenComponent<MudTh>(119);
                            header.AddAttribute(120, "ChildContent", (RenderFragment)(th => th.AddContent(121, "Select")));
                            header.CloseComponent();

                            header.OpenComponent<MudTh>(123);
                            header.AddAttribute(124, "ChildContent", (RenderFragment)(th =>
                            {
                                th.OpenComponent<MudTableSortLabel<DatalogDetailsTableModel>>(125);
                                th.AddComponentParameter(126, "SortBy", new Func<DatalogDetailsTableModel, object>(x => x.StartDate));
                                th.AddAttribute(127, "ChildContent", (RenderFragment)(label => label.AddContent(128, "Start Date")));
                                th.CloseComponent();
                            }));
                            header.CloseComponent();

                            header.OpenComponent<MudTh>(130);
                            header.AddAttribute(131, "ChildContent", (RenderFragment)(th =>
                            {
                                th.OpenComponent<MudTableSortLabel<DatalogDetailsTableModel>>(132);
                                th.AddComponentParameter(133, "SortBy", new Func<DatalogDetailsTableModel, object>(x => x.EndDate));
                                th.AddAttribute(134, "ChildContent", (RenderFragment)(label => label.AddContent(135, "End Date")));
                                th.CloseComponent();
                            }));
                            header.CloseComponent();

                            header.OpenComponent<MudTh>(137);
                            header.AddAttribute(138, "ChildContent", (RenderFragment)(th => th.AddContent(139, "Target Gas")));
                            header.CloseComponent();

                            header.OpenComponent<MudTh>(141);
                            header.AddAttribute(142, "ChildContent", (RenderFragment)(th =>
                            {
                                th.OpenComponent<MudTableSortLabel<DatalogDetailsTableModel>>(143);
                                th.AddComponentParameter(144, "SortBy", new Func<DatalogDetailsTableModel, object>(x => x.Peak));
                                th.AddAttribute(145, "ChildContent", (RenderFragment)(label => label.AddContent(146, "Peak")));
                                th.CloseComponent();
                            }));
                            header.CloseComponent();

                            header.OpenComponent<MudTh>(148);
                            header.AddAttribute(149, "ChildContent", (RenderFragment)(th =>
                            {
                                th.OpenComponent<MudTableSortLabel<DatalogDetailsTableModel>>(150);
                                th.AddComponentParameter(151, "SortBy", new Func<DatalogDetailsTableModel, object>(x => x.Average));
                                th.AddAttribute(152, "ChildContent", (RenderFragment)(label => label.AddContent(153, "Average")));
                                th.CloseComponent();
                            }));
                            header.CloseComponent();
                        }));
                        panel.AddAttribute(154, "RowTemplate", (RenderFragment<DatalogDetailsTableModel>)(context => tableRow =>
                        {
                            tableRow.OpenComponent<MudTd>(155);
                            tableRow.AddComponentParameter(156, "DataLabel", "Enabled");
                            tableRow.AddComponentParameter(157, "style", "display: flex; justify-content: center; align-items: center;");
                            tableRow.AddAttribute(158, "ChildContent", (RenderFragment)(td =>
                            {
                                td.OpenComponent<MudCheckBox<bool>>(159);
                                td.AddComponentParameter(160, "Value", context.Enabled);
                                // Ticking goes through OnSelectedDatalogChanged, which marks the
                                // row enabled only once the log has been accepted for the chart.
                                // After a units mismatch, context.Enabled stays false, so the box
                                // renders unticked again.
                                td.AddComponentParameter(161, "ValueChanged", EventCallback.Factory.Create<bool>(this, new Func<bool, Task>(a => OnSelectedDatalogChanged(context, a))));
                                td.AddComponentParameter(162, "Color", MudBlazor.Color.Primary);
                                td.CloseComponent();
                            }));
                            tableRow.CloseComponent();

                            tableRow.OpenComponent<MudTd>(164);
                            tableRow.AddComponentParameter(165, "DataLabel", "Start");
                            tableRow.AddComponentParameter(166, "Style", "text-align:center");
                            // Start and end are shown as their stored strings. StartDate is also
                            // the key used to load and delete a log in storage and to find its
                            // series on the chart.
                            tableRow.AddAttribute(167, "ChildContent", (RenderFragment)(td => td.AddContent(168, context.StartDate)));
                            tableRow.CloseComponent();

                            tableRow.OpenComponent<MudTd>(170);
                            tableRow.AddComponentParameter(171, "DataLabel", "End");
                            tableRow.AddComponentParameter(172, "Style", "text-align:center");
                            tableRow.AddAttribute(173, "ChildContent", (RenderFragment)(td => td.AddContent(174, context.EndDate)));
                            tableRow.CloseComponent();

                            tableRow.OpenComponent<MudTd>(176);
                            tableRow.AddComponentParameter(177, "DataLabel", "Target Gas");
                            tableRow.AddComponentParameter(178, "Style", "text-align:center");
                            tableRow.AddAttribute(179, "ChildContent", (RenderFragment)(td => td.AddContent(180, context.TargetGas)));
                            tableRow.CloseComponent();

                            tableRow.OpenComponent<MudTd>(182);
                            tableRow.AddComponentParameter(183, "DataLabel", "Peak");
                            tableRow.AddComponentParameter(184, "Style", "text-align:center");
                            tableRow.AddAttribute(185, "ChildContent", (RenderFragment)(td =>
                            {
                                // Peak and average go through NumberFormatter.FormatScientific
                                // with 2 as its second argument, followed by the row's own units.
                                // Rows can therefore show units that differ from the chart axis.
                                td.AddContent(186, NumberFormatter.FormatScientific(context.Peak, 2));
                                td.AddContent(187, " ");
                                td.AddContent(188, context.Units);
                            }));
                            tableRow.CloseComponent();

                            tableRow.OpenComponent<MudTd>(190);
                            tableRow.AddComponentParameter(191, "DataLabel", "Average");
                            tableRow.AddComponentParameter(192, "Style", "text-align:center");
                            tableRow.AddAttribute(193, "ChildContent", (RenderFragment)(td =>
                            {
                                td.AddContent(194, NumberFormatter.FormatScientific(context.Average, 2));
                                td.AddContent(195, " ");
                                td.AddContent(196, context.Units);
                            }));
                            tableRow.CloseComponent();
                        }));
                        // Reference to the datalog table, captured after render.
                        panel.AddComponentReferenceCapture(197, value => PantherDatalogsTable = (MudTable<DatalogDetailsTableModel>)value);
                        panel.CloseComponent();
                    }));
                    row.CloseComponent();
                }));
                page.CloseComponent();

                page.OpenElement(199, "div");
                page.AddAttribute(200, "class", "d-inline-flex px-0 ma-1");
                page.AddAttribute(201, "style", "width: 39%; padding-left:0.5rem");

                page.OpenElement(203, "div");
                page.AddAttribute(204, "class", "button-item px-3");
                page.OpenElement(206, "button");
                page.AddAttribute(207, "style", "cursor:pointer");
                // Both export buttons hand the whole ChartModelMasters list to
                // PantherExportHelper, so an export contains what is plotted rather than what the
                // table shows.
                page.AddAttribute<MouseEventArgs>(208, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ExportToExcel));
                page.AddMarkupContent(210, "<span class=\"file-icons--microsoft-excel\" aria-hidden=\"true\"></span>Export Excel\r\n            ");
                page.CloseElement();
                page.CloseElement();

                page.OpenElement(212, "div");
                page.AddAttribute(213, "class", "button-item px-3");
                page.OpenElement(215, "button");
                page.AddAttribute(216, "style", "cursor:pointer");
                page.AddAttribute<MouseEventArgs>(217, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ExportToCSV));
                page.AddMarkupContent(219, "<span class=\"iwwa--file-csv\" aria-hidden=\"true\"></span>Export CSV\r\n            ");
                page.CloseElement();
                page.CloseElement();
                page.CloseElement();

                page.OpenComponent<MudPaper>(221);
                page.AddComponentParameter(222, "Elevation", 2);
                page.AddComponentParameter(223, "Class", "ma-1");
                page.AddComponentParameter(224, "style", "background-color:white;");
                page.AddAttribute(225, "ChildContent", (RenderFragment)(paper =>
                {
                    paper.OpenComponent<DxChart<PantherChartModelMaster>>(226);
                    // The chart's own Data is the master list. The plotted points come from each
                    // line series' Data, added in the loop below.
                    paper.AddComponentParameter(227, "Data", (IEnumerable<PantherChartModelMaster>)ChartModelMasters);
                    paper.AddComponentParameter(228, "Height", "100%");
                    paper.AddAttribute(229, "ChildContent", (RenderFragment)(chart =>
                    {
                        chart.OpenComponent<DxChartLegend>(230);
                        chart.AddComponentParameter(231, "Orientation", DevExpress.Blazor.Orientation.Horizontal);
                        chart.AddComponentParameter(232, "HorizontalAlignment", DevExpress.Blazor.HorizontalAlignment.Left);
                        chart.AddComponentParameter(233, "Position", RelativePosition.Outside);
                        chart.AddComponentParameter(234, "AllowToggleSeries", true);
                        chart.CloseComponent();

                        chart.OpenComponent<DxChartArgumentAxis>(236);
                        chart.AddAttribute(237, "ChildContent", (RenderFragment)(axis =>
                        {
                            axis.OpenComponent<DxChartAxisLabel>(238);
                            axis.AddAttribute(239, "ChildContent", (RenderFragment)(label =>
                            {
                                label.OpenComponent<DxChartFont>(240);
                                label.AddComponentParameter(241, "Family", "Montserrat");
                                label.AddComponentParameter(242, "Color", "#18233E");
                                label.AddComponentParameter(243, "Weight", 650);
                                label.AddComponentParameter(244, "Size", 14);
                                label.CloseComponent();
                            }));
                            axis.CloseComponent();

                            axis.OpenComponent<DxChartAxisTitle>(246);
                            axis.AddComponentParameter(247, "Text", "Interval");
                            axis.AddAttribute(248, "ChildContent", (RenderFragment)(title =>
                            {
                                title.OpenComponent<DxChartFont>(249);
                                title.AddComponentParameter(250, "Family", "Montserrat");
                                title.AddComponentParameter(251, "Color", "#E04D39");
                                title.AddComponentParameter(252, "Size", 16);
                                title.CloseComponent();
                            }));
                            axis.CloseComponent();
                        }));
                        chart.CloseComponent();

                        chart.OpenComponent<DxChartValueAxis>(254);
                        chart.AddAttribute(255, "ChildContent", (RenderFragment)(axis =>
                        {
                            axis.OpenComponent<DxChartAxisLabel>(256);
                            axis.AddAttribute(257, "ChildContent", (RenderFragment)(label =>
                            {
                                label.OpenComponent<DxChartFont>(258);
                                label.AddComponentParameter(259, "Family", "Montserrat");
                                label.AddComponentParameter(260, "Color", "#18233E");
                                label.AddComponentParameter(261, "Weight", 650);
                                label.AddComponentParameter(262, "Size", 14);
                                label.CloseComponent();
                            }));
                            axis.CloseComponent();

                            axis.OpenComponent<DxChartAxisTitle>(264);
                            // The axis title follows _currentUnits. With nothing plotted it reads
                            // "Reading ()".
                            axis.AddComponentParameter(265, "Text", "Reading (" + _currentUnits + ")");
                            axis.AddAttribute(266, "ChildContent", (RenderFragment)(title =>
                            {
                                title.OpenComponent<DxChartFont>(267);
                                title.AddComponentParameter(268, "Family", "Montserrat");
                                title.AddComponentParameter(269, "Color", "#E04D39");
                                title.AddComponentParameter(270, "Size", 16);
                                title.CloseComponent();
                            }));
                            axis.CloseComponent();
                        }));
                        chart.CloseComponent();

                        // One line series per plotted log, named by serial plus the master
                        // record's start time. X is each sample's parsed timestamp and Y its
                        // reading, with point markers hidden. Every series reuses the same
                        // sequence numbers, as a loop inside one render fragment does.
                        foreach (var c in ChartModelMasters)
                        {
                            chart.OpenComponent<DxChartLineSeries<PantherChartModel, DateTime, double>>(271);
                            chart.AddComponentParameter(272, "Data", (IEnumerable<PantherChartModel>)c.ChartModels);
                            chart.AddComponentParameter(273, "Name", c.SerialNo + " - " + c.MasterDatalog.StartTime);
                            chart.AddComponentParameter(274, "ArgumentField", (Expression<Func<PantherChartModel, DateTime>>)(i => i.TimeStamp));
                            chart.AddComponentParameter(275, "ValueField", (Expression<Func<PantherChartModel, double>>)(i => i.Reading));
                            chart.AddAttribute(276, "ChildContent", (RenderFragment)(series =>
                            {
                                series.OpenComponent<DxChartSeriesPoint>(277);
                                series.AddComponentParameter(278, "Visible", false);
                                series.CloseComponent();
                            }));
                            chart.CloseComponent();
                        }

                        // Allows zooming and panning on both axes, by dragging and by mouse wheel.
                        chart.OpenComponent<DxChartZoomAndPanSettings>(279);
                        chart.AddComponentParameter(280, "ArgumentAxisZoomAndPanMode", ChartAxisZoomAndPanMode.Both);
                        chart.AddComponentParameter(281, "ValueAxisZoomAndPanMode", ChartAxisZoomAndPanMode.Both);
                        chart.AddComponentParameter(282, "AllowDragToZoom", true);
                        chart.AddComponentParameter(283, "AllowMouseWheel", true);
                        chart.CloseComponent();

                        chart.OpenComponent<DxChartTooltip>(285);
                        chart.AddComponentParameter(286, "Enabled", true);
                        chart.AddComponentParameter(287, "Position", RelativePosition.Outside);
                        // The tooltip shows the hovered point's argument (its timestamp) above its
                        // value, with no extra formatting.
                        chart.AddAttribute(288, "ChildContent", (RenderFragment<ChartTooltipData>)(context => tooltip =>
                        {
                            tooltip.OpenElement(289, "div");
                            tooltip.AddAttribute(290, "style", "margin: 0.75rem; font-size: 0.75rem");
                            tooltip.OpenElement(292, "div");
                            tooltip.AddContent(294, context.Point.Argument);
                            tooltip.CloseElement();
                            tooltip.OpenElement(296, "div");
                            tooltip.AddContent(298, context.Point.Value);
                            tooltip.CloseElement();
                            tooltip.CloseElement();
                        }));
                        chart.CloseComponent();
                    }));
                    paper.AddComponentReferenceCapture(299, value => DatalogsChart = (DxChart<PantherChartModelMaster>)value);
                    paper.CloseComponent();
                }));
                page.CloseComponent();
            }));
            builder.CloseComponent();
        }

        protected override async Task OnInitializedAsync()
        {
            pageNavService.PageTitle = "Panther Datalogs";

            // A null ConnectedPanther means no instrument is connected. Only stored instruments
            // are then listed, and a stored row becomes the first row.
            if (connectionManager.ConnectedPanther != null)
            {
                SerialNosList.Add(new DatalogSerialNoSelection()
                {
                    SerialNo = connectionManager.ConnectedPanther.SerialNo,
                    CustomName = connectionManager.ConnectedPanther.PantherMetaData.MetaName,
                    HasAvailableDatalogs = connectionManager.ConnectedPanther.AvailableDatalogs.Any(),
                });
            }

            // Appends stored instruments not already listed, so a connected instrument that also
            // has stored data appears only once.
            await UpdatePantherSelectionTable();
            // Re-renders after the storage lookups so the rows they added are shown.
            await InvokeAsync(StateHasChanged);
        }
        /// <summary>
        /// Opens the download dialog and waits until it closes. The result is not examined. It then
        /// rereads the connected instrument's AvailableDatalogs into the first row's flag and, if
        /// an instrument is selected, reloads that instrument's logs so newly stored ones appear.
        /// </summary>
        private async Task ShowDownloadDatalogsDialogAsync()
        {
            DialogOptions closeOnEscKey = new() { MaxWidth = MaxWidth.Medium, FullWidth = true, CloseButton = true, NoHeader = false, CloseOnEscapeKey = true };

            // The dialog title is the localised DownloadDatalogs string, shown at medium width
            // with a close button and closable by Escape.
            var dialog = await DialogService.ShowAsync<PantherDatalogsDownloadDialog>($"{GetLocalised["DownloadDatalogs"]}", closeOnEscKey);

            var result = await dialog.Result;

            SerialNosList.First().HasAvailableDatalogs = connectionManager.ConnectedPanther.AvailableDatalogs.Any();

            if (SelectedPanther != null)
            {
                // Reloading keeps ticks for logs still on the chart, because LoadDatalogDetails
                // checks ChartModelMasters for each row.
                await LoadDatalogDetails(SelectedPanther.SerialNo);

                // After a download, the table is reordered oldest first by start date.
                DatalogDetailsList.Sort((x, y) => DateTime.Parse(x.StartDate, ionCulture).CompareTo(DateTime.Parse(y.StartDate, ionCulture)));
            }
            await InvokeAsync(() =>
            {
                StateHasChanged();
            });
        }

        /// <summary>
        /// Case-sensitive substring match over the listed serials. For example, "12" matches
        /// "PX1234" and "0012" but not "px12a" if typed as "PX12A". Null or empty input returns an
        /// empty array rather than all serials.
        /// </summary>
        private async Task<IEnumerable<string>> SearchSerialNos(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                return SerialNosList.Where(x => x.SerialNo.Contains(value)).Select(a => a.SerialNo);
            }
            return new string[0];
        }
        /// <summary>
        /// Handles a newly selected row. It ignores null and the serial already loaded. Otherwise
        /// it loads that instrument's logs, records its serial, then empties the chart.
        /// RemoveDatalogFromChart matches series by selectedPantherSerialNo, so series kept from
        /// the previous instrument could not be unticked from the new table.
        /// </summary>
        private async void PantherSelectedEvent(DatalogSerialNoSelection args)
        {
            if (args == null)
            {
                return;
            }
            if (!string.IsNullOrEmpty(selectedPantherSerialNo) && selectedPantherSerialNo == args.SerialNo)
            {
                return;
            }

            await LoadDatalogDetails(args.SerialNo);
            selectedPantherSerialNo = args.SerialNo;

            await WipeChart();
            await InvokeAsync(() =>
            {
                StateHasChanged();
            });
        }

        /// <summary>
        /// Refills the datalog table with one instrument's stored logs, newest first by start time.
        /// The table is bound to this same list instance, so it is cleared and refilled in place
        /// rather than replaced. That instrument's logs already on the chart stay ticked.
        /// </summary>
        private async Task LoadDatalogDetails(string serialNo)
        {
            // Cleared before the storage call, so if loading or date parsing throws, the table is
            // left empty.
            DatalogDetailsList.Clear();
            // Start times are parsed with en-GB, so the day comes before the month. Sorting must
            // evaluate every key before yielding a row, so one unparsable start time throws before
            // any row is added.
            foreach (var el in (await fileStorage.PantherStorageHelper.GetMasterDatalogs(serialNo)).OrderByDescending(x => DateTime.Parse(x.StartTime, ionCulture)))
            {
                // Enabled is true only when a plotted series has this serial and exactly the same
                // start time string. This keeps the ticks matched to the chart after a reload.
                DatalogDetailsList.Add(new DatalogDetailsTableModel()
                {
                    StartDate = el.StartTime,
                    EndDate = el.EndTime,
                    Average = el.Average,
                    Peak = el.PeakReading,
                    TargetGas = el.DetectionGas,
                    Units = el.Units,
                    Enabled = ChartModelMasters.Any(x => x.SerialNo == serialNo && x.MasterDatalog.StartTime == el.StartTime)
                });
            }
        }

        /// <summary>
        /// Single selection: checking an instrument unchecks all the others and loads the datalogs of the checked one.
        /// </summary>
        /// <param name="record"></param>
        /// <param name="isChecked"></param>
        private async void OnSelectedPantherChanged(DatalogSerialNoSelection record, bool isChecked)
        {
            // Unticks every other row first. The clicked row then takes the checkbox's new value
            // and becomes SelectedPanther even when being unticked, so unticking the selected row
            // clears neither the table nor the chart.
            foreach (var el in SerialNosList.Where(x => x.SerialNo != record.SerialNo))
            {
                el.Selected = false;
            }
            record.Selected = isChecked;

            SelectedPanther = record;

            // Re-renders so the rows whose Selected flags changed show their new state.
            await InvokeAsync(StateHasChanged);
        }
        /// <summary>
        /// On tick, the row is marked enabled only if AddDatalogToChart returns true. On untick,
        /// the row is cleared before the series is removed, so the box stays unticked even when no
        /// matching series is found.
        /// </summary>
        private async Task OnSelectedDatalogChanged(DatalogDetailsTableModel record, bool isChecked)
        {
            if (isChecked == true)
            {
                if (await AddDatalogToChart(record) == true)
                {
                    record.Enabled = true;
                }
            }
            else
            {
                record.Enabled = false;
                await RemoveDatalogFromChart(record);
            }
        }
        /// <summary>
        /// Deletes the ticked logs of the selected instrument from storage, then takes each off the
        /// chart and the table.
        /// </summary>
        private async void DeleteSelectedDatalogs()
        {
            // ToList takes a snapshot of the ticked rows so the table list can be modified inside
            // the loop. Deletes run one at a time. A log whose delete returns false stays in the
            // table and on the chart.
            foreach (var record in DatalogDetailsList.Where(x => x.Enabled).ToList())
            {
                if (await fileStorage.PantherStorageHelper.DeletePantherMasterDatalog(selectedPantherSerialNo, record.StartDate))
                {
                    DatalogDetailsList.Remove(record);
                    await RemoveDatalogFromChart(record);
                }
            }
        }

        /// <summary>
        /// Adds one row per stored serial not already listed, using the serial and name from that
        /// instrument's stored metadata. Serials whose metadata loads as null are skipped. Stored
        /// rows start with no new datalogs. An empty result adds nothing.
        /// </summary>
        private async Task UpdatePantherSelectionTable()
        {
            var result = await fileStorage.PantherStorageHelper.GetAllPantherSerialNos();
            if (result.Any())
            {
                foreach (var item in result)
                {
                    if (!SerialNosList.Select(x => x.SerialNo).ToList().Contains(item))
                    {
                        var instrument = await fileStorage.PantherStorageHelper.LoadPantherMetaData(item);
                        if (instrument != null)
                        {
                            SerialNosList.Add(new DatalogSerialNoSelection()
                            {
                                SerialNo = instrument.SerialNumber,
                                CustomName = instrument.MetaName,
                                HasAvailableDatalogs = false
                            });
                        }
                    }
                }
            }
        }
        /// <summary>
        /// When the table has rows, every row is unticked and the chart is wiped. With an empty
        /// table the chart is left as it is and only a re-render happens.
        /// </summary>
        private async void ClearAllSelectedDatalogs()
        {
            if (DatalogDetailsList.Any())
            {
                foreach (var item in DatalogDetailsList)
                {
                    item.Enabled = false;
                }
                await WipeChart();
            }

            await InvokeAsync(StateHasChanged);
        }
        /// <summary>
        /// Loads the master record first. When its units clash with the plotted ones it returns
        /// false and nothing is added. For the first plotted log the same check also fixes
        /// _currentUnits. It then loads the samples for the same serial and start date and builds
        /// one series from them.
        /// </summary>
        private async Task<bool> AddDatalogToChart(DatalogDetailsTableModel record)
        {
            var masterDatalog = await fileStorage.PantherStorageHelper.LoadPantherMasterDatalog(selectedPantherSerialNo, record.StartDate);

            if (masterDatalog != null && !ValidateUnitsCompatability(masterDatalog.Units))
            {
                return false;
            }

            var datalogs = await fileStorage.PantherStorageHelper.LoadPantherDatalog(selectedPantherSerialNo, record.StartDate);

            if (masterDatalog != null && datalogs.Any())
            {
                PantherChartModelMaster newModelMaster = new PantherChartModelMaster()
                {
                    SerialNo = selectedPantherSerialNo,
                    MasterDatalog = masterDatalog
                };

                // Interval numbers the samples in storage order, starting at 1. Each timestamp
                // must match the en-GB general pattern exactly (day/month/year then
                // hours:minutes:seconds), or ParseExact throws.
                int i = 1;
                foreach (var dl in datalogs)
                {
                    // get chartModel
                    newModelMaster.ChartModels.Add(
                        new PantherChartModel()
                        {
                            Reading = dl.Reading,
                            Interval = i++,
                            TimeStamp = DateTime.ParseExact(dl.TimeStamp, "G", ionCulture)
                        }
                    );
                }
                // Appending here is what makes the new series appear on the chart and in exports
                // at the next render.
                ChartModelMasters.Add(newModelMaster);
            }
            await InvokeAsync(() =>
            {
                StateHasChanged();
            });
            return true;
        }
        /// <summary>
        /// Finds the series by the loaded instrument's serial and the row's start date string. When
        /// none matches, only a re-render happens. Removing the last series clears _currentUnits,
        /// so a log in any units can be plotted next.
        /// </summary>
        private async Task RemoveDatalogFromChart(DatalogDetailsTableModel record)
        {
            var target = ChartModelMasters.FirstOrDefault(x => (x.SerialNo == selectedPantherSerialNo) && (x.MasterDatalog.StartTime == record.StartDate));

            if (target != null)
            {
                ChartModelMasters.Remove(target);
                if (!ChartModelMasters.Any())
                {
                    _currentUnits = string.Empty;
                }
            }
            await InvokeAsync(() =>
            {
                StateHasChanged();
            });
        }
        /// <summary>
        /// Clears every series and the units together, so the next ticked log sets the units
        /// afresh. Table ticks are not touched: the callers either reset the ticks themselves or
        /// load a fresh table first.
        /// </summary>
        private async Task WipeChart()
        {
            if (ChartModelMasters.Any())
            {
                ChartModelMasters.Clear();
            }
            _currentUnits = string.Empty;
        }

        /// <summary>
        /// Empty _currentUnits means nothing is plotted: the incoming units are accepted and
        /// stored. Otherwise they are compared with the stored units, and a mismatch shows an error
        /// snackbar and returns false. For example, if the first log is in ml/s, a later cc/s log
        /// is accepted and the axis keeps ml/s, but a ppm log is rejected.
        /// </summary>
        private bool ValidateUnitsCompatability(string units)
        {
            if (!string.IsNullOrEmpty(_currentUnits))
            {
                switch (_currentUnits)
                {
                    // cc/s and ml/s are treated as interchangeable in either direction.
                    case "cc/s":
                    case "ml/s":
                        if (units == "cc/s" || units == "ml/s")
                        {
                            return true;
                        }
                        break;
                    case "g/yr":
                        if (units == "g/yr")
                        {
                            return true;
                        }
                        break;
                    case "ppm":
                        if (units == "ppm")
                        {
                            return true;
                        }
                        break;
                    // The stored form is the display spelling mg/m³, while incoming logs are
                    // compared by their raw mg/m3 spelling.
                    case "mg/m³":
                        if (units == "mg/m3")
                        {
                            return true;
                        }
                        break;
                    case "%/vol":
                        if (units == "%/vol")
                        {
                            return true;
                        }
                        break;
                    // Any other stored units have no case here, so every later log is rejected
                    // until the chart empties.
                    default:
                        break;
                }

                // no units match
                Snackbar.Add("Measurement units do not match!", MudBlazor.Severity.Error, options =>
                    {
                        options.SnackbarVariant = MudBlazor.Variant.Outlined;
                    });
                return false;
            }
            // Reached only when nothing is plotted. The incoming units become the chart's units,
            // with mg/m3 turned into mg/m³ for the axis title.
            _currentUnits = units;

            if (_currentUnits == "mg/m3")
            {
                _currentUnits = "mg/m³";
            }
            return true;
        }

        /// <summary>
        /// Does nothing, with no message, while the chart is empty. Otherwise it shows a success or
        /// failure snackbar based on the helper's boolean result.
        /// </summary>
        private async void ExportToExcel()
        {
            if (ChartModelMasters.Any())
            {
                if (await PantherExportHelper.ExportPantherDatalogsToExcel(ChartModelMasters))
                {

                    Snackbar.Add("Datalogs Exported", MudBlazor.Severity.Success, options =>
                    {
                        options.SnackbarVariant = MudBlazor.Variant.Outlined;
                    });
                }
                else
                {
                    Snackbar.Add("Datalogs export failed!", MudBlazor.Severity.Error, options =>
                    {
                        options.SnackbarVariant = MudBlazor.Variant.Outlined;
                    });
                }
            }
        }
        /// <summary>
        /// Same flow as the Excel export, using the CSV helper.
        /// </summary>
        private async void ExportToCSV()
        {
            if (ChartModelMasters.Any())
            {
                if (await PantherExportHelper.ExportPantherDatalogsToCSV(ChartModelMasters))
                {

                    Snackbar.Add("Datalogs Exported", MudBlazor.Severity.Success, options =>
                    {
                        options.SnackbarVariant = MudBlazor.Variant.Outlined;
                    });
                }
                else
                {
                    Snackbar.Add("Datalogs export failed!", MudBlazor.Severity.Error, options =>
                    {
                        options.SnackbarVariant = MudBlazor.Variant.Outlined;
                    });
                }
            }
        }

        /// <summary>
        /// Disposal empties the plotted series and resets the units.
        /// </summary>
        async void IDisposable.Dispose()
        {
            await WipeChart();
        }
    }
}
