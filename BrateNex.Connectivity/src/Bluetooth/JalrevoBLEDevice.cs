/*
 * Wraps one connected Plugin.BLE device and caches its services and characteristics by UUID, so
 * reads, writes and notification subscriptions can be addressed by service and characteristic
 * UUID. DiscoverServicesAsync fills both caches at connect time, and the Get methods query the
 * device on a cache miss. Failures in device calls are caught, reported through the manager's
 * RaiseError, and turned into null, false or a default value. Values from subscribed
 * characteristics become message events raised on the manager, which fans them out to all
 * listeners.
 */
using System.Collections.Concurrent;
using System.Text;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;

namespace BrateNex.Connectivity.Bluetooth;

/// <summary>
/// A connected BLE device. Thin wrapper over the Plugin.BLE
/// <see cref="IDevice"/> providing service discovery plus typed
/// read/write/notify helpers keyed by UUID.
/// </summary>
public sealed class JalrevoBLEDevice
{
    private readonly JalrevoBLEManager _manager;
    private readonly IDevice _device;
    private readonly ConcurrentDictionary<Guid, IService> _services = new();
    /// <summary>
    /// Keyed by characteristic UUID only, so if two services expose the same UUID, the one cached
    /// last is the one kept.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, ICharacteristic> _characteristics = new();
    /// <summary>
    /// Holds only characteristics whose updates started successfully; it is the set
    /// UnsubscribeAllAsync walks on disconnect.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, ICharacteristic> _subscriptions = new();

    internal JalrevoBLEDevice(IDevice device, JalrevoBLEManager manager)
    {
        _device = device;
        _manager = manager;
    }

    public Guid Id => _device.Id;
    public string Name => _device.Name ?? "(unknown)";
    public int Rssi => _device.Rssi;
    public IDevice NativeDevice => _device;
    public IReadOnlyDictionary<Guid, IService> Services => _services;
    public IReadOnlyDictionary<Guid, ICharacteristic> Characteristics => _characteristics;

    internal async Task DiscoverServicesAsync(CancellationToken ct = default)
    {
        try
        {
            // A failure part way through leaves whatever services and characteristics were already
            // cached. The error is reported, not rethrown, so ConnectAsync still succeeds with
            // partial caches.
            var services = await _device.GetServicesAsync(ct);
            foreach (var svc in services)
            {
                _services[svc.Id] = svc;
                var chars = await svc.GetCharacteristicsAsync();
                foreach (var ch in chars)
                    _characteristics[ch.Id] = ch;
            }
        }
        catch (Exception ex)
        {
            _manager.RaiseError($"Service discovery failed for {Name}", ex);
        }
    }

    /// <summary>Get a cached service by UUID, querying the device if needed.</summary>
    public async Task<IService?> GetServiceAsync(Guid serviceUuid, CancellationToken ct = default)
    {
        if (_services.TryGetValue(serviceUuid, out var cached)) return cached;
        try
        {
            var svc = await _device.GetServiceAsync(serviceUuid, ct);
            if (svc != null) _services[serviceUuid] = svc;
            return svc;
        }
        catch (Exception ex)
        {
            _manager.RaiseError($"GetService {serviceUuid} failed on {Name}", ex);
            return null;
        }
    }

    /// <summary>Get a cached characteristic by UUID, querying the given service if needed.</summary>
    public async Task<ICharacteristic?> GetCharacteristicAsync(Guid serviceUuid, Guid characteristicUuid, CancellationToken ct = default)
    {
        // A cache hit returns without looking at serviceUuid; the service is consulted only on a
        // miss.
        if (_characteristics.TryGetValue(characteristicUuid, out var cached)) return cached;
        var svc = await GetServiceAsync(serviceUuid, ct);
        if (svc == null) return null;
        try
        {
            var ch = await svc.GetCharacteristicAsync(characteristicUuid);
            if (ch != null) _characteristics[characteristicUuid] = ch;
            return ch;
        }
        catch (Exception ex)
        {
            _manager.RaiseError($"GetCharacteristic {characteristicUuid} failed on {Name}", ex);
            return null;
        }
    }

