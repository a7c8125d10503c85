/*
 * Holds a BLE identifier as a ulong, along with a serial number and the advertisement text.
 */
namespace BrateNex.ClassLibrary.InstrumentModels.Panther
{
    public class PantherBLEAdvertisementModel
    {
        /// <summary>
        /// The setters are private, so the three values are fixed once the constructor has run.
        /// </summary>
        public ulong BLEID { get; private set; }
        public string SerialNo { get; private set; }
        public string AdvertisementString { get; private set; }
        public PantherBLEAdvertisementModel(ulong bleID, string serialNo, string advertisement)
        {
            this.BLEID = bleID;
            this.SerialNo = serialNo;
            this.AdvertisementString = advertisement;
        }
    }
}
