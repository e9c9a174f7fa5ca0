// Stand-in for the Xam.Plugin.Connectivity package (Plugin.Connectivity), which NuGet does not serve here.
// It reads this machine's network interfaces: only the members that the app calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity.Abstractions
{
    public enum ConnectionType
    {
        WiFi,
        Desktop
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public bool IsConnected { get; set; }
    }
}

namespace Plugin.Connectivity
{
    public class CrossConnectivity
    {
        public static CrossConnectivity Current { get; } = new CrossConnectivity();

        public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        CrossConnectivity()
        {
            NetworkChange.NetworkAddressChanged += (sender, e) => OnChanged();
            NetworkChange.NetworkAvailabilityChanged += (sender, e) => OnChanged();
        }

        /// <summary>
        /// Any non-loopback interface that is up counts as connected, and every non-Wi-Fi one is
        /// Desktop, whereas the plugin on a phone would also report Cellular.
        /// </summary>
        public bool IsConnected => Interfaces().Any();

        public IEnumerable<ConnectionType> ConnectionTypes =>
            Interfaces().Select(i => i.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 ? ConnectionType.WiFi : ConnectionType.Desktop).ToList();

        void OnChanged()
        {
            ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs { IsConnected = IsConnected });
        }

        static IEnumerable<NetworkInterface> Interfaces()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(i => i.OperationalStatus == OperationalStatus.Up && i.NetworkInterfaceType != NetworkInterfaceType.Loopback);
        }
    }
}
