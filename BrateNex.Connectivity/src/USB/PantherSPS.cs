/*
 * Discovers, connects to and talks with a Panther instrument over a serial port, turning incoming
 * bytes into typed packets and raising an event for each kind. Discovery opens short-lived ports
 * at 9600 baud, sends a GetCircuitBoard probe, waits 200 ms and reports each port whose reply
 * parses as a DataPacket. ConnectToPanther then opens the shared SerialPort at 115200 baud, hooks
 * PantherDataReceivedHandler, starts a 500 ms timer that tears down and reports a closed port, and
 * sends an ACK. The handler answers identity and host requests itself, assembles identity metadata
 * across chunks in a StringBuilder, and forwards other packets through the events.
 */
using BrateNex.ClassLibrary.InstrumentModels.Panther;
using BrateNex.Connectivity.Helpers;
using static BrateNex.Connectivity.Helpers.PacketTypes;
using static BrateNex.ClassLibrary.InstrumentModels.Panther.PantherEnums;
using System.IO.Ports;
using System.Text;
using System.Timers;

namespace BrateNex.Connectivity.USB
{
    public class PantherSPS : SerialPortService
    {
        #region Fields. 

        /// <summary>
        /// Polls the shared port every 500 ms once StartTimer runs; its Elapsed handler is attached
        /// in StartTimer and detached in StopTimer.
        /// </summary>
        private System.Timers.Timer _connectionCheckTimer = new System.Timers.Timer();
        /// <summary>
        /// Collects identity Data fragments across DataReceived calls until together they
        /// deserialize to PantherMetaData; it is cleared only after a successful parse.
        /// </summary>
        private StringBuilder strBuilder = new StringBuilder();
        /// <summary>
        /// Serial number given to ConnectToPanther; used as the ID in ACKs for circuit-board
        /// packets and passed to ExtractDataMessage.
        /// </summary>
        private string? _activeSerialNo;
        /// <summary>
        /// Latest parsed identity; it starts as an empty instance, so a HasClientConnected response
        /// that arrives before any identity reports default values.
        /// </summary>
        private PantherMetaData _pantherMetaData = new PantherMetaData();
        #endregion Fields.

        #region Properties

        /// <summary>
        /// Set only by ConnectToPanther; CheckCOMPort probes only the port whose name matches it,
        /// ignoring case.
        /// </summary>
        public string ActiveCOMPort { get; private set; }

        #endregion Properties

        #region Events.

        /// <summary>
        /// Carries the Data of the probe reply and the name of the port it came from.
        /// </summary>
        public event EventHandler<Tuple<string, string>>? PantherDiscoveredEvent = null;
        public event EventHandler<PantherMetaData>? PantherConnectedUSBEvent = null;
        public event EventHandler<CommandPacket>? PantherCommandReceivedEvent = null;
        public event EventHandler<ReceivedDataPacket>? PantherDataReceivedEvent = null;
        public event EventHandler<ResponsePacket>? PantherResponseReceivedEvent = null;
        /// <summary>
        /// Raised by the timer with null event args once the connected port is found closed.
        /// </summary>
        public event EventHandler? SerialPortDisconnected = null;

        #endregion Events.

        #region Public Methods.

