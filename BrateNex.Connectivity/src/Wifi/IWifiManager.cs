/*
 * Declares Wi-Fi connect and disconnect operations, plus synchronous SSID enumeration, optionally
 * with signal quality.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BrateNex.Connectivity.Wifi
{
    public interface IWifiManager
    {
        Task<bool> ConnectToWifiAsync(string ssid, string password);
        Task<bool> DisconnectFromWifiAsync();


        IEnumerable<string> EnumerateAvailableNetworkSsids();

        IEnumerable<string> EnumerateConnectedNetworkSsids();


        IEnumerable<(string ssid, int signalQuality)> EnumerateNetworkSsidsAndSignalQualities();


        /// <summary>
        /// Takes only an SSID, unlike ConnectToWifiAsync, which also needs a password.
        /// </summary>
        Task<bool> ConnectAsync(string ssid);
    }
}
