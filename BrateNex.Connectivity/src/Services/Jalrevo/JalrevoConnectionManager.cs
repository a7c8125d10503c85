/*
 * Presents one serial port, shared by the instrument and the sensor module, as two separate sets
 * of receive and connection events, plus async write and connect methods. The constructor
 * subscribes to the port's events and sends each incoming data or response packet to the
 * instrument or the sensor-module event, depending on the port's ActiveConnection at that moment.
 * Connect and disconnect events from the port update the single IsConnected flag before they are
 * raised again with this manager as sender. Each write method builds a packet with PacketHelper
 * and returns the port's result.
 */
using BrateNex.Connectivity.Bluetooth;
using BrateNex.Connectivity.Models;
using BrateNex.Connectivity.USB;
using BrateNex.Connectivity.Wifi;
using BrateNex.Database;
using BrateNex.FileStorage;
using Plugin.BLE.Abstractions.Contracts;
using System;
using System.Linq;
using System.Threading.Tasks;
using BrateNex.Connectivity.Helpers.Jalrevo;
using BrateNex.ClassLibrary.InstrumentModels.Jalrevo;

namespace BrateNex.Connectivity.Services.Jalrevo
{
    /// <summary>
    /// Wraps one JalrevoSPS serial port that the instrument and the sensor module share;
    /// SerialPort.ActiveConnection decides which set of events each incoming packet reaches.
    /// </summary>
    public class JalrevoConnectionManager : IJalrevoConnectionManager
    {
        readonly IFileService _fileService;

        public JalrevoBLEManager BLEManager { get; set; }

        /// <summary>
        /// The constructor attaches its handlers to the port object present at that time. Assigning
        /// a different port through this setter later would not carry those handlers over.
        /// </summary>
        public JalrevoSPS SerialPort { get; set; } = new JalrevoSPS();

        public WifiManager WifiManager { get; set; } = new WifiManager();

        public bool FirmwareUpdateBusy { get; set; }

        public bool IsConnected { get; private set; }


        public event EventHandler<JalrevoDataPacket> JalrevoRxDataEvent;
        public event EventHandler<JalrevoResponsePacket> JalrevoRxResponseEvent;

        public event EventHandler<JalrevoDataPacket> SensorModuleRxDataEvent;
        public event EventHandler<JalrevoResponsePacket> SensorModuleRxResponseEvent;

        public event EventHandler<string> JalrevoConnectedEvent;
        public event EventHandler<string> JalrevoDisconnectedEvent;

        public event EventHandler<string> SensorModuleConnectedEvent;
        public event EventHandler<string> SensorModuleDisconnectedEvent;

        public JalrevoConnectionManager(IFileService fileService)
        {
            _fileService = fileService;

            // Uses the shared Instance rather than creating a separate BLE manager.
            BLEManager = JalrevoBLEManager.Instance;

            // ActiveConnection is checked as each packet arrives, not when the handler is
            // attached, so changing it redirects later packets. A packet that arrives while
            // ActiveConnection is neither value reaches no subscriber.
            SerialPort.DataReceivedEvent += (s, e) =>
            {
                if (SerialPort.ActiveConnection == ACTIVECONNECTION.JALREVO)
                {
                    JalrevoRxDataEvent?.Invoke(this, e);
                }
                
                if (SerialPort.ActiveConnection == ACTIVECONNECTION.SENSOR_MODULE)
                {
                    SensorModuleRxDataEvent?.Invoke(this, e);
                }
            };

            // Responses are routed the same way as data packets, so both kinds go to the same
            // device's events.
            SerialPort.ResponseReceivedEvent += (s, e) =>
            {
                if (SerialPort.ActiveConnection == ACTIVECONNECTION.JALREVO)
                {
                    JalrevoRxResponseEvent?.Invoke(this, e);
                }
                
                if (SerialPort.ActiveConnection == ACTIVECONNECTION.SENSOR_MODULE)
                {
                    SensorModuleRxResponseEvent?.Invoke(this, e);
                }
            };

            // One IsConnected flag serves both devices, so its value follows whichever connect or
            // disconnect event from the port arrived last.
            SerialPort.JalrevoConnectedEvent += (s, e) =>
            {
                IsConnected = true;
                JalrevoConnectedEvent?.Invoke(this, e);
            };

            SerialPort.JalrevoDisconnectedEvent += (s, e) =>
            {
                IsConnected = false;
                JalrevoDisconnectedEvent?.Invoke(this, e);
            };

            SerialPort.SensorModuleConnectedEvent += (s, e) =>
            {
                IsConnected = true;
                SensorModuleConnectedEvent?.Invoke(this, e);
            };

            SerialPort.SensorModuleDisconnectedEvent += (s, e) =>
            {
                IsConnected = false;
                SensorModuleDisconnectedEvent?.Invoke(this, e);
            };
        }
        /// <summary>
        /// Writes a command to the serial port.
        /// </summary>
        public async Task<bool> WriteCommand(JALREVO_CMD cmd)
        {
            // Builds a packet holding only the command and returns the port's write result.
            return await SerialPort.WriteData(PacketHelper.BuildPacket(cmd));
        }

        /// <summary>
        /// Writes data to the serial port with a command.
        /// </summary>
        public async Task<bool> WriteData(JALREVO_CMD cmd, byte[] data)
        {
            // Like WriteCommand, but the packet also carries the given payload bytes.
            return await SerialPort.WriteData(PacketHelper.BuildPacketWithData(cmd, data));
        }

        /// <summary>
        /// Writes a response to the serial port with a command.
        /// </summary>
        public async Task<bool> WriteResponse(JALREVO_CMD cmd, JALREVO_RESPONSE response)
        {
            return await SerialPort.WriteData(PacketHelper.BuildResponse(cmd, response));
        }

        /// <summary>
        /// Disconnects from the sensor module.
        /// </summary>
        public bool DisconnectFromSensorModule()
        {
            // Returns the port's disconnect result unchanged. IsConnected is not touched here; it
            // changes only when the port raises a disconnected event.
            if (SerialPort.DisconnectFromJalrevo())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Connects to the sensor module.
        /// </summary>
        public async Task<bool> ConnectToSensorModule()
        {
            // The COM port check must pass before a connect is tried. If either step returns
            // false, the method returns false and leaves IsConnected as it was.
            if (await SerialPort.CheckCOMPort())
            {
                if (await SerialPort.ConnectToSensorModule())
                {
                    // Set directly here as well, not only through the port's connected event.
                    IsConnected = true;
                    return true;
                }
            }

            return false;
        }
    }
}
