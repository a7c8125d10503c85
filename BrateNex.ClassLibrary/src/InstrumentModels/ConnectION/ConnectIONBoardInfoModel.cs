/*
 * Holds board identity fields: integer serial and batch numbers, a production date, and 16-bit
 * hardware and firmware version numbers.
 */
namespace BrateNex.ClassLibrary.InstrumentModels.ConnectION
{
    public class ConnectIONBoardInfoModel
    {
        public int SerialNo { get; set; }
        public int BatchNo { get; set; }
        public DateTime ProdDate { get; set; }
        public ushort HardwareVersion { get; set; }
        public ushort FirmwareVersion { get; set; }
	}
}
