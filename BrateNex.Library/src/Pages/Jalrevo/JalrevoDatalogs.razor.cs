/*
 * Renders a page, built entirely in code, that shows a table of devices by serial number next to
 * an OpenStreetMap map, with a date range picker and two export buttons below them. When chart
 * data exists, it also shows a line chart and a range selector. OnInitialized sets the page title,
 * reads a key from an embedded appsettings.json resource, takes ChartData from the injected
 * provider and fills the table with eight fixed entries. After the first render that has captured
 * the map, it generates heatmap points around a fixed centre and sets the zoom and centre. Ticking
 * a row clears every other row and routes the record through the SelectedJalrevo setter. Dragging
 * the range selector moves the chart's argument axis range, throttled to one accepted update per
 * 200 ms.
 */
using System.Linq.Expressions;
using DevExpress.Blazor;
using BrateNex.ClassLibrary.InstrumentModels.Jalrevo;
using BrateNex.Database;
using BrateNex.Library.Helpers.Jalrevo;
using BrateNex.Library.Models.Panther.UI;
using BrateNex.Library.Resources.Languages;
using BrateNex.Library.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using MudBlazor;
using OpenLayers.Blazor;

namespace BrateNex.Library.Pages.Jalrevo;

/// <summary>
/// The route attribute is what makes this code-only component reachable through the router.
/// </summary>
[Route("/jalrevodatalogs")]
public class JalrevoDatalogs : ComponentBase, IAsyncDisposable, IDisposable
{
    /// <summary>
    /// Supplies ChartData through GetData() when the component initialises.
    /// </summary>
    [Inject] private IDatalogsProvider datalogsProvider { get; set; }
    [Inject] private ISnackbar Snackbar { get; set; }
    /// <summary>
    /// Provides the localised text for the date range label, looked up by the key "DataRange".
    /// </summary>
    [Inject] private IStringLocalizer<Strings> GetLocalised { get; set; }
    /// <summary>
    /// Only its PageTitle is set, once, during initialisation.
    /// </summary>
    [Inject] private PageNavigationService pageNavService { get; set; }
    [Inject] private ISQLCytaRenRepo dbContext { get; set; }

    /// <summary>
    /// Filled from the ConnectionStrings section of the embedded appsettings.json. It stays empty
    /// until LoadMapAzureAPIKey finishes, and becomes null if that entry is absent.
    /// </summary>
    private string AzureMapsKey = string.Empty;
    /// <summary>
    /// Backs the table's Items. GenerateTestData replaces the whole list, and
    /// OnSelectedJalrevoChanged changes the Selected flags of its items in place.
    /// </summary>
    private List<DatalogSerialNoSelection> SerialNosList = new();
    /// <summary>
    /// Assigned by the reference capture during rendering, so it is null until the first render has
    /// completed.
    /// </summary>
    private MudTable<DatalogSerialNoSelection> jalrevoSerialNosTbl;
    /// <summary>
    /// When this is null or empty, both the chart and the range selector are left out of the render
    /// tree. DisposeAsync and Dispose set it back to null.
    /// </summary>
    public IReadOnlyList<DatalogChartModel> ChartData { get; set; }
    /// <summary>
    /// The default range covers the last two days in local time, measured from when the component
    /// instance is created. The picker's change callbacks overwrite both values, and the range
    /// selector's initial selection reads them.
    /// </summary>
    private DateTime? StartDatalogsDate = DateTime.Now.AddDays(-2);
    private DateTime? EndDatalogsDate = DateTime.Now;
    /// <summary>
    /// Starting at MinValue guarantees that the first range selector event passes the 200 ms
    /// throttle in OnValueChanged.
    /// </summary>
    private DateTime _lastUpdate = DateTime.MinValue;
    /// <summary>
    /// StartValue and EndValue feed the chart's DxChartAxisRange as untyped objects. They stay null
    /// until OnValueChanged accepts a range.
    /// </summary>
    private object StartValue;
    private object EndValue;

    DatalogSerialNoSelection selectedJalrevo;

    // Map rendering control
    private bool _mapInitialized;
    /// <summary>
    /// Guards OnAfterRenderAsync so that heatmap generation and the zoom and centre setup run only
    /// once.
    /// </summary>
    private bool _mapRendered;