    /// <summary>Read a characteristic's raw bytes.</summary>
    public async Task<byte[]?> ReadAsync(Guid serviceUuid, Guid characteristicUuid, CancellationToken ct = default)
    {
        var ch = await GetCharacteristicAsync(serviceUuid, characteristicUuid, ct);
        // Callers get null alike for a missing characteristic, an unreadable one or a failed read.
        // Only the ErrorOccurred message tells these cases apart.
        if (ch == null) return null;
        if (!ch.CanRead)
        {
            _manager.RaiseError($"Characteristic {characteristicUuid} is not readable", null);
            return null;
        }
        try
        {
            // The second element of Plugin.BLE's read result is discarded; only the bytes are
            // returned.
            var (data, _) = await ch.ReadAsync(ct);
            return data;
        }
        catch (Exception ex)
        {
            _manager.RaiseError($"Read failed on {characteristicUuid}", ex);
            return null;
        }
    }

    /// <summary>Read a characteristic and decode as UTF-8.</summary>
    public async Task<string?> ReadStringAsync(Guid serviceUuid, Guid characteristicUuid, CancellationToken ct = default)
    {
        var data = await ReadAsync(serviceUuid, characteristicUuid, ct);
        return data == null ? null : Encoding.UTF8.GetString(data);
    }

    /// <summary>Write raw bytes. <paramref name="withoutResponse"/> maps to WriteWithoutResponse.</summary>
    public async Task<bool> WriteAsync(Guid serviceUuid, Guid characteristicUuid, byte[] data,
        bool withoutResponse = false, CancellationToken ct = default)
    {
        var ch = await GetCharacteristicAsync(serviceUuid, characteristicUuid, ct);
        if (ch == null) return false;
        if (!ch.CanWrite)
        {
            _manager.RaiseError($"Characteristic {characteristicUuid} is not writable", null);
            return false;
        }
        try
        {
            // WriteType is set on the shared cached characteristic before every write, so each
            // call uses its own mode rather than the one left by the previous caller.
            ch.WriteType = withoutResponse
                ? CharacteristicWriteType.WithoutResponse
                : CharacteristicWriteType.WithResponse;
            await ch.WriteAsync(data, ct);
            return true;
        }
        catch (Exception ex)
        {
            _manager.RaiseError($"Write failed on {characteristicUuid}", ex);
            return false;
        }
    }

    /// <summary>Write a string (UTF-8 encoded).</summary>
    public Task<bool> WriteStringAsync(Guid serviceUuid, Guid characteristicUuid, string text,
        bool withoutResponse = false, CancellationToken ct = default)
        => WriteAsync(serviceUuid, characteristicUuid, Encoding.UTF8.GetBytes(text), withoutResponse, ct);

    /// <summary>
    /// Chunked write for payloads larger than the negotiated MTU.
    /// Splits into <paramref name="chunkSize"/>-byte packets written without response.
    /// </summary>
    public async Task<bool> WriteChunkedAsync(Guid serviceUuid, Guid characteristicUuid, byte[] data,
        int chunkSize = 20, CancellationToken ct = default)
    {
        // Example: 50 bytes with the default chunk size of 20 are sent as 20, 20 and 10 bytes at
        // offsets 0, 20 and 40. An empty array returns true without writing anything.
        var offset = 0;
        while (offset < data.Length)
        {
            var chunk = data.Skip(offset).Take(chunkSize).ToArray();
            // Each chunk goes through WriteAsync, so lookup, capability check and error reporting
            // happen per chunk. The first failed chunk stops the loop with false, and earlier
            // chunks have already been sent.
            var ok = await WriteAsync(serviceUuid, characteristicUuid, chunk, withoutResponse: true, ct);
            if (!ok) return false;
            // A 20 ms pause follows every chunk, including the last. A cancelled token makes
            // Task.Delay throw, and that exception is not caught here.
            await Task.Delay(20, ct);
            offset += chunkSize;
        }
        return true;
    }

