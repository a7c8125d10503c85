/*
 * Provides one process-wide BLE entry point built on CrossBluetoothLE.Current. It runs scans,
 * keeps the devices seen in the latest scan, connects to them, and tracks the resulting
 * JalrevoBLEDevice wrappers by device ID. Adapter events are re-raised as this class's own events,
 * and disconnect or connection-loss events drop the wrapper from the connected map. Device
 * wrappers call back into RaiseMessage and RaiseError, so notifications and caught failures from
 * all devices arrive through MessageReceived and ErrorOccurred. A device must be in
 * DiscoveredDevices before ConnectByIdAsync can reach it.
 */
using System.Collections.Concurrent;
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;

namespace BrateNex.Connectivity.Bluetooth;

/// <summary>
/// Singleton wrapper around Plugin.BLE.
/// Provides scanning, connection management, and GATT service/characteristic
/// discovery, then layers on typed read/write/notify operations keyed by UUID.
/// </summary>
public sealed class JalrevoBLEManager : IDisposable
{
    /// <summary>
    /// Lazy creates the instance on first access to Instance, in its default thread-safe mode, so
    /// the constructor and its event hookups run once.
    /// </summary>
    private static readonly Lazy<JalrevoBLEManager> _instance = new(() => new JalrevoBLEManager());
    public static JalrevoBLEManager Instance => _instance.Value;

    private readonly IBluetoothLE _ble;
    private readonly IAdapter _adapter;
    /// <summary>
    /// Wrappers are added only after both connect and service discovery finish. They are removed by
    /// DisconnectAsync or by the adapter's disconnect and connection-lost events.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, JalrevoBLEDevice> _connectedDevices = new();
    /// <summary>
    /// Cleared at the start of each scan, so ConnectByIdAsync finds only devices seen since the
    /// latest StartScanAsync.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, IDevice> _discoveredDevices = new();
    private CancellationTokenSource? _scanCts;
    private bool _disposed;

    // ===== Events =====

    /// <summary>Bluetooth adapter state changed (on/off/unauthorized/unavailable).</summary>
    public event EventHandler<BleStateChangedEventArgs>? StateChanged;

    /// <summary>A new device was discovered during scanning.</summary>
    public event EventHandler<BleDeviceDiscoveredEventArgs>? DeviceDiscovered;

    /// <summary>Scan started or stopped.</summary>
    public event EventHandler<BleScanStatusEventArgs>? ScanStatusChanged;

    /// <summary>A tracked device reported a connection.</summary>
    public event EventHandler<BleDeviceEventArgs>? DeviceConnected;

    /// <summary>A device disconnected (planned or unplanned).</summary>
    public event EventHandler<BleDeviceDisconnectedEventArgs>? DeviceDisconnected;

    /// <summary>Notification value received (fan-out of JalrevoBLEDevice notifications).</summary>
    public event EventHandler<BleMessageReceivedEventArgs>? MessageReceived;

    /// <summary>Error surfaced from any BLE operation (never thrown to callers).</summary>
    public event EventHandler<BleErrorEventArgs>? ErrorOccurred;

    // ===== State =====

    public BluetoothState State => _ble.State;
    public bool IsScanning => _adapter.IsScanning;
    public IReadOnlyDictionary<Guid, JalrevoBLEDevice> ConnectedDevices => _connectedDevices;
    public IReadOnlyDictionary<Guid, IDevice> DiscoveredDevices => _discoveredDevices;

    private JalrevoBLEManager()
    {
        _ble = CrossBluetoothLE.Current;
        _adapter = CrossBluetoothLE.Current.Adapter;

        _ble.StateChanged += OnBleStateChanged;
        _adapter.DeviceDiscovered += OnAdapterDeviceDiscovered;
        _adapter.DeviceConnected += OnAdapterDeviceConnected;
        _adapter.DeviceDisconnected += OnAdapterDeviceDisconnected;
        _adapter.DeviceConnectionLost += OnAdapterDeviceConnectionLost;
        _adapter.ScanTimeoutElapsed += OnScanTimeoutElapsed;
    }

    // ===== Scanning =====

