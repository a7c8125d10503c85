using BrateNex.ClassLibrary.InstrumentModels.Jalrevo;

namespace BrateNex.Connectivity.Helpers.Jalrevo
{
    /// <summary>
    /// Builds the Jalrevo binary frames. A data frame is 0x1F, the command (2 bytes), the payload
    /// length (2 bytes), the payload and a CRC16 over all before it, all big-endian. A response
    /// frame is 43 bytes: 0x1F, the command, the response byte, a 4-byte error code, zero padding
    /// and a CRC8 over the first 42 bytes.
    /// </summary>
    public static class PacketHelper
    {
        const byte FrameStart = 0x1F;
        const int ResponseLength = 43;

        /// <summary>
        /// A command without data carries one zero payload byte.
        /// </summary>
        public static byte[] BuildPacket(JALREVO_CMD cmd)
        {
            return BuildPacketWithData(cmd, new byte[1]);
        }

        public static byte[] BuildPacketWithData(JALREVO_CMD cmd, byte[] data)
        {
            var frame = new List<byte> { FrameStart, (byte)((int)cmd >> 8), (byte)cmd, (byte)(data.Length >> 8), (byte)data.Length };
            frame.AddRange(data);
            ushort crc = CalcCRC16(frame.ToArray());
            frame.Add((byte)(crc >> 8));
            frame.Add((byte)crc);
            return frame.ToArray();
        }

        public static byte[] BuildResponse(JALREVO_CMD cmd, JALREVO_RESPONSE response)
        {
            var frame = new byte[ResponseLength];
            frame[0] = FrameStart;
            frame[1] = (byte)((int)cmd >> 8);
            frame[2] = (byte)cmd;
            frame[3] = (byte)response;
            frame[ResponseLength - 1] = CalcCRC8(frame.Take(ResponseLength - 1).ToArray());
            return frame;
        }

        /// <summary>
        /// CRC-16/CCITT-FALSE: polynomial 0x1021, start 0xFFFF.
        /// </summary>
        public static ushort CalcCRC16(byte[] data)
        {
            ushort crc = 0xFFFF;
            foreach (var b in data)
            {
                crc ^= (ushort)(b << 8);
                for (int i = 0; i < 8; i++)
                    crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
            }
            return crc;
        }

        /// <summary>
        /// CRC-8: polynomial 0x07, start 0x00.
        /// </summary>
        public static byte CalcCRC8(byte[] data)
        {
            byte crc = 0;
            foreach (var b in data)
            {
                crc ^= b;
                for (int i = 0; i < 8; i++)
                    crc = (crc & 0x80) != 0 ? (byte)((crc << 1) ^ 0x07) : (byte)(crc << 1);
            }
            return crc;
        }
    }
}
