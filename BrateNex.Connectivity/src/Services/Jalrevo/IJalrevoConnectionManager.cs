/*
 * Declares how callers talk to a Jalrevo instrument over serial, Wi-Fi or BLE, and connect or
 * disconnect a sensor module. Writes take a JALREVO_CMD, optionally with raw bytes or a response
 * code, and return Task<bool>. Received packets and connection changes come back through events.
 */
namespace BrateNex.Connectivity.Services.Jalrevo;

using BrateNex.ClassLibrary.InstrumentModels.Jalrevo;
using BrateNex.Connectivity.USB;
using BrateNex.Connectivity.Wifi;
using System;
using System.Threading.Tasks;
using static BrateNex.Connectivity.Helpers.PacketTypes;
using static BrateNex.ClassLibrary.InstrumentModels.Jalrevo.JalrevoEnums;
using System.Timers;
using Timer = System.Timers.Timer;
using BrateNex.ClassLibrary.InstrumentModels;
using BrateNex.Connectivity.Bluetooth;
using BrateNex.Database;


/// <summary>
/// Keeps Jalrevo traffic apart from sensor module traffic, each with its own data, response,
/// connect and disconnect events.
/// </summary>
public interface IJalrevoConnectionManager
{
    JalrevoSPS SerialPort { get; set; }
    WifiManager WifiManager { get; set; }
    JalrevoBLEManager BLEManager { get; set; }
    bool FirmwareUpdateBusy { get; set; }

    /// <summary>
    /// Get-only, unlike the manager properties above, so connection state can be read but not set
    /// through this interface.
    /// </summary>
    bool IsConnected { get; }

    Task<bool> WriteCommand(JALREVO_CMD cmd);
    /// <summary>
    /// Takes raw bytes, unlike the Panther DataPacketFormat, which holds Data as a string.
    /// </summary>
    Task<bool> WriteData(JALREVO_CMD cmd, byte[] data);
    Task<bool> WriteResponse(JALREVO_CMD cmd, JALREVO_RESPONSE response);

    /// <summary>
    /// Synchronous and returns bool, while ConnectToSensorModule is asynchronous.
    /// </summary>
    bool DisconnectFromSensorModule();
    Task<bool> ConnectToSensorModule();

    //EVENTS
    event EventHandler<JalrevoDataPacket> JalrevoRxDataEvent;
    event EventHandler<JalrevoResponsePacket> JalrevoRxResponseEvent;
    event EventHandler<JalrevoDataPacket> SensorModuleRxDataEvent;
    event EventHandler<JalrevoResponsePacket> SensorModuleRxResponseEvent;
    event EventHandler<string> JalrevoConnectedEvent;
    event EventHandler<string> JalrevoDisconnectedEvent;
    event EventHandler<string> SensorModuleConnectedEvent;
    event EventHandler<string> SensorModuleDisconnectedEvent;
}
