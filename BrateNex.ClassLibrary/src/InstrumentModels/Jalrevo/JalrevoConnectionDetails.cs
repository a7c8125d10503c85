/*
 * Describes how a unit is reached: connection type, a mock unit flag, serial number and custom
 * name.
 */
namespace BrateNex.ClassLibrary.InstrumentModels.Jalrevo
{
    public class JalrevoConnectionDetails
    {
        public JALREVO_CONNECTION_TYPE ConnectionType { get; set; }
        public bool IsMockUnit { get; set; }
        public string SerialNo { get; set; }
        public string CustomName { get; set; }
	}
}
