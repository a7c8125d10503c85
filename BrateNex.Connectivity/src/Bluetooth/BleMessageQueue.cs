/*
 * Buffers messages from the manager's MessageReceived event in a bounded blocking collection, so
 * callers can pull them instead of handling events. The constructor subscribes right away. An
 * optional device ID and characteristic UUID filter which messages are kept. When the buffer is
 * full, its oldest entry is discarded to make room for the newest. Dispose unsubscribes, then
 * completes and disposes the buffer, which ends any pending DequeueAsync with null.
 */
using System.Collections.Concurrent;

namespace BrateNex.Connectivity.Bluetooth;

/// <summary>
/// Bounded FIFO queue of received BLE messages (inverted-flow alternative to events).
/// </summary>
public sealed class BleMessageQueue : IDisposable
{
    private readonly JalrevoBLEManager _manager;
    private readonly Guid? _filterDeviceId;
    private readonly Guid? _filterCharUuid;
    private readonly BlockingCollection<BleMessageReceivedEventArgs> _buffer;
    private bool _disposed;

    public BleMessageQueue(JalrevoBLEManager manager, Guid? filterDeviceId = null, Guid? filterCharUuid = null, int maxBufferSize = 256)
    {
        _manager = manager;
        _filterDeviceId = filterDeviceId;
        _filterCharUuid = filterCharUuid;
        _buffer = new BlockingCollection<BleMessageReceivedEventArgs>(maxBufferSize);
        _manager.MessageReceived += OnMessage;
    }

    public int Count => _buffer.Count;

    public Task<BleMessageReceivedEventArgs?> DequeueAsync(CancellationToken ct = default)
        => Task.Run(() =>
        {
            // Blocks a pool thread until a message arrives. Returns null when the token is
            // cancelled, or when Take finds the collection completed by Dispose and empty.
            try { return _buffer.Take(ct); }
            catch (OperationCanceledException) { return null; }
            catch (InvalidOperationException) { return null; }
        }, ct);

    public bool TryDequeue(out BleMessageReceivedEventArgs? message)
        => _buffer.TryTake(out message);

    public void Clear()
    {
        while (_buffer.TryTake(out _)) { }
    }

    private void OnMessage(object? sender, BleMessageReceivedEventArgs e)
    {
        if (_filterDeviceId.HasValue && e.DeviceId != _filterDeviceId.Value) return;
        if (_filterCharUuid.HasValue && e.CharacteristicUuid != _filterCharUuid.Value) return;
        // With the default capacity of 256, a 257th message fails TryAdd, so the oldest entry is
        // taken out and the new one added, leaving Count at 256.
        if (!_buffer.TryAdd(e))
        {
            _buffer.TryTake(out _);   // drop oldest to keep newest
            _buffer.TryAdd(e);
        }
    }

    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        _manager.MessageReceived -= OnMessage;
        _buffer.CompleteAdding();
        _buffer.Dispose();
    }
}
