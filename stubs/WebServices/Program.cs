// Stand-in for the maker's web services (hosts service.example and updates.example), which can't be
// had here. It serves the routes the program calls from the files in its data folder (setting
// DataFolder, else ./data): the newest firmware and gas table above the version asked for, update
// notices newer than the date asked for, the installer version texts and packages, and it stores the
// instrument registrations posted to it. "Nothing newer" is 204 with an empty body.
using System.Globalization;
using System.Text.Json;

var app = WebServicesHost.Create(args);
app.Run();

public static class WebServicesHost
{
    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        var app = builder.Build();
        var data = builder.Configuration["DataFolder"] ?? Path.Combine(builder.Environment.ContentRootPath, "data");

        app.MapGet("/api/IntBoardFirmware/{version}/{testMode}", (string version) => Firmware(Path.Combine(data, "IntBoardFirmware"), version));
        app.MapGet("/api/GascheckFirmwares/{version}/{testMode}", (string version) => Firmware(Path.Combine(data, "GascheckFirmwares"), version));
        app.MapGet("/api/GascheckGasTable/{version}/{testMode}", (string version) =>
        {
            var newest = Newest(Path.Combine(data, "GascheckGasTable"), version);
            return newest == null ? Results.NoContent() : Results.Json(new
            {
                Version = Number(Path.GetFileNameWithoutExtension(newest)),
                GasTableFile = File.ReadAllBytes(newest),
                ReleaseDate = File.GetLastWriteTimeUtc(newest),
                InRelease = true,
                InTest = true,
            });
        });
        app.MapGet("/api/SoftwareUpdates/{date}/{testMode}", (string date, bool testMode) =>
        {
            var since = DateTime.Parse(date, CultureInfo.InvariantCulture);
            var notices = Directory.GetFiles(Path.Combine(data, "SoftwareUpdates"), "*.json")
                .Select(file => (file, notice: JsonSerializer.Deserialize<Notice>(File.ReadAllText(file))))
                .Where(n => n.notice.UploadDate > since && (testMode || !n.notice.InTestMode))
                .Select(n => n.notice with { Image = File.ReadAllBytes(Path.ChangeExtension(n.file, ".bmp")) })
                .ToList();
            return notices.Count == 0 ? Results.NoContent() : Results.Json(notices);
        });
        app.MapPost("/api/Instruments", async (HttpRequest request) =>
        {
            using var reader = new StreamReader(request.Body);
            var body = await reader.ReadToEndAsync();
            var folder = Directory.CreateDirectory(Path.Combine(data, "Instruments")).FullName;
            await File.WriteAllTextAsync(Path.Combine(folder, $"{DateTime.UtcNow:yyyyMMddHHmmssfff}.json"), body);
            return Results.Text(body, "application/json", statusCode: StatusCodes.Status201Created);
        });
        app.MapGet("/web/{installer}/{file}", (string installer, string file) =>
        {
            var path = Path.Combine(data, "web", Path.GetFileName(installer), Path.GetFileName(file));
            return File.Exists(path) ? Results.File(path, file.EndsWith(".txt") ? "text/plain" : "application/octet-stream") : Results.NotFound();
        });
        return app;
    }

    /// <summary>The newest firmware file above the version asked for, as the firmware model.</summary>
    static IResult Firmware(string folder, string version)
    {
        var newest = Newest(folder, version);
        if (newest == null) return Results.NoContent();
        var name = Path.GetFileNameWithoutExtension(newest);
        return Results.Json(new
        {
            FirmwareVersion = name,
            FirmwareFile = File.ReadAllBytes(newest),
            FirmwareFileName = Path.GetFileName(newest),
            ReleaseDate = File.GetLastWriteTimeUtc(newest),
            Release = true,
        });
    }

    static string Newest(string folder, string version) =>
        Directory.GetFiles(folder)
            .Where(f => Number(Path.GetFileNameWithoutExtension(f)) > Number(version))
            .OrderByDescending(f => Number(Path.GetFileNameWithoutExtension(f)))
            .FirstOrDefault();

    /// <summary>Versions arrive in the caller's culture, so "1,5" is 1.5.</summary>
    static double Number(string version) =>
        double.TryParse(version.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : 0;

    record Notice(int ID, string Title, string WebLink, DateTime UploadDate, bool InTestMode, byte[] Image);
}
