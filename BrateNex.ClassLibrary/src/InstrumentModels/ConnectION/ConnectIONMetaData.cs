/*
 * Identifies a connected unit by serial number, slave ID byte and COM port name, and flags whether
 * it is in bootloader.
 */
namespace BrateNex.ClassLibrary.InstrumentModels.ConnectION
{
    public class ConnectIONMetaData
    {
        public string SerialNo { get; set; }
        public byte SlaveID { get; set; }
        public string COMPortName { get; set; }
        public bool InBootloader { get; set; }
	}
}