        /// <summary>
        /// Check for Panther COM port via Identity Object.
        /// </summary>
        public async Task<bool> CheckCOMPort()
        {
            // Any exception, including one from opening, reading or parsing, falls to the empty
            // catch and the method returns false.
            try
            {

                // Distinct keeps a name that is listed twice from being probed twice.
                var ports = SerialPort.GetPortNames().Distinct();

                foreach (string port in ports)
                {
                    // For matching port not matching enumerated instrument.
                    if (port.Equals(ActiveCOMPort, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // The probe uses a separate, short-lived port at 9600 baud; the using
                        // declaration disposes it on every exit from this block, including the
                        // early returns.
                        using var _serialPort = new SerialPort(port)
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

                        var message = await new DataPacket()
                        {
                            Cmd = InstrumentCommand.GetCircuitBoard.ToString(),
                            Data = "WHORU?",
                            CRC16 = "0xABCD"
                        }.StringifyAsync();

                        _serialPort.Open();
                        // Stale bytes are dropped so that only the reply to this probe is read.
                        _serialPort.DiscardInBuffer();
                        _serialPort.Write(message);

                        // Fixed wait for the instrument to answer; a reply that arrives later than
                        // 200 ms counts as no reply.
                        await Task.Delay(200);

                        if (_serialPort.BytesToRead == 0)
                        {
                            return false;
                        }

                        // Reads only what has arrived so far; ReadAsync may also return fewer
                        // bytes than the buffer holds.
                        var buffer = new byte[_serialPort.BytesToRead];
                        await _serialPort.BaseStream.ReadAsync(buffer).ConfigureAwait(false);

                        var getMessage = System.Text.Encoding.ASCII.GetString(buffer);

                        if (!string.IsNullOrEmpty(getMessage))
                        {
                            // When the reply does not start with '{', everything before the first
                            // 'C' is cut and an opening brace, newline, tab and quote are
                            // prepended, so text like `xxCmd": ...` becomes `{\n\t"Cmd": ...`;
                            // with no 'C' at all, Substring(-1) throws and the catch returns
                            // false.
                            if (getMessage[0] != '{')
                            {
                                var index = getMessage.IndexOf("C", StringComparison.Ordinal);
                                getMessage = getMessage.Substring(index);
                                getMessage = getMessage.Insert(0, "{\n\t\"");
                            }

                            var packet = await PacketHelper.ExtractPacket(getMessage);

                            if (packet == null)
                            {
                                return false;
                            }

                            // Exact type match: only a DataPacket reply raises
                            // PantherDiscoveredEvent, while other packet types still reach the
                            // true return below.
                            if (packet.GetType() == typeof(DataPacket))
                            {
                                var dataPacket = packet as DataPacket;
                                //Success - Return true.
                                PantherDiscoveredEvent?.Invoke(this, new Tuple<string, string>(dataPacket.Data, port));
                            }
                        }

                        _serialPort.Close();

                        // True means the active port answered with a parseable packet, whether or
                        // not it was a DataPacket.
                        return true;
                    }
                }
            }
            catch
            {

            }

            // Reached when no listed port matches ActiveCOMPort, including when ActiveCOMPort is
            // still null.
            return false;
        }

        /// <summary>
        /// Look for Panther via COM Port.
        /// </summary>
        public async Task FindPantherCOMPort()
        {
            // Unlike CheckCOMPort, every listed port is probed and each responder raises
            // PantherDiscoveredEvent, so one call can fire several events.
            var ports = SerialPort.GetPortNames().Distinct();

            foreach (string port in ports)
            {
                // The try is per port: a port that is busy, times out or returns unparseable text
                // is skipped and the scan moves on to the next one.
                try
                {
                    using var _serialPort = new SerialPort(port)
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

                    var message = await new DataPacket()
                    {
                        Cmd = InstrumentCommand.GetCircuitBoard.ToString(),
                        Data = "WHORU?",
                        CRC16 = "0xABCD"
                    }.StringifyAsync();

                    _serialPort.Open();
                    _serialPort.DiscardInBuffer();
                    _serialPort.Write(message);

                    await Task.Delay(200);

                    // If no bytes have arrived after 200 ms, the port is closed without parsing.
                    if (_serialPort.BytesToRead > 0)
                    {
                        var buffer = new byte[_serialPort.BytesToRead];
                        await _serialPort.BaseStream.ReadAsync(buffer).ConfigureAwait(false);

                        var getMessage = System.Text.Encoding.ASCII.GetString(buffer);

                        if (!string.IsNullOrEmpty(getMessage))
                        {
                            if (getMessage[0] != '{')
                            {
                                var index = getMessage.IndexOf("C", StringComparison.Ordinal);
                                getMessage = getMessage.Substring(index);
                                getMessage = getMessage.Insert(0, "{\n\t\"");
                            }

                            var packet = await PacketHelper.ExtractPacket(getMessage);

                            if (packet == null)
                            {
                                // continue skips Close, but the using declaration still disposes
                                // the port.
                                continue;
                            }

                            if (packet.GetType() == typeof(DataPacket))
                            {
                                var dataPacket = packet as DataPacket;
                                PantherDiscoveredEvent?.Invoke(this, new Tuple<string, string>(dataPacket.Data, port));
                            }
                        }
                    }

                    _serialPort.Close();
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Connect to Panther via Serial Port.
        /// </summary>
        /// <param name="port"></param>
        /// <param name="serialNo"></param>
        public async Task<bool> ConnectToPanther(string port, string serialNo)
        {
            try
            {
                // The connection replaces the base class SerialPort at 115200 baud, faster than
                // the 9600 used for probing; the timeouts come from SerialPortService.
                SerialPort = new SerialPort(port)
                {
                    BaudRate = 115200,
                    Parity = Parity.None,
                    StopBits = StopBits.One,
                    DataBits = 8,
                    Handshake = Handshake.None,
                    RtsEnable = true,
                    WriteTimeout = WriteTimeout,
                    ReadTimeout = ReadTimeout,
                };

                _activeSerialNo = serialNo;
                ActiveCOMPort = port;

                SerialPort.Open();
                // The handler is attached after Open so that only the live connection is parsed;
                // the catch detaches it again.
                SerialPort.DataReceived += PantherDataReceivedHandler;

                var message = await new ResponsePacket()
                {
                    Cmd = InstrumentCommand.GetClientCommand.ToString(),
                    ID = serialNo,
                    Response = ResponseFormat.ACK.ToString(),
                }.StringifyAsync();

                // A 64-character packet gets CR LF appended; WriteToPanther then sees 66
                // characters and does not append them again.
                if (message.Length == 64)
                {
                    message += "\r\n";
                }

                // The timer starts before the first write, so a port that closes during the
                // handshake is still reported through SerialPortDisconnected.
                StartTimer();

                //Attempt to validate connection.
                await WriteToPanther(message);

                // True means the port opened and the ACK was attempted; WriteToPanther's result is
                // not checked and no reply is awaited.
                return true;
            }
            catch (Exception ex)
            {
                // Detaches the handler so a failed connect leaves no receiver on the port.
                SerialPort.DataReceived -= PantherDataReceivedHandler;
            }

            return false;
        }

        /// <summary>
        /// Disconnect from Panther
        /// </summary>
        public async Task<bool> DisconnectFromPanther(string message)
        {
            try
            {
                // The given message is written before the handler is detached and the port closed;
                // the result is false on every path.
                await WriteToPanther(message);
                SerialPort.DataReceived -= PantherDataReceivedHandler;
                SerialPort.Close();
            }
            catch
            {

            }

            return false;
        }

        /// <summary>
        /// Send command via SPS.
        /// </summary>
        /// <param name="message"></param>
        public async Task<bool> WriteToPanther(string message)
        {
            // The status is read once before writing; only SERIAL_PORT_CONNECTED allows a write,
            // and a null or closed port returns false.
            var status = CheckPortIsOpen();

            try
            {
                if (status == SerialPortCallback.SERIAL_PORT_CONNECTED)
                {
                    if (string.IsNullOrEmpty(message))
                    {
                        return false;
                    }

                    // Same 64-character rule as in ConnectToPanther: such a message gets CR LF,
                    // and shorter or longer messages are sent unchanged.
                    if (message.Length == 64)
                    {
                        message += "\r\n";
                    }

                    // Bytes use the port's own Encoding and go straight to BaseStream, so the
                    // port's NewLine setting is not added.
                    var buffer = SerialPort.Encoding.GetBytes(message);

                    await SerialPort.BaseStream.WriteAsync(buffer, 0, buffer.Length);
                    await SerialPort.BaseStream.FlushAsync();

                    return true;
                }
            }
            catch (Exception ex)
            {

            }

            return false;
        }


        #endregion Public Methods.

        #region Private Methods.

        /// <summary>
        /// String builder, for slow serial port, known issue, delayed message.
        /// </summary>
        private async Task StringBuildIdentity(ReceivedDataPacket dataPacket)
        {
            // The fragment is appended before parsing, so each call tries the whole text gathered
            // so far.
            strBuilder.Append(dataPacket.DataPacket.Data);

            try
            {
                // When the gathered text does not deserialize, the exception is swallowed and the
                // text stays in strBuilder for the next chunk.
                var identityPacket = await strBuilder.ToString().ToObjectAsync<PantherMetaData>();

                if (identityPacket != null && identityPacket.GetType() == typeof(PantherMetaData))
                {
                    _pantherMetaData = identityPacket;
                    strBuilder.Clear();
                }
            }
            catch (Exception ex)
            {

            }

            // The ACK is sent after every fragment, parsed or not, using the serial number carried
            // in the received packet.
            string message = await new ResponsePacket()
            {
                Cmd = InstrumentCommand.GetClientCommand.ToString(),
                ID = dataPacket.SerialNumber,
                Response = ResponseFormat.ACK.ToString()
            }.StringifyAsync();

            await WriteToPanther(message);
        }

        #endregion Private Methods.

        #region Timer Methods.

        /// <summary>
        /// Create and Start Timer.
        /// </summary>
        public void StartTimer()
        {
            // Elapsed is attached here and detached in StopTimer.
            _connectionCheckTimer.Interval = 500;
            _connectionCheckTimer.Elapsed += _connectionCheckTimer_Elapsed;
            _connectionCheckTimer.Start();
        }

        private void _connectionCheckTimer_Elapsed(object? sender, ElapsedEventArgs e)
        {
            // Elapsed runs on a thread-pool thread; when the port is found closed, the timer
            // stops, the handler is detached, the port is disposed and SerialPortDisconnected is
            // raised.
            if (SerialPort != null)
            {
                if (!SerialPort.IsOpen)
                {
                    StopTimer();

                    SerialPort.DataReceived -= PantherDataReceivedHandler;
                    SerialPort.Dispose();
                    SerialPortDisconnected?.Invoke(this, null);
                }
            }
        }

        private void StopTimer()
        {
            // Detaching before Stop matches the attach in StartTimer, so a later StartTimer does
            // not double the handler.
            _connectionCheckTimer.Elapsed -= _connectionCheckTimer_Elapsed;
            _connectionCheckTimer.Stop();
        }

        #endregion Timer Methods.

        //EventHandler
        private async void PantherDataReceivedHandler(object sender, SerialDataReceivedEventArgs e)
        {
            // Any exception in parsing or replying is swallowed; an async void handler leaves no
            // caller to receive it.
            try
            {
            if (SerialPort.BytesToRead == 0)
            {
                return;
            }

            // Takes whatever bytes are queued at this moment, so one message may arrive split
            // across several calls; the bytes are decoded as UTF-8 here, not as the ASCII used
            // when probing.
            var buffer = new byte[SerialPort.BytesToRead];
            await SerialPort.BaseStream.ReadAsync(buffer).ConfigureAwait(false);

            var message = Encoding.UTF8.GetString(buffer);

            // Same repair as in discovery, but text with no 'C' is dropped instead of throwing.
            if (message[0] != '{')
            {
                var index = message.IndexOf("C", StringComparison.Ordinal);

                if (index < 0)
                {
                    return;
                }

                message = message.Substring(index);
                message = message.Insert(0, "{\n\t\"");
            }

            // Text that does not parse gives null, and that chunk is ignored.
            var packet = await PacketHelper.ExtractPacket(message);

            if (packet != null)
            {
                if (packet.GetType() == typeof(DataPacket))
                {
                    var datapacket = packet as DataPacket;

                    //Look for Identity - DataPacket
                    if (datapacket.Cmd == InstrumentCommand.GetCircuitBoard.ToString())
                    {
                        // A circuit-board DataPacket is answered with an ACK that carries the
                        // connected serial number, and it is not forwarded.
                        string messageAck = await new ResponsePacket()
                        {
                            Cmd = InstrumentCommand.GetClientCommand.ToString(),
                            ID = _activeSerialNo,
                            Response = ResponseFormat.ACK.ToString()
                        }.StringifyAsync();

                        await WriteToPanther(messageAck);

                        return;

                    }
                    else
                    {
                        // Other DataPackets are matched against _activeSerialNo, and a null result
                        // is dropped.
                        var dataMessage = PacketHelper.ExtractDataMessage(packet as DataPacket, _activeSerialNo);

                        if (dataMessage != null)
                        {
                            //Check if identity object, then build string, because slow COM port....
                            if (dataMessage.DataPacket.Cmd == InstrumentCommand.GetClientCommand.ToString())
                            {
                                // Identity chunks go to StringBuildIdentity, which ACKs them, and
                                // are not raised as data.
                                await StringBuildIdentity(dataMessage);
                                return;
                            }

                            // Any other data reaches subscribers as a ReceivedDataPacket.
                            PantherDataReceivedEvent?.Invoke(this, dataMessage);
                        }
                    }

                }
                //CommandPacket - Client Connected.
                else if (packet.GetType() == typeof(CommandPacket))
                {
                    var commandPacket = packet as CommandPacket;

                    if (commandPacket != null)
                    {
                        // Command packets are forwarded unchanged.
                        PantherCommandReceivedEvent?.Invoke(this, commandPacket);
                    }
                }
                else if (packet.GetType() == typeof(ResponsePacket))
                {
                    var commandPacket = packet as ResponsePacket;

                    if (commandPacket != null)
                    {
                        // A HasClientConnected response reports the stored metadata,
                        // GetHostCommand is answered with a HasClientConnected command, and any
                        // other response is forwarded.
                        if (commandPacket.Cmd == InstrumentCommand.HasClientConnected.ToString())
                        {
                            PantherConnectedUSBEvent?.Invoke(this, _pantherMetaData);
                            return;

                        }
                        else if (commandPacket.Cmd == InstrumentCommand.GetHostCommand.ToString())
                        {
                            // Built from _pantherMetaData, so the serial number and type it sends
                            // come from the last completed identity, or are defaults if there is
                            // none.
                            string messageAck = await new CommandPacket()
                            {
                                Cmd = InstrumentCommand.HasClientConnected.ToString(),
                                ID = _pantherMetaData.SerialNumber,
                                InstrumentType = _pantherMetaData.InstrumentType.ToString()
                            }.StringifyAsync();

                            await WriteToPanther(messageAck);

                            return;
                        }

                        PantherResponseReceivedEvent?.Invoke(this, commandPacket);
                    }
                }
            }
            }
            catch
            {

            }
        }

        //EventHandler
        private void PantherPinChangedHandler(object sender, SerialPinChangedEventArgs e)
        {

        }

        //EventHandler
        private void PantherErrorReceivedHandler(object sender, SerialErrorReceivedEventArgs e)
        {

        }
    }
}
