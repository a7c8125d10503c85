using BrateNex.FileStorage.ConnectION;
using BrateNex.FileStorage.Panther;

namespace BrateNex.FileStorage
{
    /// <summary>
    /// Interface that can get the reference to all storage helper classes.
    /// </summary>
    public interface IFileService
    {
        /// <summary>
        /// Hands out the storage helpers and the Panther exporter, so callers obtain them through
        /// one service.
        /// </summary>
        public ConnectIONStorageHelper ConnectIONStorageHelper { get; }
        public PantherStorageHelper PantherStorageHelper { get; }
        public PantherExporter PantherExporter { get; }
    }
}
