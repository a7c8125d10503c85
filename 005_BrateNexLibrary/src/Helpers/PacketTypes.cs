using BrateNex.ClassLibrary.InstrumentModels.Panther;

namespace BrateNex.Library.Helpers;

public static class PacketTypes
{
    /// <summary>
    /// A data packet carries its checksum as text in CRC16.
    /// </summary>
    public class DataPacket : MessagePacket
    {
        public string Cmd { get; set; }
        public string Data { get; set; }
        public string CRC16 { get; set; }
    }

    public class CommandPacket : MessagePacket
    {
        public string Cmd { get; set; }
        public string ID { get; set; }
     
        public string InstrumentType { get; set; } 
    }

    public class ResponsePacket : MessagePacket
    {
        public string Cmd { get; set; }
        public string ID { get; set; }
        public string Response { get; set; }
    }

    /// <summary>
    /// Does not derive from MessagePacket. It pairs a received data packet with its comms source
    /// and the instrument's serial number.
    /// </summary>
    public class ReceivedDataPacket 
    {
        public PantherEnums.CommsSource Source { get; set; }
        public PacketTypes.DataPacket DataPacket { get; set; }
        public string SerialNumber { get; set; }
    }
}
