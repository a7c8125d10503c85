/*
 * Talks Modbus RTU over a serial line through NModbus to a sensor board. It reads and writes the
 * board's holding registers and maps register blocks onto board info, settings, calibration and
 * telemetry models. Most methods open a new SerialPort from the Port* properties, build an RTU
 * master, send one request and dispose both. OpenPort, ReadSensors and ClosePort instead share one
 * port and master kept in fields. Each 32-bit integer or float spans two registers, high word
 * first: ConvertValueToUShortArray splits values for writing, and ModbusUtility.GetUInt32 and
 * GetSingle join them when reading. Request errors are caught in the calling method and become a
 * fallback return of 0, -200, null or false.
 */
using BrateNex.ClassLibrary.InstrumentModels.ConnectION;
using NModbus;
using NModbus.Serial;
using NModbus.Utility;
using System.Globalization;
using System.IO.Ports;

namespace BrateNex.Connectivity.Modbus
{
    /// <summary>
    /// The constructor does no setup, so the four Port* properties must be set before any call. The
    /// long-lived port, transport, master and factory fields are used only by OpenPort, ClosePort
    /// and ReadSensors; the per-call methods build and dispose their own.
    /// </summary>
    public class ConnectIONModbusService
    {
        /// <summary>
        /// Created by OpenPort and reused by ReadSensors, which reopens it after ClosePort or a
        /// failed read has closed it. It stays null until OpenPort reaches the SerialPort
        /// constructor.
        /// </summary>
        private SerialPort SPS;
        private IModbusRtuTransport transport;
        /// <summary>
        /// Built from transport, which wraps SPS. Only ReadSensors calls it, so OpenPort must have
        /// completed before the first sensor read.
        /// </summary>
        private IModbusSerialMaster master;
        /// <summary>
        /// Kept from OpenPort; the per-call methods create a local factory of their own instead of
        /// using this one.
        /// </summary>
        private NModbus.ModbusFactory factory;

        #region [Startup]

        #region [Public Properties]

        /// <summary>
        /// The four port settings are read again on every per-call request, so a change takes
        /// effect on the next call. For the shared port they apply only when OpenPort runs again.
        /// </summary>
        public int PortBaudRate { get; set; }

        public string? PortCOMName { get; set; }

        public StopBits PortStopBits { get; set; }

        public Parity PortParity { get; set; }

        /// <summary>
        /// Timeouts in milliseconds. The shared port from OpenPort uses its own 250 ms values
        /// instead.
        /// </summary>
        private int _writeTimeout = 1000;
        private int _readTimeout = 1000;

        #endregion [Public Properties]

        public ConnectIONModbusService()
        {

        }

