// Stand-in for ManagedNativeWifi (the Windows Native Wifi API wrapper, not served here). The Wi-Fi
// radio is a device this machine does not have: no network is listed and no connection is made.
namespace ManagedNativeWifi
{
    public enum BssType { Any, Infrastructure, Independent }

    public class NetworkIdentifier
    {
        readonly string name;
        public NetworkIdentifier(string name) => this.name = name;
        public override string ToString() => name;
    }

    public class InterfaceInfo
    {
        public Guid Id { get; init; }
    }

    public class AvailableNetworkPack
    {
        public InterfaceInfo InterfaceInfo { get; init; }
        public NetworkIdentifier Ssid { get; init; }
        public BssType BssType { get; init; }
        public int SignalQuality { get; init; }
        public string ProfileName { get; init; }
    }

    public static class NativeWifi
    {
        public static IEnumerable<NetworkIdentifier> EnumerateAvailableNetworkSsids() => [];

        public static IEnumerable<NetworkIdentifier> EnumerateConnectedNetworkSsids() => [];

        public static IEnumerable<AvailableNetworkPack> EnumerateAvailableNetworks() => [];

        public static Task<bool> ConnectNetworkAsync(Guid interfaceId, string profileName, BssType bssType, TimeSpan timeout) => Task.FromResult(false);
    }
}
