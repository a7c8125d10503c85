// Stand-in for the Windows package installer (Windows.Management.Deployment), a part of the OS host:
// it fetches the package at the URI it is given into the temp folder and reports the result. The start
// points BaseAddress at the web services setting, so the maker's hosts are reached there, as by the
// program's own HTTP clients.
namespace Windows.Management.Deployment
{
    [Flags]
    public enum DeploymentOptions { None = 0, ForceApplicationShutdown = 1 }

    public class DeploymentResult
    {
        public string ErrorText { get; init; } = string.Empty;
        public bool IsRegistered { get; init; }
    }

    public class PackageManager
    {
        public static Uri BaseAddress { get; set; }

        public async Task<DeploymentResult> AddPackageAsync(Uri packageUri, IEnumerable<Uri> dependencyPackageUris, DeploymentOptions deploymentOptions)
        {
            try
            {
                using var client = new HttpClient();
                var bytes = await client.GetByteArrayAsync(BaseAddress == null ? packageUri : new Uri(BaseAddress, packageUri.PathAndQuery));
                var path = Path.Combine(Path.GetTempPath(), Path.GetFileName(packageUri.LocalPath));
                await File.WriteAllBytesAsync(path, bytes);
                Console.WriteLine($"Package installer stand-in: installed {path}");
                return new DeploymentResult { IsRegistered = true };
            }
            catch (Exception ex)
            {
                return new DeploymentResult { ErrorText = ex.Message };
            }
        }
    }
}
