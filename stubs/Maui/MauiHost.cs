// Stand-in for the MAUI host services (Microsoft.Maui.Essentials) that the program calls. The real
// package throws on plain net10.0, so this plays the Windows desktop host: the platform is WinUI, the
// app data folder is a folder on this machine (BRATENEX_APPDATA points it elsewhere) and package files
// are read from the program's folder.
using System.Reflection;

namespace Microsoft.Maui.ApplicationModel
{
    public interface IAppInfo
    {
        Version Version { get; }
    }

    public static class AppInfo
    {
        public static IAppInfo Current { get; } = new HostAppInfo();

        class HostAppInfo : IAppInfo
        {
            public Version Version => (Assembly.GetEntryAssembly() ?? typeof(AppInfo).Assembly).GetName().Version;
        }
    }
}

namespace Microsoft.Maui.Devices
{
    public readonly record struct DevicePlatform(string Name)
    {
        public static DevicePlatform Android { get; } = new("Android");
        public static DevicePlatform iOS { get; } = new("iOS");
        public static DevicePlatform WinUI { get; } = new("WinUI");
    }

    public static class DeviceInfo
    {
        public static DevicePlatform Platform => DevicePlatform.WinUI;
    }
}

namespace Microsoft.Maui.Storage
{
    public interface IFileSystem
    {
        string AppDataDirectory { get; }
    }

    public static class FileSystem
    {
        public static IFileSystem Current { get; } = new HostFileSystem();

        public static Task<Stream> OpenAppPackageFileAsync(string filename) =>
            Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));

        class HostFileSystem : IFileSystem
        {
            public string AppDataDirectory
            {
                get
                {
                    var dir = Environment.GetEnvironmentVariable("BRATENEX_APPDATA");
                    if (string.IsNullOrEmpty(dir))
                        dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "BrateNex");
                    Directory.CreateDirectory(dir);
                    return dir;
                }
            }
        }
    }
}
