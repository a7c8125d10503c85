using BrateNex.ClassLibrary.InstrumentModels.Jalrevo;
using BrateNex.Connectivity.Helpers.Jalrevo;
using BrateNex.Connectivity.Models;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using static BrateNex.Connectivity.Helpers.Jalrevo.PacketHelper;
namespace BrateNex.Connectivity.USB
{
    /// <summary>
    /// A service class for handling serial port communication for Jalrevo instruments. This class is an extension of the SerialPortService class.
    /// </summary>
    public class JalrevoSPS : SerialPortService
    {
        /// <summary>
        /// The timer that checks if the serial port is open
        /// </summary>
        System.Timers.Timer _connectionCheckTimer = new();

        /// <summary>
        /// The packet that was last sent to the instrument. This is used to check if the instrument has sent a response packet.
        /// </summary>
        List<byte> _lastPacketSent = new List<byte>();

        /// <summary>
        /// The identifier for the Jalrevo instrument.
        /// </summary>
        private const int _jalrevoIdentifier = 0x46415241;      //0x46, 0x41, 0x52, 0x41
        /// <summary>
        /// The identifier for the sensor instrument.
        /// </summary>
        private const int _sensorModuleIdentifier = 0x42534D45;  //0x42, 0x53, 0x4D, 0x45
        private string _activeSensorModuleCOMPort = null!;
        private string _activeJalrevoCOMPort = null!;

        /// <summary>
        /// The number of times the last packet has been resent after a CRC failure.
        /// </summary>
        private byte _retryCount;

        /// <summary>
        /// Indicates the active connection type of the instrument. Jalrevo or SensorModule.
        /// </summary>
        public ACTIVECONNECTION ActiveConnection { get; private set; }

        /// <summary>
        /// The serial lock object. This is used to lock the serial port when reading and writing data. This prevents new requests from being sent while the instrument is busy.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// Ring buffer to store incoming data. This will cause lost bytes if the instrument is sending data too fast.
        /// </summary>
        private readonly RingBuffer _ring = new RingBuffer(512);

        /// <summary>
        /// The serial number of the active sensor module instrument.
        /// </summary>
        private string _sensorModuleSerial = string.Empty;

        /// <summary>
        /// The serial number of the active Jalrevo instrument.
        /// </summary>
        private string _jalrevoModuleSerial = string.Empty;
        private readonly SemaphoreSlim _drainSemaphore = new(1, 1);

        /// <summary>
        /// Check each COM port to see if the Jalrevo instrument is connected.
        /// </summary>
        /// <returns></returns>
        public async Task<bool> CheckCOMPort()
        {
            // Every port the system reports is probed in turn, and the search stops at the first
            // one that answers with a known identifier.
            string[] portNames = SerialPort.GetPortNames();

            foreach (var portName in portNames)
            {
                try
                {
                    // This probe uses its own port object, not the SerialPort property, so probing
                    // never disturbs an active connection.
                    var _serialPort = new SerialPort(portName)
                    {
                        BaudRate = 9600,
                        Parity = Parity.None,
                        StopBits = StopBits.One,
                        DataBits = 8,
                        Handshake = Handshake.None,
                        RtsEnable = true,
                        WriteTimeout = WriteTimeout,
                        ReadTimeout = ReadTimeout
                    };

                    try
                    {
                        if (!_serialPort.IsOpen)
                        {
                            _serialPort.Open();
                        }

                        // Stale bytes are dropped so the reply, if any, starts at index 0 where
                        // the header check below expects it.
                        _serialPort.DiscardInBuffer();
                        // Only the first 8 bytes of the built packet are written.
                        _serialPort.Write(PacketHelper.BuildPacket(JALREVO_CMD.CMD_GET_DEVICE_IDENTIFIER), 0, 8);
                        // This is a fixed wait with no retry. A reply that arrives later is
                        // missed, and the port counts as not matching.
                        await Task.Delay(350); // Wait for the instrument to respond (sometimes.)
                        int bytesToRead = _serialPort.BytesToRead;

                        if (bytesToRead > 0)
                        {
                            var receivedData = new byte[bytesToRead];
                            // Only the bytes already buffered after the wait are read, so a
                            // partial reply is parsed as it stands.
                            await _serialPort.BaseStream.ReadAsync(receivedData, 0, receivedData.Length, default).ConfigureAwait(false);

                            // A reply shorter than 9 bytes makes the indexing below throw. The
                            // outer catch swallows that, and the next port is tried.
                            if (receivedData[0] == 0x1F)
                            {
                                // The payload length is big-endian in bytes 3-4, e.g. 0x00, 0x0C
                                // gives 12.
                                ushort packetLength = (ushort)((receivedData[3] << 8) | receivedData[4]);
                                // The identifier is the first four payload bytes, big-endian, e.g.
                                // 0x46 0x41 0x52 0x41 equals _jalrevoIdentifier.
                                int instrumentIdentifier = (receivedData[5] << 24) | (receivedData[6] << 16) | (receivedData[7] << 8) | (receivedData[8] & 0xFF);

                                if (instrumentIdentifier == _jalrevoIdentifier)
                                {
                                    _activeJalrevoCOMPort = portName;
                                    // The serial text starts at byte 5, so it includes the four
                                    // identifier bytes. Take stops early if fewer bytes were
                                    // received.
                                    byte[] buffer = receivedData.Skip(5).Take(packetLength).ToArray();
                                    _jalrevoModuleSerial = System.Text.Encoding.UTF8.GetString(buffer);
                                    // Only the matching port field and serial are set. The other
                                    // pair keeps whatever it held before.
                                    return true;
                                }
                                else if (instrumentIdentifier == _sensorModuleIdentifier)
                                {
                                    _activeSensorModuleCOMPort = portName;
                                    byte[] buffer = receivedData.Skip(5).Take(packetLength).ToArray();
                                    _sensorModuleSerial = System.Text.Encoding.UTF8.GetString(buffer);
                                    return true;
                                }
                            }
                        }
                    }
                    finally
                    {
                        // This also runs on the successful return, so the probe port is closed
                        // before a Connect method opens the same port again.
                        _serialPort?.Dispose();
                    }
                }
                catch (Exception)
                {
                    // Ignore errors and continue checking other ports.
                }
            }
            return false;
        }

