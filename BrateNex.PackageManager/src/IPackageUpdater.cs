    using System;
using System.Threading.Tasks;

namespace BrateNex.PackageManager
{
    /// <summary>
    /// TELLERIXPC and SELRONEXPC download the same package as QUADEREN.
    /// </summary>
    public enum SoftwarePlatform { QUADEREN, IONPRODUCTION, TELLERIXPC, SELRONEXPC, WebApp }
    public interface IPackageUpdater
    {
        Version CurrentAppVersion { get; }
        Task<bool> CheckPackageUpdate(bool testMode);
        /// <summary>
        /// 製品版アップデートチェック
        /// </summary>
        Task<bool> CheckProductionPackageUpdate(bool testMode);
        /// <summary>
        /// Call a check method first; it supplies the version to install.
        /// </summary>
        Task<bool> UpdatePackage(SoftwarePlatform platform);
    }
}
