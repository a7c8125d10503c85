/*
 * Keeps a single Panther instrument connection over either BLE or USB and relays its traffic to
 * the rest of the app. The constructor hooks both transports to the same handlers. Once a device
 * reports connected, its metadata becomes ConnectedPanther, and a PantherDeviceSync runs unless
 * the device is in bootloader mode or a firmware update is busy. When that sync reports
 * completion, the synced data replaces ConnectedPanther and a new PantherDatalogDownloader is
 * created. Outgoing packets are serialised to JSON and routed by ConnectedPanther.ConnectionType,
 * so the write methods only work after a connection has been recorded.
 */
using BrateNex.ClassLibrary.InstrumentModels.Panther;
using BrateNex.Connectivity.Bluetooth;
using BrateNex.Connectivity.Helpers;
using static BrateNex.Connectivity.Helpers.PacketTypes;
using BrateNex.Connectivity.Models.Panther;
using BrateNex.Connectivity.USB;
using BrateNex.Database;
using BrateNex.FileStorage;
using ConnectIONMetaData = BrateNex.ClassLibrary.InstrumentModels.ConnectION.ConnectIONMetaData;

namespace BrateNex.Connectivity.Services;

public class ConnectionManager : IConnectionManager
{
    /// <summary>
    /// Database repository handed on to each PantherDeviceSync and PantherDatalogDownloader this
    /// class creates.
    /// </summary>
    private readonly ISQLCytaRenRepo _dbContext;
    private readonly IFileService _fileStorage;

    public ConnectIONMetaData? ConnectedConnectION { get; set; }
    /// <summary>
    /// Set when an instrument reports itself connected, then replaced by the synced copy. The write
    /// and disconnect methods read its ConnectionType and SerialNo to route and address packets.
    /// </summary>
    public PantherConnectionData? ConnectedPanther { get; set; }
    public PantherDeviceSync? PantherDeviceSync { get; set; }
    /// <summary>
    /// Recreated after each completed sync; disposing the previous one detaches its handlers from
    /// this manager's events.
    /// </summary>
    public PantherDatalogDownloader? PantherDatalogDownloader { get; set; }

    /// <summary>
    /// Set by callers around a firmware update; while it is true a connecting instrument is not
    /// synced.
    /// </summary>
    public bool PantherFirmwareUpdateBusy { get; set; }
    public SerialPortManager SerialPortManager { get; set; } = new();
    public PantherBLEService PantherBLEService { get; set; } = new();

    public ConnectionManager(ISQLCytaRenRepo dbContext, IFileService fileStorage)
    {
        _dbContext = dbContext;
        _fileStorage = fileStorage;

        //Setup Bluetooth Connection & Handlers
        PantherBLEService.PantherDataReceivedEvent += Panther_DataReceivedEventHandler;
        PantherBLEService.PantherResponseReceivedEvent += Panther_ResponseReceivedEventHandler;
        // Both transports report a connection to the same handler, which tells them apart by the
        // sender's type.
        PantherBLEService.PantherConnectedEvent += OnPantherConnectedEvent;
        PantherBLEService.PantherDisconnectedEvent += BLEManager_PantherDisconnectedEvent;
        PantherBLEService.PantherAdvertisementEvent += OnPantherAdvertisementEvent;

        //Setup USB Connection & Handlers
        SerialPortManager.PantherSPS.PantherDataReceivedEvent += Panther_DataReceivedEventHandler;
        // USB reuses the BLE data and response handlers, so downstream listeners see one stream
        // whichever transport is active.
        SerialPortManager.PantherSPS.PantherResponseReceivedEvent += Panther_ResponseReceivedEventHandler;
        SerialPortManager.PantherSPS.PantherConnectedUSBEvent += OnPantherConnectedEvent;
        // USB loss goes to its own handler, which passes the instrument's serial number with the
        // notification.
        SerialPortManager.PantherSPS.SerialPortDisconnected += OnSerialPortDisconnectedEvent;
    }

    #region Public Events

    /// <summary>
    /// Re-raised from either transport, with this manager as sender, once ConnectedPanther is set.
    /// </summary>
    public event EventHandler<ReceivedDataPacket>? PantherDataReceivedEvent;
    public event EventHandler<ResponsePacket>? PantherResponseReceivedEvent;
    /// <summary>
    /// Carries the serial number on USB disconnect and null on BLE disconnect.
    /// </summary>
    public event EventHandler<string>? PantherDisconnectedEvent;
    public event EventHandler<PantherConnectionData>? PantherSyncedEvent;
    public event EventHandler? PantherBootloaderFirmwareEvent;
    public event EventHandler? PantherBootloaderConnectionEvent;
    public event EventHandler<PantherBLEAdvertisementModel>? PantherBLEAdvertisementEvent;

    public event EventHandler<string>? ConnectIONDisconnectedEvent;

    #endregion

    #region Panther Event Handlers

