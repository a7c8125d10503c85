// Stand-in for Plugin.BLE (not served here). The Bluetooth radio is a device this machine does not
// have: the adapter is there, but a scan finds no device and ends when its timeout passes or it is
// cancelled. Only the members the program calls are declared.
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;

namespace Plugin.BLE
{
    /// <summary>
    /// Current holds one adapter that reports Bluetooth as On whatever the machine has; its scans
    /// discover nothing, wait out ScanTimeout and then raise ScanTimeoutElapsed, and
    /// ConnectToDeviceAsync throws DeviceConnectionException.
    /// </summary>
    public static class CrossBluetoothLE
    {
        public static IBluetoothLE Current { get; } = new HostBluetoothLE();

        class HostBluetoothLE : IBluetoothLE
        {
            public BluetoothState State => BluetoothState.On;
            public IAdapter Adapter { get; } = new HostAdapter();
            public event EventHandler<BluetoothStateChangedArgs> StateChanged { add { } remove { } }
        }

        class HostAdapter : IAdapter
        {
            public bool IsScanning { get; private set; }
            public int ScanTimeout { get; set; } = 10000;

            /// <summary>
            /// These four events drop every handler, so none is ever raised, unlike Plugin.BLE,
            /// which reports discoveries, connections and lost links through them.
            /// </summary>
            public event EventHandler<DeviceEventArgs> DeviceDiscovered { add { } remove { } }
            public event EventHandler<DeviceEventArgs> DeviceConnected { add { } remove { } }
            public event EventHandler<DeviceEventArgs> DeviceDisconnected { add { } remove { } }
            public event EventHandler<DeviceErrorEventArgs> DeviceConnectionLost { add { } remove { } }
            public event EventHandler ScanTimeoutElapsed;

            public async Task StartScanningForDevicesAsync(ScanFilterOptions scanFilterOptions, Func<IDevice, bool> deviceFilter = null, bool allowDuplicatesKey = false, CancellationToken cancellationToken = default)
            {
                IsScanning = true;
                try
                {
                    await Task.Delay(ScanTimeout, cancellationToken);
                    ScanTimeoutElapsed?.Invoke(this, EventArgs.Empty);
                }
                finally
                {
                    IsScanning = false;
                }
            }

            /// <summary>
            /// Only clears IsScanning: a pending StartScanningForDevicesAsync keeps waiting and
            /// still raises ScanTimeoutElapsed, whereas Plugin.BLE cancels the running scan.
            /// </summary>
            public Task StopScanningForDevicesAsync()
            {
                IsScanning = false;
                return Task.CompletedTask;
            }

            public Task ConnectToDeviceAsync(IDevice device, ConnectParameters connectParameters = default, CancellationToken cancellationToken = default) =>
                throw new Plugin.BLE.Abstractions.Exceptions.DeviceConnectionException(device.Id, device.Name, "No Bluetooth device can be reached here");

            public Task DisconnectDeviceAsync(IDevice device) => Task.CompletedTask;
        }
    }
}

namespace Plugin.BLE.Abstractions
{
    public enum BluetoothState { Unknown, Unavailable, Unauthorized, TurningOn, On, TurningOff, Off }

    public enum CharacteristicWriteType { Default, WithResponse, WithoutResponse }

    public class ScanFilterOptions
    {
        public Guid[] ServiceUuids { get; set; }
    }

    public readonly record struct ConnectParameters(bool autoConnect = false, bool forceBleTransport = false);
}

namespace Plugin.BLE.Abstractions.Exceptions
{
    public class DeviceConnectionException(Guid deviceId, string deviceName, string message) : Exception(message)
    {
        public Guid DeviceId { get; } = deviceId;
        public string DeviceName { get; } = deviceName;
    }
}

namespace Plugin.BLE.Abstractions.EventArgs
{
    using Plugin.BLE.Abstractions.Contracts;

    public class BluetoothStateChangedArgs : System.EventArgs
    {
        public BluetoothState OldState { get; init; }
        public BluetoothState NewState { get; init; }
    }

    public class DeviceEventArgs : System.EventArgs
    {
        public IDevice Device { get; init; }
    }

    public class DeviceErrorEventArgs : DeviceEventArgs
    {
        public string ErrorMessage { get; init; }
    }

    public class CharacteristicUpdatedEventArgs : System.EventArgs
    {
        public ICharacteristic Characteristic { get; init; }
    }
}

namespace Plugin.BLE.Abstractions.Contracts
{
    public interface IBluetoothLE
    {
        BluetoothState State { get; }
        IAdapter Adapter { get; }
        event EventHandler<BluetoothStateChangedArgs> StateChanged;
    }

    public interface IAdapter
    {
        bool IsScanning { get; }
        int ScanTimeout { get; set; }
        event EventHandler<DeviceEventArgs> DeviceDiscovered;
        event EventHandler<DeviceEventArgs> DeviceConnected;
        event EventHandler<DeviceEventArgs> DeviceDisconnected;
        event EventHandler<DeviceErrorEventArgs> DeviceConnectionLost;
        event EventHandler ScanTimeoutElapsed;
        Task StartScanningForDevicesAsync(ScanFilterOptions scanFilterOptions, Func<IDevice, bool> deviceFilter = null, bool allowDuplicatesKey = false, CancellationToken cancellationToken = default);
        Task StopScanningForDevicesAsync();
        Task ConnectToDeviceAsync(IDevice device, ConnectParameters connectParameters = default, CancellationToken cancellationToken = default);
        Task DisconnectDeviceAsync(IDevice device);
    }

    public interface IAdvertisementRecord
    {
        byte[] Data { get; }
    }

    public interface IDevice
    {
        Guid Id { get; }
        string Name { get; }
        int Rssi { get; }
        IReadOnlyList<IAdvertisementRecord> AdvertisementRecords { get; }
        Task<IReadOnlyList<IService>> GetServicesAsync(CancellationToken cancellationToken = default);
        Task<IService> GetServiceAsync(Guid id, CancellationToken cancellationToken = default);
        Task<int> RequestMtuAsync(int requestValue);
    }

    public interface IService
    {
        Guid Id { get; }
        Task<IReadOnlyList<ICharacteristic>> GetCharacteristicsAsync();
        Task<ICharacteristic> GetCharacteristicAsync(Guid id);
    }

    public interface ICharacteristic
    {
        Guid Id { get; }
        IService Service { get; }
        byte[] Value { get; }
        bool CanRead { get; }
        bool CanWrite { get; }
        bool CanUpdate { get; }
        CharacteristicWriteType WriteType { get; set; }
        event EventHandler<CharacteristicUpdatedEventArgs> ValueUpdated;
        Task<(byte[] data, int resultCode)> ReadAsync(CancellationToken cancellationToken = default);
        Task WriteAsync(byte[] data, CancellationToken cancellationToken = default);
        Task StartUpdatesAsync(CancellationToken cancellationToken = default);
        Task StopUpdatesAsync(CancellationToken cancellationToken = default);
    }
}
