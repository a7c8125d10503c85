/*
 * Exports Panther chart data through the platform file-save dialog. The Excel path adds one
 * worksheet per chart master, with a header row and its readings. It then passes the workbook to
 * SaveExcelDocument, which saves it into a memory stream and hands that stream to FileSaver. The
 * CSV path writes only the first master's points. Both export methods return the save result's
 * success flag and swallow exceptions into false.
 */
using ClosedXML.Excel;
using CommunityToolkit.Maui.Storage;
using CsvHelper;
using BrateNex.Library.Models.Panther;
using System.Globalization;
using System.IO;

namespace BrateNex.Library.Helpers.Panther
{
    public static class PantherExportHelper
    {
        public static async Task<bool> ExportPantherDatalogsToExcel(List<PantherChartModelMaster> ChartModelMasters)
        {
            try
            {
                using var workbook = new XLWorkbook();
                foreach (var chartMaster in ChartModelMasters)
                {
                    var worksheet = workbook.AddWorksheet();
                    // The header labels follow the TimeStamp, Interval, Reading property order
                    // that InsertData writes from row 2.
                    int count = 1;
                    // Header
                    worksheet.Cell(1, count++).Value = "Date Time";
                    worksheet.Cell(1, count++).Value = "Interval";
                    worksheet.Cell(1, count++).Value = $"Reading ({chartMaster.MasterDatalog.Units})";

                    // Data
                    worksheet.Cell("A2").InsertData(chartMaster.ChartModels);

                    // When the largest reading is above 1.0, column C shows two decimals;
                    // otherwise it shows six. Max throws on an empty list, which the catch turns
                    // into false.
                    if (chartMaster.ChartModels.Max(x => x.Reading) > 1.0)
                        worksheet.Columns("C").Style.NumberFormat.Format = "#,##0.00";
                    else
                        worksheet.Columns("C").Style.NumberFormat.Format = "#,####0.000000";
                    worksheet.Columns().AdjustToContents();
                }
                // The file name is built from the first master's start time. An empty list makes
                // First throw, which also returns false.
                return await SaveExcelDocument("Panther_" + ChartModelMasters.First().MasterDatalog.StartTime, workbook, CancellationToken.None);
            }
            catch(Exception)
            {

            }
            return false;
        }

        public static async Task<bool> ExportPantherDatalogsToCSV(List<PantherChartModelMaster> ChartModelMasters)
        {
            try
            {
                using var stream = new MemoryStream();
                using var writer = new StreamWriter(stream);
                // CurrentCulture sets the delimiter and number formatting, so the output can
                // differ between locales.
                using var csvWriter = new CsvWriter(writer, CultureInfo.CurrentCulture, leaveOpen: false);

                csvWriter.WriteRecords(ChartModelMasters.First().ChartModels);
                // Flushing pushes the StreamWriter's buffered text into the stream. Rewinding then
                // lets FileSaver read from the start.
                writer.Flush();
                stream.Position = 0;

                var filename = ChartModelMasters.First().SerialNo + ".csv";

                var result = await FileSaver.Default.SaveAsync(filename, stream);
                return result.IsSuccessful;
            }
            catch (Exception)
            {

            }
            return false;
        }

        /// <summary>
        /// Unlike the export methods, this lets exceptions reach the caller. The stream is disposed
        /// by both the using and the finally, and a second Dispose of a MemoryStream has no effect.
        /// </summary>
        public static async Task<bool> SaveExcelDocument(string title, XLWorkbook workbook, CancellationToken cancellationToken)
        {
            using var stream = new MemoryStream();
            try
            {
                workbook.SaveAs(stream);
                stream.Position = 0;

                var filename = title + ".xlsx";

                var result = await FileSaver.Default.SaveAsync(filename, stream, cancellationToken);
                return result.IsSuccessful;
            }
            finally
            {
                stream.Dispose();
            }
        }

        /// <summary>
        /// Writes the workbook in Excel format under a .xlsx name, which is exactly what
        /// SaveExcelDocument does.
        /// </summary>
        public static async Task<bool> SaveCSVDocument(string title, XLWorkbook workbook, CancellationToken cancellationToken)
        {
            using var stream = new MemoryStream();
            try
            {
                workbook.SaveAs(stream);
                stream.Position = 0;

                var filename = title + ".xlsx";

                var result = await FileSaver.Default.SaveAsync(filename, stream, cancellationToken);
                return result.IsSuccessful;
            }
            finally
            {
                stream.Dispose();
            }
        }
    }
}
