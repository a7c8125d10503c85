/*
 * Finds instruments over Bluetooth LE, connects to one and exchanges JSON-style text packets with
 * it over GATT notifications and writes. InitBLEAdapter picks a matching local adapter and starts
 * two scanners: a device watcher that fills DevicesList, and an advertisement watcher that reports
 * serial numbers to subscribers. ConnectToDeviceAsync opens the GATT service, and
 * EnumerateCharacteristics then wires up the read, write and credits characteristics. Incoming
 * notifications go through Characteristic_ValueChanged into ProcessNewData, which raises events or
 * writes replies. Sync and Flush responses drive a handshake that ends in PantherConnectedEvent.
 * Disconnects tear the subscriptions down and raise PantherDisconnectedEvent.
 */
using System.Text;
using BrateNex.Connectivity.Helpers;
using static BrateNex.Connectivity.Helpers.PacketTypes;
using BrateNex.ClassLibrary.InstrumentModels.Panther;
using Microsoft.UI.Xaml;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.Advertisement;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Enumeration;
using Windows.Devices.Radios;
using Windows.Storage.Streams;
using Windows.Security.Cryptography;

namespace BrateNex.Connectivity.Bluetooth;

public class PantherBLEService
{
	private DeviceWatcher _deviceWatcher;
	private BluetoothLEAdvertisementWatcher _advertisementWatcher;

	/// <summary>
	/// HRESULT values matched against exception HResult in the catch filters of the connect and
	/// write paths.
	/// </summary>
	private readonly int _eBluetoothAttWriteNotPermitted = -2140864509;
	private readonly int _eBluetoothAttInvalidPdu = -2140864508;
	private readonly int _eAccessdenied = -2147024891;
	private readonly int _eDeviceNotAvailable = -2147020577;

    private BluetoothAdapter _bleAdapter;

	private string DataString;
	
	private bool _isConnected = false;

	private BluetoothLEDevice _connectedBleDevice = null;
	public string SerialNumber { get; private set; } = null;
	
	/// <summary>
	/// The same SPS characteristic serves both directions: it receives notifications and takes
	/// writes.
	/// </summary>
	private const string _spsUuid = "2456e1b9-26e2-8f83-e744-f34f01e9d703";
    private const string _creditsUuid = "2456e1b9-26e2-8f83-e744-f34f01e9d704";
    /// <summary>
    /// Compared case-insensitively with Guid.ToString(), which yields lowercase hex without braces.
    /// </summary>
    private const string ServiceUuid = "2456e1b9-26e2-8f83-e744-f34f01e9d701";

	/// <summary>
	/// Devices found by the device watcher, de-duplicated by DeviceId; cleared each time scanning
	/// starts.
	/// </summary>
	private List<BluetoothLEDevice> DevicesList = new List<BluetoothLEDevice>();

	private GattCharacteristic _writeCharacteristic;
	private GattCharacteristic _readCharacteristic;
	private GattCharacteristic _creditsCharacteristic;

	private bool _writeCharacteristicActive = false;
	private bool _readCharacteristicActive = false;
	private bool _creditsCharacteristicActive = false;

	private bool _subscribedForNotifications = false;

	private GattDeviceService _gattService = null;

	private BluetoothConnectionStatus BluetoothConnectionStatus;

	/// <summary>
	/// Serial number given to the last ConnectToDeviceAsync call; PacketHelper uses it to build
	/// received data packets.
	/// </summary>
	private string _activeSerialNo;

	public DispatcherTimer ConnectTimer { get; set; } = new DispatcherTimer();

    public event EventHandler<CommandPacket> PantherCommandReceivedEvent;
    public event EventHandler<ReceivedDataPacket> PantherDataReceivedEvent;
    public event EventHandler<ResponsePacket> PantherResponseReceivedEvent;
    public event EventHandler PantherSyncedEvent;
    public event EventHandler PantherDisconnectedEvent;
    public event EventHandler<PantherMetaData> PantherConnectedEvent;
    public event EventHandler<PantherBLEAdvertisementModel> PantherAdvertisementEvent;
    