    /// <summary>
    /// Scan for BLE peripherals. Filter by <paramref name="serviceUuids"/> to
    /// limit discovery to devices advertising those services.
    /// </summary>
    /// <param name="serviceUuids">Optional service UUIDs to filter advertisements (null = scan all).</param>
    /// <param name="timeout">Stop after this long (null = scan until StopScanAsync).</param>
    public async Task StartScanAsync(Guid[]? serviceUuids = null, TimeSpan? timeout = null)
    {
        // A running scan is stopped first. Its own StartScanAsync call then ends through the
        // swallowed cancellation and raises its stopped status.
        if (_adapter.IsScanning)
            await StopScanAsync();

        _discoveredDevices.Clear();
        _scanCts = new CancellationTokenSource();
        // The same timeout is applied twice: as a token deadline here and as the adapter's
        // ScanTimeout below.
        if (timeout.HasValue) _scanCts.CancelAfter(timeout.Value);

        ScanStatusChanged?.Invoke(this, new BleScanStatusEventArgs(true));
        try
        {
            var filter = new ScanFilterOptions();
            if (serviceUuids is { Length: > 0 })
                filter.ServiceUuids = serviceUuids;
            // Example: a 10 second timeout sets ScanTimeout to 10000 ms. With no timeout it is
            // int.MaxValue, and only StopScanAsync or cancellation ends the scan.
            _adapter.ScanTimeout = (int)(timeout?.TotalMilliseconds ?? int.MaxValue);
            await _adapter.StartScanningForDevicesAsync(filter, null, false, _scanCts.Token);
        }
        catch (OperationCanceledException)
        {
            // Expected — scan stopped
        }
        catch (Exception ex)
        {
            RaiseError("Scan failed", ex);
        }
        finally
        {
            // Raised on every exit path. OnScanTimeoutElapsed also reports a stop, so listeners
            // may see the stopped status more than once for a single scan.
            ScanStatusChanged?.Invoke(this, new BleScanStatusEventArgs(false));
        }
    }

    public async Task StopScanAsync()
    {
        // Cancelling the token ends the awaiting StartScanAsync. The adapter is also told to stop
        // if it still reports scanning.
        _scanCts?.Cancel();
        if (_adapter.IsScanning)
            await _adapter.StopScanningForDevicesAsync();
    }

    // ===== Connection =====

    /// <summary>
    /// Connect to a discovered device and enumerate its services.
    /// Returns the connected <see cref="JalrevoBLEDevice"/> wrapper, or null on failure.
    /// </summary>
    public async Task<JalrevoBLEDevice?> ConnectAsync(IDevice device, bool autoConnect = false, TimeSpan? timeout = null)
    {
        // A device that is already tracked gets its existing wrapper back without reconnecting,
        // whatever autoConnect or timeout say.
        if (_connectedDevices.ContainsKey(device.Id))
            return _connectedDevices[device.Id];

        // The token, 15 seconds unless a timeout is given, bounds only the connect call; the
        // service discovery below runs without it.
        using var cts = new CancellationTokenSource(timeout ?? TimeSpan.FromSeconds(15));
        // Only DeviceConnectionException and OperationCanceledException are caught below; any
        // other exception from connecting reaches the caller.
        try
        {
            var parameters = new ConnectParameters(autoConnect: autoConnect, forceBleTransport: true);
            await _adapter.ConnectToDeviceAsync(device, parameters, cts.Token);

            var bleDevice = new JalrevoBLEDevice(device, this);
            // Discovery reports its own errors and does not throw, so a device whose discovery
            // fails is still returned and tracked as connected, with empty or partial caches.
            await bleDevice.DiscoverServicesAsync();
            // Stored only after discovery. If the adapter reports the connection before this
            // point, OnAdapterDeviceConnected finds no wrapper and raises no DeviceConnected
            // event.
            _connectedDevices[device.Id] = bleDevice;
            return bleDevice;
        }
        catch (DeviceConnectionException ex)
        {
            RaiseError($"Connection to {device.Name} failed", ex);
            return null;
        }
        catch (OperationCanceledException)
        {
            RaiseError($"Connection to {device.Name} timed out", null);
            return null;
        }
    }

    /// <summary>Connect to a discovered device by its <see cref="Guid"/> UUID.</summary>
    public async Task<JalrevoBLEDevice?> ConnectByIdAsync(Guid deviceId, TimeSpan? timeout = null)
    {
        // Only devices from the latest scan can be connected this way, and the default autoConnect
        // of false is used.
        if (!_discoveredDevices.TryGetValue(deviceId, out var device))
        {
            RaiseError($"Device {deviceId} not in discovered list", null);
            return null;
        }
        return await ConnectAsync(device, timeout: timeout);
    }

