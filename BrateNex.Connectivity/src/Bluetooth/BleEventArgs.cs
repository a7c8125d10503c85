using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;

namespace BrateNex.Connectivity.Bluetooth;

/// <summary>
/// Each class here uses a primary constructor with get-only properties, so values are fixed once
/// the event is raised.
/// </summary>
public class BleStateChangedEventArgs(BluetoothState oldState, BluetoothState newState) : EventArgs
{
    public BluetoothState OldState { get; } = oldState;
    public BluetoothState NewState { get; } = newState;
}

public class BleDeviceDiscoveredEventArgs(IDevice device) : EventArgs
{
    public IDevice Device { get; } = device;
}

public class BleScanStatusEventArgs(bool isScanning) : EventArgs
{
    public bool IsScanning { get; } = isScanning;
}

public class BleDeviceEventArgs(JalrevoBLEDevice device) : EventArgs
{
    public JalrevoBLEDevice Device { get; } = device;
}

/// <summary>
/// NativeDevice is always supplied, but Device may be null. Handlers that need identity in every
/// case should read NativeDevice.
/// </summary>
public class BleDeviceDisconnectedEventArgs(IDevice nativeDevice, JalrevoBLEDevice? device, bool planned, string? reason) : EventArgs
{
    public IDevice NativeDevice { get; } = nativeDevice;
    public JalrevoBLEDevice? Device { get; } = device;
    public bool Planned { get; } = planned;
    public string? Reason { get; } = reason;
}

public class BleMessageReceivedEventArgs(Guid deviceId, string deviceName, Guid characteristicUuid, Guid serviceUuid, byte[] value) : EventArgs
{
    public Guid DeviceId { get; } = deviceId;
    public string DeviceName { get; } = deviceName;
    public Guid CharacteristicUuid { get; } = characteristicUuid;
    public Guid ServiceUuid { get; } = serviceUuid;
    /// <summary>
    /// This holds the array reference that was passed in. No copy is made here, so every handler
    /// sees the same array.
    /// </summary>
    public byte[] Value { get; } = value;
}

public class BleErrorEventArgs(string message, Exception? exception) : EventArgs
{
    public string Message { get; } = message;
    public Exception? Exception { get; } = exception;
}
