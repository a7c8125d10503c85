/*
 * Lets the user save a fixed text sample as test.txt through the toolkit's file-save dialog, then
 * reports the chosen path or the error in a short toast.
 */
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Storage;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace BrateNex.FileStorage.Panther
{
    public class PantherExporter
    {
        public async Task SaveFile(CancellationToken cancellationToken)
        {
            // Encoding.Default is the platform default encoding, which .NET Core and later treat
            // as UTF-8.
            using var stream = new MemoryStream(System.Text.Encoding.Default.GetBytes("Hello from the Community Toolkit!"));
            var fileSaverResult = await FileSaver.Default.SaveAsync("test.txt", stream, cancellationToken);
            if (fileSaverResult.IsSuccessful)
            {
                await Toast.Make($"The file was saved successfully to location: {fileSaverResult.FilePath}", ToastDuration.Short, 14).Show(cancellationToken);
            }
            else
            {
                await Toast.Make($"The file was not saved successfully with error: {fileSaverResult.Exception.Message}", ToastDuration.Short, 14).Show(cancellationToken);
            }
        }
    }
}
