/*
 * Implements IWifiManager over the ManagedNativeWifi library by listing available and connected
 * networks from the native Wi-Fi API and connecting by SSID. The password-based connect and the
 * disconnect method both throw NotSupportedException. ConnectAsync matches an SSID among the
 * available networks, then connects with that network's interface, profile name and BSS type,
 * waiting up to ten seconds.
 */
using ManagedNativeWifi;

namespace BrateNex.Connectivity.Wifi
{
    public class WifiManager : IWifiManager
    {
        public Task<bool> ConnectToWifiAsync(string ssid, string password)
        {
            throw new NotSupportedException();
        }

        public Task<bool> DisconnectFromWifiAsync()
        {
            throw new NotSupportedException();
        }

        // List available Wi-Fi networks
        public IEnumerable<string> EnumerateAvailableNetworkSsids()
        {
            return NativeWifi.EnumerateAvailableNetworkSsids().Select(x => x.ToString());
        }

        // List connected Wi-Fi networks
        public IEnumerable<string> EnumerateConnectedNetworkSsids()
        {
            return NativeWifi.EnumerateConnectedNetworkSsids().Select(x => x.ToString());
        }

        // Scan for available wifi networks
        public IEnumerable<(string ssid, int signalQuality)> EnumerateNetworkSsidsAndSignalQualities()
        {
            // Nothing is deduplicated or sorted, so order and repeats follow the native
            // enumeration.
            return NativeWifi.EnumerateAvailableNetworks()
                .Select(x => (x.Ssid.ToString(), x.SignalQuality));
        }

        public async Task<bool> ConnectAsync(string ssid)
        {
            try
            {
                // Blank SSIDs are skipped and the first exact, case-sensitive match wins. A null
                // ssid matches nothing, so the method returns false.
                AvailableNetworkPack availableNetworkPack = NativeWifi.EnumerateAvailableNetworks()
                .Where(x => !string.IsNullOrWhiteSpace(x.Ssid.ToString()) && x.Ssid.ToString() == ssid)
                .FirstOrDefault();

                if (availableNetworkPack is null) return false;

                return await NativeWifi.ConnectNetworkAsync(availableNetworkPack.InterfaceInfo.Id,
                                                            availableNetworkPack.ProfileName,
                                                            availableNetworkPack.BssType,
                                                            TimeSpan.FromSeconds(10));
            }
            catch
            {
                return false;
            }
        }
    }
}