	/// <summary>
	/// Collects metadata text across several Data packets until it parses as a whole
	/// PantherMetaData.
	/// </summary>
	private StringBuilder strBuilder = new StringBuilder();
	/// <summary>
	/// Starts as an empty instance, so PantherConnectedEvent still has an object to pass if no
	/// metadata arrived before the Flush response.
	/// </summary>
	private PantherMetaData _pantherMetaData = new PantherMetaData();
    /// <summary>
    /// Returns the first enabled device whose Id contains the fixed USB identifier string and that
    /// can act as an LE central with secure connections. Returns null otherwise; any exception
    /// while enumerating is swallowed and also yields null.
    /// </summary>
    private async Task<BluetoothAdapter> CheckBluetoothAdapter()
    {
	    try
	    {
		    var deviceInformationCollection = await DeviceInformation.FindAllAsync();
		    if (deviceInformationCollection.Any())
		    {
			    var handle = deviceInformationCollection.ToList().Where(x => x.IsEnabled);
			    foreach (var deviceInfo in handle)
			    {
				    if (deviceInfo.Id.Contains("USB#VID_04B4&PID_F901"))
				    {
					    var adapter = await  BluetoothAdapter.FromIdAsync(deviceInfo.Id);
					    if (adapter != null)
					    {
						    if (adapter.IsCentralRoleSupported && adapter.IsLowEnergySupported && adapter.AreLowEnergySecureConnectionsSupported)
						    {
							    return adapter;
						    }
					    }
				    }
			    }
		    }
	    }
	    catch (Exception e)
	    {
	    }

	    return null;
    }

    /// <summary>
    /// Returns true only when an adapter was found and no watcher existed yet. A second call while
    /// watching returns false without restarting. If the adapter has disappeared, running watchers
    /// are stopped.
    /// </summary>
    public async Task<bool> InitBLEAdapter() 
    {
        try
        {
            _bleAdapter = await CheckBluetoothAdapter();

			if (_bleAdapter != null)
            {
				if (_deviceWatcher == null)
                {
                    await StartBleDeviceWatcher(_bleAdapter);
					// True is returned even if StartBleDeviceWatcher left early because the radio
					// is off; _deviceWatcher then stays null, so a later call tries again.
					return true;
                }
            }
            else
            {
                if (_deviceWatcher != null)
				{
					StopBleDeviceWatcherandAdvertisements();
				}

			}
        }
        catch (Exception)
        {
        }
		return false;
    }
    
    
    /// <summary>
    /// Returns true once GATT services were read successfully, even if none matched ServiceUuid.
    /// EnumerateCharacteristics is async void and is not awaited, so characteristics may still be
    /// unset when this returns. Only the device-not-available exception from the address lookup
    /// becomes false; other lookup exceptions reach the caller.
    /// </summary>
    public async Task<bool> ConnectToDeviceAsync(string serialNo, ulong bleAddress)
    {
	    try
	    {
		    // Set before the lookup so data packets parsed after connecting carry this serial
		    // number.
		    _activeSerialNo = serialNo;
		    _connectedBleDevice = await BluetoothLEDevice.FromBluetoothAddressAsync(bleAddress);
		    if (_connectedBleDevice != null)
			    _connectedBleDevice.ConnectionStatusChanged += BluetoothLEDevice_ConnectionStatusChanged;

	    }
        catch (System.Exception ex) 
        when (ex.HResult == _eDeviceNotAvailable)
        {
	        return false;
        }

	    if (_connectedBleDevice is not null)
	    {
		    try
		    {
			    GattDeviceServicesResult result = await _connectedBleDevice.GetGattServicesAsync();

			    if (result.Status == GattCommunicationStatus.Success)
			    {
				    foreach (GattDeviceService s in result.Services)
				    {
					    if (string.Equals(s.Uuid.ToString(), ServiceUuid, StringComparison.InvariantCultureIgnoreCase))
					    {
						    _gattService = s;
						    EnumerateCharacteristics(s);
					    }
				    }

				    return true;
			    }
			    else
			    {
				    _connectedBleDevice = null;
				    return false;
			    }
		    }
		    catch (Exception)
		    {
			    return false;
		    }		    
	    }

	    return false;
    }

