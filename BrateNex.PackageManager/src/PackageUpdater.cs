    /*
     * Checks a remote text file for a newer app version and installs the matching MSIX package.
     * Either check method downloads a version string, parses it into _VersionToUpgrade and
     * compares it with the running app's version. UpdatePackage then builds the package URL from
     * that stored version, so a check must run first, and whichever check ran last decides which
     * version gets installed.
     */
    using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Windows.Management.Deployment;
using Microsoft.Maui.ApplicationModel;

namespace BrateNex.PackageManager
{
    public class PackageUpdater : IPackageUpdater
    {
        private readonly IHttpClientFactory _httpClientFactory;
        public Version CurrentAppVersion { get; private set; }
        /// <summary>
        /// Set by whichever check last parsed a version, even one that is not newer than the
        /// running app, and read by UpdatePackage.
        /// </summary>
        Version _VersionToUpgrade;
        //IONPCのversion.txtの格納場所URL
        string quadeRenInstallerUriString = "https://updates.example/web/QUADERENInstaller/Version.txt";
        /// <summary>
        /// Used instead of the address above when testMode is true.
        /// </summary>
        string quadeRenTestInstallerUriString = "https://updates.example/web/QUADERENInstaller/TestVersion.txt";
        string ionProductionInstallerUriString = "https://updates.example/web/IONProductionInstaller/Version.txt";
        string ionProductionTestInstallerUriString = "https://updates.example/web/IONProductionInstaller/TestVersion.txt";

        public PackageUpdater(IHttpClientFactory httpClientFactory)
        {
            _httpClientFactory = httpClientFactory;
            CurrentAppVersion = AppInfo.Current.Version;
        }

        /// <summary>
        /// アプリケーションバージョンを確認し、新しいバージョンがあれば"true"を返す
        /// </summary>
        /// <param name="testMode">テストモード</param>
        public async Task<bool> CheckPackageUpdate(bool testMode)
        {
            var uriString = quadeRenInstallerUriString;
            if (testMode) uriString = quadeRenTestInstallerUriString;
            using var client = _httpClientFactory.CreateClient();
            // A request that runs longer than two seconds throws, and the catch below turns that
            // into false.
            client.Timeout = TimeSpan.FromSeconds(2);
            var ctSource = new CancellationTokenSource();
            var uri = new Uri(uriString);
            try
            {
                var response = await client.GetAsync(uri, ctSource.Token);

                if (!response.IsSuccessStatusCode)
                    return false;
                var data = await response.Content.ReadAsStringAsync();
                if (string.IsNullOrEmpty(data))
                    return false;
                _VersionToUpgrade = new Version(data);
                if (AppInfo.Current.Version < _VersionToUpgrade)
                {
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// アプリケーションバージョンを確認し、新しいバージョンがあれば"true"を返してアップデート可能とする
        /// </summary>
        /// <param name="testMode">テストモード</param>
        public async Task<bool> CheckProductionPackageUpdate(bool testMode)
        {
            // Same flow as CheckPackageUpdate but reads the production installer's version file,
            // and it overwrites the same _VersionToUpgrade field.
            var uriString = ionProductionInstallerUriString;
            if (testMode) uriString = ionProductionTestInstallerUriString;
            using var client = _httpClientFactory.CreateClient();
            client.Timeout = TimeSpan.FromSeconds(2);
            var ctSource = new CancellationTokenSource();
            var uri = new Uri(uriString);
            try
            {
                var response = await client.GetAsync(uri, ctSource.Token);

                if (!response.IsSuccessStatusCode)
                    return false;
                var data = await response.Content.ReadAsStringAsync();
                if (string.IsNullOrEmpty(data))
                    return false;
                _VersionToUpgrade = new Version(data);
                if (AppInfo.Current.Version < _VersionToUpgrade)
                {
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }

        public async Task<bool> UpdatePackage(SoftwarePlatform platform)
        {
            try
            {
                string TargetUri = string.Empty;
                // TELLERIXPC, SELRONEXPC and WebApp share the QUADEREN package prefix; only
                // IONPRODUCTION uses its own.
                switch (platform)
                {
                    case SoftwarePlatform.QUADEREN:
                    case SoftwarePlatform.WebApp:
                        TargetUri = "https://updates.example/web/QUADERENInstaller/QUADEREN_";
                        break;
                    case SoftwarePlatform.IONPRODUCTION:
                        TargetUri = "https://updates.example/web/IONProductionInstaller/IONProductionBlazor_";
                        break;
                    case SoftwarePlatform.TELLERIXPC:
                        TargetUri = "https://updates.example/web/QUADERENInstaller/QUADEREN_";
                        break;
                    case SoftwarePlatform.SELRONEXPC:
                        TargetUri = "https://updates.example/web/QUADERENInstaller/QUADEREN_";
                        break;
                    default:
                        break;
                }
                // The URL appends the stored version and ".msix" to the prefix, for example prefix
                // + "1.3.0.0.msix". With no prior check the field is null, and the resulting throw
                // becomes false. ForceApplicationShutdown lets the installer close the package's
                // running processes.
                await new Windows.Management.Deployment.PackageManager().AddPackageAsync(new Uri($"{TargetUri}{_VersionToUpgrade.ToString()}.msix"), null, DeploymentOptions.ForceApplicationShutdown);
            }
            catch (Exception)
            {
                // Any failure while choosing the prefix, building the URL or installing is
                // reported only as false.
                return false;
            }
            return true;
        }
    }
}
