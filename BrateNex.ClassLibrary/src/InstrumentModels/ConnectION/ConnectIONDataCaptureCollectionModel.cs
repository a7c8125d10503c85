/*
 * Configures a capture run with a sample interval, a chart update interval, and four slots that
 * each pair a slave address byte with the serial number string of the same number.
 */
namespace BrateNex.ClassLibrary.InstrumentModels.ConnectION
{
    public class ConnectIONDataCaptureCollectionModel
    {
        public int Interval { get; set; }
        public int ChartUpdateInterval { get; set;}
        public byte Slave1 { get; set; }
        public byte Slave2 { get; set; }
        public byte Slave3 { get; set; }
        public byte Slave4 { get; set; }
        public string SerialNo1 { get; set; }
        public string SerialNo2 { get; set; }
        public string SerialNo3 { get; set; }
        public string SerialNo4 { get; set; }
	}
}
