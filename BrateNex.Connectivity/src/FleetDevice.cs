/// <summary>
/// Immutable per-device state; each update creates a copy with changed LastSeen or Metadata.
/// </summary>
public record FleetDevice(
    string DeviceId,
    DateTime FirstSeen,
    DateTime LastSeen,
    string? IpAddress,
    Dictionary<string, object>? Metadata
);
