/*
 * Defines two families of Panther message shapes. The string-valued packets derive from
 * MessagePacket and appear on the receive events of IConnectionManager. The enum-typed format
 * classes are what its write methods take. Every format class inherits Command from
 * CommandPacketFormat, so a response or data format also carries a command.
 */
using BrateNex.ClassLibrary.InstrumentModels.Panther;
using System.Numerics;

namespace BrateNex.Connectivity.Helpers
{
    public static class PacketTypes
    {
        public class CommandPacket : MessagePacket
        {
            public string Cmd { get; set; }
            public string ID { get; set; }
            public string InstrumentType { get; set; }
            /// <summary>
            /// Passes "cmd" to the MessagePacket constructor, while DataPacket passes "data" and
            /// ResponsePacket passes "res", so the base gets a different fixed string for each
            /// packet kind.
            /// </summary>
            public CommandPacket() : base("cmd")
            {

            }
        }

        public class DataPacket : MessagePacket
        {
            public string Cmd { get; set; }
            public string Data { get; set; }
            public string CRC16 { get; set; }
            public DataPacket() : base("data")
            {

            }
        }

        /// <summary>
        /// Pairs a received DataPacket with the comms source it came from and the instrument serial
        /// number.
        /// </summary>
        public class ReceivedDataPacket
        {
            public PantherEnums.CommsSource Source { get; set; }
            public DataPacket DataPacket { get; set; }
            /// <summary>
            /// Defaults to an empty string rather than null when no serial number is set.
            /// </summary>
            public string SerialNumber { get; set; } = "";
        }

        public class ResponsePacket : MessagePacket
        {
            public string Cmd { get; set; }
            public string ID { get; set; }
            public string Response { get; set; }
            public ResponsePacket() : base("res")
            {

            }
        }

        public class ResponsePacketFormat : CommandPacketFormat
        {
            /// <summary>
            /// Defaults to OK, so a response format built without setting Response carries OK.
            /// </summary>
            public PantherEnums.ResponseFormat Response { get; set; } = PantherEnums.ResponseFormat.OK;

        };

        public class DataPacketFormat : CommandPacketFormat
        {
            public string Data { get; set; } = "";
        }

        public class CommandPacketFormat
        {
            /// <summary>
            /// Defaults to GET_SERIAL_NUMBER, so any format created without setting Command,
            /// response and data formats included, carries that command.
            /// </summary>
            public PantherEnums.InstrumentCommand Command { get; set; } = PantherEnums.InstrumentCommand.GET_SERIAL_NUMBER;
        };

    }
}
