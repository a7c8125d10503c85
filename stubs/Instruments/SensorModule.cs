namespace Instruments;

/// <summary>
/// A Jalrevo sensor module: binary frames 0x1F, command (2 bytes), length (2 bytes), payload and a
/// CRC16 (CCITT, start 0xFFFF) over the rest, all big-endian. It answers the identify probe as
/// "BSME" with its serial and each GET_FIRMWARE_PACKET poll with the cycle status frame and the
/// firmware-data frame of its readings, which change from poll to poll. Like a real line, every
/// fourth firmware-data frame arrives with a byte damaged after its CRC was made.
/// </summary>
public class SensorModule
{
    const ushort Identify = 0x1120, Poll = 0x1121, StatusFrame = 0x1122, DataFrame = 0x1123, DataAck = 0x1124;
    static readonly byte[] Cycle = [0x00, 0x00, 0x80, 0x81, 0x81, 0x81, 0x81, 0x81, 0x81, 0x82, 0x83, 0x85];
    readonly List<byte> pending = new();
    int polls;

    public string Serial { get; set; } = "BSME-0042";

    /// <summary>Writes one frame to the line; each frame goes out on its own, as the module sends them.</summary>
    public Action<byte[]> Send { get; set; }
    public int Acknowledged { get; private set; }

    public byte[] Receive(byte[] data)
    {
        pending.AddRange(data);
        while (true)
        {
            int start = pending.IndexOf(0x1F);
            if (start < 0) { pending.Clear(); break; }
            pending.RemoveRange(0, start);
            if (pending.Count < 7) break;
            int length = (pending[3] << 8) | pending[4];
            if (pending.Count < 7 + length) break;
            var frame = pending.Take(7 + length).ToArray();
            if (Crc16(frame[..^2]) != ((frame[^2] << 8) | frame[^1])) { pending.RemoveAt(0); continue; }
            pending.RemoveRange(0, frame.Length);
            foreach (var answer in Handle((ushort)((frame[1] << 8) | frame[2])))
            {
                Send(answer);
                Thread.Sleep(30);
            }
        }
        return [];
    }

    byte[][] Handle(ushort command)
    {
        switch (command)
        {
            case Identify:
                return [Frame(Identify, System.Text.Encoding.UTF8.GetBytes(Serial))];
            case Poll:
                polls++;
                var readings = Frame(DataFrame, Readings(polls));
                // Line noise: the high byte of Pressure1 is damaged after the CRC was made.
                if (polls % 4 == 0) readings[5 + 3] ^= 0x40;
                return [Frame(StatusFrame, [Cycle[polls % Cycle.Length]]), readings];
            case DataAck:
                Acknowledged++;
                return [];
            default:
                return [];
        }
    }

    /// <summary>The firmware-data payload: little-endian floats and ints at the page's offsets.</summary>
    static byte[] Readings(int t)
    {
        var data = new byte[119];
        double s = Math.Sin(t / 5.0);
        void F(int at, double v) => BitConverter.GetBytes((float)v).CopyTo(data, at);
        F(0, 1013 + 4 * s); F(4, 1010 + 3 * s); F(8, 1005 + 2 * s);          // pressures
        F(12, 50 + s); F(16, 120 + 10 * s); F(20, 0.5); F(24, 0.1); F(28, 1.2); // pump
        data[32] = (byte)(t % 2);                                              // back valve
        F(33, 0.5 + 0.05 * s); F(37, 0.45 + 0.05 * s); F(41, 0.3 + 0.02 * s);  // flows
        BitConverter.GetBytes(t * 12).CopyTo(data, 45);                        // encoder
        F(49, 1.1 + s); F(53, 1.2 + s); F(57, 1.3 + s);                        // hall effect
        BitConverter.GetBytes((uint)(1000 + t)).CopyTo(data, 61);              // valve actuations
        F(65, 40 + s); F(69, 41 + s); F(73, 39.5 + s);                         // temperatures
        F(77, 0.98); F(81, 1.01); F(85, 1.0);
        F(89, 64 + 5 * s); F(93, 0.2); F(97, 0.05); F(101, 1.5);               // heater
        data[105] = 1; F(106, 12.5 + 3 * s);                                   // PID 1
        data[110] = 1; F(111, 8.25 + 2 * s);                                   // PID 2
        F(115, 230 + 5 * s);                                                   // muVAP flow
        return data;
    }

    static byte[] Frame(ushort command, byte[] payload)
    {
        var frame = new List<byte> { 0x1F, (byte)(command >> 8), (byte)command, (byte)(payload.Length >> 8), (byte)payload.Length };
        frame.AddRange(payload);
        ushort crc = Crc16(frame.ToArray());
        frame.Add((byte)(crc >> 8));
        frame.Add((byte)crc);
        return frame.ToArray();
    }

    static ushort Crc16(byte[] data)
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
}