    /// <summary>
    /// Does nothing unless notifications were subscribed, that is, unless all three characteristics
    /// were set up. Handlers come off before the service and device are disposed, so no callbacks
    /// arrive on disposed objects.
    /// </summary>
    public void DisconnectFromDevice()
    {
		if (_subscribedForNotifications)
		{
			RemoveValueChangedHandler();

			_gattService?.Dispose();
			_gattService = null;

			_connectedBleDevice.ConnectionStatusChanged -= BluetoothLEDevice_ConnectionStatusChanged;

			_connectedBleDevice?.Dispose();
			_connectedBleDevice = null;
		}
    }

    /// <summary>
    /// The read characteristic is taken only if the SPS characteristic supports Notify or Indicate
    /// and the CCCD write succeeds. The write characteristic is taken unconditionally. The credits
    /// characteristic needs a successful CCCD write. A failed or throwing step just leaves its flag
    /// false, so CheckReadandWriteCharacteristics will not subscribe.
    /// </summary>
    private async void EnumerateCharacteristics(GattDeviceService service)
    {
	    IReadOnlyList<GattCharacteristic> chars = null;
	    try
	    {
		    var accessStatus = await service.RequestAccessAsync();
		    if (accessStatus == DeviceAccessStatus.Allowed)
		    {
			    var result = await service.GetCharacteristicsAsync();
			    if (result.Status == GattCommunicationStatus.Success)
			    {
				    chars = result.Characteristics;
			    }
		    }
	    }
	    catch (Exception)
	    {
	    }

	    if (chars != null)
	    {
		    foreach (var ch in chars)
		    {
			    Guid uuid = ch.Uuid;
			    if (string.Equals(uuid.ToString(), _spsUuid, StringComparison.OrdinalIgnoreCase))
			    {
				    if ((ch.CharacteristicProperties & GattCharacteristicProperties.Notify) != 0 ||
				        (ch.CharacteristicProperties & GattCharacteristicProperties.Indicate) != 0)
				    {
					    try
					    {
						    var result = await ch.WriteClientCharacteristicConfigurationDescriptorAsync(GattClientCharacteristicConfigurationDescriptorValue.Notify);
						    if (result == GattCommunicationStatus.Success)
						    {
							    _readCharacteristic = ch;
							    _readCharacteristicActive = true;
						    }
					    }
					    catch (System.Exception)
					    {
					    }
				    }
			    }

			    if (string.Equals(uuid.ToString(), _spsUuid, StringComparison.OrdinalIgnoreCase))
			    {
				    _writeCharacteristic = ch;
				    _writeCharacteristicActive = true;
			    }

			    if (string.Equals(uuid.ToString(), _creditsUuid, StringComparison.OrdinalIgnoreCase))
			    {
				    try
				    {
					    var result = await ch.WriteClientCharacteristicConfigurationDescriptorAsync(GattClientCharacteristicConfigurationDescriptorValue.Notify);
					    if (result == GattCommunicationStatus.Success)
					    {
						    _creditsCharacteristic = ch;
						    _creditsCharacteristicActive = true;
					    }
				    }
				    catch (System.Exception)
				    {
				    }
			    }
		    }

		    CheckReadandWriteCharacteristics();
	    }
    }

	/// <summary>
	/// The flag stops a second call from attaching the handlers twice, which would process each
	/// notification twice.
	/// </summary>
	private void AddValueChangedHandler()
    {
	    if (!_subscribedForNotifications)
	    {
		    _readCharacteristic.ValueChanged += Characteristic_ValueChanged;
		    _creditsCharacteristic.ValueChanged += CreditsCharacteristic_ValueChanged;

		    _subscribedForNotifications = true;
	    }
    }

