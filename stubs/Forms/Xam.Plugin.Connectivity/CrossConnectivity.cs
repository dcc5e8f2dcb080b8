// Stand-in for Xam.Plugin.Connectivity 3.x (Plugin.Connectivity.CrossConnectivity, IConnectivity):
// the device's network is up while this machine's network interfaces are; the device reaches it
// over Wi-Fi, as a phone does, until its Wi-Fi is switched off (the device's wifi command), and then
// over mobile data.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity.Abstractions
{
    public enum ConnectionType
    {
        Cellular,
        WiFi,
        Desktop,
        Other
    }

    public class ConnectivityTypeChangedEventArgs : EventArgs
    {
        public bool IsConnected { get; set; }

        public IList<ConnectionType> ConnectionTypes { get; set; }
    }

    public interface IConnectivity
    {
        bool IsConnected { get; }

        IList<ConnectionType> ConnectionTypes { get; }

        event EventHandler<ConnectivityTypeChangedEventArgs> ConnectivityTypeChanged;
    }
}

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static IConnectivity Current { get; set; } = new InterfaceConnectivity();
    }

    public class InterfaceConnectivity : IConnectivity
    {
        public InterfaceConnectivity()
        {
            NetworkChange.NetworkAddressChanged += (s, e) => Changed();
        }

        public event EventHandler<ConnectivityTypeChangedEventArgs> ConnectivityTypeChanged;

        bool wiFi = true;

        /// <summary>The device's Wi-Fi: switched, the app is told of the change as Android's broadcast does.</summary>
        public bool WiFi
        {
            get { return wiFi; }
            set
            {
                wiFi = value;
                Changed();
            }
        }

        void Changed() => ConnectivityTypeChanged?.Invoke(this, new ConnectivityTypeChangedEventArgs { IsConnected = IsConnected, ConnectionTypes = ConnectionTypes });

        public bool IsConnected => Active().Count > 0;

        public IList<ConnectionType> ConnectionTypes => IsConnected ? new List<ConnectionType> { wiFi ? ConnectionType.WiFi : ConnectionType.Cellular } : new List<ConnectionType>();

        /// <summary>
        /// The interfaces that are up, the loopback left out; on a machine whose only network is
        /// its loopback, the loopback counts, since the server stand-in is reached there.
        /// </summary>
        private static List<NetworkInterface> Active()
        {
            var up = NetworkInterface.GetAllNetworkInterfaces().Where(n => n.OperationalStatus == OperationalStatus.Up).ToList();
            var outside = up.Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback).ToList();
            return outside.Count > 0 ? outside : up;
        }
    }
}
