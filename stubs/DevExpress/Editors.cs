// Stand-in for the DevExpress Blazor editors the program uses (not served here), written from the
// parameters it passes: a combo box is a select, a list box a list of its items' templates, the date
// range picker two date inputs and the range selector a chart of its series with two inputs for the
// selected range. Each raises the callbacks the program binds.
using System.Globalization;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace DevExpress.Blazor
{
    public enum ListBoxSelectionMode { None, Single, Multiple }
    public enum RangeSelectorValueChangeMode { OnHandleMove, OnHandleRelease }

    public class ListBoxItemDisplayTemplateContext<TData>
    {
        public TData DataItem { get; init; }
    }

    public class RangeSelectorValueChangedEventArgs
    {
        public IReadOnlyList<object> CurrentRange { get; init; }
    }

    public class DxComboBox<TData, TValue> : ComponentBase
    {
        [Parameter] public IEnumerable<TData> Data { get; set; }
        [Parameter] public TValue Value { get; set; }
        [Parameter] public EventCallback<TValue> ValueChanged { get; set; }
        [Parameter] public string CssClass { get; set; }
        [Parameter] public bool Enabled { get; set; } = true;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            var items = Data?.ToList() ?? [];
            builder.OpenElement(0, "select");
            builder.AddAttribute(1, "class", CssClass);
            builder.AddAttribute(2, "disabled", !Enabled);
            builder.AddAttribute(3, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
                ValueChanged.InvokeAsync((TValue)(object)items[int.Parse((string)e.Value, CultureInfo.InvariantCulture)])));
            for (int i = 0; i < items.Count; i++)
            {
                builder.OpenElement(4, "option");
                builder.SetKey(i);
                builder.AddAttribute(5, "value", i.ToString(CultureInfo.InvariantCulture));
                builder.AddAttribute(6, "selected", Equals(items[i], Value));
                builder.AddContent(7, items[i]?.ToString());
                builder.CloseElement();
            }
            builder.CloseElement();
        }
    }

    public class DxListBox<TData, TValue> : ComponentBase
    {
        [Parameter] public IEnumerable<TData> Data { get; set; }
        /// <summary>
        /// SelectionMode is ignored in this stub: a click always reports the one clicked item as
        /// the new Value, whereas the DevExpress list box in Multiple mode keeps a set of selected
        /// items.
        /// </summary>
        [Parameter] public ListBoxSelectionMode SelectionMode { get; set; }
        [Parameter] public TValue Value { get; set; }
        [Parameter] public EventCallback<TValue> ValueChanged { get; set; }
        [Parameter] public Expression<Func<TValue>> ValueExpression { get; set; }
        [Parameter] public RenderFragment<ListBoxItemDisplayTemplateContext<TData>> ItemDisplayTemplate { get; set; }
        [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object> Attributes { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "ul");
            builder.AddMultipleAttributes(1, Attributes);
            builder.AddAttribute(2, "class", "dxbl-listbox");
            foreach (var item in Data ?? [])
            {
                builder.OpenElement(3, "li");
                builder.SetKey(item);
                builder.AddAttribute(4, "class", Equals(item, Value) ? "selected" : null);
                builder.AddAttribute(5, "onclick", EventCallback.Factory.Create(this, () => ValueChanged.InvokeAsync((TValue)(object)item)));
                if (ItemDisplayTemplate != null)
                    builder.AddContent(6, ItemDisplayTemplate(new ListBoxItemDisplayTemplateContext<TData> { DataItem = item }));
                else
                    builder.AddContent(7, item?.ToString());
                builder.CloseElement();
            }
            builder.CloseElement();
        }
    }

    public class DxDateRangePicker<T> : ComponentBase
    {
        [Parameter] public T StartDate { get; set; }
        [Parameter] public T EndDate { get; set; }
        [Parameter] public EventCallback<T> StartDateChanged { get; set; }
        [Parameter] public EventCallback<T> EndDateChanged { get; set; }
        /// <summary>
        /// DisplayFormat only becomes the inputs' title here; the DevExpress picker formats the
        /// shown dates with it, while these native date inputs show the dates in the browser's own
        /// format.
        /// </summary>
        [Parameter] public string DisplayFormat { get; set; }
        [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object> Attributes { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "span");
            builder.AddMultipleAttributes(1, Attributes);
            DateInput(builder, 2, StartDate, StartDateChanged);
            builder.AddContent(8, " – ");
            DateInput(builder, 9, EndDate, EndDateChanged);
            builder.CloseElement();
        }

        void DateInput(RenderTreeBuilder builder, int seq, T value, EventCallback<T> changed)
        {
            builder.OpenElement(seq, "input");
            builder.AddAttribute(seq + 1, "type", "date");
            builder.AddAttribute(seq + 2, "title", DisplayFormat);
            builder.AddAttribute(seq + 3, "value", value is DateTime d ? d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : null);
            builder.AddAttribute(seq + 4, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
                changed.InvokeAsync(DateTime.TryParse((string)e.Value, CultureInfo.InvariantCulture, out var date) ? (T)(object)date : default)));
            builder.CloseElement();
        }
    }

    public class DxRangeSelector : ChartHost
    {
        [Parameter] public IEnumerable<object> Data { get; set; }
        [Parameter] public object SelectedRangeStartValue { get; set; }
        [Parameter] public object SelectedRangeEndValue { get; set; }
        [Parameter] public EventCallback<RangeSelectorValueChangedEventArgs> ValueChanged { get; set; }
        /// <summary>
        /// ValueChangeMode is ignored in this stub: ValueChanged fires only on an input's change
        /// event, whereas DevExpress in OnHandleMove mode raises it while the handles are dragged.
        /// </summary>
        [Parameter] public RangeSelectorValueChangeMode ValueChangeMode { get; set; }

        protected override object ChartData => Data;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            base.BuildRenderTree(builder);
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "dxbl-range-selector-inputs");
            RangeInput(builder, 22, 0);
            builder.AddContent(28, " – ");
            RangeInput(builder, 29, 1);
            builder.CloseElement();
        }

        void RangeInput(RenderTreeBuilder builder, int seq, int end)
        {
            var value = end == 0 ? SelectedRangeStartValue : SelectedRangeEndValue;
            builder.OpenElement(seq, "input");
            builder.AddAttribute(seq + 1, "type", "datetime-local");
            builder.AddAttribute(seq + 2, "value", value is DateTime d ? d.ToString("yyyy-MM-ddTHH:mm", CultureInfo.InvariantCulture) : null);
            builder.AddAttribute(seq + 3, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
            {
                if (!DateTime.TryParse((string)e.Value, CultureInfo.InvariantCulture, out var date)) return Task.CompletedTask;
                if (end == 0) SelectedRangeStartValue = date; else SelectedRangeEndValue = date;
                return ValueChanged.InvokeAsync(new RangeSelectorValueChangedEventArgs { CurrentRange = new List<object> { SelectedRangeStartValue, SelectedRangeEndValue } });
            }));
            builder.CloseElement();
        }
    }

    public class DxRangeSelectorChart : ChartSetting
    {
    }
}
