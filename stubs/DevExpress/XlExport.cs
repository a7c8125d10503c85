// Stand-in for DevExpress.Export.Xl (not served here), written from the calls the ION Connect Excel
// export makes. It hands on to ClosedXML: the document is a real .xlsx written to the stream when it
// is disposed.
using ClosedXML.Excel;
using DevExpress.Export.Xl;

namespace DevExpress.Export
{
    public static class XlExport
    {
        /// <summary>
        /// The format argument is ignored here: every exporter writes .xlsx through ClosedXML,
        /// whereas DevExpress also writes the requested Xls or Csv format.
        /// </summary>
        public static IXlExporter CreateExporter(XlDocumentFormat format) => new XlExporter();

        class XlExporter : IXlExporter
        {
            public IXlDocument CreateDocument(Stream stream) => new XlDocument(stream);
        }
    }
}

namespace DevExpress.Export.Xl
{
    public enum XlDocumentFormat { Xlsx, Xls, Csv }
    public enum XlFontSchemeStyles { None, Major, Minor }
    public enum XlThemeColor { Dark1, Light1, Dark2, Light2, Accent1, Accent2, Accent3, Accent4, Accent5, Accent6 }

    public interface IXlExporter
    {
        IXlDocument CreateDocument(Stream stream);
    }

    public interface IXlDocument : IDisposable
    {
        IXlSheet CreateSheet();
    }

    public interface IXlSheet : IDisposable
    {
        string Name { get; set; }
        XlCellRange DataRange { get; }
        XlCellRange AutoFilterRange { get; set; }
        IXlColumn CreateColumn();
        IXlRow CreateRow();
    }

    public interface IXlColumn : IDisposable
    {
        int WidthInPixels { get; set; }
        XlCellFormatting Formatting { get; set; }
    }

    public interface IXlRow : IDisposable
    {
        IXlCell CreateCell();
    }

    public interface IXlCell : IDisposable
    {
        XlVariantValue Value { get; set; }
        XlCellFormatting Formatting { get; set; }
        void ApplyFormatting(XlCellFormatting formatting);
    }

    public readonly struct XlVariantValue
    {
        public object Value { get; init; }
        public static implicit operator XlVariantValue(string value) => new() { Value = value };
        public static implicit operator XlVariantValue(DateTime value) => new() { Value = value };
        public static implicit operator XlVariantValue(double value) => new() { Value = value };
    }

    public record XlCellRange(int FirstRow, int FirstColumn, int LastRow, int LastColumn);

    public class XlColor
    {
        public XLColor Color { get; init; }

        public static XlColor FromTheme(XlThemeColor themeColor, double tint) => new()
        {
            Color = XLColor.FromTheme(themeColor switch
            {
                XlThemeColor.Dark1 => XLThemeColor.Text1,
                XlThemeColor.Light1 => XLThemeColor.Background1,
                XlThemeColor.Dark2 => XLThemeColor.Text2,
                XlThemeColor.Light2 => XLThemeColor.Background2,
                _ => Enum.Parse<XLThemeColor>(themeColor.ToString()),
            }, tint),
        };
    }

    public class XlFont
    {
        public string Name { get; set; }
        public XlFontSchemeStyles SchemeStyle { get; set; }
        public bool Bold { get; set; }
        public XlColor Color { get; set; }
    }

    public class XlFill
    {
        public XlColor Color { get; init; }
        public static XlFill SolidFill(XlColor color) => new() { Color = color };
    }

    public class XlCellFormatting
    {
        public string NumberFormat { get; set; }
        public bool IsDateTimeFormatString { get; set; }
        public XlFont Font { get; set; }
        public XlFill Fill { get; set; }

        public void CopyFrom(XlCellFormatting other)
        {
            NumberFormat = other.NumberFormat;
            IsDateTimeFormatString = other.IsDateTimeFormatString;
            Font = other.Font == null ? null : new XlFont { Name = other.Font.Name, SchemeStyle = other.Font.SchemeStyle, Bold = other.Font.Bold, Color = other.Font.Color };
            Fill = other.Fill;
        }

        /// <summary>Turns a .NET format string into an Excel number format.</summary>
        public static XlCellFormatting FromNetFormat(string format, bool isDateTimeFormat) =>
            new() { NumberFormat = format.Replace("tt", "AM/PM"), IsDateTimeFormatString = isDateTimeFormat };

        internal void ApplyTo(IXLStyle style)
        {
            if (!string.IsNullOrEmpty(NumberFormat))
                style.NumberFormat.Format = NumberFormat;
            else if (IsDateTimeFormatString)
                style.DateFormat.Format = "dd/MM/yyyy HH:mm:ss";
            if (Font != null)
            {
                if (Font.Name != null) style.Font.FontName = Font.Name;
                style.Font.Bold = Font.Bold;
                if (Font.Color != null) style.Font.FontColor = Font.Color.Color;
            }
            if (Fill != null)
                style.Fill.BackgroundColor = Fill.Color.Color;
        }
    }

    class XlDocument(Stream stream) : IXlDocument
    {
        readonly XLWorkbook workbook = new();

        public IXlSheet CreateSheet() => new XlSheet(workbook.AddWorksheet());

        public void Dispose()
        {
            workbook.SaveAs(stream);
            workbook.Dispose();
        }
    }

    class XlSheet(IXLWorksheet sheet) : IXlSheet
    {
        int columns, rows;

        public string Name { get => sheet.Name; set => sheet.Name = value; }

        public XlCellRange DataRange => new(1, 1, Math.Max(rows, 1), Math.Max(sheet.LastColumnUsed()?.ColumnNumber() ?? 1, 1));

        public XlCellRange AutoFilterRange
        {
            // Reading always gives null in this stub, not the range that was last set.
            get => null;
            set => sheet.Range(value.FirstRow, value.FirstColumn, value.LastRow, value.LastColumn).SetAutoFilter();
        }

        public IXlColumn CreateColumn() => new XlColumn(sheet.Column(++columns));

        public IXlRow CreateRow() => new XlRow(sheet.Row(++rows));

        public void Dispose()
        {
        }
    }

    class XlColumn(IXLColumn column) : IXlColumn
    {
        public int WidthInPixels { get; set; }
        public XlCellFormatting Formatting { get; set; }

        public void Dispose()
        {
            if (WidthInPixels > 0) column.Width = WidthInPixels / 7.0;
            Formatting?.ApplyTo(column.Style);
        }
    }

    class XlRow(IXLRow row) : IXlRow
    {
        int cells;

        public IXlCell CreateCell() => new XlCell(row.Cell(++cells));

        public void Dispose()
        {
        }
    }

    class XlCell(IXLCell cell) : IXlCell
    {
        readonly List<XlCellFormatting> formats = new();

        public XlVariantValue Value { get; set; }

        public XlCellFormatting Formatting { get; set; }

        public void ApplyFormatting(XlCellFormatting formatting) => formats.Add(formatting);

        public void Dispose()
        {
            cell.Value = Value.Value switch
            {
                DateTime d => d,
                double n => n,
                string s => s,
                _ => Blank.Value,
            };
            foreach (var format in formats) format.ApplyTo(cell.Style);
            Formatting?.ApplyTo(cell.Style);
        }
    }
}