    /// <summary>
    /// Clears all three characteristics and flags, so the next connection has to enumerate again
    /// before it can read or write.
    /// </summary>
    private void RemoveValueChangedHandler()
    {
	    if (_subscribedForNotifications)
	    {
		    _readCharacteristic.ValueChanged -= Characteristic_ValueChanged;
		    _creditsCharacteristic.ValueChanged -= CreditsCharacteristic_ValueChanged;

		    _readCharacteristic = null;
		    _writeCharacteristic = null;
		    _creditsCharacteristic = null;
		    _readCharacteristicActive = false;
		    _creditsCharacteristicActive = false;
		    _writeCharacteristicActive = false;
		    _subscribedForNotifications = false;
	    }
    }
    
    /// <summary>
    /// All three characteristics and a live device are required before handlers are attached.
    /// </summary>
    private void CheckReadandWriteCharacteristics()
    {
	    if (_readCharacteristicActive && _writeCharacteristicActive && _creditsCharacteristicActive && _connectedBleDevice != null)
	    {
		    AddValueChangedHandler();
	    }
    }

    /// <summary>
    /// Encodes the text as UTF-8 and writes it in one GATT write. Any failure, including an
    /// exception rethrown by the helper, gives false.
    /// </summary>
    public async Task<bool> WriteDataBle(string message)
    {
	    var writeBuffer = CryptographicBuffer.ConvertStringToBinary(message, BinaryStringEncoding.Utf8);
	    try
	    {
		    if (await WriteBufferToSelectedCharacteristicAsync(writeBuffer))
		    {
			    return true;
		    }
	    }
	    catch (Exception)
	    {
	    }

	    return false;
    }

    /// <summary>
    /// Write-not-permitted, access-denied and invalid-PDU errors become false. Other exceptions
    /// propagate to WriteDataBle.
    /// </summary>
    private async Task<bool> WriteBufferToSelectedCharacteristicAsync(IBuffer buffer)
    {
	    try
	    {
		    GattCommunicationStatus result = (await _writeCharacteristic.WriteValueWithResultAsync(buffer)).Status;
		    if (result == GattCommunicationStatus.Success)
		    {
			    return true;
		    }

		    return false;
	    }
	    catch (Exception ex) when (ex.HResult == _eBluetoothAttInvalidPdu)
	    {
		    return false;
	    }
	    catch (Exception ex) when (ex.HResult == _eBluetoothAttWriteNotPermitted || ex.HResult == _eAccessdenied)
	    {
		    return false;
	    }
    }

    /// <summary>
    /// Dispatches on the exact runtime type, so a subclass of a packet type would match none of the
    /// branches. Handshake: a Sync response is answered with a Flush command carrying the same ID,
    /// and the Flush response then raises PantherConnectedEvent.
    /// </summary>
    private async Task ProcessNewData(string dataString)
    {
	    try
	    {
		    var extractedPacket = await PacketHelper.ExtractPacket(dataString);
		    if (extractedPacket == null)
			    return;

		    if (extractedPacket.GetType() == typeof(CommandPacket))
		    {
			    if (extractedPacket as CommandPacket is { } commandPacket)
			    {
				    PantherCommandReceivedEvent?.Invoke(this, commandPacket);
			    }
		    }

		    if (extractedPacket.GetType() == typeof(ResponsePacket))
		    {
			    if (extractedPacket as ResponsePacket is { } responsePacket)
			    {
				    if (responsePacket.Cmd == PantherEnums.InstrumentCommand.Sync.ToString())
				    {
					    var readyPacket = await new CommandPacket()
						    {
							    Cmd = PantherEnums.InstrumentCommand.Flush.ToString() ,
							    ID = responsePacket.ID ,
							    InstrumentType = "Panther" ,
						    }
						    .StringifyAsync();
					    await WriteDataBle(readyPacket);
				    }
				    else if (responsePacket.Cmd == PantherEnums.InstrumentCommand.Flush.ToString())
				    {
						PantherConnectedEvent?.Invoke(this, _pantherMetaData);
					}
				    else
				    {
					    PantherResponseReceivedEvent?.Invoke(this, responsePacket);
				    }
			    }
		    }

		    // Data packets whose Cmd is Data carry instrument metadata and are consumed here; all
		    // other data packets go to subscribers.
		    if (extractedPacket.GetType() == typeof(DataPacket))
		    {
			    var dataPacket = PacketHelper.ExtractDataMessage(extractedPacket as DataPacket, _activeSerialNo);
			    if (dataPacket != null)
			    {
				    if (dataPacket.DataPacket.Cmd == PantherEnums.InstrumentCommand.Data.ToString())
				    {
					    await StringBuildIdentity(dataPacket);
				    }
				    else
				    {
					    PantherDataReceivedEvent?.Invoke(this, dataPacket);
				    }
			    }
		    }
	    }
	    catch (Exception e)
	    {
	    }
	    
    }