        /// <summary>
        /// Connect to the sensor module.
        /// </summary>
        /// <returns></returns>
        public async Task<bool> ConnectToSensorModule()
        {
            try
            {
                // Any previous port is disposed before the property is replaced, so two port
                // objects never hold the device.
                SerialPort?.Dispose();
                SerialPort = new SerialPort(_activeSensorModuleCOMPort)
                {
                    BaudRate = 9600,
                    Parity = Parity.None,
                    StopBits = StopBits.One,
                    DataBits = 8,
                    Handshake = Handshake.None,
                    RtsEnable = true,
                    WriteTimeout = WriteTimeout,
                    ReadTimeout = ReadTimeout
                };

                if (SerialPort.IsOpen)
                {
                    SerialPort.Close();
                }

                SerialPort.Open();
                // The OS buffer and the ring are both emptied before the handler is attached, so
                // frame parsing starts at a frame boundary.
                SerialPort.DiscardInBuffer();

                _ring.Clear(); // start clean
                SerialPort.DataReceived += OnDataReceived;
                StartTimer();
                ActiveConnection = ACTIVECONNECTION.SENSOR_MODULE;

                // The serial passed here is the one read by CheckCOMPort.
                SensorModuleConnectedEvent?.Invoke(this, _sensorModuleSerial);
                return true;
            }
            catch (Exception)
            {
                // Ignore errors
            }
            return false;
        }

        /// <summary>
        /// Connect to the Jalrevo instrument.
        /// </summary>
        /// <returns></returns>
        public async Task<bool> ConnectToJalrevo()
        {
            try
            {
                SerialPort?.Dispose();
                SerialPort = new SerialPort(_activeJalrevoCOMPort)
                {
                    BaudRate = 9600,
                    Parity = Parity.None,
                    StopBits = StopBits.One,
                    DataBits = 8,
                    Handshake = Handshake.None,
                    RtsEnable = true,
                    WriteTimeout = WriteTimeout,
                    ReadTimeout = ReadTimeout,
                };

                if (SerialPort.IsOpen)
                {
                    SerialPort.Close();
                }

                SerialPort.Open();
                SerialPort.DataReceived += OnDataReceived;
                StartTimer();
                ActiveConnection = ACTIVECONNECTION.JALREVO;
                JalrevoConnectedEvent?.Invoke(this, _jalrevoModuleSerial);
                return true;
            }
            catch (Exception)
            {
                // Ignore errors
            }
            return false;
        }

