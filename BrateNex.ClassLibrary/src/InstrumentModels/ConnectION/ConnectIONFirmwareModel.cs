/*
 * Describes one firmware release: raw file bytes and file name, a version string, notes, release
 * date and releaser, plus Test and Release flags that both start false.
 */
namespace BrateNex.ClassLibrary.InstrumentModels.ConnectION
{
    public class ConnectIONFirmwareModel
    {
        public int Id { get; set; }
        public string FirmwareVersion { get; set; }
        public string ReleaseNotes { get; set; }
        public byte[] FirmwareFile { get; set; }
        public DateTime ReleaseDate { get; set; }
        public string ReleasedBy { get; set; }
        public string FirmwareFileName { get; set; }
        public bool Test { get; set; } = false;
        public bool Release { get; set; } = false;
	}
}
