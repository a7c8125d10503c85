/*
 * Models two packet shapes: a data packet of command, length, payload and 16-bit CRC, and a
 * response packet of command, response, 32-bit error code and 8-bit CRC. DataLength is a separate
 * property from Data, so whoever builds a packet sets it to match.
 */
namespace BrateNex.ClassLibrary.InstrumentModels.Jalrevo
{
    public class JalrevoDataPacket
    {
        // 2 - command
        public JALREVO_CMD Command { get; set; } 
        // 2 - length
        public ushort DataLength { get; set; }
        // length - payload
        public byte[] Data { get; set; }
        // 2 - CRC
        public ushort CRC { get; set; }
	}
    public class JalrevoResponsePacket
    {
        // 1 - command
        public JALREVO_CMD Command { get; set; } 
        // 1 - response
        public JALREVO_RESPONSE Response { get; set; }
        // 4 - error code
        public uint Error { get; set; }
        // 1 - CRC
        public byte CRC { get; set; } 
	}
}
