/*
 * Bundles the ConnectION and Panther storage helpers and the Panther exporter, each created by its
 * parameterless constructor.
 */
namespace BrateNex.FileStorage
{
    public class FileService : IFileService
    {
        public ConnectION.ConnectIONStorageHelper ConnectIONStorageHelper { get; set; } = new();
        public Panther.PantherStorageHelper PantherStorageHelper { get; set; } = new();
        public Panther.PantherExporter PantherExporter { get; set; } = new();

    }
}
