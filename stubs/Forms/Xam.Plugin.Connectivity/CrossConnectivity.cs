// Stand-in for Xam.Plugin.Connectivity 3.x (Plugin.Connectivity.CrossConnectivity, IConnectivity):
// asks this machine's network interfaces, which are the device's network here.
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
            NetworkChange.NetworkAddressChanged += (s, e) => ConnectivityTypeChanged?.Invoke(this,
                new ConnectivityTypeChangedEventArgs { IsConnected = IsConnected, ConnectionTypes = ConnectionTypes });
        }

        public event EventHandler<ConnectivityTypeChangedEventArgs> ConnectivityTypeChanged;

        public bool IsConnected => Active().Count > 0;

        public IList<ConnectionType> ConnectionTypes => Active().Select(KindOf).Distinct().ToList();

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

        private static ConnectionType KindOf(NetworkInterface n)
        {
            switch (n.NetworkInterfaceType)
            {
                case NetworkInterfaceType.Wireless80211:
                    return ConnectionType.WiFi;
                case NetworkInterfaceType.Ppp:
                case NetworkInterfaceType.Wwanpp:
                case NetworkInterfaceType.Wwanpp2:
                    return ConnectionType.Cellular;
                case NetworkInterfaceType.Ethernet:
                case NetworkInterfaceType.GigabitEthernet:
                case NetworkInterfaceType.FastEthernetT:
                    return ConnectionType.Desktop;
                default:
                    return ConnectionType.Other;
            }
        }
    }
}
