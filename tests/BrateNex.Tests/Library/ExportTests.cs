/*
 * Exports readings for two serial numbers to a workbook in the test exports folder, then reads the
 * file back with ClosedXML to check the sheet names, a header and cell values.
 */
using BrateNex.Database.Models.ZalbeVex;
using BrateNex.Library.Helpers.ConnectION;
using ClosedXML.Excel;

namespace BrateNex.Tests.Library;

public class ExportTests
{
    [Fact]
    public async Task IonConnectExportWritesOneSheetPerBoardWithTheReadings()
    {
        var t0 = new DateTime(2026, 5, 1, 10, 0, 0);
        var records = new List<IONConnectTelemetry>
        {
            new() { SerialNo = "111", TimeStamp = t0.AddSeconds(1), Response = 50.5f, PPB = 120.25f, Temperature = 21, RH = 40, Pressure = 1013 },
            new() { SerialNo = "111", TimeStamp = t0, Response = 49.5f, PPB = 110f },
            new() { SerialNo = "222", TimeStamp = t0, Response = 60f, PPB = 130f },
        };
        // The helper returns true on success, and the file lands under the exports folder that
        // TestAppData sets.
        Assert.True(await ConnectIONExcelExportHelper.ExportDataToExcel(records, "capture"));

        using var book = new XLWorkbook(Path.Combine(TestAppData.Exports, "capture.xlsx"));
        Assert.Equal(["111", "222"], book.Worksheets.Select(s => s.Name));
        var sheet = book.Worksheet("111");
        Assert.Equal("Sensor mV", sheet.Cell(1, 2).GetString());
        // Row 2 holds t0 and 49.5 though that record is listed second, so the rows come out in
        // time order; row 3, one second later, has PPB 120.25 in column 3.
        Assert.Equal(t0, sheet.Cell(2, 1).GetDateTime());
        Assert.Equal(49.5, sheet.Cell(2, 2).GetDouble());
        Assert.Equal(120.25, sheet.Cell(3, 3).GetDouble());
    }
}
