namespace Instruments;

/// <summary>
/// ION Connect boards on one Modbus RTU bus: each board holds 256 holding registers in the map
/// ConnectIONModbusService reads and writes (function codes 03 and 16), answers only requests
/// for its own address and keeps what is written. Its telemetry readings change over time.
/// </summary>
public class IonConnectBus
{
    readonly List<IonConnectBoard> boards;
    readonly List<byte> pending = new();
    DateTime lastByte;

    public IonConnectBus(params IonConnectBoard[] boards) => this.boards = boards.ToList();

    /// <summary>The board's bootloader, which a lone 0x7F wakes.</summary>
    public IonConnectBootloader Bootloader { get; } = new();

    /// <summary>Takes bytes from the line and returns the reply to a whole request, if any.</summary>
    public byte[] Receive(byte[] data)
    {
        // A pause on the line starts a new frame.
        if (DateTime.UtcNow - lastByte > TimeSpan.FromMilliseconds(50)) pending.Clear();
        lastByte = DateTime.UtcNow;
        if (Bootloader.Active || (data.Length == 1 && data[0] == 0x7F && pending.Count == 0))
        {
            var answer = Bootloader.Receive(data);
            if (answer != null) return answer;
        }
        pending.AddRange(data);
        while (pending.Count >= 8)
        {
            int length = pending[1] == 16 && pending.Count >= 7 ? 9 + pending[6] : 8;
            if (pending.Count < length) return [];
            var frame = pending.Take(length).ToArray();
            if (!Crc(frame[..^2]).AsSpan().SequenceEqual(frame.AsSpan(length - 2)))
            {
                pending.RemoveAt(0);
                continue;
            }
            pending.RemoveRange(0, length);
            var board = boards.FirstOrDefault(b => b.Address == frame[0]);
            if (board != null)
            {
                var reply = board.Handle(frame[..^2]);
                return [.. reply, .. Crc(reply)];
            }
        }
        return [];
    }

    /// <summary>CRC-16/MODBUS, low byte first.</summary>
    public static byte[] Crc(byte[] frame)
    {
        ushort crc = 0xFFFF;
        foreach (var b in frame)
        {
            crc ^= b;
            for (int i = 0; i < 8; i++)
                crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
        }
        return [(byte)crc, (byte)(crc >> 8)];
    }
}

public class IonConnectBoard
{
    const int SlaveRegister = 0x15, OperationModeRegister = 0x52, TelemetryRegister = 0x34;
    readonly ushort[] registers = new ushort[256];
    readonly DateTime started = DateTime.UtcNow;

    public byte Address { get; private set; }

    public IonConnectBoard(byte address, uint serial, uint productionDate)
    {
        Address = address;
        SetUInt(0x00, serial);
        SetUInt(0x02, 4711);                 // batch
        SetUInt(0x04, productionDate);       // production date ddMMyyyy
        registers[0x06] = 2;                 // hardware version
        registers[0x07] = 105;               // firmware version
        SetUInt(0x08, serial + 1000);        // sensor serial
        registers[0x0B] = 1;                 // sensor type
        SetFloat(0x0C, 1.0f);                // response factor
        SetFloat(0x0E, 1000f);               // sensor maximum
        SetFloat(0x11, 50f);                 // alarm threshold
        registers[0x14] = 1;                 // LED
        registers[SlaveRegister] = address;
        registers[0x16] = 1;                 // baud code: 9600
        registers[0x17] = 0x40;              // I2C address
        registers[0x18] = 2;                 // parity (even)
        registers[0x19] = 1;                 // stop bits
        SetUInt(0x1C, 20240601);             // calibration date yyyyMMdd
        SetFloat(0x1E, 1.0f);
        SetFloat(0x22, 100f);
        SetFloat(0x24, 250f);
        registers[0x50] = 1;                 // PID supply on
    }

    float Float(int register) => BitConverter.UInt32BitsToSingle(((uint)registers[register] << 16) | registers[register + 1]);

    void SetUInt(int register, uint value)
    {
        registers[register] = (ushort)(value >> 16);
        registers[register + 1] = (ushort)value;
    }

    void SetFloat(int register, float value) => SetUInt(register, BitConverter.SingleToUInt32Bits(value));

