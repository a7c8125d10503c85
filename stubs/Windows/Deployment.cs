// Stand-in for the Windows package installer (Windows.Management.Deployment), a part of the OS host:
// it fetches the package at the URI it is given into the temp folder and prints what it installed or why it could not. The start
// points BaseAddress at the web services setting, so the maker's hosts are reached there, as by the
// program's own HTTP clients.
namespace Windows.Management.Deployment
{
    public enum DeploymentOptions { ForceApplicationShutdown = 1 }

    public class DeploymentResult
    {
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
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Package installer stand-in: not installed: {ex.Message}");
            }
            return new DeploymentResult();
        }
    }
}