    /// <summary>
    /// If the accumulated text fails to deserialize, the exception is swallowed and the text stays
    /// buffered for the next chunk. For example, a first chunk holding half a JSON object stays in
    /// the builder, and the second chunk completes it and clears it.
    /// </summary>
    private async Task StringBuildIdentity(ReceivedDataPacket dataPacket)
    {
	    strBuilder.Append(dataPacket.DataPacket.Data);
	    
	    try
	    {
		    var receivedPacket = await strBuilder.ToString().ToObjectAsync<PantherMetaData>();
		    if (receivedPacket.GetType() == typeof(PantherMetaData))
		    {
			    _pantherMetaData = receivedPacket;
			    strBuilder.Clear();
		    }
	    }
	    catch (Exception)
	    {
	    }
			// Every chunk is acknowledged with OK, whether or not the metadata is complete yet.
			var responsePacket = await new ResponsePacket()
		    {
			    Cmd = PantherEnums.InstrumentCommand.Data.ToString() ,
			    ID = dataPacket.SerialNumber ,
			    Response = PantherEnums.ResponseFormat.OK.ToString()
		    }
		    .StringifyAsync();
	    await WriteDataBle(responsePacket);
    }

    /// <summary>
    /// Scanning goes ahead when no Bluetooth radio is reported at all; it stops only when a radio
    /// exists and is off or disabled. The AQS query limits results to Bluetooth LE endpoints whose
    /// display name begins with ISL.
    /// </summary>
    public async Task StartBleDeviceWatcher(BluetoothAdapter adapter)
    {
	    var radio = (await Radio.GetRadiosAsync()).FirstOrDefault(radio => radio.Kind == RadioKind.Bluetooth);
        if (radio != null && (radio.State == RadioState.Off || radio.State == RadioState.Disabled))
        {
            return;
        }

		string[] requestedProperties = { "System.Devices.Aep.DeviceAddress", "System.Devices.Aep.IsConnected", "System.Devices.Aep.Bluetooth.Le.IsConnectable", "System.Devices.Aep.SignalStrength" };
		// BT_Code: Example showing paired and non-paired in a single query.
		string aqsAllBluetoothLEDevices = "(System.Devices.Aep.ProtocolId:=\"{bb7bb05e-5972-42b5-94fc-76eaa7084d49}\" AND System.ItemNameDisplay:~<ISL)";
		if (adapter != null)
		{
			_deviceWatcher = DeviceInformation.CreateWatcher(aqsAllBluetoothLEDevices, requestedProperties, DeviceInformationKind.AssociationEndpoint);

			// Register event handlers before starting the watcher.
			_deviceWatcher.Added += DeviceWatcher_Added;
			_deviceWatcher.EnumerationCompleted += DeviceWatcher_EnumerationCompleted;
			_deviceWatcher.Stopped += DeviceWatcher_Stopped;

			_advertisementWatcher = new BluetoothLEAdvertisementWatcher();
			_advertisementWatcher.ScanningMode = BluetoothLEScanningMode.Active;
			// Only advertisements carrying manufacturer data with this company id reach
			// OnAdvertisementReceived.
			_advertisementWatcher.AdvertisementFilter.Advertisement.ManufacturerData.Add(new BluetoothLEManufacturerData{CompanyId = 113});
			_advertisementWatcher.Received += OnAdvertisementReceived;
			_advertisementWatcher.Stopped += OnAdvertisementWatcherStopped;
			_advertisementWatcher.Start();

			// Start over with an empty collection.
			DevicesList.Clear();

			// Start the watcher. Active enumeration is limited to approximately 30 seconds.
			// This limits power usage and required CPU time for the watcher. Direct pairing
			// will not be affected.
			_deviceWatcher.Start();
		}
    }