    void UpdateTelemetry()
    {
        var t = (DateTime.UtcNow - started).TotalSeconds;
        float ppb = (float)(120 + 40 * Math.Sin(t / 5) + Address);
        SetFloat(TelemetryRegister, ppb / 4 + 45);       // sensor mV
        SetFloat(0x36, ppb);                             // sensor PPB
        SetFloat(0x38, (float)(21.5 + Math.Sin(t / 30)));// temperature
        SetFloat(0x3A, (float)(45 + 2 * Math.Cos(t / 20)));// humidity
        SetFloat(0x3C, (float)(1013 + Math.Sin(t / 60)));// pressure
        SetFloat(0x3E, 4.0f);
        SetFloat(0x40, 20.0f);
        SetFloat(0x42, 0.016f);
        SetFloat(0x44, ppb * 2);
        registers[0x46] = (ushort)(ppb * 8);
        // Working status: 3 PID unpowered, 4 alarm active (PPB over the ppm threshold), else 0 normal.
        registers[0x47] = (ushort)(registers[0x50] == 0 ? 3 : ppb / 1000 >= Float(0x11) ? 4 : 0);
    }

    public byte[] Handle(byte[] request)
    {
        int start = (request[2] << 8) | request[3], count = (request[4] << 8) | request[5];
        if (start + count > registers.Length || (request[1] != 3 && request[1] != 16))
            return [request[0], (byte)(request[1] | 0x80), 2];
        if (request[1] == 3)
        {
            UpdateTelemetry();
            var reply = new List<byte> { request[0], 3, (byte)(count * 2) };
            for (int i = 0; i < count; i++)
                reply.AddRange([(byte)(registers[start + i] >> 8), (byte)registers[start + i]]);
            return reply.ToArray();
        }
        for (int i = 0; i < count; i++)
            registers[start + i] = (ushort)((request[7 + 2 * i] << 8) | request[8 + 2 * i]);
        // A new address takes effect when the board goes back to normal mode.
        if (start <= OperationModeRegister && OperationModeRegister < start + count && registers[OperationModeRegister] == 0)
            Address = (byte)registers[SlaveRegister];
        return request[..6];
    }
}

/// <summary>
/// The STM32-style bootloader exchange the firmware update runs: 0x7F, erase (44 BB, then FF FF 00),
/// then blocks of write command (31 CE), start address (4 bytes and XOR) and data (count-1, bytes,
/// XOR), each acknowledged with 0x79. It keeps the written image.
/// </summary>
public class IonConnectBootloader
{
    const byte Ack = 0x79, Nack = 0x1F;
    enum Step { Command, EraseParameters, Address, Data }
    Step step;
    uint address;
    readonly List<byte> pending = new();

    public bool Active { get; private set; }
    public SortedDictionary<uint, byte> Image { get; } = new();
    public bool Erased { get; private set; }

    /// <summary>The reply, or null when the bytes are not the bootloader's (it then goes quiet).</summary>
    public byte[] Receive(byte[] data)
    {
        pending.AddRange(data);
        if (!Active)
        {
            pending.Clear();
            Active = true;
            step = Step.Command;
            return [Ack];
        }
        switch (step)
        {
            case Step.Command:
                if (pending.Count < 2) return [];
                var command = (pending[0], pending[1]);
                pending.Clear();
                if (command == (0x44, 0xBB)) { step = Step.EraseParameters; return [Ack]; }
                if (command == (0x31, 0xCE)) { step = Step.Address; return [Ack]; }
                Active = false;
                return null;
            case Step.EraseParameters:
                if (pending.Count < 3) return [];
                pending.Clear();
                Image.Clear();
                Erased = true;
                step = Step.Command;
                return [Ack];
            case Step.Address:
                if (pending.Count < 5) return [];
                var bytes = pending.Take(5).ToArray();
                pending.Clear();
                step = Step.Command;
                if ((byte)(bytes[0] ^ bytes[1] ^ bytes[2] ^ bytes[3]) != bytes[4]) return [Nack];
                address = (uint)((bytes[0] << 24) | (bytes[1] << 16) | (bytes[2] << 8) | bytes[3]);
                step = Step.Data;
                return [Ack];
            default:
                int count = pending[0] + 1;
                if (pending.Count < count + 2) return [];
                var block = pending.Take(count + 2).ToArray();
                pending.Clear();
                step = Step.Command;
                byte check = 0;
                foreach (var b in block[..^1]) check ^= b;
                if (check != block[^1]) return [Nack];
                for (int i = 0; i < count; i++) Image[address + (uint)i] = block[1 + i];
                return [Ack];
        }
    }
}
