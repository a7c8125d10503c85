// Stand-in for OpenLayers.Blazor (not served here; the real one draws map tiles through the
// OpenLayers JavaScript library, which the program's host page does not load). The map draws the
// points and circles of its layers as SVG around its Center at its Zoom, with no map tiles.
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace OpenLayers.Blazor
{
    /// <summary>
    /// Map draws an SVG 1000 by 600 view and cascades itself to the shapes in its Layers, which
    /// place themselves through its X, Y and Length scales; setting Center or Zoom re-renders.
    /// </summary>
    public enum LayerType { Tile, Image, Vector, Heatmap }
    public enum SourceType { OSM, Vector }

    public record Coordinate(double Longitude, double Latitude);

    public class Map : ComponentBase, IAsyncDisposable
    {
        Coordinate center = new(0, 0);
        double zoom = 2;

        [Parameter] public RenderFragment Layers { get; set; }

        public Coordinate Center { get => center; set { center = value; InvokeAsync(StateHasChanged); } }

        public double Zoom { get => zoom; set { zoom = value; InvokeAsync(StateHasChanged); } }

        /// <summary>Degrees of longitude across the view at the current zoom.</summary>
        double Span => 360 / Math.Pow(2, Zoom);

        internal string X(double longitude) => F((longitude - Center.Longitude) / Span * 1000 + 500);

        /// <summary>
        /// Latitude scales linearly like longitude, not by the Web Mercator projection OpenLayers
        /// maps use by default.
        /// </summary>
        internal string Y(double latitude) => F(300 - (latitude - Center.Latitude) / Span * 1000);

        internal string Length(double metres) => F(metres / 111320 / Span * 1000);

        static string F(double value) => value.ToString("0.#", CultureInfo.InvariantCulture);

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "svg");
            builder.AddAttribute(1, "class", "ol-map");
            builder.AddAttribute(2, "viewBox", "0 0 1000 600");
            builder.AddAttribute(3, "style", "width:100%;height:100%;background:#e8eef3");
            builder.OpenComponent<CascadingValue<Map>>(4);
            builder.AddComponentParameter(5, "Value", this);
            builder.AddComponentParameter(6, "ChildContent", Layers);
            builder.CloseComponent();
            builder.CloseElement();
        }

        public ValueTask DisposeAsync() => ValueTask.CompletedTask;
    }

    public class OpenStreetMap : Map
    {
    }

    public class Layer : ComponentBase
    {
        [Parameter] public LayerType LayerType { get; set; }
        [Parameter] public SourceType SourceType { get; set; }
        [Parameter] public int? ZIndex { get; set; }
        [Parameter] public object Options { get; set; }
        [Parameter] public RenderFragment Shapes { get; set; }

        /// <summary>
        /// ZIndex, SourceType and Options are ignored: layers stack in markup order, whereas
        /// OpenLayers stacks them by z-index.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "g");
            builder.AddAttribute(1, "class", $"ol-layer-{LayerType.ToString().ToLowerInvariant()}");
            builder.AddContent(2, Shapes);
            builder.CloseElement();
        }
    }

    public class Point : ComponentBase
    {
        [CascadingParameter] public Map Map { get; set; }
        [Parameter] public Coordinate Coordinate { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "circle");
            builder.AddAttribute(1, "cx", Map.X(Coordinate.Longitude));
            builder.AddAttribute(2, "cy", Map.Y(Coordinate.Latitude));
            builder.AddAttribute(3, "r", "4");
            builder.AddAttribute(4, "fill", "rgba(224,77,57,0.6)");
            builder.CloseElement();
        }
    }

    public class Circle : ComponentBase
    {
        [CascadingParameter] public Map Map { get; set; }
        [Parameter] public Coordinate Center { get; set; }
        [Parameter] public double? Radius { get; set; }
        [Parameter] public string Stroke { get; set; }
        [Parameter] public string Fill { get; set; }
        [Parameter] public double? StrokeThickness { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "circle");
            builder.AddAttribute(1, "cx", Map.X(Center.Longitude));
            builder.AddAttribute(2, "cy", Map.Y(Center.Latitude));
            builder.AddAttribute(3, "r", Map.Length(Radius ?? 0));
            builder.AddAttribute(4, "stroke", Stroke);
            builder.AddAttribute(5, "fill", Fill);
            builder.AddAttribute(6, "stroke-width", StrokeThickness?.ToString(CultureInfo.InvariantCulture));
            builder.CloseElement();
        }
    }
}