    /// <summary>
    /// Handlers are removed before stopping, so the Stopped callbacks do not run for this teardown.
    /// </summary>
    public void StopBleDeviceWatcherandAdvertisements()
    {
		if (_deviceWatcher != null)
        {
            // Unregister the event handlers.
            _deviceWatcher.Added -= DeviceWatcher_Added;
            _deviceWatcher.EnumerationCompleted -= DeviceWatcher_EnumerationCompleted;
            _deviceWatcher.Stopped -= DeviceWatcher_Stopped;

            // Stop the watcher if it was started.
            if (_deviceWatcher.Status == DeviceWatcherStatus.Started)
				_deviceWatcher.Stop();
			_deviceWatcher = null;

        }

		if (_advertisementWatcher !=null)
        {
			_advertisementWatcher.Stop();
            _advertisementWatcher.Received -= OnAdvertisementReceived;
            _advertisementWatcher.Stopped -= OnAdvertisementWatcherStopped;
			_advertisementWatcher = null;
        }

    }
    /// <summary>
    /// Events from a replaced watcher are ignored by comparing sender. A device is added only if
    /// its name contains ISLBT: or ISLDEV: and its Id is not already listed.
    /// </summary>
    private async void DeviceWatcher_Added(DeviceWatcher sender, DeviceInformation deviceInfo)
    {
	    try
	    {
		    if (sender == _deviceWatcher)
		    {
			    if (!string.IsNullOrEmpty(deviceInfo.Id)
			        && !string.IsNullOrEmpty(deviceInfo.Name)
			        && (deviceInfo.Name.Contains("ISLBT:") || deviceInfo.Name.Contains("ISLDEV:"))
					   && DevicesList.Where(x => x.DeviceId == deviceInfo.Id).FirstOrDefault() is  null)
			    {
				    var device = await BluetoothLEDevice.FromIdAsync(deviceInfo.Id);
				    if (device != null)
				    {
					    try
					    {
						    DevicesList!.Add(device);
					    }
					    catch (Exception e)
					    {
					    }
				    }
			    }
		    }
	    }
	    catch (Exception ex)
	    {
	    }
    }

    private void DeviceWatcher_Removed(DeviceWatcher sender, DeviceInformationUpdate deviceInfoUpdate)
    {
	    
    }

    /// <summary>
    /// Stops the watcher after the first enumeration pass, so devices appearing later are not added
    /// to DevicesList.
    /// </summary>
    private void DeviceWatcher_EnumerationCompleted(DeviceWatcher sender, object obj)
    {
	    try
	    {
            _deviceWatcher.Stop();
        }
	    catch (Exception e)
	    {
	    }
    }

    private void DeviceWatcher_Stopped(DeviceWatcher sender, object obj)
    {
	    try
	    {
	    }
	    catch (Exception e)
	    {
	    }
    }