    /// <summary>Subscribe to notifications; incoming values go through <see cref="JalrevoBLEManager.MessageReceived"/>.</summary>
    public async Task<bool> SubscribeAsync(Guid serviceUuid, Guid characteristicUuid, CancellationToken ct = default)
    {
        // An existing subscription returns true without checking the device again.
        if (_subscriptions.ContainsKey(characteristicUuid)) return true;
        var ch = await GetCharacteristicAsync(serviceUuid, characteristicUuid, ct);
        if (ch == null) return false;
        if (!ch.CanUpdate)
        {
            _manager.RaiseError($"Characteristic {characteristicUuid} does not support notifications", null);
            return false;
        }
        try
        {
            // The handler is attached before updates start, so a value that arrives right after
            // StartUpdatesAsync is not missed. The catch detaches it again if starting fails.
            ch.ValueUpdated += OnCharacteristicValueUpdated;
            await ch.StartUpdatesAsync(ct);
            // Recorded only after updates have started, so a failed subscribe leaves no entry and
            // can be retried.
            _subscriptions[characteristicUuid] = ch;
            return true;
        }
        catch (Exception ex)
        {
            ch.ValueUpdated -= OnCharacteristicValueUpdated;
            _manager.RaiseError($"Subscribe failed on {characteristicUuid}", ex);
            return false;
        }
    }

    /// <summary>Stop notifications for a characteristic.</summary>
    public async Task<bool> UnsubscribeAsync(Guid characteristicUuid, CancellationToken ct = default)
    {
        // The entry is removed before updates are stopped, so even if StopUpdatesAsync fails, the
        // characteristic no longer counts as subscribed.
        if (!_subscriptions.TryRemove(characteristicUuid, out var ch)) return false;
        try
        {
            ch.ValueUpdated -= OnCharacteristicValueUpdated;
            await ch.StopUpdatesAsync(ct);
            return true;
        }
        catch (Exception ex)
        {
            _manager.RaiseError($"Unsubscribe failed on {characteristicUuid}", ex);
            return false;
        }
    }

    /// <summary>Stop all notification subscriptions (used on disconnect).</summary>
    public async Task UnsubscribeAllAsync()
    {
        // ToList takes a snapshot of the keys, because UnsubscribeAsync removes entries while the
        // loop runs.
        foreach (var uuid in _subscriptions.Keys.ToList())
            await UnsubscribeAsync(uuid);
    }

    /// <summary>Request a larger MTU.</summary>
    public async Task<int> RequestMtuAsync(int requestedMtu)
    {
        // A failed request yields 23, so callers cannot tell it apart from a device that reports
        // 23.
        try { return await _device.RequestMtuAsync(requestedMtu); }
        catch (Exception ex)
        {
            _manager.RaiseError("MTU request failed", ex);
            return 23; // BLE default MTU
        }
    }

    /// <summary>Returns the last known RSSI of this device.</summary>
    public async Task<int> ReadRssiAsync()
    {
        // Reads the native device's Rssi property directly. Nothing is awaited, so the returned
        // task is already complete.
        try { return _device.Rssi; }
        catch { return _device.Rssi; }
    }

    private void OnCharacteristicValueUpdated(object? sender, Plugin.BLE.Abstractions.EventArgs.CharacteristicUpdatedEventArgs e)
    {
        // Builds the message from the sending characteristic's own ID, its service ID and its
        // current Value, so one handler serves every subscribed characteristic on this device.
        _manager.RaiseMessage(new BleMessageReceivedEventArgs(
            _device.Id, Name, e.Characteristic.Id, e.Characteristic.Service.Id, e.Characteristic.Value));
    }
}
