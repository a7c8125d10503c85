// Stand-in for the DevExpress Blazor chart family (not served here), written from the parameters the
// program passes. A chart draws each series it holds as an SVG polyline (an area series as a filled
// polygon) from its Data, ArgumentField and ValueField, with a legend of the series names; the axis,
// legend, pane, font, tooltip and zoom settings are taken and kept but do not change the drawing.
using System.Globalization;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace DevExpress.Blazor
{
    public enum Orientation { Horizontal, Vertical }
    public enum HorizontalAlignment { Left, Center, Right }
    public enum RelativePosition { Inside, Outside }
    public enum ChartAxisDataType { Auto, Numeric, DateTime, String }
    public enum ChartVisualRangeUpdateMode { Auto, Keep, Reset, Shift }
    public enum ChartAxisAlignment { Near, Far }
    public enum ChartAxisZoomAndPanMode { None, Zoom, Pan, Both }
    public enum ChartAggregationMethod { Avg, Count, Max, Min, Sum, Custom }

    public readonly record struct ChartAxisInterval(double Value)
    {
        public static explicit operator ChartAxisInterval(double value) => new(value);
    }

    public class ChartSeriesPoint
    {
        public object Argument { get; init; }
        public object Value { get; init; }
    }

    public class ChartTooltipData
    {
        public ChartSeriesPoint Point { get; init; }
    }

    /// <summary>One drawable series: its name and points as numbers.</summary>
    public interface IChartSeries
    {
        string Name { get; }
        bool Filled { get; }
        IReadOnlyList<(double X, double Y)> Points(object chartData);
    }

    /// <summary>A component that draws the series declared inside it.</summary>
    public abstract class ChartHost : ComponentBase
    {
        readonly List<IChartSeries> series = new();
        static readonly string[] Colours = ["#1f77b4", "#e04d39", "#2ca02c", "#9467bd", "#ff7f0e", "#17becf", "#8c564b", "#bcbd22"];

        [Parameter] public RenderFragment ChildContent { get; set; }
        [Parameter] public string Height { get; set; }
        [Parameter] public string Width { get; set; }
        [Parameter] public string CssClass { get; set; }
        [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object> Attributes { get; set; }

        protected abstract object ChartData { get; }

        internal void Register(IChartSeries item)
        {
            if (!series.Contains(item)) series.Add(item);
        }

        internal void Unregister(IChartSeries item) => series.Remove(item);

        ChartCanvas canvas;

        /// <summary>Draws again, with the series the chart's content now declares.</summary>
        public void RefreshData() => InvokeAsync(StateHasChanged);

        public Task RedrawAsync() => InvokeAsync(StateHasChanged);

        internal void RefreshCanvas() => canvas?.Refresh();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddMultipleAttributes(1, Attributes);
            builder.AddAttribute(2, "class", $"dxbl-chart {CssClass}".Trim());
            builder.AddAttribute(3, "style", $"width:{Width ?? "100%"};height:{Height ?? "auto"};{(Attributes?.GetValueOrDefault("style"))}");
            builder.OpenComponent<CascadingValue<ChartHost>>(4);
            builder.AddComponentParameter(5, "Value", this);
            builder.AddComponentParameter(6, "IsFixed", true);
            builder.AddComponentParameter(7, "ChildContent", ChildContent);
            builder.CloseComponent();
            builder.OpenComponent<ChartCanvas>(8);
            builder.AddComponentParameter(9, "Draw", (RenderFragment)DrawSeries);
            builder.AddComponentReferenceCapture(10, c => canvas = (ChartCanvas)c);
            builder.CloseComponent();
            builder.CloseElement();
        }

        void DrawSeries(RenderTreeBuilder builder)
        {
            var drawn = series.Select(s => (s.Name, s.Filled, Points: s.Points(ChartData))).ToList();
            var all = drawn.SelectMany(s => s.Points).ToList();
            double minX = all.Count > 0 ? all.Min(p => p.X) : 0, maxX = all.Count > 0 ? all.Max(p => p.X) : 1;
            double minY = all.Count > 0 ? Math.Min(0, all.Min(p => p.Y)) : 0, maxY = all.Count > 0 ? all.Max(p => p.Y) : 1;
            if (maxX <= minX) maxX = minX + 1;
            if (maxY <= minY) maxY = minY + 1;
            string Point((double X, double Y) p) => string.Create(CultureInfo.InvariantCulture, $"{(p.X - minX) / (maxX - minX) * 1000:0.#},{300 - (p.Y - minY) / (maxY - minY) * 300:0.#}");

            builder.OpenElement(0, "svg");
            builder.AddAttribute(1, "viewBox", "-5 -5 1010 310");
            builder.AddAttribute(2, "preserveAspectRatio", "none");
            builder.AddAttribute(3, "style", "width:100%;height:calc(100% - 1.5rem);min-height:8rem");
            for (int i = 0; i < drawn.Count; i++)
            {
                var points = drawn[i].Points;
                if (points.Count == 0) continue;
                var path = string.Join(" ", points.Select(Point));
                builder.OpenElement(4, drawn[i].Filled ? "polygon" : "polyline");
                builder.SetKey(i);
                builder.AddAttribute(5, "points", drawn[i].Filled ? $"{Point((points[0].X, minY))} {path} {Point((points[^1].X, minY))}" : path);
                builder.AddAttribute(6, "fill", drawn[i].Filled ? Colours[i % Colours.Length] : "none");
                builder.AddAttribute(7, "fill-opacity", "0.4");
                builder.AddAttribute(8, "stroke", Colours[i % Colours.Length]);
                builder.AddAttribute(9, "stroke-width", "2");
                builder.AddAttribute(10, "vector-effect", "non-scaling-stroke");
                builder.AddAttribute(11, "data-series", drawn[i].Name);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "dxbl-chart-legend");
            for (int i = 0; i < drawn.Count; i++)
            {
                builder.OpenElement(14, "span");
                builder.SetKey(i);
                builder.AddAttribute(15, "style", $"color:{Colours[i % Colours.Length]};margin-right:1rem");
                builder.AddContent(16, $"■ {drawn[i].Name} ({drawn[i].Points.Count})");
                builder.CloseElement();
            }
            builder.CloseElement();
        }
    }

    /// <summary>Draws after the series inside the chart have registered.</summary>
    public class ChartCanvas : ComponentBase
    {
        [Parameter] public RenderFragment Draw { get; set; }

        public Task Refresh() => InvokeAsync(StateHasChanged);

        protected override void BuildRenderTree(RenderTreeBuilder builder) => builder.AddContent(0, Draw);
    }

    public abstract class DxChart : ChartHost
    {
        [Parameter] public bool StickyHovering { get; set; }

        protected override object ChartData => null;
    }

    public class DxChart<T> : DxChart
    {
        [Parameter] public IEnumerable<T> Data { get; set; }

        protected override object ChartData => Data;
    }

    public abstract class DxChartSeries<T, TArgument, TValue> : ComponentBase, IChartSeries, IDisposable
    {
        [CascadingParameter] public ChartHost Chart { get; set; }
        [Parameter] public IEnumerable<T> Data { get; set; }
        [Parameter] public Expression<Func<T, TArgument>> ArgumentField { get; set; }
        [Parameter] public Expression<Func<T, TValue>> ValueField { get; set; }
        [Parameter] public string Name { get; set; }
        [Parameter] public string Pane { get; set; }
        [Parameter] public string Axis { get; set; }
        /// <summary>
        /// CustomAggregate and the aggregation settings are never applied here, so every point is
        /// drawn, while DevExpress with aggregation enabled combines neighbouring points.
        /// </summary>
        [Parameter] public Func<IEnumerable<TValue>, TValue> CustomAggregate { get; set; }
        [Parameter] public RenderFragment ChildContent { get; set; }

        public virtual bool Filled => false;

        string IChartSeries.Name => Name ?? $"{typeof(T).Name}.{(ValueField?.Body as MemberExpression)?.Member.Name}";

        protected override void OnParametersSet()
        {
            Chart?.Register(this);
            Chart?.RefreshCanvas();
        }

        public IReadOnlyList<(double X, double Y)> Points(object chartData)
        {
            var items = Data ?? chartData as IEnumerable<T>;
            if (items == null || ArgumentField == null || ValueField == null) return [];
            Func<T, TArgument> argument = ArgumentField.Compile();
            Func<T, TValue> value = ValueField.Compile();
            return items.ToList().Select(item => (Number(argument(item)), Number(value(item)))).ToList();
        }

        static double Number(object value) => value switch
        {
            DateTime d => d.Ticks / (double)TimeSpan.TicksPerSecond,
            null => 0,
            _ => Convert.ToDouble(value, CultureInfo.InvariantCulture),
        };

        protected override void BuildRenderTree(RenderTreeBuilder builder) => builder.AddContent(0, ChildContent);

        public void Dispose() => Chart?.Unregister(this);
    }

    public class DxChartLineSeries<T, TArgument, TValue> : DxChartSeries<T, TArgument, TValue>
    {
    }

    /// <summary>
    /// Drawn as straight segments, the same as a line series, while DevExpress draws a spline
    /// series as a smoothed curve.
    /// </summary>
    public class DxChartSplineSeries<T, TArgument, TValue> : DxChartSeries<T, TArgument, TValue>
    {
    }

    public class DxChartAreaSeries<T, TArgument, TValue> : DxChartSeries<T, TArgument, TValue>
    {
        public override bool Filled => true;
    }

    /// <summary>Chart settings: they keep their parameters and show their child content only.</summary>
    public abstract class ChartSetting : ComponentBase
    {
        [Parameter] public RenderFragment ChildContent { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder) => builder.AddContent(0, ChildContent);
    }

    public class DxChartLegend : ChartSetting
    {
        [Parameter] public bool Visible { get; set; } = true;
        [Parameter] public Orientation Orientation { get; set; }
        [Parameter] public HorizontalAlignment HorizontalAlignment { get; set; }
        [Parameter] public RelativePosition Position { get; set; }
        [Parameter] public bool AllowToggleSeries { get; set; }
    }

    public class DxChartPane : ChartSetting
    {
        [Parameter] public string Name { get; set; }
        [Parameter] public string Height { get; set; }
    }

    public class DxChartArgumentAxis : ChartSetting
    {
        [Parameter] public ChartAxisInterval TickInterval { get; set; }
        [Parameter] public ChartAxisDataType ArgumentType { get; set; }
    }

    public class DxChartValueAxis : ChartSetting
    {
        [Parameter] public bool SideMarginsEnabled { get; set; }
        [Parameter] public ChartVisualRangeUpdateMode VisualRangeUpdateMode { get; set; }
        [Parameter] public string Pane { get; set; }
        [Parameter] public string Name { get; set; }
        [Parameter] public ChartAxisAlignment Alignment { get; set; }
    }

    public class DxChartAxisRange : ChartSetting
    {
        [Parameter] public object StartValue { get; set; }
        [Parameter] public object EndValue { get; set; }
        [Parameter] public ChartAxisInterval Length { get; set; }
    }

    public class DxChartAxisTitle : ChartSetting
    {
        [Parameter] public string Text { get; set; }
    }

    public class DxChartAxisLabel : ChartSetting
    {
    }

    public class DxChartFont : ChartSetting
    {
        [Parameter] public string Family { get; set; }
        [Parameter] public string Color { get; set; }
        [Parameter] public int Weight { get; set; }
        [Parameter] public int Size { get; set; }
    }

    /// <summary>
    /// No point markers are drawn here, whatever Visible says, while DevExpress shows a marker at
    /// each visible point.
    /// </summary>
    public class DxChartSeriesPoint : ChartSetting
    {
        [Parameter] public bool Visible { get; set; }
        [Parameter] public int Size { get; set; }
    }

    public class DxChartAggregationSettings : ChartSetting
    {
        [Parameter] public bool Enabled { get; set; }
        [Parameter] public ChartAggregationMethod Method { get; set; }
    }

    public class DxChartTooltip : ComponentBase
    {
        [Parameter] public bool Enabled { get; set; }
        [Parameter] public RelativePosition Position { get; set; }
        [Parameter] public RenderFragment<ChartTooltipData> ChildContent { get; set; }
    }

    public class DxChartZoomAndPanSettings : ChartSetting
    {
        [Parameter] public ChartAxisZoomAndPanMode ArgumentAxisZoomAndPanMode { get; set; }
        [Parameter] public ChartAxisZoomAndPanMode ValueAxisZoomAndPanMode { get; set; }
        [Parameter] public bool AllowDragToZoom { get; set; }
        [Parameter] public bool AllowMouseWheel { get; set; }
    }
}