    /// <summary>
    /// Turns the first manufacturer-data payload into uppercase hex, appends FF and the RSSI, and
    /// takes everything before the first F as the serial number. Example: bytes 12 34 56 at -60 dBm
    /// give "123456FF-60" and serial "123456"; bytes 12 F0 give serial "12".
    /// </summary>
    private void OnAdvertisementReceived(BluetoothLEAdvertisementWatcher watcher, BluetoothLEAdvertisementReceivedEventArgs eventArgs)
    {
	    try
	    {
		    var manufacturerData = eventArgs.Advertisement.ManufacturerData;

		    if (manufacturerData.Count > 0)
		    {
			    var data = manufacturerData[0].Data;
			    byte[] shBytes = new byte[data.Length];

			    using (var reader = DataReader.FromBuffer(data))
			    {
				    reader.ReadBytes(shBytes);
			    }


			    string deviceSN = BitConverter.ToString(shBytes).Replace("-", "");

			    // Appending FF guarantees IndexOf finds an F, so Substring always gets a valid
			    // length.
			    deviceSN += "FF";

			    deviceSN += eventArgs.RawSignalStrengthInDBm.ToString(); // strength

			    int indexF = deviceSN.IndexOf('F');

			    var sN = deviceSN.Substring(0, indexF);


			    PantherAdvertisementEvent?.Invoke(this, new PantherBLEAdvertisementModel(eventArgs.BluetoothAddress, sN, deviceSN));
		    }
	    }
	    catch (Exception e)
	    {
	    }
    }

    private void OnAdvertisementWatcherStopped(BluetoothLEAdvertisementWatcher watcher, BluetoothLEAdvertisementWatcherStoppedEventArgs eventArgs)
    {

    }

    /// <summary>
    /// On connect, a name with exactly four colon-separated parts such as W:X:Y:Z sets SerialNumber
    /// to Z. On disconnect, the name is read before DisconnectFromDevice disposes the device. The
    /// event is raised only for ISLDEV names whose fourth part is contained in SerialNumber.
    /// </summary>
    private void BluetoothLEDevice_ConnectionStatusChanged(BluetoothLEDevice sender, object args)
    {
	    try
	    {
		    _isConnected = sender.ConnectionStatus == BluetoothConnectionStatus.Connected;

		    if (!_isConnected)
		    {
			    BluetoothConnectionStatus = BluetoothConnectionStatus.Disconnected;
			    var name = sender.Name;
			    DisconnectFromDevice();

			    if (name.Contains("ISLDEV", StringComparison.InvariantCultureIgnoreCase))
			    {
				    var sn = name.Split(":");
				    if (SerialNumber.Contains(sn[3]))
				    {
					    PantherDisconnectedEvent?.Invoke(this, null);
				    }
			    }
		    }
		    else
		    {
			    var sn = sender.Name.Split(":");
			    if (sn.Length == 4)
			    {
				    SerialNumber = sn[3];
			    }

			    BluetoothConnectionStatus = BluetoothConnectionStatus.Connected;
		    }
	    }
	    catch (Exception e)
	    {
	    }
	    
    }

    /// <summary>
    /// Notifications are decoded as ASCII and handled one at a time. A value not starting with { is
    /// cut at its first C and given the JSON opening {\n\t" back, so "xyC..." becomes {\n\t"C....
    /// An empty value, or one with no C, throws inside the try and is dropped.
    /// </summary>
    private async void Characteristic_ValueChanged(GattCharacteristic sender, GattValueChangedEventArgs args)
    {
	    var reader = DataReader.FromBuffer(args.CharacteristicValue);
	    var input = new byte[reader.UnconsumedBufferLength];
	    reader.ReadBytes(input);
	    var value = Encoding.ASCII.GetString(input);

	    try
	    {
		    if (value[0] != '{')
		    {
			    if (value.Length <= 1)
			    {
				    return;
			    }

			    var indexString = value.IndexOf("C", StringComparison.Ordinal);

			    value = value.Substring(indexString);
			    value = value.Insert(0, "{\n\t\"");
		    }

		    DataString = value;
		    await ProcessNewData(DataString);
	    }
	    catch (Exception e)
	    {
	    }
    }

    private void CreditsCharacteristic_ValueChanged(GattCharacteristic sender, GattValueChangedEventArgs args)
    {
	    var reader = DataReader.FromBuffer(args.CharacteristicValue);
	    var input = new byte[reader.UnconsumedBufferLength];
	    reader.ReadBytes(input);
	    var value = Encoding.ASCII.GetString(input);
    }
}
