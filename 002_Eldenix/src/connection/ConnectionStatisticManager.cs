/*
 * Samples the byte counters of the network interface used by the VPN once a second while connected
 * and turns them into totals, per-second rates, peaks and a bounded history of rates. The
 * connection manager's state event starts and stops a DispatcherTimer. The interface itself
 * arrives separately through onGotNetworkInterfaceId, and ticks do nothing until it is set. Each
 * tick updates the public counters and then raises StatisticUpdated so listeners can read them.
 */
using Eldenix.utils;
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Windows.Threading;

namespace Eldenix.connection
{
    public class ConnectionStatisticManager
    {
        /// <summary>
        /// Null until onGotNetworkInterfaceId finds a match, and reset to null on disconnect; both
        /// the ticks and the first-connection baseline depend on it.
        /// </summary>
        private NetworkInterface networkInterface;
        private DispatcherTimer statisticsUpdateTimer;

        /// <summary>
        /// Stays true until a CONNECTED event arrives while an interface is already known, so the
        /// byte baseline is captured at most once per instance.
        /// </summary>
        private bool isFirstConnection;
        private long startingOffsetForReceivedBytes;
        private long startingOffsetForSentBytes;
        public long bytesReceived;
        public long bytesSent;
        public long receiveRate;
        public long sendRate;
        public long maxReceiveRate;
        public long maxSendRate;

        /// <summary>
        /// Maximum entries kept in each rate history; at one tick per second this is five minutes
        /// of samples.
        /// </summary>
        private const int STATISTIC_CAPACITY = 300;

        public DateTime timeOfConnectionStart;
        public LinkedList<long> receiveRateStatistic;
        public LinkedList<long> sendRateStatistic;

        public string getConnectionDuration
        {
            get
            {
                // Example: 1 day 2 h 3 min 4 s elapsed gives the day part from Time.toDays
                // followed by 02:03:04; anything under a day gives only 02:03:04.
                TimeSpan t = DateTime.Now - timeOfConnectionStart;
                if (t.Days > 0) {
                    return String.Format("{0} {1:00}:{2:00}:{3:00}", Time.toDays(t.Days), t.Hours, t.Minutes, t.Seconds);
                }
                return String.Format("{0:00}:{1:00}:{2:00}", t.Hours, t.Minutes, t.Seconds);
            }
        }

        public event VoidHandler StatisticUpdated;

        public ConnectionStatisticManager()
        {
            statisticsUpdateTimer = new DispatcherTimer();
            statisticsUpdateTimer.Interval = TimeSpan.FromSeconds(1);
            statisticsUpdateTimer.Tick += statisticsUpdateTimer_Tick;

            isFirstConnection = true;

            receiveRateStatistic = new LinkedList<long>();
            sendRateStatistic = new LinkedList<long>();

            // The connection manager must already be reachable through App when this object is
            // built.
            App.getConnectionManager.ConnectionStateChanged += ConnectionManager_ConnectionStateChanged;
        }

        private void ConnectionManager_ConnectionStateChanged()
        {
            switch (App.getConnectionManager.getConnectionState)
            {
                case ConnectionState.DISCONNECTED:
                    networkInterface = null;
                    statisticsUpdateTimer.Stop();
                    break;
                case ConnectionState.CONNECTED:
                    // If the interface id has not arrived yet, the baseline is skipped here and
                    // attempted again on the next CONNECTED event.
                    if(isFirstConnection && networkInterface != null)
                    {
                        isFirstConnection = false;

                        IPv4InterfaceStatistics offset = networkInterface.GetIPv4Statistics();
                        startingOffsetForReceivedBytes = offset.BytesReceived;
                        startingOffsetForSentBytes = offset.BytesSent;
                    }

                    timeOfConnectionStart = DateTime.Now;
                    maxReceiveRate = 0;
                    maxSendRate = 0;
                    receiveRateStatistic.Clear();
                    sendRateStatistic.Clear();

                    statisticsUpdateTimer.Start();
                    break;
            }
        }

        private void statisticsUpdateTimer_Tick(object sender, EventArgs e)
        {
            if (networkInterface != null)
            {
                IPv4InterfaceStatistics statistic = networkInterface.GetIPv4Statistics();

                // The rate is the growth since the previous tick: with an offset of 1000, a
                // previous total of 500 and a counter now at 2000, the rate is 500 and the total
                // becomes 1000.
                receiveRate = statistic.BytesReceived - startingOffsetForReceivedBytes - this.bytesReceived;
                // The oldest sample is dropped before appending, so the list never grows past
                // STATISTIC_CAPACITY.
                if (receiveRateStatistic.Count >= STATISTIC_CAPACITY)
                {
                    receiveRateStatistic.RemoveFirst();
                }
                receiveRateStatistic.AddLast(receiveRate);
                if (receiveRate > maxReceiveRate) maxReceiveRate = receiveRate;
                this.bytesReceived = statistic.BytesReceived - startingOffsetForReceivedBytes;

                sendRate = statistic.BytesSent - startingOffsetForSentBytes - this.bytesSent;
                if (sendRateStatistic.Count >= STATISTIC_CAPACITY)
                {
                    sendRateStatistic.RemoveFirst();
                }
                sendRateStatistic.AddLast(sendRate);
                if (sendRate > maxSendRate) maxSendRate = sendRate;
                this.bytesSent = statistic.BytesSent - startingOffsetForSentBytes;

                if (StatisticUpdated != null) StatisticUpdated();
            }
        }

        /// <summary>
        /// Looks the interface up by exact Id; if nothing matches, the current value is kept.
        /// </summary>
        public void onGotNetworkInterfaceId(string _networkInterfaceId)
        {
            foreach (NetworkInterface net in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (net.Id == _networkInterfaceId)
                {
                    networkInterface = net;
                    return;
                }
            }
        }

    }
}
