// Stand-in for the Windows Runtime Bluetooth LE, device enumeration, radio, buffer and cryptography
// APIs that PantherBLEService calls, and WinUI's DispatcherTimer. The Bluetooth adapter is a device
// this machine does not have: enumeration finds no device and no radio, so no watcher starts and no
// device is opened. Only the members the program calls are declared.
using Windows.Devices.Bluetooth.Advertisement;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Enumeration;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Foundation
{
    /// <summary>
    /// Calls answer as for an absent adapter: look-ups give null or empty lists, GATT calls report
    /// Unreachable, access requests get DeniedBySystem, and no Added, ValueChanged or Received
    /// event is ever raised; DataReader reads only buffers that CryptographicBuffer makes here.
    /// </summary>
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
}

namespace Windows.Storage.Streams
{
    public interface IBuffer
    {
        uint Length { get; }
    }

    public class DataReader : IDisposable
    {
        readonly byte[] data;
        int position;

        DataReader(byte[] data) => this.data = data;

        /// <summary>
        /// Casts to the Buffer class below, so an IBuffer not made by CryptographicBuffer here
        /// throws InvalidCastException, whereas the Windows DataReader reads any buffer.
        /// </summary>
        public static DataReader FromBuffer(IBuffer buffer) => new(((Buffer)buffer).Data);

        public uint UnconsumedBufferLength => (uint)(data.Length - position);

        public void ReadBytes(byte[] value)
        {
            Array.Copy(data, position, value, 0, value.Length);
            position += value.Length;
        }

        public void Dispose()
        {
        }
    }

    class Buffer(byte[] data) : IBuffer
    {
        public byte[] Data { get; } = data;
        public uint Length => (uint)Data.Length;
    }
}

namespace Windows.Security.Cryptography
{
    public enum BinaryStringEncoding { Utf8, Utf16LE, Utf16BE }

    public static class CryptographicBuffer
    {
        public static IBuffer ConvertStringToBinary(string value, BinaryStringEncoding encoding) =>
            new Windows.Storage.Streams.Buffer(encoding switch
            {
                BinaryStringEncoding.Utf16LE => System.Text.Encoding.Unicode.GetBytes(value),
                BinaryStringEncoding.Utf16BE => System.Text.Encoding.BigEndianUnicode.GetBytes(value),
                _ => System.Text.Encoding.UTF8.GetBytes(value),
            });
    }
}

namespace Windows.Devices.Radios
{
    public enum RadioKind { Other, WiFi, MobileBroadband, Bluetooth, FM }
    public enum RadioState { Unknown, On, Off, Disabled }

    public class Radio
    {
        public RadioKind Kind { get; init; }
        public RadioState State { get; init; }

        public static Task<IReadOnlyList<Radio>> GetRadiosAsync() => Task.FromResult<IReadOnlyList<Radio>>([]);
    }
}

namespace Windows.Devices.Enumeration
{
    public enum DeviceInformationKind { Unknown, DeviceInterface, DeviceContainer, Device, DeviceInterfaceClass, AssociationEndpoint }
    public enum DeviceWatcherStatus { Created, Started, EnumerationCompleted, Stopping, Stopped, Aborted }
    public enum DeviceAccessStatus { Unspecified, Allowed, DeniedByUser, DeniedBySystem }

    public class DeviceInformation
    {
        public string Id { get; init; }
        public string Name { get; init; }
        public bool IsEnabled { get; init; }

        public static Task<IReadOnlyList<DeviceInformation>> FindAllAsync() => Task.FromResult<IReadOnlyList<DeviceInformation>>([]);

        public static DeviceWatcher CreateWatcher(string aqsFilter, IEnumerable<string> additionalProperties, DeviceInformationKind kind) => new();
    }

    public class DeviceInformationUpdate
    {
        public string Id { get; init; }
    }

    /// <summary>Finds nothing: Start completes the enumeration at once.</summary>
    public class DeviceWatcher
    {
        public DeviceWatcherStatus Status { get; private set; } = DeviceWatcherStatus.Created;
        public event TypedEventHandler<DeviceWatcher, DeviceInformation> Added;
        public event TypedEventHandler<DeviceWatcher, object> EnumerationCompleted;
        public event TypedEventHandler<DeviceWatcher, object> Stopped;

        /// <summary>
        /// Raises EnumerationCompleted on the calling thread before Start returns, while Windows
        /// raises watcher events later on another thread, so handlers here run before any code that
        /// follows Start.
        /// </summary>
        public void Start()
        {
            Status = DeviceWatcherStatus.Started;
            EnumerationCompleted?.Invoke(this, null);
        }

        /// <summary>
        /// Likewise raises Stopped at once and skips the Stopping status that Windows passes
        /// through.
        /// </summary>
        public void Stop()
        {
            Status = DeviceWatcherStatus.Stopped;
            Stopped?.Invoke(this, null);
        }
    }
}

namespace Windows.Devices.Bluetooth
{
    public enum BluetoothConnectionStatus { Disconnected, Connected }

    public class BluetoothAdapter
    {
        public bool IsCentralRoleSupported { get; init; }
        public bool IsLowEnergySupported { get; init; }
        public bool AreLowEnergySecureConnectionsSupported { get; init; }

