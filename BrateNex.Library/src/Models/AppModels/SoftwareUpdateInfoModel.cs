/*
 * Holds one software update announcement, including image bytes, a web link, an upload date and a
 * test-mode flag.
 */
namespace BrateNex.Library.Models.AppModels
{
    public class SoftwareUpdateInfoModel
    {
        public int ID { get; set; }
        public string Title { get; set; }
        public byte[] Image { get; set; }
        public string WebLink { get; set; }
        public DateTime UploadDate { get; set; }
        public bool InTestMode { get; set; }        
    }
}
