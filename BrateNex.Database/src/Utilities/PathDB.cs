/*
 * Builds the full database file path for the current device. Android and Windows use the app data
 * directory, and iOS uses the personal documents folder. Any other platform falls through and
 * returns an empty string.
 */
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;

namespace BrateNex.Database.Utilities
{
    public class PathDB
    {

        public static string GetPath(string nameDB)
        {
            var pathDB = string.Empty;
            //Diferenciamos la plataforma para identificar la ruta

            if (DeviceInfo.Platform == DevicePlatform.Android || DeviceInfo.Platform == DevicePlatform.WinUI)
            {
                pathDB = FileSystem.Current.AppDataDirectory;
                pathDB = Path.Combine(pathDB, nameDB); //Preparar la ruta
            }
            else if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                pathDB = System.Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);//IOS
                pathDB = Path.Combine(pathDB, nameDB);
            }

            return pathDB;
        }

    }
}