        /// <summary>
        /// Disconnect from the Jalrevo instrument.
        /// </summary>
        /// <returns></returns>
        public bool DisconnectFromJalrevo()
        {
            try
            {
                // Detach event handlers
                SerialPort.DataReceived -= OnDataReceived;

                // Close the serial port
                SerialPort.Close();
                // The timer keeps running. It notices the closed port within 500 ms, raises the
                // disconnected event and disposes the port.
                return true;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Disconnect from the sensor module.
        /// </summary>
        /// <returns></returns>
        public bool DisconnectFromSensorModule()
        {
            try
            {
                // Detach event handlers
                SerialPort.DataReceived -= OnDataReceived;

                // Close the serial port
                SerialPort.Close();
                // The timer keeps running. It notices the closed port within 500 ms, raises the
                // disconnected event and disposes the port.
                return true;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Write data to the serial port.
        /// </summary>
        /// <param name="byteArr"></param>
        /// <returns></returns>
        public async Task<bool> WriteData(byte[] byteArr)
        {
            var isSerialOpen = CheckPortIsOpen();

            if (isSerialOpen == SerialPortCallback.SERIAL_PORT_CONNECTED)
            {
                try
                {
                    // The packet is stored before the write, so a reply that fails its CRC can
                    // trigger a resend. It is stored even if the write then fails.
                    _lastPacketSent = byteArr.ToList();
                    await SerialPort.BaseStream.WriteAsync(byteArr, 0, byteArr.Length);
                    await SerialPort.BaseStream.FlushAsync();
                    return true;
                }
                catch (Exception)
                {
                    // Do nothing, simply return false
                }
            }
            return false;
        }

        /// <summary>
        /// Start the timer that checks if the port is open.
        /// </summary>
        private void StartTimer()
        {
            // The port is polled every 500 ms, so an unplugged device is reported within about
            // half a second.
            _connectionCheckTimer.Interval = 500;
            _connectionCheckTimer.Elapsed += _connectionCheckTimer_Elapsed;
            _connectionCheckTimer.Start();
        }

        /// <summary>
        /// Stop the timer that checks if the port is open.
        /// </summary>
        private void StopTimer()
        {
            _connectionCheckTimer.Stop();
            _connectionCheckTimer.Elapsed -= _connectionCheckTimer_Elapsed;
        }


        /// <summary>
        /// Drains the ring until fewer than 4 bytes remain or no complete packet is buffered.
        /// Each pass consumes only the bytes up to the end of the packet it parsed.
        /// </summary>
        private async Task ExtractFrame()
        {
            while (true)
            {
                try
                {
                    byte[] stackBuf = null!;
                    List<byte> working = new();

                    lock (_lock)
                    {
                        // The remaining bytes stay in the ring for the next DataReceived call.
                        if (_ring.Count < 4)        // min header size is 4 (0x1F cmd len)
                            break;

                        // The copy happens under the same lock OnDataReceived uses to write, so no
                        // write lands halfway through the copy.
                        stackBuf = new byte[_ring.Count];
                        for (int i = 0; i < _ring.Count; i++)
                            stackBuf[i] = _ring[i];

                        working.AddRange(stackBuf);
                    }

                    // Whichever marker comes first decides which packet format is parsed.
                    var gm2Start = working.IndexOf(0x1F);   // header
                    var sensorModuleStart = working.IndexOf(0x2B);   // +

                    // SENSOR MODULE:
                    if (sensorModuleStart != -1
                        && (gm2Start == -1 || sensorModuleStart < gm2Start)
                        && working.Count() >= sensorModuleStart + 9)
                    {
                        // A sensor-module packet is taken once all 9 of its bytes are buffered.
                        byte[] packet = working.Skip(sensorModuleStart).Take(9).ToArray();
                        lock (_lock)
                            _ring.Consume(sensorModuleStart + 9);
                        await ExtractPacket(packet);
                        continue;
                    }

                    // GM2:
                    if (gm2Start != -1
                        && (sensorModuleStart == -1 || gm2Start < sensorModuleStart)
                        && working.Count() >= gm2Start + 5)
                    {
                        // The length bytes are read only once the whole 5-byte header is buffered.
                        ushort declaredLen = (ushort)((working[gm2Start + 3] << 8) | working[gm2Start + 4]);
                        // The total is a 5-byte header plus the payload plus a 2-byte CRC, e.g.
                        // declaredLen 10 gives 17 bytes.
                        int packetTotalLen = 5 + declaredLen + 2;

                        if (working.Count() >= gm2Start + packetTotalLen)
                        {
                            byte[] packet = working.Skip(gm2Start).Take(packetTotalLen).ToArray();
                            lock (_lock)
                                _ring.Consume(gm2Start + packetTotalLen);      // consume what we read
                            await ExtractPacket(packet);
                            continue;
                        }
                    }

                    // No marker means none of these bytes can start a packet.
                    if (gm2Start == -1 && sensorModuleStart == -1)
                        lock (_lock)
                            _ring.Consume(working.Count);
                    break;      // wait for the rest of the packet
                }
                catch (Exception)
                {
                }
            }
        }


        /// <summary>
        /// Checks a packet's CRC and raises an event. It returns true only when a valid packet was
        /// raised. On a CRC mismatch it resends the last sent packet.
        /// </summary>
        private async Task<bool> ExtractPacket(byte[] packet)
        {
            if (packet[0] == 0x1F)
            {
                ushort declaredLen = (ushort)((packet[3] << 8) | packet[4]);
                // CRC16 covers every byte except the last two, which hold the CRC big-endian.
                ushort calulatedCrc = CalcCRC16(packet.Take(packet.Length - 2).ToArray());
                ushort actualCrc = (ushort)((packet[packet.Length - 2] << 8) | packet[packet.Length - 1]);

                if (calulatedCrc == actualCrc)
                {
                    // A good reply resets the retry state, so the next failure starts counting
                    // from zero.
                    _lastPacketSent.Clear();
                    _retryCount = 0;
                    JalrevoDataPacket data = new JalrevoDataPacket()
                    {
                        Command = (JALREVO_CMD)((packet[1] << 8) | packet[2]),
                        Data = packet.Skip(5).Take(declaredLen).ToArray(),
                    };
                    DataReceivedEvent?.Invoke(this, data);
                    return true;
                }
                else if (packet.Length != 43)
                {
                    // Postfix increment: counts 0, 1 and 2 resend, so at most 3 resends happen.
                    // The fourth failure resets the count and sends nothing.
                    if (_retryCount++ < 3)
                    {
                        await WriteData(_lastPacketSent.ToArray());
                    }
                    else
                    {
                        _retryCount = 0;
                    }
                }
            }

            // A 43-byte packet that failed the CRC16 check above also reaches this check.
            if (packet.Length == 43)
            {
                // CRC8 covers every byte except the last one.
                byte calcCrc = CalcCRC8(packet.Take(packet.Length - 1).ToArray());
                if (calcCrc == packet[packet.Length - 1])
                {
                    _lastPacketSent.Clear();
                    _retryCount = 0;
                    ResponseReceivedEvent?.Invoke(this, new JalrevoResponsePacket()
                    {
                        Command = (JALREVO_CMD)((packet[1] << 8) | packet[2]),
                        Response = (JALREVO_RESPONSE)packet[3],
                        Error = (uint)((packet[4] << 24) | (packet[5] << 16) | (packet[6] << 8) | packet[7]),
                    });
                    return true;
                }
                else
                {
                    if (_retryCount++ < 3)
                    {
                        await WriteData(_lastPacketSent.ToArray());
                    }
                    else
                    {
                        _retryCount = 0;
                    }
                }
            }
            return false;
        }

        public event EventHandler<JalrevoDataPacket> DataReceivedEvent;
        public event EventHandler<JalrevoResponsePacket> ResponseReceivedEvent;
        public event EventHandler<string> JalrevoConnectedEvent;
        public event EventHandler<string> JalrevoDisconnectedEvent;
        public event EventHandler<string> SensorModuleConnectedEvent;
        public event EventHandler<string> SensorModuleDisconnectedEvent;

        /// <summary>
        /// Reads what is buffered and appends it to the ring under the lock. Only one drain runs at
        /// a time.
        /// </summary>
        private async void OnDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                int bytesToReadCONST = SerialPort.BytesToRead;
                if (bytesToReadCONST <= 0) return;

                byte[] buffer = new byte[bytesToReadCONST];
                int bytesRead = SerialPort.Read(buffer, 0, bytesToReadCONST);
                if (bytesRead <= 0) return;

                lock (_lock)
                    _ring.Write(buffer.AsSpan(0, bytesRead));

                // WaitAsync(0) never waits. If a drain is already running, this call returns and
                // that drain picks up the new bytes.
                if (await _drainSemaphore.WaitAsync(0).ConfigureAwait(false))
                {
                    try { await ExtractFrame().ConfigureAwait(false); }
                    finally { _drainSemaphore.Release(); }
                }
            }
            catch (TimeoutException) { }
            catch (Exception ex) { Console.Error.WriteLine(ex); }
        }

        /// <summary>
        /// Runs on a timer thread. The timer stops first so it cannot fire again on the disposed
        /// port.
        /// </summary>
        private void _connectionCheckTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (SerialPort != null && !SerialPort.IsOpen)
            {
                StopTimer();
                SerialPort.DataReceived -= OnDataReceived;

                if (ActiveConnection == ACTIVECONNECTION.SENSOR_MODULE)
                {
                    SensorModuleDisconnectedEvent?.Invoke(this, _sensorModuleSerial);
                    // The serial is cleared, so a reconnect needs CheckCOMPort again to report a
                    // serial.
                    _sensorModuleSerial = string.Empty;
                }
                else if (ActiveConnection == ACTIVECONNECTION.JALREVO)
                {
                    JalrevoDisconnectedEvent?.Invoke(this, _jalrevoModuleSerial);
                    _jalrevoModuleSerial = string.Empty;
                }

                ActiveConnection = ACTIVECONNECTION.NONE;
                _ring.Clear();
                SerialPort.Dispose();
            }
        }
    }
}
