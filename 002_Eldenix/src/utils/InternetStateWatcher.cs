using System;
using System.Net.NetworkInformation;
using System.Windows.Threading;

namespace Eldenix.Utils
{
    public static class InternetStateWatcher
    {
        static bool isInternetAvailable = false;
        static DispatcherTimer refresher;

        public static bool IsInternetAvailable { get { return isInternetAvailable; } }

        public static event InternetStateChangedHandler InternetStateChanged;

        static InternetStateWatcher()
        {
            NetworkChange.NetworkAvailabilityChanged += (_, __) => InternetStateWatcher.refresh();

            refresher = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(30) };
            refresher.Tick += (_, __) => InternetStateWatcher.refresh();

            refresh();
        }
        
        public static void refresh()
        {
            if (NetworkInterface.GetIsNetworkAvailable())
            {
                NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();
                foreach (NetworkInterface adapter in adapters)
                {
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
            if (_state) refresher.Stop();
            else refresher.Start();

            if (_state == isInternetAvailable) return;
            isInternetAvailable = _state;
            Invoker.Invoke(InternetStateChanged);
        }
    }
}
