namespace BrateNex.FileStorage
{
    /// <summary>
    /// Interface for folder helper functions.
    /// </summary>
    public interface IStorageHelper
    {
        /// <summary>
        /// Creates every folder the helper reads or writes. Repeat calls must be harmless.
        /// </summary>
        void CreateFolders();
    }
}