    public async Task DisconnectAsync(Guid deviceId)
    {
        if (!_connectedDevices.TryGetValue(deviceId, out var bleDevice)) return;
        try
        {
            // Notifications are stopped before the link is dropped, while the characteristics are
            // still reachable.
            await bleDevice.UnsubscribeAllAsync();
            await _adapter.DisconnectDeviceAsync(bleDevice.NativeDevice);
        }
        catch (Exception ex)
        {
            RaiseError($"Disconnect error for {bleDevice.Name}", ex);
        }
        finally
        {
            // The wrapper is removed even if unsubscribe or disconnect failed. HandleDisconnect
            // may already have removed it when the adapter reported the disconnect, and TryRemove
            // tolerates a missing entry.
            _connectedDevices.TryRemove(deviceId, out _);
        }
    }

    public async Task DisconnectAllAsync()
    {
        // Devices are disconnected one at a time. ConcurrentDictionary.Keys returns a snapshot, so
        // removals inside DisconnectAsync do not disturb the loop.
        foreach (var id in _connectedDevices.Keys)
            await DisconnectAsync(id);
    }

    // ===== Event forwarding from Plugin.BLE =====

    private void OnBleStateChanged(object? sender, BluetoothStateChangedArgs e)
        => StateChanged?.Invoke(this, new BleStateChangedEventArgs(e.OldState, e.NewState));

    private void OnAdapterDeviceDiscovered(object? sender, DeviceEventArgs e)
    {
        // Overwrites by ID, so a device seen several times in one scan keeps one entry holding the
        // latest IDevice.
        _discoveredDevices[e.Device.Id] = e.Device;
        DeviceDiscovered?.Invoke(this, new BleDeviceDiscoveredEventArgs(e.Device));
    }

    private void OnAdapterDeviceConnected(object? sender, DeviceEventArgs e)
    {
        // Only devices already wrapped by ConnectAsync raise DeviceConnected; connections to
        // untracked devices are ignored.
        if (_connectedDevices.TryGetValue(e.Device.Id, out var bleDevice))
            DeviceConnected?.Invoke(this, new BleDeviceEventArgs(bleDevice));
    }

    private void OnAdapterDeviceDisconnected(object? sender, DeviceEventArgs e)
        => HandleDisconnect(e.Device, planned: true);

    private void OnAdapterDeviceConnectionLost(object? sender, DeviceErrorEventArgs e)
        => HandleDisconnect(e.Device, planned: false, reason: e.ErrorMessage);

    private void OnScanTimeoutElapsed(object? sender, EventArgs e)
        => ScanStatusChanged?.Invoke(this, new BleScanStatusEventArgs(false));

    private void HandleDisconnect(IDevice nativeDevice, bool planned, string? reason = null)
    {
        // The event is raised even for untracked devices, in which case bleDevice is null. planned
        // is true for adapter disconnects and false for connection loss, which also carries the
        // error message.
        _connectedDevices.TryRemove(nativeDevice.Id, out var bleDevice);
        DeviceDisconnected?.Invoke(this,
            new BleDeviceDisconnectedEventArgs(nativeDevice, bleDevice, planned, reason));
    }

    // ===== Forwarding from JalrevoBLEDevice =====

    internal void RaiseMessage(BleMessageReceivedEventArgs args)
        => MessageReceived?.Invoke(this, args);

    /// <summary>
    /// Errors caught in this class and in JalrevoBLEDevice are reported here rather than thrown.
    /// With no ErrorOccurred subscriber, nothing is raised.
    /// </summary>
    internal void RaiseError(string message, Exception? ex)
        => ErrorOccurred?.Invoke(this, new BleErrorEventArgs(message, ex));

    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;

        _ble.StateChanged -= OnBleStateChanged;
        _adapter.DeviceDiscovered -= OnAdapterDeviceDiscovered;
        _adapter.DeviceConnected -= OnAdapterDeviceConnected;
        _adapter.DeviceDisconnected -= OnAdapterDeviceDisconnected;
        _adapter.DeviceConnectionLost -= OnAdapterDeviceConnectionLost;
        _adapter.ScanTimeoutElapsed -= OnScanTimeoutElapsed;

        // The handlers are already detached, so HandleDisconnect no longer fires, and removal
        // relies on DisconnectAsync's finally. DisconnectAllAsync runs on a pool thread and is
        // waited on for at most 5 seconds; any disconnect still pending after that continues
        // unobserved.
        _scanCts?.Dispose();

        // Best-effort synchronous disconnect of all devices
        Task.Run(DisconnectAllAsync).Wait(TimeSpan.FromSeconds(5));
    }
}