        /// <summary>
        /// Builds the shared port with 250 ms timeouts and DTR and RTS lowered, opens it, then
        /// layers an RTU transport and master on it for ReadSensors. Calling it again replaces all
        /// four fields with new objects.
        /// </summary>
        public void OpenPort()
        {
            // Any exception from opening the port or building the stack is discarded. Fields
            // assigned before the failure keep their new values, and the rest keep their earlier
            // ones.
            try
            {
                SPS = new SerialPort(PortCOMName)
                {
                    BaudRate = PortBaudRate,
                    Parity = PortParity,
                    StopBits = PortStopBits,
                    RtsEnable = false,
                    DtrEnable = false,
                    WriteTimeout = 250,
                    ReadTimeout = 250,
                };

                if(!SPS.IsOpen)
                {
                    SPS.Open();
                }

                factory = new NModbus.ModbusFactory();

                // The master reaches SPS only through this transport, so when ReadSensors reopens
                // SPS the same master works again without being rebuilt.
                transport = factory.CreateRtuTransport(SPS);

                master = factory.CreateMaster(transport);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Closes only the shared port; transport and master stay assigned, and ReadSensors reopens
        /// SPS on its next call. Before OpenPort has set SPS, the call ends in the empty catch and
        /// does nothing.
        /// </summary>
        public void ClosePort()
        {
            try
            {
                SPS.Close();    
            }
            catch
            {

            }
        }

        #endregion [Startup]

        #region [Modbus Read functions standardised]

        /// <summary>
        /// Reads two registers from address and joins them with the first as the high word. For
        /// example, registers 0x0001 and 0x0002 give 0x00010002, that is 65538. Returns 0 when the
        /// request fails or the reply is empty, and a caller cannot tell that apart from a stored
        /// 0.
        /// </summary>
        public async Task<uint> ReadRtuLongHoldingRegister(byte slaveID, ConnectIONModbusAddress address)
        {
            try
            {
                // The port is disposed when the block ends, including on an exception, so the COM
                // port is released before the method returns.
                using (SerialPort port = new SerialPort(PortCOMName))
                {
                    port.BaudRate = PortBaudRate;
                    port.Parity = PortParity;
                    port.StopBits = PortStopBits;
                    // The per-call read ports set these timeouts. The write ports keep
                    // SerialPort's default timeouts.
                    port.WriteTimeout = _writeTimeout;
                    port.ReadTimeout = _readTimeout;

                    // A newly constructed SerialPort is not open yet, so Open runs on every call.
                    if (!port.IsOpen)
                    {
                        port.Open();
                    }

                    var factory = new NModbus.ModbusFactory();

                    using(var master = factory.CreateRtuMaster(port))
                    {
                        // Allows one retry after a failed or timed-out exchange before the
                        // exception reaches the catch.
                        master.Transport.Retries = 1;

                        var holdingREG = await master.ReadHoldingRegistersAsync(slaveID, (ushort) address, 2);

                        if (holdingREG.Any())
                        {
                            return ModbusUtility.GetUInt32(holdingREG[0], holdingREG[1]);
                        }
                    }
                }
            }
            catch(Exception ex)
            {

            }

            return 0;
        }

        /// <summary>
        /// Reads a single register and returns it unchanged, or 0 on any failure or empty reply.
        /// </summary>
        public async Task<ushort> ReadRtuSingleHoldingRegister(byte slaveID, ConnectIONModbusAddress address)
        {
            try
            {
                using (SerialPort port = new SerialPort(PortCOMName))
                {
                    port.WriteTimeout = _writeTimeout;
                    port.ReadTimeout = _readTimeout;
                    port.BaudRate = PortBaudRate;
                    port.Parity = PortParity;
                    port.StopBits = PortStopBits;
                    // DTR and RTS are raised here and in the block reads. OpenPort lowers them,
                    // and the 32-bit read and all writes leave them at SerialPort's defaults.
                    port.DtrEnable = true;
                    port.RtsEnable = true;

                    if(!port.IsOpen) 
                    { 
                        port.Open();
                    }

                    var factory = new NModbus.ModbusFactory();

                    using(var master = factory.CreateRtuMaster(port))
                    {
                        master.Transport.Retries = 1;

                        var holdingREG = await master.ReadHoldingRegistersAsync(slaveID, (ushort) address, 1);

                        if(holdingREG.Any())
                        {
                            return Convert.ToUInt16(holdingREG[0]);
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }

            return 0;
        }

        /// <summary>
        /// Reads two registers and rebuilds an IEEE 754 single with the first as the high word. For
        /// example, 0x3F80 followed by 0x0000 gives 1.0. Unlike the integer reads, failure returns
        /// -200 rather than 0.
        /// </summary>
        public async Task<float> ReadRtuFloatHoldingRegister(byte slaveID, ConnectIONModbusAddress address)
        {
            try
            {
                using (SerialPort port = new SerialPort(PortCOMName))
                {
                    port.WriteTimeout = _writeTimeout;
                    port.ReadTimeout = _readTimeout;
                    port.BaudRate = PortBaudRate;
                    port.Parity = PortParity;
                    port.StopBits = PortStopBits;
                    port.DtrEnable = true;
                    port.RtsEnable = true;

                    if (!port.IsOpen)
                    {
                        port.Open();
                    }

                    var factory = new NModbus.ModbusFactory();

                    using (var master = factory.CreateRtuMaster(port))
                    {
                        master.Transport.Retries = 1;

                        var holdingREG = await master.ReadHoldingRegistersAsync(slaveID, (ushort)address, 2);

                        if (holdingREG.Any())
                        {
                            return ModbusUtility.GetSingle(holdingREG[0], holdingREG[1]);
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }

            return (float)-200.0;
        }

        #endregion [Modbus Read functions standardised]    

        #region [ConnectIONBoard Read]

        /// <summary>
        /// Uses the per-call 32-bit read of the serial-number registers and returns the value as
        /// decimal text, so 65538 becomes "65538". That read returns 0 on failure, so a stored
        /// serial of 0 is also reported as null.
        /// </summary>
        public async Task<string?> ReadSerialNo(byte slaveID)
        {
            try
            {
                var serialNo = await ReadRtuLongHoldingRegister(slaveID, ConnectIONModbusAddress.SerialNumberRegister);

                if(serialNo > 0)
                {
                    return serialNo.ToString();
                }
            }
            catch(Exception ex)
            {

            }

            return null;
        }

        /// <summary>
        /// Fetches the eight-register identity block from address 0 in one request. It splits it as
        /// serial at 0-1, batch at 2-3, production date at 4-5, hardware version at 6 and firmware
        /// version at 7, matching the enum entries for those registers. Returns null if the request
        /// fails or the reply is empty.
        /// </summary>
        public async Task<ConnectIONBoardInfoModel?> ReadBoardInfo(byte slaveID)
        {
            try
            {
                using (SerialPort port = new SerialPort(PortCOMName))
                {
                    port.WriteTimeout = _writeTimeout;
                    port.ReadTimeout = _readTimeout;
                    port.BaudRate = PortBaudRate;
                    port.Parity = PortParity;
                    port.StopBits = PortStopBits;
                    port.DtrEnable = true;
                    port.RtsEnable = true;

                    if (!port.IsOpen)
                    {
                        port.Open();
                    }

                    var factory = new NModbus.ModbusFactory();

                    using (var master = factory.CreateRtuMaster(port))
                    {
                        master.Transport.Retries = 1;

                        var holdingREG = await master.ReadHoldingRegistersAsync(slaveID, (ushort)ConnectIONModbusAddress.SerialNumberRegister, 8);

                        if (holdingREG.Any())
                        {
                            ConnectIONBoardInfoModel model = new ConnectIONBoardInfoModel();

                            // Under C#'s default unchecked context these int casts keep the bit
                            // pattern, so a stored value of 0x80000000 becomes -2147483648.
                            model.SerialNo = (int)ModbusUtility.GetUInt32(holdingREG[0], holdingREG[1]);
                            model.BatchNo = (int)ModbusUtility.GetUInt32(holdingREG[2], holdingREG[3]);

                            uint proddate = ModbusUtility.GetUInt32(holdingREG[4], holdingREG[5]);

                            // The date is stored as the decimal digits ddMMyyyy. A day below 10
                            // has no leading zero in the number, so the string is padded to eight
                            // digits. If the exact match fails, ProdDate is left unset.
                            if (DateTime.TryParseExact(proddate.ToString("D8"), "ddMMyyyy", CultureInfo.InvariantCulture,
                                DateTimeStyles.None, out DateTime prodDate))
                            {
                                model.ProdDate = prodDate;
                            }

                            // Both versions are single raw register values with no further
                            // decoding.
                            model.HardwareVersion = holdingREG[6];
                            model.FirmwareVersion = holdingREG[7];

                            return model;
                        }
                    }
                }
            }
            catch(Exception ex)
            {

            }

            return null;
        }

        /// <summary>
        /// Method to read the settings for the board and the sensor
        /// </summary>
        /// <param name="slaveID">Board slaveID address</param>
        /// <returns>ConnectIONSettingsModel object</returns>
        public async Task<ConnectIONSettingsModel?> ReadSettings(byte slaveID)
        {
            try
            {
                using (SerialPort port = new SerialPort(PortCOMName))
                {
                    port.WriteTimeout = _writeTimeout;
                    port.ReadTimeout = _readTimeout;
                    port.BaudRate = PortBaudRate;
                    port.Parity = PortParity;
                    port.StopBits = PortStopBits;
                    port.DtrEnable = true;
                    port.RtsEnable = true;

                    if (!port.IsOpen)
                    {
                        port.Open();
                    }

                    var factory = new NModbus.ModbusFactory();

                    using (var master = factory.CreateRtuMaster(port))
                    {
                        master.Transport.Retries = 1;

                        // One request covers the fifteen registers 0x0B through 0x19 (addresses 11
                        // to 25). WriteRtuSettingsToBoard writes the same block in the same order,
                        // so a field added or moved here must move there too.
                        var holdingREG = await master.ReadHoldingRegistersAsync(slaveID, (ushort)ConnectIONModbusAddress.SensorTypeRegister, 15);

                        if (holdingREG.Any())
                        {
                            ConnectIONSettingsModel model = new ConnectIONSettingsModel();

                            model.SensorType = (int)holdingREG[0]; // Address 11

                            model.ResponseFactor = ModbusUtility.GetSingle(holdingREG[1], holdingREG[2]); // Address 12/13

                            model.SensorMaximum = ModbusUtility.GetSingle(holdingREG[3], holdingREG[4]); // Address 14/15

                            // Convert.ToBoolean treats any non-zero register as true, while the
                            // write side stores only 1 or 0.
                            model.OverrideSensorMaximum = Convert.ToBoolean(holdingREG[5]); // Address 16

                            model.AlarmThreshold = ModbusUtility.GetSingle(holdingREG[6], holdingREG[7]); // Address 17/18

                            model.AlarmLatching = Convert.ToBoolean(holdingREG[8]); // Address 19

                            model.LEDConfig = (int)holdingREG[9]; // Address 20

                            // The byte casts here and below keep only the low eight bits of the
                            // register, so 0x0103 becomes 3.
                            model.ModbusSlaveAddress = (byte)holdingREG[10]; // Address 21

                            // The baud rate is kept as the raw register value rather than being
                            // mapped to a port speed.
                            model.BaudRate = holdingREG[11]; // Address 22

                            model.I2CSlaveAddress = (byte)holdingREG[12]; // Address 23

                            model.Parity = (byte)holdingREG[13]; // Address 24

                            model.StopBits = (byte)holdingREG[14]; // Address 25

                            return model;
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }

            return null;
        }

        public async Task<ConnectIONCalibrationModel?> ReadCalibration(byte slaveID)
        {
            try
            {
                using (SerialPort port = new SerialPort(PortCOMName))
                {
                    port.WriteTimeout = _writeTimeout;
                    port.ReadTimeout = _readTimeout;
                    port.BaudRate = PortBaudRate;
                    port.Parity = PortParity;
                    port.StopBits = PortStopBits;
                    port.DtrEnable = true;
                    port.RtsEnable = true;

                    if (!port.IsOpen)
                    {
                        port.Open();
                    }

                    var factory = new NModbus.ModbusFactory();

                    using (var master = factory.CreateRtuMaster(port))
                    {
                        master.Transport.Retries = 1;

                        // Reads 22 registers from 0x1C (addresses 28 to 49): a two-register date
                        // followed by ten two-register floats. WriteRtuCalibrationToBoard sends
                        // the same 22 values from the same start, so both layouts must change
                        // together.
                        var holdingREG = await master.ReadHoldingRegistersAsync(slaveID, (ushort)ConnectIONModbusAddress.CalibrationDateRegister, 22);

                        if (holdingREG.Any())
                        {
                            // yyyyMMdd is tried first and matches what WriteRtuCalibrationToBoard
                            // stores. ddMMyyyy also accepts the digit order ReadBoardInfo uses for
                            // the production date, padded to eight digits the same way. If neither
                            // matches, CalibrationDate is left unset.
                            string[] formats = {
                                "yyyyMMdd", "ddMMyyyy"
                            };

                            ConnectIONCalibrationModel model = new ConnectIONCalibrationModel();

                            // A stored 0 formats as 00000000, which matches neither format, so
                            // CalibrationDate is left unset in that case.
                            uint calDate = ModbusUtility.GetUInt32(holdingREG[0], holdingREG[1]); // Address 28

                            if (DateTime.TryParseExact(calDate.ToString("D8"), formats, CultureInfo.InvariantCulture,
                                DateTimeStyles.None, out DateTime prodDate))
                            {
                                model.CalibrationDate = prodDate;
                            }

                            model.CalibrationResponseFactor = ModbusUtility.GetSingle(holdingREG[2], holdingREG[3]); // Address 30

                            model.ZeroResponse = ModbusUtility.GetSingle(holdingREG[4], holdingREG[5]); // Address 32

                            model.Span1 = ModbusUtility.GetSingle(holdingREG[6], holdingREG[7]); // Address 34

                            model.Span1Response = ModbusUtility.GetSingle(holdingREG[8], holdingREG[9]); // Address 36

                            model.Span2 = ModbusUtility.GetSingle(holdingREG[10], holdingREG[11]); // Address 38

                            model.Span2Response = ModbusUtility.GetSingle(holdingREG[12], holdingREG[13]); // Address 40

                            model.Span3 = ModbusUtility.GetSingle(holdingREG[14], holdingREG[15]); // Address 42

                            model.Span3Response = ModbusUtility.GetSingle(holdingREG[16], holdingREG[17]); // Address 44

                            model.Span4 = ModbusUtility.GetSingle(holdingREG[18], holdingREG[19]); // Address 46

                            model.Span4Response = ModbusUtility.GetSingle(holdingREG[20], holdingREG[21]); // Address 48

                            return model;
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }

            return null;
        }

        /// <summary>
        /// Reads 19 registers from 0x34 (addresses 52 to 70): nine two-register floats, then the
        /// DAC data register taken as one raw value. Returns null on failure or an empty reply.
        /// </summary>
        public async Task<ConnectIONTelemetryModel?> ReadTelemetry(byte slaveID)
        {
            try
            {
                using (SerialPort port = new SerialPort(PortCOMName))
                {
                    port.WriteTimeout = _writeTimeout;
                    port.ReadTimeout = _readTimeout;
                    port.BaudRate = PortBaudRate;
                    port.Parity = PortParity;
                    port.StopBits = PortStopBits;
                    port.DtrEnable = true;
                    port.RtsEnable = true;

                    if (!port.IsOpen)
                    {
                        port.Open();
                    }

                    var factory = new NModbus.ModbusFactory();

                    using (var master = factory.CreateRtuMaster(port))
                    {
                        master.Transport.Retries = 1;

                        var holdingREG = await master.ReadHoldingRegistersAsync(slaveID, (ushort)ConnectIONModbusAddress.SensormVValueRegister, 19);

                        if (holdingREG.Any())
                        {
                            return new ConnectIONTelemetryModel()
                            {
                                SensormV = (float)Math.Round(ModbusUtility.GetSingle(holdingREG[0], holdingREG[1]), 3), // Address 52
                                SensorPPB = (float)Math.Round(ModbusUtility.GetSingle(holdingREG[2], holdingREG[3]), 3), // Address 54
                                Temperature = ModbusUtility.GetSingle(holdingREG[4], holdingREG[5]), // Address 56
                                Humidity = ModbusUtility.GetSingle(holdingREG[6], holdingREG[7]), // Address 58
                                Pressure = ModbusUtility.GetSingle(holdingREG[8], holdingREG[9]), // Address 60
                                Current4mA = ModbusUtility.GetSingle(holdingREG[10], holdingREG[11]), // Address 62
                                Current20mA = ModbusUtility.GetSingle(holdingREG[12], holdingREG[13]), // Address 64
                                CurrentSensitivity = ModbusUtility.GetSingle(holdingREG[14], holdingREG[15]), // Address 66
                                DACValue = ModbusUtility.GetSingle(holdingREG[16], holdingREG[17]), // Address 68
                                DACData = holdingREG[18] // Address 70
                            };
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }

            return null;
        }

        /// <summary>
        /// Reads only the first ten telemetry registers (addresses 52 to 61) over the shared master
        /// from OpenPort. It fills mV, PPB, temperature, humidity and pressure, and leaves the
        /// current-loop and DAC fields at their defaults. It depends on OpenPort having set SPS and
        /// master.
        /// </summary>
        public async Task<ConnectIONTelemetryModel?> ReadSensors(byte slaveID)
        {
            try
            {
                // Reopens the shared port after ClosePort or after an earlier failure here closed
                // it. The master still wraps this same SerialPort object.
                if(!SPS.IsOpen)
                {
                    SPS.Open();
                }

                var holdingREG = await master.ReadHoldingRegistersAsync(slaveID, (ushort)ConnectIONModbusAddress.SensormVValueRegister, 10);

                if (holdingREG.Any())
                {
                    return new ConnectIONTelemetryModel()
                    {
                        SensormV = (float)Math.Round(ModbusUtility.GetSingle(holdingREG[0], holdingREG[1]), 3), // Address 52
                        SensorPPB = (float)Math.Round(ModbusUtility.GetSingle(holdingREG[2], holdingREG[3]), 3), // Address 54
                        Temperature = ModbusUtility.GetSingle(holdingREG[4], holdingREG[5]), // Address 56
                        Humidity = ModbusUtility.GetSingle(holdingREG[6], holdingREG[7]), // Address 58
                        Pressure = ModbusUtility.GetSingle(holdingREG[8], holdingREG[9]), // Address 60
                    };
                }
            }
            catch (Exception ex)
            {
                // After a failure the shared port is closed and the method waits 50 ms before
                // returning null. The IsOpen check above then reopens the port on the next call.
                SPS.Close();

                await Task.Delay(50);
            }

            return null;
        }

        #endregion [ConnectIONBoard Read]

        #region [Modbus Write functions]

        /// <summary>
        /// Writes the byte zero-extended into one register, so 1 becomes 0x0001, using the
        /// multiple-register write with a one-element array. Returns true once the write completes
        /// without an exception and false otherwise. SetOperationMode and SaveConfig both go
        /// through this method.
        /// </summary>
        public async Task<bool> WriteRtuByteHoldingRegister(byte slaveID, ConnectIONModbusAddress address, byte value)
        {
            try
            {
                using (SerialPort port = new SerialPort(PortCOMName))
                {
                    port.BaudRate = PortBaudRate;
                    port.Parity = PortParity;
                    port.StopBits = PortStopBits;

                    if (!port.IsOpen)
                    {
                        port.Open();
                    }

                    var factory = new NModbus.ModbusFactory();

                    using (var master = factory.CreateRtuMaster(port))
                    {
                        ushort[] registers = new ushort[1];

                        registers[0] = value;

                        master.Transport.Retries = 1;

                        await master.WriteMultipleRegistersAsync(slaveID, (ushort)address, registers);

                        return true;
                    }
                }
            }
            catch (Exception ex)
            {

            }

            return false;
        }

        /// <summary>
        /// Splits the value into two registers, high word first, and writes both from address. For
        /// example, 65538 goes out as 0x0001, 0x0002, which ReadRtuLongHoldingRegister joins back
        /// into 65538.
        /// </summary>
        public async Task<bool> WriteRtuUInt32HoldingRegister(byte slaveID, ConnectIONModbusAddress address, uint value)
        {
            try
            {
                using (SerialPort port = new SerialPort(PortCOMName))
                {
                    port.BaudRate = PortBaudRate;
                    port.Parity = PortParity;
                    port.StopBits = PortStopBits;

                    if (!port.IsOpen)
                    {
                        port.Open();
                    }

                    var factory = new NModbus.ModbusFactory();

                    using (var master = factory.CreateRtuMaster(port))
                    {

                        List<ushort> values = new List<ushort>();

                        master.Transport.Retries = 1;

                        values.AddRange(ConvertValueToUShortArray(value));

                        await master.WriteMultipleRegistersAsync(slaveID, (ushort)address, values.ToArray());

                        return true;
                    }
                }
            }
            catch (Exception ex)
            {

            }

            return false;
        }

        /// <summary>
        /// Writes a float as two registers, high word first. For example, 1.0f goes out as 0x3F80,
        /// 0x0000, which ReadRtuFloatHoldingRegister turns back into 1.0.
        /// </summary>
        public async Task<bool> WriteRtuFloatHoldingRegister(byte slaveID, ConnectIONModbusAddress address, float value)
        {
            try
            {
                using (SerialPort port = new SerialPort(PortCOMName))
                {
                    port.BaudRate = PortBaudRate;
                    port.Parity = PortParity;
                    port.StopBits = PortStopBits;

                    if (!port.IsOpen)
                    {
                        port.Open();
                    }

                    var factory = new NModbus.ModbusFactory();

                    using (var master = factory.CreateRtuMaster(port))
                    {
                        ushort[] toArray = ConvertValueToUShortArray(value);

                        master.Transport.Retries = 1;

                        await master.WriteMultipleRegistersAsync(slaveID, (ushort)address, toArray);

                        return true;
                    }
                }
            }
            catch (Exception ex)
            {

            }

            return false;
        }

        #endregion [Modbus Write functions]

        /// <summary>
        /// Builds the whole calibration block and writes it in one request from 0x1C, in the order
        /// ReadCalibration parses. It uses the blocking write and wraps the outcome in a completed
        /// Task, so the calling thread is held for the whole exchange even when the result is
        /// awaited.
        /// </summary>
        public Task<bool> WriteRtuCalibrationToBoard(byte slaveID, ConnectIONCalibrationModel model)
        {
            try
            {
                using (SerialPort port = new SerialPort(PortCOMName))
                {
                    port.BaudRate = PortBaudRate;
                    port.Parity = PortParity;
                    port.StopBits = PortStopBits;

                    if (!port.IsOpen)
                    {
                        port.Open();
                    }

                    var factory = new NModbus.ModbusFactory();

                    using (var master = factory.CreateRtuMaster(port))
                    {
                        master.Transport.Retries = 1;

                        List<ushort> values = new List<ushort>();

                        // The date becomes its eight yyyyMMdd digits parsed as one integer, which
                        // fits in a uint for any four-digit year. That integer is then split into
                        // two registers like any other 32-bit value.
                        string calDate = model.CalibrationDate.ToString("yyyyMMdd");

                        uint date = uint.Parse(calDate);

                        values.AddRange(ConvertValueToUShortArray(date));

                        // Each value is cast to float so the generic converter takes its float
                        // branch and adds exactly two registers. A double passed without the cast
                        // would add four registers and shift every later field.
                        ushort[] calRespFactor = ConvertValueToUShortArray((float)model.CalibrationResponseFactor);

                        values.AddRange(calRespFactor);

                        ushort[] zeroResponse = ConvertValueToUShortArray((float)model.ZeroResponse);

                        values.AddRange(zeroResponse);

                        ushort[] span1 = ConvertValueToUShortArray((float)model.Span1);

                        values.AddRange(span1);

                        ushort[] span1Resp = ConvertValueToUShortArray((float)model.Span1Response);

                        values.AddRange(span1Resp);

                        ushort[] span2 = ConvertValueToUShortArray((float)model.Span2);

                        values.AddRange(span2);

                        ushort[] span2Resp = ConvertValueToUShortArray((float)model.Span2Response);

                        values.AddRange(span2Resp);

                        ushort[] span3 = ConvertValueToUShortArray((float)model.Span3);

                        values.AddRange(span3);

                        ushort[] span3Resp = ConvertValueToUShortArray((float)model.Span3Response);

                        values.AddRange(span3Resp);

                        ushort[] span4 = ConvertValueToUShortArray((float)model.Span4);

                        values.AddRange(span4);

                        ushort[] span4Resp = ConvertValueToUShortArray((float)model.Span4Response);

                        values.AddRange(span4Resp);

                        // The block totals 2 + 10 × 2 = 22 registers, the same count
                        // ReadCalibration requests.
                        master.WriteMultipleRegisters(slaveID, (ushort)ConnectIONModbusAddress.CalibrationDateRegister, values.ToArray());

                        return Task.FromResult(true);
                    }
                }
            }
            catch (Exception ex)
            {

            }

            return Task.FromResult(false);
        }

        /// <summary>
        /// Writes the settings block at 0x0B in the order ReadSettings parses it. Like the
        /// calibration write, it runs synchronously behind a completed Task.
        /// </summary>
        public Task<bool> WriteRtuSettingsToBoard(byte slaveID, ConnectIONSettingsModel model)
        {
            try
            {
                using (SerialPort port = new SerialPort(PortCOMName))
                {
                    port.BaudRate = PortBaudRate;
                    port.Parity = PortParity;
                    port.StopBits = PortStopBits;

                    if (!port.IsOpen)
                    {
                        port.Open();
                    }

                    var factory = new NModbus.ModbusFactory();

                    using (var master = factory.CreateRtuMaster(port))
                    {
                        master.Transport.Retries = 1;

                        List<ushort> values = new List<ushort>();

                        // Casting to byte keeps the low eight bits before the value is widened
                        // into a register, so 258 is written as 2. The same applies to the LED,
                        // slave and I2C address values below.
                        values.Add((byte)model.SensorType);

                        values.AddRange(ConvertValueToUShortArray((float)((float)model.ResponseFactor)));

                        values.AddRange(ConvertValueToUShortArray((float)model.SensorMaximum));

                        // Flags are stored as 1 or 0, which ReadSettings reads back as true or
                        // false.
                        values.Add(model.OverrideSensorMaximum == true ? (byte)1 : (byte)0);

                        values.AddRange(ConvertValueToUShortArray((float)model.AlarmThreshold));

                        values.Add(model.AlarmLatching == true ? (byte)1 : (byte)0);

                        values.Add((byte)model.LEDConfig);

                        values.Add((byte)model.ModbusSlaveAddress);

                        values.Add(model.BaudRate);

                        values.Add((byte)model.I2CSlaveAddress);

                        values.Add(model.Parity);

                        values.Add(model.StopBits);

                        // The block totals 1 + 2 + 2 + 1 + 2 + 1 + 1 + 1 + 1 + 1 + 1 + 1 = 15
                        // registers, the count ReadSettings requests.
                        master.WriteMultipleRegisters(slaveID, (ushort)ConnectIONModbusAddress.SensorTypeRegister, values.ToArray());

                        return Task.FromResult(true);
                    }
                }
            }
            catch (Exception ex)
            {

            }

            return Task.FromResult(false);
        }

        /// <summary>
        /// Writes a fixed passcode as a single register at 0xF1 and returns true once the write
        /// completes. It runs synchronously behind a completed Task.
        /// </summary>
        public Task<bool> WriteUnlockPasscode(byte slaveID)
        {
            try
            {
                using (SerialPort port = new SerialPort(PortCOMName))
                {
                    port.BaudRate = PortBaudRate;
                    port.Parity = PortParity;
                    port.StopBits = PortStopBits;

                    if (!port.IsOpen)
                    {
                        port.Open();
                    }

                    ushort pscode = (ushort)215;

                    var factory = new NModbus.ModbusFactory();

                    using (var master = factory.CreateRtuMaster(port))
                    {
                        master.Transport.Retries = 1;

                        List<ushort> values = new List<ushort>();

                        values.Add(pscode);

                        master.WriteMultipleRegisters(slaveID, (ushort)ConnectIONModbusAddress.PasscodeAreaRegister, values.ToArray());

                        return Task.FromResult(true);
                    }
                }
            }
            catch (Exception ex)
            {

            }

            return Task.FromResult(false);
        }

        #region [ConnectION functions]

        /// <summary>
        /// Writes the mode's numeric value to the operation-mode register at 0x52, so CONFIG is
        /// written as 1. Failures already come back as false from the byte write.
        /// </summary>
        public async Task<bool> SetOperationMode(byte slaveID, WorkingModes mode)
        {
            try
            {
                return await WriteRtuByteHoldingRegister(slaveID, ConnectIONModbusAddress.OperationModeRegister, (byte) mode);
            }
            catch (Exception ex)
            {

            }

            return false;
        }

        /// <summary>
        /// Returns true exactly when writing NORMAL (0) to the operation-mode register succeeds.
        /// </summary>
        public async Task<bool> SaveConfig(byte slaveID)
        {
            // Turn off CONFIG mode and return to NORMAL

            try
            {
                var isPossible = await WriteRtuByteHoldingRegister(slaveID, ConnectIONModbusAddress.OperationModeRegister,
                (byte)WorkingModes.NORMAL);

                if (isPossible)
                {
                    return true;
                }

                return false; //we cant save
            }
            catch (Exception ex)
            {

            }

            return false;

        }

        #endregion [ConnectION functions]

        #region [Supporting functions]

        // Function to convert a value to an array of ushorts
        private ushort[] ConvertValueToUShortArray<T>(T val) where T : struct
        {
            // Serializes val into registers with the most significant byte first. On a
            // little-endian host, BitConverter gives little-endian bytes, the reversal below makes
            // them big-endian, and NetworkBytesToHostUInt16 reads each pair as one register. For
            // example, uint 0x00010002 gives bytes 02 00 01 00, which reverse to 00 01 00 02 and
            // become registers 0x0001, 0x0002.
            byte[] byteArray;

            if (typeof(T) == typeof(float))
            {
                byteArray = BitConverter.GetBytes((float)(object)val);
            }
            else if (typeof(T) == typeof(double))
            {
                // A double yields four registers and a short or ushort yields one, each with the
                // highest part first.
                byteArray = BitConverter.GetBytes((double)(object)val);
            }
            else if (typeof(T) == typeof(int))
            {
                byteArray = BitConverter.GetBytes((int)(object)val);
            }
            else if (typeof(T) == typeof(uint))
            {
                byteArray = BitConverter.GetBytes((uint)(object)val);
            }
            else if (typeof(T) == typeof(short))
            {
                byteArray = BitConverter.GetBytes((short)(object)val);
            }
            else if (typeof(T) == typeof(ushort))
            {
                byteArray = BitConverter.GetBytes((ushort)(object)val);
            }
            else if (typeof(T) == typeof(byte))
            {
                // Byte and bool skip the byte reversal and yield one register: a byte is
                // zero-extended, and a bool becomes 1 or 0.
                return new ushort[] { (byte)(object)val };
            }
            else if (typeof(T) == typeof(bool))
            {
                return ((bool)(object)val) ? new ushort[] { 1 } : new ushort[] { 0 };
            }
            else
            {
                // The write methods' catch blocks turn this exception into a false result.
                throw new ArgumentException("Unsupported type");
            }

            // Convert the byte array to an array of ushorts
            Array.Reverse(byteArray, 0, byteArray.Length); // Reverses the entire array


            return ModbusUtility.NetworkBytesToHostUInt16(byteArray);
        }
        #endregion [Supporting functions]

        #region [Enums]

        /// <summary>
        /// Zero-based register start addresses passed straight to NModbus. A two-register value
        /// occupies its listed address and the next one, which is why many entries step by two.
        /// ReadSettings also reads 0x18 and 0x19 for parity and stop bits, which have no entry
        /// here.
        /// </summary>
        public enum ConnectIONModbusAddress
        {
            SerialNumberRegister = 0x00,
            BoardBatchRegister = 0x02,
            ProductionDateRegister = 0x04,
            PCBHardwareVersionRegister = 0x06,
            FirmwareRegister = 0x07,
            SensorSerialNumberRegister = 0x08,
            SensorTypeRegister = 0x0B,
            ResponseFactorRegister = 0x0C,
            SensorMaximumRegister = 0x0E,
            UseSensorMaximumValueRegister = 0x10,
            AlarmSpanValueRegister = 0x11,
            AlarmLatchValueRegister = 0x13,
            LEDRegister = 0x14,
            ModbusSlaveRegister = 0x15,
            UARTBaudRegister = 0x16,
            I2CAddressRegister = 0x17,
            CalibrationDateRegister = 0x1C,
            CalibrationResponseFactorRegister = 0x1E,
            ZeroResponseRegister = 0x20,
            Span1ConcentrationRegister = 0x22,
            Span1ResponseRegister = 0x24,
            Span2ConcentrationRegister = 0x26,
            Span2ResponseRegister = 0x28,
            Span3ConcentrationRegister = 0x2A,
            Span3ResponseRegister = 0x2C,
            Span4ConcentrationRegister = 0x2E,
            Span4ResponseRegister = 0x30,
            SensormVValueRegister = 0x34,
            SensorPPMRegister = 0x36,
            TemperatureRegister = 0x38,
            HumidityRegister = 0x3A,
            PressureRegister = 0x3C,
            CurrentLoop4mARegister = 0x3E,
            CurrentLoop20mARegister = 0x40,
            CurrentLoopSensitivityRegister = 0x42,
            DACValueRegister = 0x44,
            DACDataRegister = 0x46,
            WorkingStatusRegister = 0x47,
            SensorErrorStatusRegister = 0x48,
            PIDSupplyRegister = 0x50,
            AlarmClearLatchRegister = 0x51,
            OperationModeRegister = 0x52,
            SaveToFlashRegister =  0x53,
            NewZeroResponseRegister = 0x54,
            UseNewZeroRegister = 0x56,
            SoftwareResetRegister = 0x58,
            PasscodeAreaRegister = 0xF1
        }

        /// <summary>
        /// Numeric values written to OperationModeRegister by SetOperationMode; SaveConfig writes
        /// NORMAL.
        /// </summary>
        public enum WorkingModes
        {
            NORMAL = 0x00,
            CONFIG = 0x01,
            ERROR = 0x02
        }

        #endregion [Enums]
    }
}