    /// <summary>
    /// Builds connection state from the reported metadata, with USB chosen when the sender is a
    /// PantherSPS and BLE otherwise. Bootloader mode raises the firmware event if an update is
    /// busy, or the bootloader connection event if not. A normal connection with no update busy
    /// starts a sync. A normal connection during an update does nothing further.
    /// </summary>
    private async void OnPantherConnectedEvent(object? sender, PantherMetaData e)
    {
        //Get instrument meta data.
        ConnectedPanther = new PantherConnectionData
        {
            SerialNo = e.SerialNumber,
            PantherMetaData = e,
            ConnectionType = sender.GetType() == typeof(PantherSPS) ? Models.Panther.ConnectionType.USB : Models.Panther.ConnectionType.BLE,
            InstrumentModel = InstrumentModelStringToEnum(e.Model)
        };

        //If firmware update is busy do not sync panther
        if (PantherFirmwareUpdateBusy && Convert.ToBoolean(ConnectedPanther.PantherMetaData.InBootloaderMode))
        {
            PantherBootloaderFirmwareEvent?.Invoke(this, null);
            return;
        }

        if (Convert.ToBoolean(ConnectedPanther.PantherMetaData.InBootloaderMode))
        {
            PantherBootloaderConnectionEvent?.Invoke(this, null);
            return;
        }

        if (!PantherFirmwareUpdateBusy)
        {
            //Sync Panther
            PantherDeviceSync?.Dispose();
            // Any earlier sync object is disposed first. Syncing stays true until
            // OnPantherSyncedEvent or a disconnect handler clears it.
            ConnectedPanther.Syncing = true;
            PantherDeviceSync = new PantherDeviceSync(this, _fileStorage, _dbContext);
            await PantherDeviceSync.StartSynchronisation();

            //Send ConnectedEvent When Panther is Synced.
            PantherDeviceSync.PantherSyncedEvent += OnPantherSyncedEvent;
        }
    }

    /// <summary>
    /// Adopts the synced connection data and persists its metadata. It then detaches itself from
    /// the sync, builds a fresh datalog downloader and disposes the sync before telling listeners.
    /// </summary>
    private async void OnPantherSyncedEvent(object? sender, PantherConnectionData e)
    {
        ConnectedPanther = e;
        ConnectedPanther.Syncing = false;
        await _fileStorage.PantherStorageHelper.SavePantherMetaData(e.PantherMetaData);

        PantherDeviceSync.PantherSyncedEvent -= OnPantherSyncedEvent;

        //Setup Panther Datalog Downloader
        PantherDatalogDownloader?.Dispose();
        // The new downloader subscribes to this manager's data and response events in its
        // constructor, so it listens from this point on.
        PantherDatalogDownloader = new PantherDatalogDownloader(this, _fileStorage, _dbContext);

        PantherDeviceSync?.Dispose();
        PantherSyncedEvent?.Invoke(this, e);
    }

    /// <summary>
    /// Drops responses that arrive before ConnectedPanther is set, so consumers only see traffic
    /// from an identified instrument.
    /// </summary>
    private async void Panther_ResponseReceivedEventHandler(object? sender, ResponsePacket e)
    {
        if (ConnectedPanther != null)
        {
            PantherResponseReceivedEvent?.Invoke(this, e);
        }
    }

    /// <summary>
    /// Same ConnectedPanther gate as the response handler; the packet goes to the same event
    /// whether or not a sync is running.
    /// </summary>
    private async void Panther_DataReceivedEventHandler(object? sender, ReceivedDataPacket e)
    {
        if (ConnectedPanther != null)
        {
            //If Panther device is busy syncing send data to PantherMetaData for processing
            if (ConnectedPanther.Syncing)
            {
                PantherDataReceivedEvent?.Invoke(this, e);
            }
            else
            {
                PantherDataReceivedEvent?.Invoke(this, e);
            }
        }
    }

    private void OnPantherAdvertisementEvent(object? sender, PantherBLEAdvertisementModel e)
    {
        if (e != null)
        {
            PantherBLEAdvertisementEvent?.Invoke(this, e);
        }
    }

    /// <summary>
    /// Stops any sync object from delivering completion and disposes it, then notifies listeners
    /// with a null serial number.
    /// </summary>
    private void BLEManager_PantherDisconnectedEvent(object? sender, EventArgs e)
    {
        //If Panther is syncing stop Syncing.
        if (PantherDeviceSync != null)
        {
            if (ConnectedPanther != null)
            {
                ConnectedPanther.Syncing = false;
            }
            PantherDeviceSync.PantherSyncedEvent -= OnPantherSyncedEvent;
            PantherDeviceSync.Dispose();
        }

        //Notify Pages that Panther has disconnected.
        PantherDisconnectedEvent?.Invoke(this, null);
    }

    /// <summary>
    /// Same sync teardown as the BLE case. Here the notification is raised only when
    /// ConnectedPanther is known, and it carries that instrument's serial number.
    /// </summary>
    private void OnSerialPortDisconnectedEvent(object? sender, EventArgs e)
    {
        //If Panther is syncing stop Syncing.
        if (PantherDeviceSync != null)
        {
            if (ConnectedPanther != null)
            {
                ConnectedPanther.Syncing = false;
            }
            PantherDeviceSync.PantherSyncedEvent -= OnPantherSyncedEvent;
            PantherDeviceSync.Dispose();
        }

        //Notify Pages that Panther has disconnected.
        if (ConnectedPanther != null)
        {
            PantherDisconnectedEvent?.Invoke(this, ConnectedPanther.PantherMetaData.SerialNumber);
        }
    }

