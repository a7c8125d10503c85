/*
 * Declares what a connection manager offers for Panther instruments over USB serial and BLE, plus
 * a ConnectION link. Outgoing traffic goes through three write methods that take the format types
 * from PacketTypes and return Task<bool>. Incoming packets and state changes are pushed out
 * through events. BLE scanning has its own start and stop methods and an advertisement event.
 */
using BrateNex.Connectivity.Bluetooth;
using BrateNex.Connectivity.Helpers;
using BrateNex.Connectivity.Models.Panther;
using BrateNex.Connectivity.USB;
using BrateNex.ClassLibrary.InstrumentModels;
using BrateNex.ClassLibrary.InstrumentModels.Panther;
using Newtonsoft.Json;
using System.Timers;
using static BrateNex.ClassLibrary.InstrumentModels.Panther.PantherEnums;
using Timer = System.Timers.Timer;
using BrateNex.FileStorage;
using System.Linq.Expressions;
using BrateNex.ClassLibrary.InstrumentModels.Jalrevo;
using BrateNex.Connectivity.Services.Jalrevo;
using static BrateNex.Connectivity.Helpers.PacketTypes;
using BrateNex.Connectivity.Wifi;
using System.IO.Ports;
using BrateNex.ClassLibrary.InstrumentModels.ConnectION;

namespace BrateNex.Connectivity.Services
{
    public interface IConnectionManager
    {
        ConnectIONMetaData ConnectedConnectION { get; set; }

        #region Panther Connectivity

        //Serial Port/USB
        SerialPortManager SerialPortManager { get; set; }
        PantherBLEService PantherBLEService { get; set; }

        //Panther Properties
        PantherConnectionData ConnectedPanther { get; set; }
        PantherDeviceSync PantherDeviceSync { get; set; }
        PantherDatalogDownloader PantherDatalogDownloader { get; set; }
        /// <summary>
        /// Has a setter, so code outside the implementation can also mark a firmware update as in
        /// progress.
        /// </summary>
        bool PantherFirmwareUpdateBusy { get; set; }

        /// <summary>
        /// Needs both the serial number and a numeric BLE identifier to connect.
        /// </summary>
        Task<bool> ConnectToPantherBLE(string serialNo, ulong bleID);
        Task<bool> WriteResponseToPanther(ResponsePacketFormat responsePacket);
        Task<bool> WriteDataToPanther(DataPacketFormat dataPacket);
        Task<bool> WriteCommandToPanther(CommandPacketFormat commandPacket);

        Task<bool> StartPantherBLEScan();
        Task<bool> StopPantherBLEScan();

        #endregion

        #region EVENTS
        //PANTHER
        event EventHandler<ReceivedDataPacket> PantherDataReceivedEvent;
        event EventHandler<ResponsePacket> PantherResponseReceivedEvent;
        event EventHandler<PantherConnectionData> PantherSyncedEvent;
        event EventHandler<string> PantherDisconnectedEvent;
        /// <summary>
        /// Both bootloader events are non-generic and carry only plain EventArgs, so handlers get
        /// no payload.
        /// </summary>
        event EventHandler PantherBootloaderFirmwareEvent;
        event EventHandler PantherBootloaderConnectionEvent;
        event EventHandler<PantherBLEAdvertisementModel> PantherBLEAdvertisementEvent;
        event EventHandler<string> ConnectIONDisconnectedEvent;
        #endregion

        /// <summary>
        /// Synchronous and returns nothing, unlike the Task&lt;bool&gt; Panther methods, so callers
        /// get no result from the call itself.
        /// </summary>
        void DisconnectFromIONConnect();

    }
    

}
