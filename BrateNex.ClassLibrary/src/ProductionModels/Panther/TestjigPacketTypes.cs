/*
 * Groups the test-jig message types in one static class: the comms source, a received packet
 * wrapper, three packet shapes that hold every field as a string, and the response codes. The
 * three packet shapes derive from TestjigMessage.
 */
namespace BrateNex.ClassLibrary.ProductionModels.Panther
{
    public static class TestjigPacketTypes
    {
        public enum CommsSource
        {
            VCP,
            BLE
        }
        /// <summary>
        /// Tags a received data packet with the source link and the serial number it arrived from.
        /// </summary>
        public class ReceivedDataPacket
        {
            public CommsSource Source { get; set; }
            public DataPacket DataPacket { get; set; }
            public string SerialNumber { get; set; }
        }
        // 2F_PROTOCOL_CMD_BLOCK from HexConstants.h  | "Cmd" "Data" "CRC16"
        public class DataPacket : TestjigMessage
        {
            public string Cmd { get; set; }
            public string Data { get; set; }
            public string CRC16 { get; set; }
        }
        // 2F_PROTOCOL_COMMAND from HexConstants.h    | "Cmd" "ID" "InstrumentType"
        public class CommandPacket : TestjigMessage
        {
            public string Cmd { get; set; }
            public string ID { get; set; }
            public string InstrumentType { get; set; }
        }
        // 2F_PROTOCOL_RESPONSE from HexConstants.h   | "Cmd" "Response" "ID"
        public class ResponsePacket : TestjigMessage
        {
            public string Cmd { get; set; }
            public string ID { get; set; }
            public string Response { get; set; }

        }
        
        /// <summary>
        /// The values are implicit: ACK is 0, CRCERR 1, ABORT 2 and NACK 3.
        /// </summary>
        public enum ResponseFormat
        { 
            ACK, 
            CRCERR, 
            ABORT,
            NACK
        };
    }
}
