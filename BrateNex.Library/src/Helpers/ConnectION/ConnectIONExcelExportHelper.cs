/*
 * Exports telemetry to an .xlsx workbook and lets the user save it. Records are grouped by serial
 * number, one sheet per group. Each sheet gets six formatted columns, a styled header row, and one
 * row per record sorted by timestamp. The workbook is built in memory, then handed to the
 * CommunityToolkit file saver. Any exception is swallowed and reported as a false result.
 */
using BrateNex.Database.Models.ZalbeVex;
using CommunityToolkit.Maui.Storage;
using DevExpress.Export;
using DevExpress.Export.Xl;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace BrateNex.Library.Helpers.ConnectION;

public static class ConnectIONExcelExportHelper
{
    public static async Task<bool> ExportDataToExcel(List<IONConnectTelemetry> telemetryModels, string fileName)
    {
        try
        {
            // A default token can never be cancelled, so the save runs until the saver completes.
            CancellationToken cancellationToken = new CancellationToken();
            IXlExporter exporter = XlExport.CreateExporter(XlDocumentFormat.Xlsx);
            using MemoryStream stream = new MemoryStream();
            // The document's using block closes before the save below, so the workbook has
            // finished writing into the stream before it is read.
            using (IXlDocument document = exporter.CreateDocument(stream))
            {
                // Divide all data into groups by key.  We will use this key as the sheet name.
                IEnumerable<IGrouping<string, IONConnectTelemetry>> testGroups = from item in telemetryModels
                                                                                 group item by item.SerialNo;

                // Go through each group to export
                foreach (IGrouping<string, IONConnectTelemetry> testGroup in testGroups)
                {
                    using IXlSheet sheet = document.CreateSheet();
                    // The serial number becomes the sheet name. If the input list is empty, there
                    // are no groups and no sheets are created.
                    sheet.Name = testGroup.Key;

                    // The six columns are created in the same order as the header cells and the
                    // data cells; adding or moving a column needs all three lists changed
                    // together.
                    using (IXlColumn column = sheet.CreateColumn())
                    {
                        column.WidthInPixels = 300;
                        column.Formatting = new XlCellFormatting();
                        column.Formatting.IsDateTimeFormatString = true;
                    }

                    using (IXlColumn column = sheet.CreateColumn())
                    {
                        column.WidthInPixels = 200;
                        column.Formatting = new XlCellFormatting();
                        // "0.###" shows up to three decimals and drops trailing zeros. For
                        // example, 12.34567 displays as 12.346 and 12.3 as 12.3.
                        column.Formatting.NumberFormat = "0.###";
                    }

                    using (IXlColumn column = sheet.CreateColumn())
                    {
                        column.WidthInPixels = 300;
                        column.Formatting = new XlCellFormatting();
                        column.Formatting.NumberFormat = "0.###";
                    }

                    using (IXlColumn column = sheet.CreateColumn())
                    {
                        column.WidthInPixels = 300;
                        column.Formatting = new XlCellFormatting();
                        // "0.##" rounds to two decimals. For example, 21.456 displays as 21.46.
                        column.Formatting.NumberFormat = "0.##";
                    }
                    using (IXlColumn column = sheet.CreateColumn())
                    {
                        column.WidthInPixels = 300;
                        column.Formatting = new XlCellFormatting();
                        column.Formatting.NumberFormat = "0.##";
                    }
                    using (IXlColumn column = sheet.CreateColumn())
                    {
                        column.WidthInPixels = 300;
                        column.Formatting = new XlCellFormatting();
                        column.Formatting.NumberFormat = "0.##";
                    }

                    XlCellFormatting baseFormatting = new XlCellFormatting();
                    baseFormatting.Font = new XlFont();
                    baseFormatting.Font.Name = "Century Gothic";
                    baseFormatting.Font.SchemeStyle = XlFontSchemeStyles.None;
                    // Captions start from the base font settings, then add bold light text on an
                    // accent-coloured fill.
                    XlCellFormatting captionFormatting = new XlCellFormatting();
                    captionFormatting.CopyFrom(baseFormatting);
                    captionFormatting.Font.Bold = true;
                    captionFormatting.Font.Color = XlColor.FromTheme(XlThemeColor.Light1, 0.0);
                    captionFormatting.Fill = XlFill.SolidFill(XlColor.FromTheme(XlThemeColor.Accent2, 0.0));

                    using (IXlRow headerRow = sheet.CreateRow())
                    {
                        using (IXlCell cell = headerRow.CreateCell())
                        {
                            cell.Value = "Time Stamp";
                            cell.ApplyFormatting(captionFormatting);
                        }

                        using (IXlCell cell = headerRow.CreateCell())
                        {
                            cell.Value = "Sensor mV";
                            cell.ApplyFormatting(captionFormatting);
                        }

                        using (IXlCell cell = headerRow.CreateCell())
                        {
                            cell.Value = "Sensor PPM";
                            cell.ApplyFormatting(captionFormatting);
                        }

                        using (IXlCell cell = headerRow.CreateCell())
                        {
                            cell.Value = "Temperature (°C)";
                            cell.ApplyFormatting(captionFormatting);
                        }

                        using (IXlCell cell = headerRow.CreateCell())
                        {
                            cell.Value = "RH (%)";
                            cell.ApplyFormatting(captionFormatting);
                        }

                        using (IXlCell cell = headerRow.CreateCell())
                        {
                            cell.Value = "Pressure (mbar)";
                            cell.ApplyFormatting(captionFormatting);
                        }
                    }

                    // Output each test to the sheet
                    foreach (IONConnectTelemetry data in testGroup.OrderBy(x=>x.TimeStamp))
                    {
                        using IXlRow row = sheet.CreateRow();
                        using (IXlCell cell = row.CreateCell())
                        {
                            cell.Value = data.TimeStamp;
                            cell.ApplyFormatting(baseFormatting);
                            // This is assigned after ApplyFormatting so the date-time format is
                            // set on the cell last. It combines the current culture's short date
                            // pattern with a 24-hour time. For example, with en-US the pattern is
                            // "M/d/yyyy HH:mm:ss".
                            cell.Formatting = XlCellFormatting.FromNetFormat(Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern + " HH:mm:ss", true);
                        }
                        using (IXlCell cell = row.CreateCell())
                        {
                            cell.Value = data.Response;
                            cell.ApplyFormatting(baseFormatting);
                        }
                        using (IXlCell cell = row.CreateCell())
                        {
                            cell.Value = data.PPB;
                            cell.ApplyFormatting(baseFormatting);
                        }
                        using (IXlCell cell = row.CreateCell())
                        {
                            cell.Value = data.Temperature;
                            cell.ApplyFormatting(baseFormatting);
                        }
                        using (IXlCell cell = row.CreateCell())
                        {
                            cell.Value = data.RH;
                            cell.ApplyFormatting(baseFormatting);
                        }
                        using (IXlCell cell = row.CreateCell())
                        {
                            cell.Value = data.Pressure;
                            cell.ApplyFormatting(baseFormatting);
                        }
                    }

                    // Puts filter buttons on every column of the written range, header row
                    // included.
                    sheet.AutoFilterRange = sheet.DataRange;
                }
            }

            // The extension is appended here, so fileName should be passed without it. The
            // result's IsSuccessful flag becomes the method's return value.
            FileSaverResult saveResult = await FileSaver.Default.SaveAsync(fileName + ".xlsx", stream, cancellationToken);
            return saveResult.IsSuccessful;
        }
        catch (Exception)
        {

        }
        // Reached only when an exception was thrown. The exception is discarded, so callers see
        // false with no detail.
        return false;
    }

}