    #endregion

    #region Public Methods

    public async Task<bool> ConnectToPantherBLE(string serialNo, ulong bleID)
    {
        return await PantherBLEService.ConnectToDeviceAsync(serialNo, bleID);
    }

    /// <summary>
    /// Wraps the response in a ResponsePacket addressed with the connected serial number,
    /// serialises it to JSON and sends it on the active transport.
    /// </summary>
    public async Task<bool> WriteResponseToPanther(ResponsePacketFormat responsePacket)
    {
        var stringifyPacket = await JsonExtension.StringifyAsync(new ResponsePacket()
        {
            Cmd = responsePacket.Command.ToString(),
            ID = ConnectedPanther.SerialNo,
            Response = responsePacket.Response.ToString()
        });

        return await WriteToPantherAsync(stringifyPacket);
    }

    public async Task<bool> WriteDataToPanther(DataPacketFormat dataPacket)
    {
        // Data packets carry the command and payload but no instrument ID, unlike response and
        // command packets.
        var stringifyPacket = await JsonExtension.StringifyAsync(new DataPacket
        {
            Cmd = dataPacket.Command.ToString(),
            Data = dataPacket.Data,
            CRC16 = "AAAA",
        });

        return await WriteToPantherAsync(stringifyPacket);
    }

    public async Task<bool> WriteCommandToPanther(CommandPacketFormat commandPacket)
    {
        var stringifyPacket = await JsonExtension.StringifyAsync(new CommandPacket()
        {
            Cmd = commandPacket.Command.ToString(),
            ID = ConnectedPanther.SerialNo,
            InstrumentType = "Panther"
        });

        return await WriteToPantherAsync(stringifyPacket);
    }

    /// <summary>
    /// Routes to the serial port or the BLE service according to ConnectionType. Returns false when
    /// no instrument is recorded or the write throws; otherwise it returns true after the write is
    /// awaited.
    /// </summary>
    private async Task<bool> WriteToPantherAsync(string message)
    {
        try
        {
            if ((ConnectedPanther != null))
            {
                if (ConnectedPanther.ConnectionType == Models.Panther.ConnectionType.USB)
                {
                    await SerialPortManager.PantherSPS.WriteToPanther(message);
                }
                if (ConnectedPanther.ConnectionType == Models.Panther.ConnectionType.BLE)
                {
                    await PantherBLEService.WriteDataBle(message);
                }

                return true;
            }
        }
        catch (Exception)
        {
        }

        return false;
    }

    /// <summary>
    /// USB sends a serialised Disconnect command through the serial port manager and returns its
    /// result. BLE closes the link through the service and returns true. An exception, or any other
    /// connection type, yields false.
    /// </summary>
    public async Task<bool> DisconnectFromActivePantherAsync()
    {
        try
        {
            var stringifyPacket = await JsonExtension.StringifyAsync(new CommandPacket()
            {
                Cmd = PantherEnums.InstrumentCommand.Disconnect.ToString(),
                ID = ConnectedPanther.SerialNo,
                InstrumentType = ConnectedPanther.PantherMetaData.InstrumentType
            });

            if (ConnectedPanther.ConnectionType == Models.Panther.ConnectionType.USB)
            {
                return await SerialPortManager.PantherSPS.DisconnectFromPanther(stringifyPacket);
            }
            if (ConnectedPanther.ConnectionType == Models.Panther.ConnectionType.BLE)
            {
                PantherBLEService.DisconnectFromDevice();
                return true;
            }
        }
        catch (Exception)
        {
        }

        return false;
    }

    public async Task<bool> StartPantherBLEScan()
    {
        try
        {
            // True only when the BLE adapter initialises; a thrown exception is reported as false.
            if (await PantherBLEService.InitBLEAdapter())
            {
                return true;
            }
        }
        catch (Exception)
        {
        }
        return false;
    }

    public async Task<bool> StopPantherBLEScan()
    {
        try
        {
            // Reports true whenever stopping the watcher does not throw.
            PantherBLEService.StopBleDeviceWatcherandAdvertisements();
            return true;
        }
        catch
        {
        }
        return false;
    }

    //Private methods
    private InstrumentModel InstrumentModelStringToEnum(string model)
    {
        // Accepts both short and long model spellings, so "PRO" and "Panther_Pro" both give
        // Panther_Pro; any other string maps to Unknown.
        return model switch
        {
            "M" or "Panther_M" => InstrumentModel.Panther_M,
            "PRO" or "Panther_Pro" => InstrumentModel.Panther_Pro,
            _ => InstrumentModel.Unknown,
        };
    }

    #endregion

    public void DisconnectFromIONConnect()
    {
        // Only raises the event with the current ConnectION serial number, or null when none is
        // set; no link is closed here.
        ConnectIONDisconnectedEvent?.Invoke(this, ConnectedConnectION?.SerialNo);
    }
}
