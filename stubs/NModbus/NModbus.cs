// Stand-in for NModbus and NModbus.Serial (not served here): a small working Modbus RTU master over
// System.IO.Ports with function codes 03 (read holding registers) and 16 (write multiple registers),
// written from the calls ConnectIONModbusService makes.
using System.IO.Ports;

namespace NModbus
{
    public interface IModbusFactory
    {
        IModbusSerialMaster CreateMaster(IModbusRtuTransport transport);
    }

    public interface IModbusRtuTransport : IDisposable
    {
        int Retries { get; set; }
        byte[] Request(byte[] pdu, int responseLength);
    }

    public interface IModbusSerialMaster : IDisposable
    {
        IModbusRtuTransport Transport { get; }
        Task<ushort[]> ReadHoldingRegistersAsync(byte slaveAddress, ushort startAddress, ushort numberOfPoints);
        Task WriteMultipleRegistersAsync(byte slaveAddress, ushort startAddress, ushort[] data);
        void WriteMultipleRegisters(byte slaveAddress, ushort startAddress, ushort[] data);
    }

    public class SlaveException : Exception
    {
        public SlaveException(byte functionCode, byte exceptionCode)
            : base($"Modbus slave exception {exceptionCode} for function {functionCode}") { }
    }

    public class ModbusFactory : IModbusFactory
    {
        public IModbusSerialMaster CreateMaster(IModbusRtuTransport transport) => new RtuMaster(transport);
    }

    class RtuMaster : IModbusSerialMaster
    {
        public RtuMaster(IModbusRtuTransport transport) => Transport = transport;

        public IModbusRtuTransport Transport { get; }

        public Task<ushort[]> ReadHoldingRegistersAsync(byte slaveAddress, ushort startAddress, ushort numberOfPoints) => Task.Run(() =>
        {
            var reply = Transport.Request(new byte[] { slaveAddress, 3, (byte)(startAddress >> 8), (byte)startAddress, (byte)(numberOfPoints >> 8), (byte)numberOfPoints }, 3 + 2 * numberOfPoints);
            var values = new ushort[numberOfPoints];
            for (int i = 0; i < numberOfPoints; i++)
                values[i] = (ushort)((reply[3 + 2 * i] << 8) | reply[4 + 2 * i]);
            return values;
        });

        public Task WriteMultipleRegistersAsync(byte slaveAddress, ushort startAddress, ushort[] data) => Task.Run(() => WriteMultipleRegisters(slaveAddress, startAddress, data));

        public void WriteMultipleRegisters(byte slaveAddress, ushort startAddress, ushort[] data)
        {
            var pdu = new List<byte> { slaveAddress, 16, (byte)(startAddress >> 8), (byte)startAddress, (byte)(data.Length >> 8), (byte)data.Length, (byte)(data.Length * 2) };
            foreach (var value in data)
            {
                pdu.Add((byte)(value >> 8));
                pdu.Add((byte)value);
            }
            Transport.Request(pdu.ToArray(), 6);
        }

        public void Dispose() => Transport.Dispose();
    }

    class RtuTransport : IModbusRtuTransport
    {
        readonly SerialPort port;

        public RtuTransport(SerialPort port) => this.port = port;

        /// <summary>
        /// Defaults to one retry, unlike NModbus, whose transports default to three.
        /// </summary>
        public int Retries { get; set; } = 1;

        /// <summary>
        /// Sends the frame with its CRC and returns the reply without CRC; responseLength counts the
        /// reply's address, function and data bytes. A port with no read timeout waits one second.
        /// </summary>
        public byte[] Request(byte[] pdu, int responseLength)
        {
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    port.DiscardInBuffer();
                    var frame = Utility.ModbusUtility.AppendCrc(pdu);
                    port.Write(frame, 0, frame.Length);
                    var head = ReadExactly(2);
                    if ((head[1] & 0x80) != 0)
                    {
                        var error = ReadExactly(3);
                        throw new SlaveException(head[1], error[0]);
                    }
                    // The reply's slave address and function code are not compared with the
                    // request, unlike NModbus, which rejects a response that does not match.
                    var reply = head.Concat(ReadExactly(responseLength - 2 + 2)).ToArray();
                    var body = reply[..^2];
                    if (!Utility.ModbusUtility.AppendCrc(body).AsSpan(body.Length).SequenceEqual(reply.AsSpan(body.Length)))
                        throw new IOException("Modbus reply CRC mismatch");
                    return body;
                }
                catch (Exception ex) when (ex is TimeoutException or IOException && attempt < Retries)
                {
                }
            }
        }

        byte[] ReadExactly(int count)
        {
            var buffer = new byte[count];
            var deadline = DateTime.UtcNow.AddMilliseconds(port.ReadTimeout > 0 ? port.ReadTimeout : 1000);
            int read = 0;
            while (read < count)
            {
                if (port.BytesToRead > 0)
                    read += port.Read(buffer, read, Math.Min(count - read, port.BytesToRead));
                else if (DateTime.UtcNow > deadline)
                    throw new TimeoutException("No Modbus reply");
                else
                    Thread.Sleep(5);
            }
            return buffer;
        }

        /// <summary>
        /// Disposing leaves the SerialPort open, unlike NModbus, where disposing the master
        /// disposes the transport and the port it wraps.
        /// </summary>
        public void Dispose()
        {
        }
    }
}

namespace NModbus.Serial
{
    public static class ModbusFactoryExtensions
    {
        public static IModbusRtuTransport CreateRtuTransport(this IModbusFactory factory, SerialPort port) => new RtuTransport(port);

        public static IModbusSerialMaster CreateRtuMaster(this IModbusFactory factory, SerialPort port) => factory.CreateMaster(new RtuTransport(port));
    }
}

namespace NModbus.Utility
{
    public static class ModbusUtility
    {
        public static uint GetUInt32(ushort highOrderValue, ushort lowOrderValue) => ((uint)highOrderValue << 16) | lowOrderValue;

        public static float GetSingle(ushort highOrderValue, ushort lowOrderValue) => BitConverter.UInt32BitsToSingle(GetUInt32(highOrderValue, lowOrderValue));

        /// <summary>Big-endian byte pairs to registers.</summary>
        public static ushort[] NetworkBytesToHostUInt16(byte[] networkBytes)
        {
            var values = new ushort[networkBytes.Length / 2];
            for (int i = 0; i < values.Length; i++)
                values[i] = (ushort)((networkBytes[2 * i] << 8) | networkBytes[2 * i + 1]);
            return values;
        }

        /// <summary>CRC-16/MODBUS (polynomial 0xA001 reflected, start 0xFFFF), low byte first.</summary>
        public static byte[] AppendCrc(byte[] frame)
        {
            ushort crc = 0xFFFF;
            foreach (var b in frame)
            {
                crc ^= b;
                for (int i = 0; i < 8; i++)
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
            }
            return frame.Concat(new[] { (byte)crc, (byte)(crc >> 8) }).ToArray();
        }
    }
}
