/*
 * Sorts a raw JSON message into one of three Panther packet shapes, and pairs data packets with
 * the instrument they came from. ExtractPacket tries the shapes in the order data, command,
 * response. It parses the whole message again for each one and returns the first whose required
 * fields are all non-empty. A parse exception is swallowed and the next shape is tried.
 * ExtractDataMessage wraps an accepted data packet with a serial number and comms source.
 */
using BrateNex.ClassLibrary.InstrumentModels.Panther;

namespace BrateNex.Connectivity.Helpers
{
    public static class PacketHelper
    {
        /// <summary>
        /// Returns null when the packet is null or the id is null or empty. Otherwise it builds a
        /// ReceivedDataPacket that holds the same packet object. Any exception during construction
        /// also yields null.
        /// </summary>
        public static PacketTypes.ReceivedDataPacket ExtractDataMessage(PacketTypes.DataPacket packet, string id, PantherEnums.CommsSource source = default)
        {
            try
            {
                if (packet == null)
                {
                    return null;
                }
                if (string.IsNullOrEmpty(id))
                {
                    return null;
                }
                var pkt = new PacketTypes.ReceivedDataPacket
                {
                    DataPacket = packet,
                    SerialNumber = id,
                    Source = source
                };
                return pkt;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static async Task<MessagePacket> ExtractPacket(string message)
        {
            var dataPacket = new PacketTypes.DataPacket();
            try
            {
                dataPacket = await JsonExtension.ToObjectAsync<PacketTypes.DataPacket>(message);
            }
            catch (Exception)
            {                
            }

            // The exact GetType match rejects null. Because data is tried first, a message that
            // has Cmd, Data and CRC16 is classed as data whatever other fields it carries.
            if (dataPacket?.GetType() == typeof(PacketTypes.DataPacket)
                && !string.IsNullOrEmpty(dataPacket.Cmd)
                && !string.IsNullOrEmpty(dataPacket.Data)
                && !string.IsNullOrEmpty(dataPacket.CRC16))
            {
                return dataPacket;
            }

            var cmdPacket = new PacketTypes.CommandPacket();

            try
            {
                cmdPacket = await JsonExtension.ToObjectAsync<PacketTypes.CommandPacket>(message);
            }
            catch (Exception)
            {
            }

            // A command needs Cmd, ID and InstrumentType. A message with Cmd and ID but Response
            // in place of InstrumentType falls through to the response check.
            if (cmdPacket?.GetType() == typeof(PacketTypes.CommandPacket)
                && !string.IsNullOrEmpty(cmdPacket.Cmd)
                && !string.IsNullOrEmpty(cmdPacket.ID)
                && !string.IsNullOrEmpty(cmdPacket.InstrumentType))
            {
                return cmdPacket;
            }

            var responsePacket = new PacketTypes.ResponsePacket();

            try
            {
                responsePacket = await JsonExtension.ToObjectAsync<PacketTypes.ResponsePacket>(message);
            }
            catch (Exception)
            {
            }

            if (responsePacket?.GetType() == typeof(PacketTypes.ResponsePacket)
                && !string.IsNullOrEmpty(responsePacket.Cmd)
                && !string.IsNullOrEmpty(responsePacket.ID)
                && !string.IsNullOrEmpty(responsePacket.Response))
            {
                return responsePacket;
            }

            // Reached when no shape has all its required fields, which includes text that is not
            // valid JSON at all.
            return null;
        }
    }
    /// <summary>
    /// Base of the Panther packets; the tag names the shape ("cmd", "data" or "res") and is not sent.
    /// </summary>
    public class MessagePacket
    {
        public MessagePacket(string tag)
        {
        }
    }
}