    // Map constants
    private const double CenterLat = 52.091152;
    /// <summary>
    /// Values are in degrees. Every Coordinate built from them passes longitude first, so CenterLng
    /// comes before CenterLat.
    /// </summary>
    private const double CenterLng = 0.069718;
    /// <summary>
    /// Sets both the number of heatmap points GenerateHeatData creates and the initial capacity of
    /// _heatmapPoints.
    /// </summary>
    private const int MAX_HEATMAP_POINTS = 10;

    // Map field and parameters
    private Map _map;
    /// <summary>
    /// The heatmap layer is only rendered while this list is non-empty, so it is absent on the very
    /// first render.
    /// </summary>
    private List<HeatmapPoint> _heatmapPoints = new(MAX_HEATMAP_POINTS);
    /// <summary>
    /// Filled by GenerateHeatData with five markers on a ring around the centre.
    /// </summary>
    private List<DeviceMarker> _deviceMarkers = new();

    // Private model classes
    private class HeatmapPoint
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        /// <summary>
        /// GenerateHeatData produces weights in the range [0.2, 1.0).
        /// </summary>
        public double Weight { get; set; }
    }

    /// <summary>
    /// Each marker's colours default to a black stroke and white fill unless GenerateHeatData sets
    /// them.
    /// </summary>
    private class DeviceMarker
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string DeviceName { get; set; } = string.Empty;
        public string StrokeColor { get; set; } = "black";
        public string FillColor { get; set; } = "white";
    }

    /// <summary>
    /// JalrevoSelectedEvent fires only when a different record is assigned. Unchecking the current
    /// record assigns the same record again, so it does not fire and SelectedJalrevo keeps pointing
    /// at it.
    /// </summary>
    DatalogSerialNoSelection SelectedJalrevo
    {
        get
        {
            return selectedJalrevo;
        }
        set
        {
            if (selectedJalrevo != value)
            {
                selectedJalrevo = value;
                // The field is assigned before the handler is called, so the handler sees the new
                // record through either the argument or the property.
                JalrevoSelectedEvent(selectedJalrevo);
            }
        }
    }

    /// <summary>
    /// The render tree is built by hand. Each call site keeps a fixed sequence number so the
    /// renderer can match frames between renders; changing a number or reusing it at another site
    /// changes how the diff pairs frames.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The style block colours the table header cells and defines the .selected highlight
        // class.
        builder.AddMarkupContent(0, @"<style>
    .selected {
        background-color: #E04D39;
        color: white !important;
    }

    .mud-table-sticky-header * .mud-table-root .mud-table-head .mud-table-cell {
        background-color: #18233E;
    }

    .mud-table-header .mud-table-cell {
        color: white !important;
        font-size: 0.9rem;
        text-align: center;
    }
</style>");

        // This outer div wraps the whole page and is closed by the final CloseElement at the end
        // of the method.
        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "px-2");

        // Device list and map
        builder.OpenComponent<MudStack>(3);
        builder.AddComponentParameter(4, "Row", true);
        builder.AddComponentParameter(5, "Class", "align-items-center");
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(topRow =>
        {
            topRow.OpenComponent<MudStack>(7);
            // The device table takes 40% of the top row and the map takes the remaining 60%, both
            // 30vh tall.
            topRow.AddComponentParameter(8, "Style", "background-color:white; width: 40%; height: 30vh");
            topRow.AddComponentParameter(9, "Spacing", 1);
            // The method group converts to a RenderFragment, so the table is built in its own
            // builder with its own sequence numbers, 11 to 59.
            topRow.AddAttribute(10, "ChildContent", (RenderFragment)BuildSerialNosTable);
            topRow.CloseComponent();

            // Sequence numbering resumes at 61 because numbers 11 to 59 belong to
            // BuildSerialNosTable.
            topRow.OpenElement(61, "div");
            topRow.AddAttribute(62, "style", "height: 30vh; width: 60%");
            topRow.OpenComponent<OpenStreetMap>(63);
            // The layers fragment is rebuilt on every render from the current contents of
            // _heatmapPoints.
            topRow.AddAttribute(64, "Layers", (RenderFragment)BuildMapLayers);
            // The capture runs after this render is applied. That is why _map is null inside
            // BuildRenderTree on the first pass and is only first usable in OnAfterRenderAsync.
            topRow.AddComponentReferenceCapture(88, value => _map = (OpenStreetMap)value);
            topRow.CloseComponent();
            topRow.CloseElement();
        }));
        builder.CloseComponent();

        // Date range
        builder.OpenComponent<MudStack>(90);
        builder.AddComponentParameter(91, "Row", true);
        builder.AddComponentParameter(92, "Class", "my-2");
        builder.AddAttribute(93, "ChildContent", (RenderFragment)(rangeRow =>
        {
            rangeRow.OpenElement(94, "span");
            rangeRow.AddAttribute(95, "class", "ion-blue-text");
            // The label reads the localised "DataRange" value and is followed by a colon.
            rangeRow.AddContent(96, GetLocalised["DataRange"].Value);
            rangeRow.AddContent(97, ": ");
            rangeRow.CloseElement();

            rangeRow.OpenComponent<DxDateRangePicker<DateTime?>>(99);
            rangeRow.AddComponentParameter(100, "StartDate", StartDatalogsDate);
            rangeRow.AddComponentParameter(101, "EndDate", EndDatalogsDate);
            rangeRow.AddAttribute(102, "spellcheck", "true");
            // The start and end callbacks only store the picked dates; the next render passes them
            // back to the picker and to the range selector.
            rangeRow.AddComponentParameter(103, "StartDateChanged",
                EventCallback.Factory.Create<DateTime?>(this, newValue => StartDatalogsDate = newValue));
            rangeRow.AddComponentParameter(104, "EndDateChanged",
                EventCallback.Factory.Create<DateTime?>(this, newValue => EndDatalogsDate = newValue));
            // The picker displays dates as day, month, year, for example 05/03/2024.
            rangeRow.AddComponentParameter(105, "DisplayFormat", "dd/MM/yyyy");
            rangeRow.AddAttribute(106, "style", "width: 20rem; background-color: white");
            rangeRow.CloseComponent();
        }));
        builder.CloseComponent();

        // Export buttons
        builder.OpenElement(108, "div");
        builder.AddAttribute(109, "class", "mb-1");
        builder.OpenElement(110, "div");
        builder.AddAttribute(111, "class", "d-inline-flex");
        builder.AddAttribute(112, "style", "width:49%");

        builder.OpenElement(113, "div");
        builder.AddAttribute(114, "class", "button-item px-3");
        builder.OpenElement(115, "button");
        builder.AddAttribute(116, "style", "cursor:pointer");
        // Creating the callback with this as receiver makes Blazor re-render the component after
        // the click handler returns.
        builder.AddAttribute(117, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ExportToExcel));
        builder.AddMarkupContent(118, "<span class=\"file-icons--microsoft-excel\" aria-hidden=\"true\"></span>Excel Export");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(120, "div");
        builder.AddAttribute(121, "class", "button-item px-3");
        builder.OpenElement(122, "button");
        builder.AddAttribute(123, "style", "cursor:pointer");
        // This button is wired the same way as the Excel button, but it calls ExportToCSV.
        builder.AddAttribute(124, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ExportToCSV));
        builder.AddMarkupContent(125, "<span class=\"iwwa--file-csv\" aria-hidden=\"true\"></span>CSV Export");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();

        // Chart
        if (ChartData != null && ChartData.Count > 0)
        {
            // This chart is added only when ChartData holds at least one entry, which is the same
            // condition used for the range selector below.
            builder.OpenComponent<DxChart<DatalogChartModel>>(126);
            builder.AddComponentParameter(127, "Data", ChartData);
            builder.AddAttribute(128, "style", "background-color: white;");
            builder.AddComponentParameter(129, "Height", "50%");
            builder.AddComponentParameter(130, "Width", "100%");
            builder.AddAttribute(131, "ChildContent", (RenderFragment)(chart =>
            {
                // Both series plot against Timestamp: one uses AnalysisPID and the other uses
                // SeekerPID.
                chart.AddContent(132, CreateChartLineSeries(s => s.AnalysisPID));
                chart.AddContent(134, CreateChartLineSeries(s => s.SeekerPID));

                chart.OpenComponent<DxChartLegend>(136);
                chart.AddComponentParameter(137, "Visible", false);
                chart.CloseComponent();

                chart.OpenComponent<DxChartArgumentAxis>(139);
                chart.AddAttribute(140, "ChildContent", (RenderFragment)(axis =>
                {
                    axis.OpenComponent<DxChartAxisRange>(141);
                    // The axis range comes from the values OnValueChanged last accepted. Because
                    // the event callback re-renders the component, a new range reaches the chart
                    // on the next render.
                    axis.AddComponentParameter(142, "StartValue", StartValue);
                    axis.AddComponentParameter(143, "EndValue", EndValue);
                    axis.CloseComponent();
                }));
                chart.CloseComponent();
            }));
            builder.CloseComponent();
        }

        // Range selector
        if (ChartData != null && ChartData.Count > 0)
        {
            builder.OpenComponent<DxRangeSelector>(144);
            builder.AddComponentParameter(145, "Width", "100%");
            builder.AddAttribute(146, "style", "background-color: white");
            builder.AddComponentParameter(147, "Height", "15%");
            builder.AddComponentParameter(148, "Data", (IEnumerable<object>)ChartData);
            // The picker's dates are boxed to object because the selector's range parameters are
            // untyped.
            builder.AddComponentParameter(149, "SelectedRangeStartValue", (object)StartDatalogsDate);
            builder.AddComponentParameter(150, "SelectedRangeEndValue", (object)EndDatalogsDate);
            builder.AddComponentParameter(151, "ValueChanged",
                EventCallback.Factory.Create<RangeSelectorValueChangedEventArgs>(this, OnValueChanged));
            // OnHandleMove raises ValueChanged repeatedly while a handle is being dragged, which
            // is why OnValueChanged throttles these events.
            builder.AddComponentParameter(152, "ValueChangeMode", RangeSelectorValueChangeMode.OnHandleMove);
            builder.AddAttribute(153, "ChildContent", (RenderFragment)(selector =>
            {
                selector.OpenComponent<DxRangeSelectorChart>(154);
                selector.AddAttribute(155, "ChildContent", (RenderFragment)(selectorChart =>
                {
                    // The selector's preview chart shows the same two values as area series.
                    selectorChart.AddContent(156, CreateChartAreaSeries(s => s.AnalysisPID));
                    selectorChart.AddContent(158, CreateChartAreaSeries(s => s.SeekerPID));
                }));
                selector.CloseComponent();
            }));
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    private void BuildSerialNosTable(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudTable<DatalogSerialNoSelection>>(11);
        builder.AddComponentParameter(12, "HeaderClass", "mud-table-header");
        // The list is passed by reference, so rows reflect in-place changes to Selected whenever
        // the table re-renders.
        builder.AddComponentParameter(13, "Items", (IEnumerable<DatalogSerialNoSelection>)SerialNosList);
        builder.AddComponentParameter(14, "Hover", true);
        builder.AddComponentParameter(15, "Height", "30vh");
        builder.AddComponentParameter(16, "Bordered", true);
        builder.AddComponentParameter(17, "FixedHeader", true);
        builder.AddComponentParameter(18, "Dense", true);
        builder.AddComponentParameter(19, "SortLabel", "Sort By");
        builder.AddAttribute(20, "HeaderContent", (RenderFragment)(header =>
        {
            header.OpenComponent<MudTh>(21);
            header.AddAttribute(22, "ChildContent", (RenderFragment)(cell => cell.AddContent(23, "Select")));
            header.CloseComponent();

            header.OpenComponent<MudTh>(25);
            // Each sortable header gets a sort label whose key selector is applied to every row.
            header.AddAttribute(26, "ChildContent", CreateSortLabel(x => x.SerialNo, "Serial No"));
            header.CloseComponent();

            header.OpenComponent<MudTh>(32);
            header.AddAttribute(33, "ChildContent", CreateSortLabel(x => x.CustomName, "Custom Name"));
            header.CloseComponent();
        }));
        // The row template receives each record as context. Cells read from that record, and the
        // checkbox handler passes that same record back.
        builder.AddAttribute(38, "RowTemplate", (RenderFragment<DatalogSerialNoSelection>)(context => row =>
        {
            row.OpenComponent<MudTd>(39);
            row.AddComponentParameter(40, "DataLabel", "Enabled");
            row.AddAttribute(41, "ChildContent", (RenderFragment)(cell =>
            {
                cell.OpenComponent<MudCheckBox<bool>>(42);
                // Value is bound one way from context.Selected; a user change goes only through
                // ValueChanged.
                cell.AddComponentParameter(43, "Value", context.Selected);
                cell.AddComponentParameter(44, "style", "justify-content: center; align-items: center; margin: auto");
                cell.AddComponentParameter(45, "ValueChanged",
                    EventCallback.Factory.Create<bool>(this, isChecked => OnSelectedJalrevoChanged(context, isChecked)));
                cell.AddComponentParameter(46, "Color", MudBlazor.Color.Primary);
                cell.CloseComponent();
            }));
            row.CloseComponent();

            row.OpenComponent<MudTd>(48);
            row.AddComponentParameter(49, "DataLabel", "Serial No");
            row.AddComponentParameter(50, "Style", "text-align:center");
            row.AddAttribute(51, "ChildContent", (RenderFragment)(cell => cell.AddContent(52, context.SerialNo)));
            row.CloseComponent();

            row.OpenComponent<MudTd>(54);
            row.AddComponentParameter(55, "DataLabel", "Custom Name");
            row.AddComponentParameter(56, "Style", "text-align:center");
            row.AddAttribute(57, "ChildContent", (RenderFragment)(cell => cell.AddContent(58, context.CustomName)));
            row.CloseComponent();
        }));
        builder.AddComponentReferenceCapture(59, value => jalrevoSerialNosTbl = (MudTable<DatalogSerialNoSelection>)value);
        builder.CloseComponent();
    }

    /// <summary>
    /// The fragment uses its own sequence numbers 0 to 3 because it is rendered as a separate child
    /// content.
    /// </summary>
    private static RenderFragment CreateSortLabel(Func<DatalogSerialNoSelection, object> sortBy, string title)
    {
        return builder =>
        {
            builder.OpenComponent<MudTableSortLabel<DatalogSerialNoSelection>>(0);
            builder.AddComponentParameter(1, "SortBy", sortBy);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(label => label.AddContent(3, title)));
            builder.CloseComponent();
        };
    }

    /// <summary>
    /// Up to three layers are stacked by ZIndex: OSM tiles at 1, the heatmap at 10 and the vector
    /// overlay at 25 on top.
    /// </summary>
    private void BuildMapLayers(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Layer>(65);
        builder.AddComponentParameter(66, "LayerType", LayerType.Tile);
        builder.AddComponentParameter(67, "SourceType", SourceType.OSM);
        builder.AddComponentParameter(68, "ZIndex", (int?)1);
        builder.CloseComponent();

        if (_heatmapPoints.Count > 0)
        {
            builder.OpenComponent<Layer>(69);
            builder.AddComponentParameter(70, "LayerType", LayerType.Heatmap);
            builder.AddComponentParameter(71, "SourceType", SourceType.Vector);
            builder.AddComponentParameter(72, "ZIndex", (int?)10);
            // The heatmap options set radius 10 and blur 15, and give weight as a string of script
            // text.
            builder.AddComponentParameter(73, "Options", new
            {
                radius = 10,
                blur = 15,
                weight = "function(feature) { return feature.get('weight'); }"
            });
            builder.AddAttribute(74, "Shapes", (RenderFragment)(shapes =>
            {
                foreach (var point in _heatmapPoints)
                {
                    shapes.OpenComponent<OpenLayers.Blazor.Point>(75);
                    // Each point is placed at longitude then latitude; the point's Weight is not
                    // added to this shape.
                    shapes.AddComponentParameter(76, "Coordinate", new Coordinate(point.Longitude, point.Latitude));
                    shapes.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }

        builder.OpenComponent<Layer>(77);
        builder.AddComponentParameter(78, "LayerType", LayerType.Vector);
        builder.AddComponentParameter(79, "SourceType", SourceType.Vector);
        builder.AddComponentParameter(80, "ZIndex", (int?)25);
        builder.AddAttribute(81, "Shapes", (RenderFragment)(shapes =>
        {
            shapes.OpenComponent<OpenLayers.Blazor.Circle>(82);
            // The overlay is a single blue, translucent circle of radius 25000 at the fixed
            // centre, drawn regardless of any data.
            shapes.AddComponentParameter(83, "Center", new Coordinate(CenterLng, CenterLat));
            shapes.AddComponentParameter(84, "Radius", (double?)25000);
            shapes.AddComponentParameter(85, "Stroke", "blue");
            shapes.AddComponentParameter(86, "Fill", "rgba(0,0,255,0.1)");
            shapes.AddComponentParameter(87, "StrokeThickness", (double?)2);
            shapes.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// The framework does not wait for this async void method. GenerateTestData runs only after
    /// LoadMapAzureAPIKey's task completes, and if that call throws, the table and chart stay
    /// unfilled.
    /// </summary>
    protected override async void OnInitialized()
    {
        pageNavService.PageTitle = "Jalrevo Datalogs";
        await LoadMapAzureAPIKey();

        // Generate test data
        GenerateTestData();
    }

    /// <summary>
    /// Takes ChartData from the provider, then replaces SerialNosList with eight fixed records,
    /// serial numbers 5261111 to 5261118, all marked as having datalogs. Any previous selection is
    /// lost.
    /// </summary>
    private void GenerateTestData()
    {
        ChartData = datalogsProvider.GetData();

        // Generate test serial numbers
        var testSerialNos = new List<DatalogSerialNoSelection>
        {
            new DatalogSerialNoSelection
            {
                SerialNo = "5261111",
                CustomName = "Device - 1",
                HasAvailableDatalogs = true,
            },

            new DatalogSerialNoSelection
            {
                SerialNo = "5261112",
                CustomName = "Device - 2",
                HasAvailableDatalogs = true,
            },

            new DatalogSerialNoSelection
            {
                SerialNo = "5261113",
                CustomName = "Device - 3",
                HasAvailableDatalogs = true,
            },
            
            new DatalogSerialNoSelection
            {
                SerialNo = "5261114",
                CustomName = "Device - 4",
                HasAvailableDatalogs = true,
            },
            
            new DatalogSerialNoSelection
            {
                SerialNo = "5261115",
                CustomName = "Device - 5",
                HasAvailableDatalogs = true,
            },
            
            new DatalogSerialNoSelection
            {
                SerialNo = "5261116",
                CustomName = "Device - 6",
                HasAvailableDatalogs = true,
            },
            
            new DatalogSerialNoSelection
            {
                SerialNo = "5261117",
                CustomName = "Device - 7",
                HasAvailableDatalogs = true,
            },
            
            new DatalogSerialNoSelection
            {
                SerialNo = "5261118",
                CustomName = "Device - 8",
                HasAvailableDatalogs = true,
            },
        };

        // Replacing the list reference means the table shows the new rows on its next render.
        SerialNosList = testSerialNos;
    }

    /// <summary>
    /// Finds the first embedded resource whose name ends with appsettings.json, ignoring case. If
    /// no name matches, resourceName is null and GetManifestResourceStream throws
    /// ArgumentNullException before the ?? check is reached.
    /// </summary>
    private async Task LoadMapAzureAPIKey()
    {
        var assembly = typeof(JalrevoDatalogs).Assembly;
        var resourceName = assembly.GetManifestResourceNames()
            .FirstOrDefault(n => n.EndsWith("appsettings.json", StringComparison.OrdinalIgnoreCase));

        // The stream must stay open until Build has read the JSON; await using disposes it when
        // the method ends.
        await using var stream = assembly.GetManifestResourceStream(resourceName) ??
                           throw new InvalidOperationException($"Could not open resource stream '{resourceName}'.");

        var config = new ConfigurationBuilder()
            .AddJsonStream(stream)
            .Build();

        // GetConnectionString reads ConnectionStrings:AzureMapsAPIKey and returns null when that
        // entry is missing.
        AzureMapsKey = config.GetConnectionString("AzureMapsAPIKey");
    }

    private async void ExportToExcel()
    {
    }

    private async void ExportToCSV()
    {
    }

    /// <summary>
    /// Enforces single selection by serial number. Example: with 5261111 ticked, ticking 5261113
    /// sets 5261111 false, sets 5261113 true and raises the selected event for 5261113. Records
    /// that share the clicked serial number are skipped by the loop and keep their flags.
    /// </summary>
    private async void OnSelectedJalrevoChanged(DatalogSerialNoSelection record, bool isChecked)
    {
        // unselect all records except the selected one
        foreach (var x in SerialNosList.Where(x => x.SerialNo != record.SerialNo))
        {
            x.Selected = false;
        }

        // update the boolean value of the selected record
        record.Selected = isChecked;
        SelectedJalrevo = record;
        // The re-render makes the other rows' checkboxes show the cleared state.
        await InvokeAsync(StateHasChanged);
    }

    private async void JalrevoSelectedEvent(DatalogSerialNoSelection args)
    {
    }

    private async Task ShowDownloadDatalogsDialogAsync()
    {
        var options = new DialogOptions
        {
            MaxWidth = MaxWidth.Medium,
            FullWidth = true,
            CloseButton = true,
            NoHeader = false,
            CloseOnEscapeKey = true
        };

        await InvokeAsync(() => StateHasChanged());
    }

    /// <summary>
    /// Builds a line series of Timestamp against the given value, with custom aggregation. When
    /// points are grouped, each group shows its largest value; for example, 3.2, 5.1 and 4.0 become
    /// 5.1.
    /// </summary>
    private RenderFragment CreateChartLineSeries(Expression<Func<DatalogChartModel, double>> valueField)
    {
        Expression<Func<DatalogChartModel, DateTime>> argumentField = s => s.Timestamp;

        return builder =>
        {
            builder.OpenComponent<DxChartLineSeries<DatalogChartModel, DateTime, double>>(159);
            builder.AddComponentParameter(160, "ArgumentField", argumentField);
            builder.AddComponentParameter(161, "ValueField", valueField);
            builder.AddAttribute(162, "ChildContent", (RenderFragment)(series =>
            {
                series.OpenComponent<DxChartSeriesPoint>(163);
                series.AddComponentParameter(164, "Size", 7);
                series.CloseComponent();

                series.OpenComponent<DxChartAggregationSettings>(166);
                series.AddComponentParameter(167, "Enabled", true);
                series.AddComponentParameter(168, "Method", ChartAggregationMethod.Custom);
                series.CloseComponent();

                series.OpenComponent<DxChartSeriesPoint>(170);
                series.AddComponentParameter(171, "Visible", false);
                series.CloseComponent();
            }));
            // The cast picks the double overload of Enumerable.Max as the aggregate function.
            builder.AddComponentParameter(165, "CustomAggregate", (Func<IEnumerable<double>, double>)Enumerable.Max);
            builder.CloseComponent();
        };
    }

    /// <summary>
    /// Same timestamp argument and max aggregation as the line series, but drawn as an area with
    /// its points hidden, for the range selector's preview.
    /// </summary>
    private RenderFragment CreateChartAreaSeries(Expression<Func<DatalogChartModel, double>> valueField)
    {
        Expression<Func<DatalogChartModel, DateTime>> argumentField = s => s.Timestamp;

        return builder =>
        {
            builder.OpenComponent<DxChartAreaSeries<DatalogChartModel, DateTime, double>>(172);
            builder.AddComponentParameter(173, "ArgumentField", argumentField);
            builder.AddComponentParameter(174, "CustomAggregate", (Func<IEnumerable<double>, double>)Enumerable.Max);
            builder.AddComponentParameter(175, "ValueField", valueField);
            builder.AddAttribute(176, "ChildContent", (RenderFragment)(series =>
            {
                series.OpenComponent<DxChartAggregationSettings>(177);
                series.AddComponentParameter(178, "Enabled", true);
                series.AddComponentParameter(179, "Method", ChartAggregationMethod.Custom);
                series.CloseComponent();

                series.OpenComponent<DxChartSeriesPoint>(181);
                series.AddComponentParameter(182, "Visible", false);
                series.CloseComponent();
            }));
            builder.CloseComponent();
        };
    }

    /// <summary>
    /// Accepts an event only if at least 200 ms have passed since the last accepted one. Example:
    /// events at 0, 150 and 260 ms are accepted, ignored and accepted. An ignored event changes
    /// nothing, even if it was the last one of a drag.
    /// </summary>
    void OnValueChanged(RangeSelectorValueChangedEventArgs info)
    {
        if ((DateTime.Now - _lastUpdate).TotalMilliseconds < 200)
        {
            return;
        }

        _lastUpdate = DateTime.Now;
        // Assumes CurrentRange is a List<object> that holds the start at index 0 and the end at
        // index 1.
        StartValue = ((List<object>) info.CurrentRange)[0];
        EndValue = ((List<object>) info.CurrentRange)[1];
    }

    /// <summary>
    /// A map cleanup failure is logged and does not stop the lists and ChartData from being
    /// cleared.
    /// </summary>
    async ValueTask IAsyncDisposable.DisposeAsync()
    {
        try
        {
            await CleanupMapResourcesAsync();
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[Map Cleanup Error]: {ex.Message}");
        }
        
        _heatmapPoints?.Clear();
        _deviceMarkers?.Clear();
        SerialNosList?.Clear();
        ChartData = null;
        
        // 强制垃圾回收
        GC.Collect(GC.MaxGeneration, GCCollectionMode.Optimized);
        // Blocks the disposing thread until pending finalizers have run after the forced
        // collection.
        GC.WaitForPendingFinalizers();
    }

    /// <summary>
    /// Blocks on the map cleanup. CleanupMapResourcesAsync catches and logs its own exceptions, so
    /// any failure inside it does not propagate here.
    /// </summary>
    void IDisposable.Dispose()
    {
        // 同步清理
        CleanupMapResourcesAsync().GetAwaiter().GetResult();

        _heatmapPoints?.Clear();
        _deviceMarkers?.Clear();
        SerialNosList?.Clear();
        ChartData = null;
    }

    /// <summary>
    /// Seeding Random with 42 makes every call produce the same point positions and weights.
    /// Offsets are added directly to degrees of latitude and longitude.
    /// </summary>
    private void GenerateHeatData()
    {
        _heatmapPoints.Clear();
        _deviceMarkers.Clear();

        var random = new Random(42);

        // Generate heat map points
        const double maxOffset = 0.5; // Significantly increase offset to ensure points are spread throughout the map
        for (int i = 0; i < MAX_HEATMAP_POINTS; i++)
        {
            var angle = random.NextDouble() * 2 * Math.PI; // When using it, it is converted to polar coordinates

            var distance = random.NextDouble() * maxOffset; // Directly generate a random offset, with a significantly larger distance

            // Example: angle 0 and distance 0.25 give latitude 52.341152 and longitude 0.069718.
            var lat = CenterLat + distance * Math.Cos(angle);
            var lng = CenterLng + distance * Math.Sin(angle);
            // NextDouble is in [0, 1), so the weight falls in [0.2, 1.0).
            var weight = random.NextDouble() * 0.8 + 0.2;

            _heatmapPoints.Add(new HeatmapPoint
            {
                Latitude = lat,
                Longitude = lng,
                Weight = weight
            });
        }

        // Generate device markings (5 devices evenly distributed in the center area)
        var deviceColors = new[] 
            { "#FF5733", "#33FF57", "#3357FF", "#FF33F1", "#F1FF33" };
        
        // Math.Min(5, 5) gives five markers, one per colour.
        for (int i = 0; i < Math.Min(5, deviceColors.Length); i++)
        {
            // Angles step by a fifth of a full turn, 72 degrees each, on a ring 0.075 degrees from
            // the centre. For i = 0 the marker sits at latitude 52.166152 and longitude 0.069718.
            var angle = (i / 5.0) * 2 * Math.PI;
            var distance = maxOffset * 0.15;
            
            var lat = CenterLat + distance * Math.Cos(angle);
            var lng = CenterLng + distance * Math.Sin(angle);
            
            // The fill colour is built by reading each pair of hex digits; for example, #FF5733
            // becomes rgba(255, 87, 51, 0.6).
            _deviceMarkers.Add(new DeviceMarker
            {
                Latitude = lat,
                Longitude = lng,
                DeviceName = $"Device {i + 1}",
                StrokeColor = "8B0000", 
                FillColor = $"rgba({Convert.ToInt32(deviceColors[i].Substring(1, 2), 16)}, {Convert.ToInt32(deviceColors[i].Substring(3, 2), 16)}, {Convert.ToInt32(deviceColors[i].Substring(5, 2), 16)}, 0.6)"
            });
        }
    }
    
        /// <summary>
        /// Runs only on the first render, and only if the map reference was captured by then. Later
        /// renders pass false, so the setup is not retried.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender && !_mapRendered && _map != null)
        {
            _mapRendered = true; // Prevent duplicate initialization
            
            // Generate heat map data on demand
            GenerateHeatData();
            
            // Mark the map as initialized
            _mapInitialized = true;
        
            // Handle initial zoom and center positioning
            try
            {
                // The centre is given longitude first. The re-render after it includes the heatmap
                // layer, because the point list is now non-empty.
                _map.Zoom = 9.0;
                _map.Center = new Coordinate(CenterLng, CenterLat);
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception ex)
            {
                // Handle potential zoom setting exceptions
                Console.WriteLine($"[Map Initialization Error]: {ex.Message}");
            }
        }
        
        await base.OnAfterRenderAsync(firstRender);
    }

    /// <summary>
    /// Prefers async disposal and falls back to synchronous disposal. Setting _map to null makes a
    /// second call, from the other Dispose path, a no-op, and errors are only logged.
    /// </summary>
    private async Task CleanupMapResourcesAsync()
    {
        try
        {
            if (_map != null)
            {
                // Prefer asynchronous cleanup, fall back to synchronous cleanup
                if (_map is IAsyncDisposable asyncDisposable)
                {
                    await asyncDisposable.DisposeAsync();
                }
                else if (_map is IDisposable disposable)
                {
                    disposable.Dispose();
                }

                _map = null;
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[Map Resource Cleanup Error]: {ex.Message}");
        }
    }
}