        public static Task<BluetoothAdapter> FromIdAsync(string deviceId) => Task.FromResult<BluetoothAdapter>(null);
    }

    /// <summary>No device is reachable, so both look-ups answer null as the real API does for an unknown device.</summary>
    public class BluetoothLEDevice : IDisposable
    {
        public string Name { get; init; }
        public string DeviceId { get; init; }
        public BluetoothConnectionStatus ConnectionStatus { get; init; }
        public event TypedEventHandler<BluetoothLEDevice, object> ConnectionStatusChanged;

        public static Task<BluetoothLEDevice> FromBluetoothAddressAsync(ulong bluetoothAddress) => Task.FromResult<BluetoothLEDevice>(null);

        public static Task<BluetoothLEDevice> FromIdAsync(string deviceId) => Task.FromResult<BluetoothLEDevice>(null);

        public Task<GattDeviceServicesResult> GetGattServicesAsync() =>
            Task.FromResult(new GattDeviceServicesResult { Status = GattCommunicationStatus.Unreachable, Services = [] });

        public void Dispose()
        {
        }
    }
}

namespace Windows.Devices.Bluetooth.GenericAttributeProfile
{
    public enum GattCommunicationStatus { Success, Unreachable, ProtocolError, AccessDenied }
    public enum GattClientCharacteristicConfigurationDescriptorValue { None, Notify, Indicate }

    [Flags]
    public enum GattCharacteristicProperties { None = 0, Read = 2, WriteWithoutResponse = 4, Write = 8, Notify = 16, Indicate = 32 }

    public class GattDeviceServicesResult
    {
        public GattCommunicationStatus Status { get; init; }
        public IReadOnlyList<GattDeviceService> Services { get; init; }
    }

    public class GattCharacteristicsResult
    {
        public GattCommunicationStatus Status { get; init; }
        public IReadOnlyList<GattCharacteristic> Characteristics { get; init; }
    }

    public class GattWriteResult
    {
        public GattCommunicationStatus Status { get; init; }
    }

    public class GattValueChangedEventArgs
    {
        public IBuffer CharacteristicValue { get; init; }
    }

    public class GattDeviceService : IDisposable
    {
        public Guid Uuid { get; init; }

        public Task<DeviceAccessStatus> RequestAccessAsync() => Task.FromResult(DeviceAccessStatus.DeniedBySystem);

        public Task<GattCharacteristicsResult> GetCharacteristicsAsync() =>
            Task.FromResult(new GattCharacteristicsResult { Status = GattCommunicationStatus.Unreachable, Characteristics = [] });

        public void Dispose()
        {
        }
    }

    public class GattCharacteristic
    {
        public Guid Uuid { get; init; }
        public GattCharacteristicProperties CharacteristicProperties { get; init; }
        public event TypedEventHandler<GattCharacteristic, GattValueChangedEventArgs> ValueChanged;

        public Task<GattCommunicationStatus> WriteClientCharacteristicConfigurationDescriptorAsync(GattClientCharacteristicConfigurationDescriptorValue value) =>
            Task.FromResult(GattCommunicationStatus.Unreachable);

        public Task<GattWriteResult> WriteValueWithResultAsync(IBuffer value) =>
            Task.FromResult(new GattWriteResult { Status = GattCommunicationStatus.Unreachable });
    }
}

namespace Windows.Devices.Bluetooth.Advertisement
{
    public enum BluetoothLEScanningMode { Passive, Active }

    public class BluetoothLEManufacturerData
    {
        public ushort CompanyId { get; set; }
        public IBuffer Data { get; set; }
    }

    public class BluetoothLEAdvertisement
    {
        public IList<BluetoothLEManufacturerData> ManufacturerData { get; } = new List<BluetoothLEManufacturerData>();
    }

    public class BluetoothLEAdvertisementFilter
    {
        public BluetoothLEAdvertisement Advertisement { get; } = new();
    }

    public class BluetoothLEAdvertisementReceivedEventArgs
    {
        public BluetoothLEAdvertisement Advertisement { get; init; }
        public short RawSignalStrengthInDBm { get; init; }
        public ulong BluetoothAddress { get; init; }
    }

    public class BluetoothLEAdvertisementWatcherStoppedEventArgs
    {
    }

    /// <summary>Hears no advertisement: there is no radio.</summary>
    public class BluetoothLEAdvertisementWatcher
    {
        public BluetoothLEScanningMode ScanningMode { get; set; }
        public BluetoothLEAdvertisementFilter AdvertisementFilter { get; } = new();
        public event TypedEventHandler<BluetoothLEAdvertisementWatcher, BluetoothLEAdvertisementReceivedEventArgs> Received;
        public event TypedEventHandler<BluetoothLEAdvertisementWatcher, BluetoothLEAdvertisementWatcherStoppedEventArgs> Stopped;

        /// <summary>
        /// Raises nothing, so Stopped comes only from Stop, which raises it at once on the calling
        /// thread, even for a watcher never started, unlike Windows, which raises watcher events
        /// asynchronously.
        /// </summary>
        public void Start()
        {
        }

        public void Stop() => Stopped?.Invoke(this, new());
    }
}

namespace Microsoft.UI.Xaml
{
    /// <summary>WinUI's UI-thread timer; the program only creates one.</summary>
    public class DispatcherTimer
    {
    }
}
