/*
 * Tracks whether the machine has a usable network connection and raises NetworkStateChanged when
 * that answer flips. The static constructor runs a first check, then rechecks on each OS
 * availability-change event and, while offline, on a 30-second dispatcher timer.
 */
using System;
using System.Net.NetworkInformation;
using System.Windows.Threading;

namespace Eldenix.utils
{
    public static class NetworkState
    {
        static bool isNetworkAvailable = false;
        static DispatcherTimer refresher;

        public static bool IsNetworkAvailable { get { return isNetworkAvailable; } }

        public static event VoidHandler NetworkStateChanged;

        static NetworkState()
        {
            NetworkChange.NetworkAvailabilityChanged += (_, __) => NetworkState.update();

            refresher = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(30) };
            refresher.Tick += (_, __) => NetworkState.update();

            update();
        }
        
        public static void update()
        {
            if (NetworkInterface.GetIsNetworkAvailable())
            {
                NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();
                foreach (NetworkInterface adapter in adapters)
                {
                    // An adapter counts only if it is up and is neither a tunnel nor loopback, and
                    // it must have both received and sent bytes; the first such adapter ends the
                    // search.
                    if (adapter.OperationalStatus == OperationalStatus.Up &&
                        adapter.NetworkInterfaceType != NetworkInterfaceType.Tunnel &&
                        adapter.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    {
                        IPv4InterfaceStatistics stats = adapter.GetIPv4Statistics();
                        if (stats.BytesReceived > 0 && stats.BytesSent > 0)
                        {
                            setState(true);
                            return;
                        }
                    }
                }
            }

            setState(false);
        }

        private static void setState(bool _state)
        {
            // Polling runs only while offline, so a connection that returns without an OS event is
            // noticed within about 30 seconds.
            if (_state) refresher.Stop();
            else refresher.Start();

            // Because the field starts false, an offline first check raises no event; unchanged
            // results never do.
            if (_state == isNetworkAvailable) return;
            isNetworkAvailable = _state;
            Invoker.Invoke(NetworkStateChanged);
        }
    }
}
