// Stand-in for CommunityToolkit.Maui's FileSaver and Toast (the package is not served here). FileSaver
// writes the stream to a file in a folder on this machine (BRATENEX_EXPORTS, else ~/Documents/BrateNex)
// and returns its path, where the real one asks the user in a save dialog; Toast writes its text to the
// program's standard output.
using CommunityToolkit.Maui.Core;

namespace CommunityToolkit.Maui.Storage
{
    public record FileSaverResult(string FilePath, Exception Exception)
    {
        public bool IsSuccessful => Exception is null;
    }

    public interface IFileSaver
    {
        Task<FileSaverResult> SaveAsync(string fileName, Stream stream, CancellationToken cancellationToken = default);
    }

    public class FileSaver : IFileSaver
    {
        public static IFileSaver Default { get; } = new FileSaver();

        public async Task<FileSaverResult> SaveAsync(string fileName, Stream stream, CancellationToken cancellationToken = default)
        {
            try
            {
                var folder = Environment.GetEnvironmentVariable("BRATENEX_EXPORTS");
                if (string.IsNullOrEmpty(folder))
                    folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Documents", "BrateNex");
                Directory.CreateDirectory(folder);
                // The whole suggested name is kept; what a file name can't hold ("/" in a date) becomes "_".
                var path = Path.Combine(folder, string.Join("_", fileName.Split(Path.GetInvalidFileNameChars())));
                await using var file = File.Create(path);
                if (stream.CanSeek) stream.Position = 0;
                await stream.CopyToAsync(file, cancellationToken);
                return new FileSaverResult(path, null);
            }
            catch (Exception ex)
            {
                return new FileSaverResult(null, ex);
            }
        }
    }
}

namespace CommunityToolkit.Maui.Core
{
    public enum ToastDuration { Short, Long }

    public interface IToast
    {
        Task Show(CancellationToken token = default);
    }
}

namespace CommunityToolkit.Maui.Alerts
{
    public class Toast : IToast
    {
        public string Text { get; private init; }

        public static IToast Make(string message, ToastDuration duration = ToastDuration.Short, double textSize = 14) => new Toast { Text = message };

        public Task Show(CancellationToken token = default)
        {
            Console.WriteLine($"[toast] {Text}");
            return Task.CompletedTask;
        }
    }
}
